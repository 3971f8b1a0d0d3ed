using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Which screen a person wants in: the back office, the kitchen display
    /// or the order display
    /// </summary>
    public static class ScreenEntryScreens
    {
        public const string BackOffice = "bo";
        public const string Kds = "kds";
        public const string Ods = "ods";

        /// <summary>
        /// Only the three constants count as screens; the match is exact and case-sensitive.
        /// </summary>
        public static bool IsKnown(string screen)
        {
            return screen == BackOffice || screen == Kds || screen == Ods;
        }

        /// <summary>
        /// The pass a person gets for the requested screen: the kitchen and the
        /// order display share the Kds pass; the back office names itself
        /// </summary>
        public static string PassOf(string screen)
        {
            // Comparison is exact and case-sensitive, so "BO" or " kds" gets no pass.
            if (screen == BackOffice)
                return BackOffice;
            if (screen == Kds || screen == Ods)
                return Kds;
            // An unknown screen has no pass; callers can check IsKnown first to tell it apart from
            // a real pass.
            return null;
        }

        public static bool IsPass(string pass)
        {
            // "ods" is a known screen but never a pass, since PassOf maps it to the Kds pass.
            return pass == BackOffice || pass == Kds;
        }
    }

    /// <summary>
    /// override_pin and override_user_id let another person's PIN approve the entry;
    /// request_remote_auth asks for approval at a distance, and auth_request_id refers back to a
    /// pending request.
    /// </summary>
    public class ScreenEntryRequest_Api : IOverridable_Api
    {
        public string screen
        {
            get;
            set;
        }

        public string override_pin
        {
            get;
            set;
        }

        public Guid? override_user_id
        {
            get;
            set;
        }

        public bool request_remote_auth
        {
            get;
            set;
        }

        public Guid? auth_request_id
        {
            get;
            set;
        }
    }

    public class ScreenEntryResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// Values of the code field; a response carrying AuthPending also carries auth_request_id
        /// and auth_expires_in_sec.
        /// </summary>
        public const string PinRequired = "PIN_REQUIRED";
        public const string PinWrong = "PIN_WRONG";
        public const string Forbidden = "FORBIDDEN";
        public const string AuthPending = "AUTH_PENDING";

        public string code
        {
            get;
            set;
        }

        public string token
        {
            get;
            set;
        }

        public long token_expiry_unix
        {
            get;
            set;
        }

        public string approved_by
        {
            get;
            set;
        }

        // set with AUTH_PENDING
        public Guid? auth_request_id
        {
            get;
            set;
        }

        public int auth_expires_in_sec
        {
            get;
            set;
        }
    }
}
