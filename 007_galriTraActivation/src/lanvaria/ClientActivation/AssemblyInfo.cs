using System.Collections.Generic;

namespace lanvaria.ClientActivation
{
    /// <summary>
    /// Информация о сборке
    /// </summary>
    class AssemblyInfo
    {
        /// <summary>
        /// Коллекция иконок для мессаг-боксов
        /// </summary>
        internal static Dictionary<string, int> aIconStyleType = new Dictionary<string, int>
        {
            { "mbisNone",   0 },
            { "mbisError",  1 },
            { "mbisQuestion",   2 },
            { "mbisInfo",   3 },
            { "mbisAlert",  4 },
            { "mbisCoffee",     5},
        };

        /// <summary>
        /// Коллекция типов левой части мессаг-бокса
        /// </summary>
        internal static Dictionary<string, int> aStyleType = new Dictionary<string, int>
        {
            { "mbsNone",    0 },
            { "mbsOk",  1 },
            { "mbsOkCancel",    2 },
            { "mbsYesNo",   3 },
            { "mbsYesNoCancel", 4 },
            { "mbsAccept",      5},
            { "mbsInput",       6},
            { "mbsOther",   7},
            { "mbsOtherInput",  8},
            { "mbsLocalServer", 9},
            { "mbsLocalServerCancel", 10},
        };

        /// <summary>
        /// Коллекция типов линии бэвэла
        /// </summary>
        internal static Dictionary<string, int> aBevelType = new Dictionary<string, int>
        {
            { "LineTop",        0 },
            { "LineBottom",     1 },
            { "LineRight",  2 },
            { "LineLeft",   3 },
        };

        /// <summary>
        /// Коллекция типов режимов
        /// </summary>
        internal static Dictionary<string, int> aEAMode = new Dictionary<string, int>
        {
            { "None",                    0 },
            { "L01_Product",             1 },
            { "L02_AttachMode",          2 },
            { "L03_OperationMode",       3 },
            { "L04_ActivationMode",      4 },
            { "L05_AutoFields",          5 },
            { "L06_AutoConnectionMode",  6 },
            { "L07_AutoWait",            7 },
            { "L08_AutoInetError",       8 },
            { "L09_AutoSrvError",        9 },
            { "L10_ManualFields",        10 },
            { "L11_ManualError",         11 },
            { "L12_Exception",           12 },
            { "L13_Success",             13 },
        };

        /// <summary>
        /// Коллекция типов прокси
        /// </summary>
        internal static Dictionary<string, int> aEAProxyMode = new Dictionary<string, int>
        {
            { "None",          0 },
            { "UseHttp",       11 },
            { "UseHttpBaseAuth", 12 },
            { "UseSocks5", 21 },
            { "UseSocks5BaseAuth", 22 },
        };

        /// <summary>
        /// Коллекция типов активации
        /// </summary>
        internal static Dictionary<string, int> aEAActivationType = new Dictionary<string, int>
        {
            { "None",   0 },
            { "Auto",       1 },
            { "Manual", 2 },
        };

        /// <summary>
        /// Коллекция типов регистрации
        /// </summary>
        internal static Dictionary<string, int> aEARegType = new Dictionary<string, int>
        {
            { "None",   0 },
            { "Dongle",       1 },
            { "Computer", 2 },
        };
    }
}
