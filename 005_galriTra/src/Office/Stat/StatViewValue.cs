/*
 * Wraps one statistics value kind, such as a duration, a call count or a load level, so it can be
 * shown as an item in a user interface list. The value is set through the constructor or the
 * ViewValue property. ToString converts it to display text through the Lang lookup each time it is
 * called, with no caching.
 */
namespace galriTra.Office.Stat
{
    /// <summary>
    /// Класс-обертка для оболчки элемента интерфейса отчета
    /// </summary>
    public class StatViewValue
    {
        /// <summary>
        /// Holds the current value kind; it is the only state and is read afresh on every ToString
        /// call.
        /// </summary>
        private lanvaria.Objects.EStatisticsViewValue m_Mode;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mode">Тип отчета</param>
        public StatViewValue(lanvaria.Objects.EStatisticsViewValue mode)
        {
            m_Mode = mode;
        }
        /// <summary>
        /// Тип отчета
        /// </summary>
        public lanvaria.Objects.EStatisticsViewValue ViewValue
        {
            get { return m_Mode; }
            // After reassignment, the next ToString call returns the label of the new kind.
            set { m_Mode = value; }
        }
        /// <summary>
        /// Вернуть текст ассоциированный с данным элементом
        /// </summary>
        public override string ToString()
        {
            // Ten kinds have cases, and each passes a key under the dvalue prefix and a Russian
            // default text to Lang.Get; the keys do not always repeat the enum name, for example
            // TransferCount uses flashedcallcount and TotalAmount uses totalcallcount.
            switch (m_Mode)
            {
                case lanvaria.Objects.EStatisticsViewValue.CommonDuration:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.commonlength", "Общая продолжительность");
                case lanvaria.Objects.EStatisticsViewValue.AvgDuration:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.averagelength", "Средняя продолжительность");
                case lanvaria.Objects.EStatisticsViewValue.LoadLevel:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.loadlevel", "Степень загрузки");
                case lanvaria.Objects.EStatisticsViewValue.TotalAmount:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.totalcallcount", "Общее число звонков");
                case lanvaria.Objects.EStatisticsViewValue.TransferCount:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.flashedcallcount", "Число переведенных вызовов");
                case lanvaria.Objects.EStatisticsViewValue.MissedAmount:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.missedcallcount", "Число пропущенных вызовов");
                case lanvaria.Objects.EStatisticsViewValue.HandledCount:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.handledcallcount", "Число обслуженных вызовов");
                case lanvaria.Objects.EStatisticsViewValue.LunchTime:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.lunchtime", "Время на перерывы");
                case lanvaria.Objects.EStatisticsViewValue.PostTime:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.posttime", "Время поствызывной обработки");
                case lanvaria.Objects.EStatisticsViewValue.SupervisorHelpCount:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.spvhelpcount", "Запрос помощи супервизора");
                default:
                    // Any value without a case gets object.ToString, which is the full type name
                    // of this class, instead of a label.
                    return base.ToString();
            }
        }

    }
}
