/*
 * Declares a calendar control contract with events for a first date, a period, a close-cross click
 * and a selection. It also holds colors, start and stop dates, a calendar type and layout members,
 * and has focus, show, hide, repaint, init and hover calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace galriTra.Controls
{
    public interface ICalendarControl
    {
        event SelectedFirstDate_handler OnSelectedFirstDate;
        event SelectedPeriod_handler OnSelectedPeriod;
        event CloseCrossClicked_handler OnCloseCrossClicked;
        /// <summary>
        /// Unlike the period event, this handler gets only the two dates, with no sender.
        /// </summary>
        event Selected_handler OnSelected;

        Color ColorDefault { get; set; }

        Color ColorNowMonthArc { get; set; }

        Color ColorSelectedSector { get; set; }

        /// <summary>
        /// Дата начала отсчета
        /// </summary>
        DateTime DateStart { get; set; }

        /// <summary>
        /// Дата конца отсчета
        /// </summary>
        DateTime DateStop { get; set; }

        /// <summary>
        /// Dock, Parent, Bounds, Focus, Show and Hide match public Control members, so a Control
        /// subclass can fill them with the members it inherits.
        /// </summary>
        DockStyle Dock { get; set; }

        Control Parent { get; set; }

        ECalendarType Type { get; set; }

        Rectangle Bounds { get; set; }


        /// <summary>
        /// Установить дату
        /// </summary>
        void SetSelectedDate(DateTime date);

        /// <summary>
        /// Прорисовать и Установить фокус на календарь
        /// </summary>
        bool Focus();

        void Show();
        void Hide();
        void Repaint();
        void InitValues();
        void Hover(DateTime DateLeft, DateTime DateRight);
    }
}
