/*
 * Holds the data and helpers for drawing links between numbered positions in the monitoring view,
 * and for turning line enums into display text. CPreparedLink derives its endpoints, lowest index
 * and span from whatever array is assigned to Indexes. Its CompareTo orders links so that those
 * with HasInside come first, then shorter spans, then lower starting indexes. CLineType and
 * CLineStateExt are static-only translators that pass each enum value to Lang.Get as a
 * localization key plus a default text. Link only holds two indexes and a level.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Office.Monitoring.Sub
{
    // липкая связь.
    public class Link
    {
        public int N1;
        public int N2;
        public int Level;

        public Link(int n1, int n2, int L)
        {
            N1 = n1;
            N2 = n2;
            Level = L;
        }
    }

    /// <summary>
    /// Implements the non-generic IComparable, so arrays and lists of these sort without a custom
    /// comparer.
    /// </summary>
    public class CPreparedLink : IComparable
    {
        private int[] m_Indexes;

        /// <summary>
        /// All three stay -1 until Indexes receives an array of two or more entries, and they
        /// return to -1 when a shorter array is assigned.
        /// </summary>
        public int N1 = -1;
        public int N2 = -1;
        public int Minimal = -1;

        public System.Drawing.Color ColorL;

        public static int TopRow;
        public static int BottomRow;

        public int[] Indexes
        {
            get
            {
                return m_Indexes;
            }
            // Every assignment recomputes N1, N2, Minimal and Distance from the new array. The
            // value must not be null, since its Length is read.
            set
            {
                m_Indexes = value;
                if (value.Length < 2)
                {
                    this.N1 = -1;
                    this.N2 = -1;
                    this.Minimal = -1;
                    Distance = 0;
                }
                else
                {
                    // Two entries keep their given order in N1 and N2, and Distance is their
                    // absolute difference: {7, 3} gives N1 = 7, N2 = 3, Minimal = 3, Distance = 4.
                    if (value.Length == 2)
                    {
                        this.N1 = value[0];
                        this.N2 = value[1];
                        Minimal = (N1 < N2) ? N1 : N2;
                        Distance = this.N2 - this.N1;
                        if (Distance < 0)
                            Distance = -Distance;
                    }
                    else
                    {
                        // Three or more entries are reduced to their extremes, so here N1 is the
                        // smaller end: {5, 2, 9} gives N1 = Minimal = 2, N2 = 9, Distance = 7. The
                        // starting bounds expect entries between -100000 and 100000.
                        int min = 100000;
                        int max = -100000;

                        for (int i = 0; i < value.Length; ++i)
                        {
                            if (value[i] > max)
                                max = value[i];
                            if (value[i] < min)
                                min = value[i];
                        }

                        this.N1 = min;
                        this.N2 = max;
                        this.Minimal = min;
                        this.Distance = this.N2 - this.N1;
                    }
                }
            }
        }

        public bool Dashed;

        //дистанция, на которую протянута стрелка. Чем выше дистанция, тем ниже должен быть Z-level стрелки.
        public int Distance;

        /// <summary>
        /// Objects of any other type compare as equal. Among links with the same HasInside, the
        /// shorter Distance sorts first, and equal distances fall back to the lower Minimal: spans
        /// of 4 and 7 put the 4 first, and two spans of 4 starting at 2 and 5 put the one at 2
        /// first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is CPreparedLink)
            {
                // A link without HasInside reports itself as greater than any link that has it.
                CPreparedLink link = obj as CPreparedLink;
                if (HasInside != link.HasInside)
                    return HasInside ? -1 : 1;
                int ret = Distance.CompareTo(link.Distance);
                if (ret != 0)
                    return ret;

                return this.Minimal.CompareTo(link.Minimal);
            }

            return 0;
        }

        //есть ли входящие в группу
        public bool HasInside;
    }

    class CLineType
    {
        private CLineType()
        {

        }

        /// <summary>
        /// E1 and D30 share one label. A value with no case returns an empty string rather than a
        /// key or the enum name.
        /// </summary>
        public static string ToString(ELineType lineType)
        {
            switch (lineType)
            {
                case ELineType.E1:
                case ELineType.D30:
                    return Lang.Get("cli.enums.ltmon.e1", "e1");
                case ELineType.FXO:
                    return Lang.Get("cli.enums.ltmon.fxo", "fxo");
                case ELineType.FXS:
                    return Lang.Get("cli.enums.ltmon.fxs", "fxs");
                // GSM is shown with the usb key, while GSM_GOIP carries the gsm key.
                case ELineType.GSM:
                    return Lang.Get("cli.enums.ltmon.usb", "usb");
                case ELineType.GSM_GOIP:
                    return Lang.Get("cli.enums.ltmon.gsm", "gsm");
                case ELineType.SIP_INTER_automatic:
                    return Lang.Get("cli.enums.ltmon.sipint", "sip-тел");
                case ELineType.SIP_INTER_manual:
                    return Lang.Get("cli.enums.ltmon.sipout", "sip(внеш.)");
                case ELineType.SIP_INTER_LANVARIA_COM:
                    return Lang.Get("cli.enums.ltmon.sipcom", "sip(COM-XML)");
                case ELineType.SIP_INTER_LANVARIA_inout:
                    return Lang.Get("cli.enums.ltmon.sipdyn", "sip(динамич.рег.)");
                case ELineType.SIP_OUTER_gate:
                    return Lang.Get("cli.enums.ltmon.sipgate", "sip(внутр.поток)");
                case ELineType.Virtual:
                    return Lang.Get("cli.enums.ltmon.virtual", "вирт.");
                case ELineType.SIP_INTER_exchange:
                    return Lang.Get("cli.enums.ltmon.exchange", "sip(межсерв.)");
                case ELineType.NotAvailable:
                    return Lang.Get("cli.enums.ltmon.notavailable", "na");
            }

            return "";
        }
    }

    class CLineStateExt
    {
        private CLineStateExt()
        {
        }

        /// <summary>
        /// Follows the same pattern as CLineType.ToString, building every key from the prefix in
        /// pre plus the sets.lstatefilter segment. Unlisted states return an empty string.
        /// </summary>
        public static string ToString(ELineStateExt lineState)
        {
            string pre = "cli.modules.admin.monitoring.";
            switch (lineState)
            {
                case ELineStateExt.Connected:
                    return Lang.Get(pre + "sets.lstatefilter.connected", "Закоммутированы");
                case ELineStateExt.Conference:
                    return Lang.Get(pre + "sets.lstatefilter.conference", "Конференция");
                // Key segments do not always follow the enum name: Off uses disconnected,
                // NotAvailable uses busy and Unknown uses off.
                case ELineStateExt.Off:
                    return Lang.Get(pre + "sets.lstatefilter.disconnected", "Не подключены");
                case ELineStateExt.HookUp:
                    return Lang.Get(pre + "sets.lstatefilter.hookup", "Трубка поднята");
                case ELineStateExt.IncomingCall:
                    return Lang.Get(pre + "sets.lstatefilter.incomingcall", "Входящий вызов");
                case ELineStateExt.IVR:
                    return Lang.Get(pre + "sets.lstatefilter.ivr", "Используется IVR");
                case ELineStateExt.NotAvailable:
                    return Lang.Get(pre + "sets.lstatefilter.busy", "Занято");
                case ELineStateExt.Queue:
                    return Lang.Get(pre + "sets.lstatefilter.queue", "Очередь");
                case ELineStateExt.Ready:
                    return Lang.Get(pre + "sets.lstatefilter.ready", "Готовы");
                case ELineStateExt.Task:
                    return Lang.Get(pre + "sets.lstatefilter.intask", "Используется задачей");
                case ELineStateExt.Unknown:
                    return Lang.Get(pre + "sets.lstatefilter.off", "Выключены");
                case ELineStateExt.WaitingFor:
                    return Lang.Get(pre + "sets.lstatefilter.waiting", "Ожидание");
                case ELineStateExt.FaxActivated:
                    return Lang.Get(pre + "sets.lstatefilter.faxing", "Работа факса");
                case ELineStateExt.FaxWaitingFor:
                    return Lang.Get(pre + "sets.lstatefilter.waitfax", "Ожидание факса");
            }

            return "";
        }
    }
}
