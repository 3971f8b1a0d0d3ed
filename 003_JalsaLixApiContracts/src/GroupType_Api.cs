namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Values of Group_Api.group_type: a plain article group is "group".
    /// </summary>
    public static class GroupType_Api
    {
        public const int group = 0;
    }
}
