/*
 * Turns a start and stop time into a short duration label counted in working time rather than
 * clock time. Each day's length and the time elapsed within it come from the work-time settings.
 * Whole working days are counted apart from leftover seconds, and the result is formatted with
 * localised unit words.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Controls
{
    public class ClientSchedule
    {
        public ClientSchedule()
        {
        }

        /// <summary>
        /// A day whose figure at its last millisecond, 23:59:59.999, is zero adds nothing.
        /// Otherwise that figure is the day's working total, and a span covering it from zero up to
        /// the total counts as a whole day instead of as seconds.
        /// </summary>
        public static string TaskLen(DateTime TimeStart, DateTime TimeStop)
        {
            int seconds = 0;
            int days = 0;
            if (!(TimeStart < TimeStop))
            {
                return "";
            }
            if (TimeStart.Date == TimeStop.Date)
            {
                int startSeconds = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart);
                int stopSeconds = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop);
                int dayTotal = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop.AddDays(1.0).Date.AddMilliseconds(-1.0));
                if (dayTotal != 0)
                {
                    if (startSeconds != 0 || stopSeconds < dayTotal)
                    {
                        // For part of a single day the result is the difference of the two elapsed
                        // figures: 3600 at start and 10800 at stop give 7200 seconds.
                        seconds = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop) - lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart);
                    }
                    else
                    {
                        days++;
                    }
                }
            }
            else
            {
                // Only days strictly between the start and stop dates are counted here; the start
                // and stop days are handled below.
                for (DateTime date = TimeStart.AddDays(1.0).Date; date < TimeStop.Date; date = date.AddDays(1.0))
                {
                    int dayTotal = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(date.DayOfWeek, date.AddDays(1.0).Date.AddMilliseconds(-1.0));
                    if (dayTotal != 0)
                    {
                        days++;
                    }
                }
                int startSeconds = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart);
                int startDayTotal = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart.AddDays(1.0).Date.AddMilliseconds(-1.0));
                if (startDayTotal != 0)
                {
                    if (startSeconds == 0)
                    {
                        days++;
                    }
                    else
                    {
                        // The rest of the start day is its total minus what had elapsed by
                        // TimeStart.
                        seconds += startDayTotal - startSeconds;
                    }
                }
                int stopSeconds = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop);
                int stopDayTotal = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop.AddDays(1.0).Date.AddMilliseconds(-1.0));
                if (stopDayTotal != 0)
                {
                    if (stopSeconds == stopDayTotal)
                    {
                        days++;
                    }
                    else
                    {
                        seconds += stopSeconds;
                    }
                }
            }
            string daysText = lanvaria.Objects.Lang.Get("cli.controls.scheduler.days", "дн.");
            string hoursText = lanvaria.Objects.Lang.Get("cli.controls.scheduler.hours", "час.");
            string minutesText = lanvaria.Objects.Lang.Get("cli.controls.scheduler.minutes", "мин.");
            string secondsText = lanvaria.Objects.Lang.Get("cli.controls.scheduler.seconds", "сек.");
            string result;
            // When there are whole days, leftover seconds are shown only as whole hours and
            // minutes are dropped: 2 days plus 5400 seconds give "2 <days> 1 <hours> " with a
            // trailing space. Seconds are never folded into days, however many there are.
            if (days > 0)
            {
                if (seconds < 3600)
                {
                    result = days + " " + daysText + " ";
                }
                else
                {
                    result = days + " " + daysText + " " + seconds / 3600 + " " + hoursText + " ";
                }
            }
            else if (seconds < 60)
            {
                result = seconds + " " + secondsText;
            }
            else if (seconds < 3600)
            {
                // 125 seconds give "2 <minutes> 5 <seconds>", and 3725 seconds in the branch below
                // give "1 <hours> 2 <minutes>".
                result = seconds / 60 + " " + minutesText + " " + seconds % 60 + " " + secondsText;
            }
            else
            {
                result = seconds / 3600 + " " + hoursText + " " + seconds % 3600 / 60 + " " + minutesText;
            }
            return result;
        }
    }
}
