/*
 * Units a number can be labelled with: time units, currencies as major and minor pairs, and
 * counted things, numbered 0 to 35 in declared order, so inserting a member shifts every later
 * value.
 */
namespace lanvaria.Objects
{
    public enum ENumberText
    {
        Hours,
        Minutes,
        Seconds,
        Days,
        Months,
        Years,
        Dollars,
        Cents,
        Eurs,
        EurCents,
        Roubles,
        Copecs,
        CurrencyNationalMaj,
        CurrencyNationalMin,
        CurrencyCustomMaj,
        CurrencyCustomMin,
        Elements,
        Operators,
        Tasks,
        Projects,
        Lists,
        Tables,
        Users,
        Numbers,
        Files,
        Trunk,
        Lines,
        Scripts,
        Rows,
        Columns,
        WorkDays,
        WorkDaysShort,
        DaysExtraShort,
        Operations,
        Routes,
        News,
    }
}
