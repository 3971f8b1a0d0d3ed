/*
 * Data-transfer shapes for an API authorisation record, with no logic or validation. Each numeric
 * connection setting sits beside a matching string field, and the record nests a list of settings
 * rows and a list of group entries.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class ApiAuth_Api
    {
        public Guid    apiauth_id               { get; set; }
        public string  apiauth_name             { get; set; }
        public string  apiauth_descr            { get; set; }
        public string  apiauth_endppath         { get; set; }
        public int     apiauth_conntype         { get; set; }
        public string  apiauth_conntype_name    { get; set; }
        public int     apiauth_connmode         { get; set; }
        public string  apiauth_connmode_name    { get; set; }
        public int     apiauth_connprotocol     { get; set; }
        public string  apiauth_connprotocol_name { get; set; }
        public bool    apiauth_is_soap_wsdl     { get; set; }
        public string  apiauth_azure_namespace  { get; set; }
        public bool    apiauth_has_azure_key    { get; set; }
        // true | false | mixed (";" between "store:terminal:value" entries)
        public string  apiauth_azure_key_set    { get; set; }
        public bool    apiauth_is_allow         { get; set; }
        public bool    apiauth_is_active        { get; set; }
        public bool    apiauth_is_system        { get; set; }
        /// <summary>
        /// Reuses Setting_Api, the row shape the settings contracts in this namespace use, rather
        /// than a type of its own.
        /// </summary>
        public List<Setting_Api> apiauth_online_api { get; set; }
        public List<ApiAuthGroup_Api> apiauth_groups { get; set; }
        /// <summary>
        /// Only the name is offered as a sort key, and the constant's text equals the property
        /// name.
        /// </summary>
        public class SortFields
        {
            public const string apiauth_name = "apiauth_name";
        }
    }

    public class ApiAuthGroup_Api
    {
        public int  group_id    { get; set; }
        public string group_name { get; set; }
        public bool? group_allow { get; set; }   // null = on but User Group deleted (orphan), false = off
    }
}
