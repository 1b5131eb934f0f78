namespace lanvaria.Objects
{
    /// <summary>
    /// Activation server result codes. The values are sparse and grouped by tens, and only Success
    /// is zero.
    /// </summary>
    public enum EActivationServerError
    {
        Success = 0,
        DbAccessError = 11, // 0x0000000B
        ServerError = 12, // 0x0000000C
        ContentError = 13, // 0x0000000D
        DataError = 14, // 0x0000000E
        SessionError = 15, // 0x0000000F
        /// <summary>
        /// The codes from 21 up concern the activation code, the registration and the licence.
        /// </summary>
        WrongActivationCodeCrypt = 21, // 0x00000015
        WrongActivationCodeReg = 22, // 0x00000016
        ParseException = 23, // 0x00000017
        MisCheck = 24, // 0x00000018
        NoRegistrationFound = 25, // 0x00000019
        WrongPassword = 27, // 0x0000001B
        Restricted = 28, // 0x0000001C
        NoLicTypeForProduct = 29, // 0x0000001D
        AmbigousLicTypeForProduct = 30, // 0x0000001E
        NoLicenceForProduct = 31, // 0x0000001F
        HwShouldBeDongle = 32, // 0x00000020
        DongleNumMistake = 33, // 0x00000021
        /// <summary>
        /// The codes from 51 to 58 each name one required field that was missing from the request.
        /// </summary>
        MissingMode = 51, // 0x00000033
        MissingActivationCode = 52, // 0x00000034
        MissingSerial = 53, // 0x00000035
        MissingPassword = 54, // 0x00000036
        MissingCompanyName = 55, // 0x00000037
        MissingCompanyEmail = 56, // 0x00000038
        MissingCompanyCity = 57, // 0x00000039
        MissingCompanyPhone = 58, // 0x0000003A
        /// <summary>
        /// The codes in the 60s are listed apart from the lower groups.
        /// </summary>
        GateError = 61, // 0x0000003D
        ResultError = 62, // 0x0000003E
    }
}
