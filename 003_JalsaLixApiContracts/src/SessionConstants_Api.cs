namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Values of Session_Api.session_type: a user's sign-in at a terminal is a Login.
    /// </summary>
    public static class SessionTypeT
    {
        public const int Login = 0;
    }

    /// <summary>
    /// Values of Session_Api.session_status: a sign-in that has not finished is Started.
    /// </summary>
    public static class SessionStatusT
    {
        public const int Started = 0;
    }
}
