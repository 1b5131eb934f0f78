/*
 * Numeric result codes grouped by range: 0 is success, 101 to 107 are general request failures,
 * 1001 to 1040 are operation and validation failures, and 1101 to 1122 are database call failures.
 * Every value is explicit, so member order does not matter, but changing a number alters what any
 * stored or transmitted code means.
 */
namespace WebClientPlugin
{
    public enum ErrorCodes
    {
        /// <summary>
        /// Being 0, Success is also the default of any unset ErrorCodes field, so a result that was
        /// never assigned reads as success.
        /// </summary>
        Success = 0,
        General_ParseError = 101,
        General_UnknownMethod = 102,
        General_ExecMethodErrorException = 103,
        General_ExecMethodErrorNull = 104,
        General_ExecMethodErrorEmpty = 105,
        General_HttpDenied = 106,
        General_LicenseNotFound = 107,
        /// <summary>
        /// This block skips 1005 and 1006, so a new member needs an explicitly chosen unused
        /// number, not simply the next one after the last line.
        /// </summary>
        InvalidParameters = 1001,
        UserNotDefined = 1002,
        LanvariaVersionError = 1002,
        AppVersionError = 1003,
        ModuleNotInstalled = 1004,
        ModuleAlreadyInstalled = 1007,
        VersionAlreadyInstalled = 1008,
        VersionHigherAlreadyInstalled = 1009,
        PluginQueryError = 1010,
        ArchiveNotFound = 1011,
        FileAccessError = 1012,
        InvalidZipFormat = 1013,
        AccessDenied = 1014,
        PartialAccessDenied = 1015,
        SessionNotFound = 1016,
        ErrorCreateSession = 1017,
        NotModified = 1018,
        InvalidObjectType = 1019,
        InvalidSettings = 1020,
        ObjectNotFound = 1021,
        HttpQueryError = 1022,
        HttpResponseError = 1023,
        HttpResponseTimeout = 1024,
        HttpContentError = 1025,
        ContentParseError = 1026,
        InvalidContent = 1027,
        InvalidModuleMetadata = 1028,
        ManifestNotFound = 1029,
        ManifestParseError = 1030,
        InvalidManifest = 1031,
        ArchiveContentError = 1032,
        InvalidMd5 = 1033,
        OperationError = 1034,
        AccessDenied_WrongPass = 1035,
        VersionError = 1036,
        ModuleIsCurrentlyUnderOperation = 1037,
        ApplicationIsCurrentlyUnderUpdate = 1038,
        LanvariaRegistrationError = 1039,
        LanvariaLicenseError = 1040,
        /// <summary>
        /// Database codes form their own hundred starting at 1101, so code / 100 gives 11 here, 10
        /// for the block above and 1 for the general codes.
        /// </summary>
        DbRemoveError = 1101,
        DbCreateError = 1102,
        DbUpdateError = 1103,
        DbExecError_PrepareParam = 1104,
        DbExecError_InvalidResponse = 1105,
        DbExecError_CheckPrivilege = 1106,
        DbExecError_SaveModule = 1107,
        DbExecError_SavePolicyObjectType = 1108,
        DbExecError_SavePolicyPrivilege = 1109,
        DbExecError_GetPolicyPrivileges = 1110,
        DbExecError_SavePolicyDefaultPrivilege = 1111,
        DbExecError_GetEmptyKnot = 1112,
        DbExecError_GetModuleKnot = 1113,
        DbExecError_SaveModuleRoleRight = 1114,
        DbExecError_GetModuleRoleRights = 1115,
        DbExecError_ClearModuleRoleRights = 1116
        , DbExecError_SaveRole = 1117,
        DbExecError_GetModule = 1118,
        DbExecError_GetSubjects = 1119,
        DbExecError_GetPolicySettings = 1120,
        DbExecError_SavePolicySettings = 1121,
        DbExecError_GetObjectType = 1122
    }
}
