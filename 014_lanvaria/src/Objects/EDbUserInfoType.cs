namespace lanvaria.Objects
{
    public enum EDbUserInfoType
    {
        /// <summary>
        /// The 101xx codes cover system events and the 102xx codes cover call-center events; keep
        /// new values inside their group.
        /// </summary>
        SystemAuto = 10101, // 0x00002775
        SystemEnterDefaultUser = 10102, // 0x00002776
        SystemExit = 10103, // 0x00002777
        SystemExitAuto = 10104, // 0x00002778
        SystemAuthorized = 10105, // 0x00002779
        CCEmpty = 10201, // 0x000027D9
        CCAuthorized = 10202, // 0x000027DA
        CCEnterCC = 10203, // 0x000027DB
    }
}
