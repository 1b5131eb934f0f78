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
        /// Returns the working-time length of [TimeStart, TimeStop] as text; an empty string when
        /// TimeStart is not strictly before TimeStop.
        /// </summary>
        public static string TaskLen(DateTime TimeStart, DateTime TimeStop)
        {
            int num = 0;
            int num2 = 0;
            if (!(TimeStart < TimeStop))
            {
                return "";
            }
            if (TimeStart.Date == TimeStop.Date)
            {
                int totalSecondsInDayTill = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart);
                int totalSecondsInDayTill2 = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop);
                // Working seconds up to the last millisecond of the day, i.e. the day's full
                // working total; zero means the day has no working time and adds nothing.
                int totalSecondsInDayTill3 = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop.AddDays(1.0).Date.AddMilliseconds(-1.0));
                if (totalSecondsInDayTill3 != 0)
                {
                    // A stop at or past the end of working time with a start before working hours
                    // covers the whole working day, so it counts as one day instead of seconds.
                    if (totalSecondsInDayTill != 0 || totalSecondsInDayTill2 < totalSecondsInDayTill3)
                    {
                        // Same-day partial span: working seconds up to stop minus those up to
                        // start, e.g. 30600 - 28800 = 1800 seconds.
                        num = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop) - lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart);
                    }
                    else
                    {
                        num2++;
                    }
                }
            }
            else
            {
                // Only the days strictly between the start date and the stop date are walked; each
                // one with any working time counts as a whole day.
                for (DateTime date = TimeStart.AddDays(1.0).Date; date < TimeStop.Date; date = date.AddDays(1.0))
                {
                    int totalSecondsInDayTill4 = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(date.DayOfWeek, date.AddDays(1.0).Date.AddMilliseconds(-1.0));
                    if (totalSecondsInDayTill4 != 0)
                    {
                        num2++;
                    }
                }
                int totalSecondsInDayTill5 = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart);
                int totalSecondsInDayTill6 = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStart.DayOfWeek, TimeStart.AddDays(1.0).Date.AddMilliseconds(-1.0));
                if (totalSecondsInDayTill6 != 0)
                {
                    // A start before working hours on a working day gives the whole first day.
                    if (totalSecondsInDayTill5 == 0)
                    {
                        num2++;
                    }
                    else
                    {
                        // Otherwise the first day adds what is left of its working time after the
                        // start.
                        num += totalSecondsInDayTill6 - totalSecondsInDayTill5;
                    }
                }
                int totalSecondsInDayTill7 = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop);
                int totalSecondsInDayTill8 = lanvaria.Service.ServiceSettings.o_WorkTime.GetTotalSecondsInDayTill(TimeStop.DayOfWeek, TimeStop.AddDays(1.0).Date.AddMilliseconds(-1.0));
                if (totalSecondsInDayTill8 != 0)
                {
                    // A stop at or past the end of working time gives the whole last day;
                    // otherwise the seconds worked before the stop are added.
                    if (totalSecondsInDayTill7 == totalSecondsInDayTill8)
                    {
                        num2++;
                    }
                    else
                    {
                        num += totalSecondsInDayTill7;
                    }
                }
            }
            string text = lanvaria.Objects.Lang.Get("cli.controls.scheduler.days", "дн.");
            string text2 = lanvaria.Objects.Lang.Get("cli.controls.scheduler.hours", "час.");
            string text3 = lanvaria.Objects.Lang.Get("cli.controls.scheduler.minutes", "мин.");
            string text4 = lanvaria.Objects.Lang.Get("cli.controls.scheduler.seconds", "сек.");
            string result;
            // Once any whole day is counted, seconds are shown only as whole hours, and below one
            // hour just the days are shown; e.g. 2 days and 5400 s give "2 days 1 hours".
            if (num2 > 0)
            {
                if (num < 3600)
                {
                    result = num2 + " " + text + " ";
                }
                else
                {
                    result = num2 + " " + text + " " + num / 3600 + " " + text2 + " ";
                }
            }
            else if (num < 60)
            {
                result = num + " " + text4;
            }
            else if (num < 3600)
            {
                result = num / 60 + " " + text3 + " " + num % 60 + " " + text4;
            }
            else
            {
                // Hours and remaining minutes; leftover seconds are dropped, e.g. 3725 gives 1
                // hour 2 minutes.
                result = num / 3600 + " " + text2 + " " + num % 3600 / 60 + " " + text3;
            }
            return result;
        }
    }
}
