using System;

namespace galriTra.Controls
{
    /// <summary>Событие выбора периода</summary>
    public delegate void SelectedPeriod_handler(object sender, DateTime datestart, DateTime datestop);

    /// <summary>Событие закрытия календаря просто выбор даты</summary>
    public delegate void SelectedFirstDate_handler(object sender, DateTime date);

    /// <summary>
    /// Gives the start and end of the chosen range without a sender.
    /// </summary>
    public delegate void Selected_handler(DateTime DateStart, DateTime DateStop);
}
