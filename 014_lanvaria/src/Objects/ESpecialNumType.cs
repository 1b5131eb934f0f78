namespace lanvaria.Objects
{
    public enum ESpecialNumType
    {
        /// <summary>
        /// Special number kinds.
        /// </summary>
        sntIVR,
        sntFlash,
        sntCity,
        sntPBX,
        sntIntercept,
        sntIP,
        sntChangeState,
        sntInviteToConf,
        sntBackToPBX,
        sntSipHotline,
        sntFlashExt,
    }
}
