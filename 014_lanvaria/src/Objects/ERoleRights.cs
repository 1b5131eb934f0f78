/*
 * Role right codes in two ranges: view rights grouped by hundreds (100s office, 200s call centre,
 * 300 plugins, 400s admin), and capability rights from 1 to 13.
 */
namespace lanvaria.Objects
{
    public enum ERoleRights
    {
        /// <summary>
        /// Each section opens on a round value such as ViewOffice = 100, and its entries count up
        /// from the next number.
        /// </summary>
        ViewOffice = 100, // 0x00000064
        ViewOfficePersonels = 101, // 0x00000065
        ViewOfficeStatistics = 102, // 0x00000066
        ViewOfficeMyCalls = 103, // 0x00000067
        ViewOfficeClients = 104, // 0x00000068
        ViewOfficeCabinet = 105, // 0x00000069
        ViewOfficeRedirect = 106, // 0x0000006A
        ViewOfficeScheduler = 107, // 0x0000006B
        ViewCallCenter = 200, // 0x000000C8
        ViewCallCenterOperators = 201, // 0x000000C9
        ViewCallCenterProjects = 202, // 0x000000CA
        ViewCallCenterLists = 203, // 0x000000CB
        ViewCallCenterScripts = 204, // 0x000000CC
        ViewCallCenterTasks = 205, // 0x000000CD
        ViewCallCenterControlEvents = 206, // 0x000000CE
        ViewCallCenterResources = 207, // 0x000000CF
        ViewCallCenterIndicators = 208, // 0x000000D0
        ViewCallCenterStat = 209, // 0x000000D1
        ViewCallCenterReports = 210, // 0x000000D2
        ViewCallCenterWorkplace = 211, // 0x000000D3
        ViewPlugins = 300, // 0x0000012C
        ViewAdmin = 400, // 0x00000190
        ViewAdminUsers = 401, // 0x00000191
        ViewAdminOfficeMap = 402, // 0x00000192
        ViewAdminLines = 403, // 0x00000193
        ViewAdminRights = 404, // 0x00000194
        ViewAdminInnerNumbers = 405, // 0x00000195
        /// <summary>
        /// 406 has no member, so admin codes run from 405 straight to 407.
        /// </summary>
        ViewAdminSettings = 407, // 0x00000197
        ViewAdminScripts = 408, // 0x00000198
        ViewAdminMonitoring = 409, // 0x00000199
        ViewAdminMobileMasks = 410, // 0x0000019A
        ViewAdminMobileStatistics = 411, // 0x0000019B
        ViewAdminPlugins = 412, // 0x0000019C
        /// <summary>
        /// Values 1 to 13 lie below every view code, so a test such as value &gt;= 100 separates
        /// view rights from the others.
        /// </summary>
        CanDeleteRecords = 2,
        ShowSpecialScripts = 3,
        CanEditReports = 4,
        CanEditIndicators = 5,
        ViewSvcTasks = 6,
        CanUseACM = 7,
        CanUseMessagingOut = 8,
        CanUseFax = 9,
        ShowPhoneInDialogCards = 10, // 0x0000000A
        CanWatchScreenShot = 11, // 0x0000000B
        AntiScreenShot = 12, // 0x0000000C
        VoiceMonitor = 13, // 0x0000000D
        /// <summary>
        /// ExtWP = 1 comes last in the source but has the lowest value, so numeric order differs
        /// from declaration order.
        /// </summary>
        ExtWP = 1,
    }
}
