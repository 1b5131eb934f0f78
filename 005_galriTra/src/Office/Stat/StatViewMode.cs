/*
 * Wraps one statistics view mode so it can be shown as an item in a user interface list. The
 * constructor or the ViewMode property sets the single stored value, and ToString turns it into
 * display text through the Lang lookup. Nothing else is stored, so the text always follows the
 * current mode.
 */
namespace galriTra.Office.Stat
{
    /// <summary>
    /// Класс-обертка для оболчки элемента интерфейса режима сводного отчета
    /// </summary>
    public class StatViewMode
    {
        /// <summary>
        /// The only state of the wrapper; ToString reads it on every call, so no text is cached.
        /// </summary>
        private lanvaria.Objects.EStatisticsViewMode m_Mode;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mode">Тип отчета</param>
        public StatViewMode(lanvaria.Objects.EStatisticsViewMode mode)
        {
            m_Mode = mode;
        }
        /// <summary>
        /// Тип отчета
        /// </summary>
        public lanvaria.Objects.EStatisticsViewMode ViewMode
        {
            get { return m_Mode; }
            // After reassignment, the next ToString call returns the label of the new mode.
            set {  m_Mode = value; }
        }
        /// <summary>
        /// Вернуть текст ассоциированный с данным элементом
        /// </summary>
        public override string ToString()
        {
            // Each listed mode maps to its own key under the dmode prefix, which is passed to
            // Lang.Get together with a Russian default text.
            switch (m_Mode)
            {
                case lanvaria.Objects.EStatisticsViewMode.ByDay:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.bydays", "По дням");
                case lanvaria.Objects.EStatisticsViewMode.ByHour:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.byhours", "По часам");
                case lanvaria.Objects.EStatisticsViewMode.ByWeekDay:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.byweekdays", "По дням недели");
                case lanvaria.Objects.EStatisticsViewMode.ByNumber:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.bynumbers", "По номерам");
                case lanvaria.Objects.EStatisticsViewMode.ByOperator:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.byoperators", "По операторам");
                case lanvaria.Objects.EStatisticsViewMode.ByLine:
                    return lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.bylines", "По линиям");
                default:
                    // Any enum value without a case here falls back to object.ToString, which
                    // yields the full type name of this class rather than a label.
                    return base.ToString();
            }
        }

    }
}
