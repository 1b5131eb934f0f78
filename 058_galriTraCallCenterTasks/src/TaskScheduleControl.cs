/*
 * Wraps a minute-resolution timetable in a titled user control that acts as a settings item. Its
 * value is read and written as a CTimePeriods schedule, and only the disabled-back and border
 * colors are passed on to the timetable.
 */
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
    public partial class TaskScheduleControl : UserControl, ISettingItem
    {
        private EColorGroup m_ColorGroup = EColorGroup.Bright;

        private string m_LangPref = "cli.modules.cc.tasks.";

        public TaskScheduleControl()
        {
            InitializeComponent();
            this.SetLanguage();

            // These settings override the designer values, which enable Fill2In1 and the Blue
            // group, so the timetable uses a single fill and the Bright color group.
            Timetable.UseFill2 = false;
            Timetable.Fill2In1 = false;
            Timetable.UseColorGroup = true;
            Timetable.ColorGroup = m_ColorGroup;
        }

        public event MethodInvoker OnModified;

        private void SetLanguage()
        {
            lblTitle.Text = Lang.Get(m_LangPref + "label.timetable", "Расписание задачи:");
        }

        #region ISettingItem members

        public Color ColorLabelText
        {
            set {}
        }

        public Color ColorElementDisabledBack
        {
            set { Timetable.ColorDisabledBack = value; }
        }

        public object Value
        {
            get 
            {
                return Timetable.GetPeriods1();
            }
            // Any value that is not a CTimePeriods, null included, is ignored. A valid value is
            // loaded and then redrawn so the grid shows it at once.
            set 
            {
                if (value is CTimePeriods)
                {
                    Timetable.SetPeriods1((CTimePeriods)value);
                    Timetable.Redraw();
                }
            }
        }

        public Control MainControl
        {
            get { return Timetable; }
        }

        /// <summary>
        /// Like the other empty setters here, the color is accepted and discarded.
        /// </summary>
        public Color ColorBack
        {
            set {}
        }

        public bool Checked
        {
            get { return false; }
            set {}
        }

        public Color ColorElementBorder
        {
            set { Timetable.ColorMain = value; }
        }

        public Color ColorElementText
        {
            set {}
        }

        public Color ColorElementBack
        {
            set {}
        }

        #endregion
    }
}
