/*
 * Dialog for creating a task: the user picks one of four task types with custom radio boxes and
 * enters a name, and the caller reads SelectedType and SelectedName. The radio boxes are made
 * mutually exclusive by hand in rBox_CheckedChanged, and every change to the selection or the name
 * goes through UpdateOkVisible, so OK is enabled only once both are filled in. The constructor
 * localizes the labels, recolors the controls to the given color group, hides the text-receiving
 * option and closes up the gap it leaves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Tasks
{
    public partial class TaskCreationForm : PropertyForm
    {
        public TaskCreationForm( EColorGroup cg)
        {
            InitializeComponent();

            // m_LangPref comes from a field initializer, which runs before this constructor body,
            // so the prefix is already set here.
            SetLanguage();

            m_ColorGroup = cg;
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            rCallOut.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rCallOut.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            rCallIn.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rCallIn.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            rSmsOut.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rSmsOut.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            rSmsIn.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rSmsIn.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            NameEdit.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            BtnOk.UseColorGroup = true;
            BtnOk.ColorGroup = m_ColorGroup;
            BtnCancel.UseColorGroup = true;
            BtnCancel.ColorGroup = m_ColorGroup;

            // OK starts disabled because no name is entered and no type is chosen yet;
            // UpdateOkVisible enables it later.
            BtnOk.Enabled = false;

            Tab.Caption = Lang.Get(m_LangPref + "header", "Создание");

            UpdateSizesLow();

            // Hiding rSmsIn frees 2 * 14 = 28 pixels, so the minimum size, the form height and the
            // name row below it all shift up by that amount.
            MinimumSize = new Size(MinimumSize.Width, MinimumSize.Height - 2 * 14);

            rSmsIn.Visible = false;
            Height -= 2 * 14;
            NameEdit.Top = NameEdit.Top - 2 * 14;

            lblName.Top = lblName.Top - 2 * 14;
            lblName.Left = lblType.Left;
        }

        private void SetLanguage()
        {
            lblType.Text = Lang.Get(m_LangPref + "tasktype", "Тип задачи:");
            rCallOut.Text = Lang.Get(m_LangPref + "voiceout", "Исходящее голосовое оповещение");
            rCallIn.Text = Lang.Get(m_LangPref + "voicein", "Прием звонков");
            rSmsOut.Text = Lang.Get(m_LangPref + "textout", "Рассылка текстовых сообщений");
            rSmsIn.Text = Lang.Get(m_LangPref + "textin", "Прием текстовых сообщений");
            lblName.Text = Lang.Get(m_LangPref + "taskname", "Наименование задачи:");
        }

        #region private members

        protected EColorGroup m_ColorGroup;

        /// <summary>
        /// Prefix for every Lang.Get key on this form, for example
        /// "cli.modules.cc.tasks.createform.taskname".
        /// </summary>
        private string m_LangPref = "cli.modules.cc.tasks.createform.";

        /// <summary>
        /// Set while rBox_CheckedChanged rewrites the Checked flags, so the CheckedChanged events
        /// those writes raise return at once instead of recursing.
        /// </summary>
        private bool m_donttouch = false;

        #endregion

        #region public properties

        public string SelectedName
        {
            get { return NameEdit.Text; }
            set { NameEdit.Text = value; }
        }

        /// <summary>
        /// The getter returns the first checked type in a fixed order and falls back to CallOut
        /// when nothing is checked. The setter checks the matching box, and its event handler
        /// clears the others; a value outside the four cases changes nothing.
        /// </summary>
        public int SelectedType
        {
            get 
            {
                if (rCallOut.Checked) 
                    return (int)ETaskType.CallOut;

                if (rCallIn.Checked) 
                    return (int)ETaskType.CallIn;

                if (rSmsOut.Checked) 
                    return (int)ETaskType.SmsOut;

                if (rSmsIn.Checked) 
                    return (int)ETaskType.SmsIn;

                return (int)ETaskType.CallOut;
            }
            set
            {
                switch ((ETaskType)value)
                {
                    case ETaskType.CallOut: rCallOut.Checked = true; break;
                    case ETaskType.CallIn: rCallIn.Checked = true; break;
                    case ETaskType.SmsOut: rSmsOut.Checked = true; break;
                    case ETaskType.SmsIn: rSmsIn.Checked = true; break;
                }
            }
        }


        #endregion

        #region private events

        /// <summary>
        /// Shared by all four radio boxes: it clears them all and then checks the sender, so
        /// exactly one stays checked. An event raised by unchecking a box also ends with that box
        /// checked again.
        /// </summary>
        private void rBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_donttouch)
                return;

            lanvariaRadioBox radio = sender as lanvariaRadioBox;

            m_donttouch = true;
            rCallOut.Checked = false;
            rCallIn.Checked = false;
            rSmsOut.Checked = false;
            rSmsIn.Checked = false;

            radio.Checked = true;
            m_donttouch = false;

            UpdateOkVisible();
        }

        private void NameEdit_EditValueChanged(object sender, EventArgs e)
        {
            UpdateOkVisible();
        }

        /// <summary>
        /// OK is enabled only when the name is non-empty and at least one type is checked;
        /// otherwise it is disabled.
        /// </summary>
        private void UpdateOkVisible()
        {
            if (NameEdit.Text.Length > 0)
            {
                if (rCallOut.Checked || rCallIn.Checked || rSmsOut.Checked || rSmsIn.Checked)
                {
                    BtnOk.Enabled = true;
                    return;
                }
            }

            BtnOk.Enabled = false;
        }

        #endregion

        private void FormPanelMain_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
