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

        /// <summary>The names the admin screens (013) give the same service numbers, and the conference control number.</summary>
        confManage = 11,
        stConfManage = confManage,
        personal = sntCity,
        stCity = sntCity,
        flash = sntFlash,
        stFlash = sntFlash,
        intercept = sntIntercept,
        stAutoAnswer = sntIntercept,
        pbx = sntPBX,
        stPBX = sntPBX,
        siphotline = sntSipHotline,
        SIPHotline = sntSipHotline,
    }
}
