/*
 * Maps a line type value to a short localized label for the monitoring view, using fixed
 * "cli.enums.ltmon." keys with a fallback text for each. A value with no case returns an empty
 * string.
 */
namespace galriTra.Office.Monitoring.Sub
{
    /// <summary>
    /// Возвращает текстовое представление типа линии
    /// </summary>
    class CLineType
    {
        /// <summary>
        /// The private constructor prevents instances, so only the static method is used.
        /// </summary>
        private CLineType() { }

        /// <summary>
        /// This is a static method with its own parameter, so it does not override object.ToString.
        /// </summary>
        public static string ToString(lanvaria.Objects.ELineType lineType)
        {
            switch (lineType)
            {
                // LE1 and LE1FractU fall through to the same key, so both show the same "e1"
                // label.
                case lanvaria.Objects.ELineType.LE1:
                case lanvaria.Objects.ELineType.LE1FractU:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.e1", "e1");
                case lanvaria.Objects.ELineType.LFXO:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.fxo", "fxo");
                case lanvaria.Objects.ELineType.LFXS:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.fxs", "fxs");
                case lanvaria.Objects.ELineType.LUSB:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.usb", "usb");
                case lanvaria.Objects.ELineType.LGSM:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.gsm", "gsm");
                case lanvaria.Objects.ELineType.LSIPInt:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.sipint", "sip-тел");
                case lanvaria.Objects.ELineType.LSIPOut:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.sipout", "sip(внеш.)");
                case lanvaria.Objects.ELineType.LSIPCOM:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.sipcom", "sip(COM-XML)");
                case lanvaria.Objects.ELineType.LSIPDynamic:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.sipdyn", "sip(динамич.рег.)");
                case lanvaria.Objects.ELineType.LSIPGate:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.sipgate", "sip(внутр.поток)");
                case lanvaria.Objects.ELineType.LVIRT:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.virtual", "вирт.");
                case lanvaria.Objects.ELineType.LSIPExchange:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.exchange", "sip(межсерв.)");
                // LOTHER uses the "notavailable" key with "na" text, unlike the other cases, whose
                // key matches the type name.
                case lanvaria.Objects.ELineType.LOTHER:
                    return lanvaria.Objects.Lang.Get("cli.enums.ltmon.notavailable", "na");
            }

            // Types without a case, such as a value cast from an unknown integer, give an empty
            // string.
            return "";
        }
    }
}
