/*
 * Shapes for a Drupal site node, where each field wraps its values in an und list of objects
 * holding a value string. NodeSite's getters look only at the first und entry. GetUrl returns that
 * entry's value or null, and GetPing and GetPingExpire parse it as a long, giving 0 when it is
 * absent or not numeric.
 */
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class Drupal
    {
        public class NodeSite
        {
            public string title { get; set; }
            public string nid { get; set; }
            public FieldUrl field_url { get; set; }
            public FieldPing field_ping { get; set; }
            public FieldPing field_pingexpire { get; set; }
            public string GetUrl()
            {
                if (field_url?.und?.Count > 0)
                {
                    // Returns the first entry's value as it is, so an entry whose value is null
                    // also gives null.
                    return field_url.und[0].value;
                }
                return null;
            }
            public long GetPing()
            {
                // Gives 0 when the value is missing or not a number; an empty und list also gives 0,
                // since only the first entry is used.
                if (long.TryParse(field_ping?.und?.Count > 0 ? field_ping.und[0].value : null, out var x))
                    return x;
                return 0;
            }
            public long GetPingExpire()
            {
                // Same first-entry parse as GetPing: a value of "42" gives 42, and "abc" or an
                // empty list gives 0.
                if (long.TryParse(field_pingexpire?.und?.Count > 0 ? field_pingexpire.und[0].value : null, out var x))
                    return x;
                return 0;
            }
        }

        public class FieldUrl
        {
            public IList<UndString> und { get; set; }
        }

        public class FieldPing
        {
            /// <summary>
            /// Used for both field_ping and field_pingexpire.
            /// </summary>
            public IList<UndString> und { get; set; }
        }

        public class UndString
        {
            public string value { get; set; }
        }
    }
}
