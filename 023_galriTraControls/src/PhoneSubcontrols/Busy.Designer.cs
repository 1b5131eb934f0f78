using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;

namespace galriTra.Controls.PhoneSubcontrols
{
    public class Busy : UserControl
    {
        private lanvariaButtonImage btnHookdown;
        private lanvariaButtonImage btnStop;
        private System.ComponentModel.Container components;

        string m_LangPref = "cli.modules.phone.busy.";

        string m_TxtOnline = "";
        string m_TxtBusy = "";

        int m_BtnLeftOffset = 48;

        public Busy()
        {
            InitializeComponent();

            this.SetStyle(
                ControlStyles.Opaque
              | ControlStyles.ResizeRedraw
              | ControlStyles.AllPaintingInWmPaint
              | ControlStyles.DoubleBuffer,
                    true);

            SetLanguage();

            btnHookdown.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
            btnHookdown.ResourceImage = "ICON_phone_hangup";

            btnStop.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
            btnStop.ResourceImage = "ICON_phone_stop";

            btnHookdown.BackColor = ClientColors.c_PhoneBtnCmd1;
            btnHookdown.BackColor2 = ClientColors.c_PhoneBtnCmd2;
            btnHookdown.BackColor3 = ClientColors.c_PhoneBtnCmd3;
            btnHookdown.BorderColor = ClientColors.c_PhoneBtnCmdBorder;
            btnHookdown.ForeColor = ClientColors.c_PhoneBtnCmdFore;

            btnStop.BackColor = ClientColors.c_PhoneBtnCmd1;
            btnStop.BackColor2 = ClientColors.c_PhoneBtnCmd2;
            btnStop.BackColor3 = ClientColors.c_PhoneBtnCmd3;
            btnStop.BorderColor = ClientColors.c_PhoneBtnCmdBorder;
            btnStop.ForeColor = ClientColors.c_PhoneBtnCmdFore;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnHookdown = new lanvariaButtonImage();
            this.btnStop = new lanvariaButtonImage();
            this.SuspendLayout();

            #region btnHookdown

            this.btnHookdown.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.btnHookdown.BackColor3 = System.Drawing.Color.FromArgb(230, 220, 200);
            this.btnHookdown.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.btnHookdown.ColorGroup = EColorGroup.Blue;
            this.btnHookdown.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnHookdown.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnHookdown.Image = null;
            this.btnHookdown.Location = new System.Drawing.Point(228, 36);
            this.btnHookdown.Name = "btnHookdown";
            this.btnHookdown.ResourceImage = "";
            this.btnHookdown.ResourceImageHeight = 0;
            this.btnHookdown.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
            this.btnHookdown.ResourceImageWidth = 0;
            this.btnHookdown.Size = new System.Drawing.Size(84, 24);
            this.btnHookdown.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnHookdown.TabIndex = 32;
            this.btnHookdown.Text = "#Завершить";
            this.btnHookdown.UseColorGroup = false;
            this.btnHookdown.Click += new System.EventHandler(this.btnHookdown_Click);

            #endregion

            #region btnStop

            this.btnStop.BackColor = System.Drawing.Color.FromArgb(250, 246, 231);
            this.btnStop.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
            this.btnStop.BackColor3 = System.Drawing.Color.FromArgb(230, 220, 200);
            this.btnStop.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.btnStop.ColorGroup = EColorGroup.Blue;
            this.btnStop.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnStop.Image = null;
            this.btnStop.Location = new System.Drawing.Point(136, 36);
            this.btnStop.Name = "btnStop";
            this.btnStop.ResourceImage = "";
            this.btnStop.ResourceImageHeight = 0;
            this.btnStop.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
            this.btnStop.ResourceImageWidth = 0;
            this.btnStop.Size = new System.Drawing.Size(84, 24);
            this.btnStop.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnStop.TabIndex = 32;
            this.btnStop.Text = "#Завершить";
            this.btnStop.UseColorGroup = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);

            #endregion

            #region self

            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnHookdown);
            this.Controls.Add(this.btnStop);
            this.Name = "Busy";
            this.Size = new System.Drawing.Size(320, 64);
            this.SizeChanged += new System.EventHandler(this.Waiting_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Waiting_Paint);

            #endregion

            this.ResumeLayout(false);
        }

        private void SetLanguage()
        {
            btnHookdown.Text = Lang.Get(m_LangPref + "btnhookdown", "Завершить");
            btnStop.Text = Lang.Get(m_LangPref + "btnflashback", "Завершить");

            m_TxtOnline = Lang.Get(m_LangPref + "headeronline", "На линии:");
            m_TxtBusy = Lang.Get(m_LangPref + "textbusy", "Занято");
        }

        public void SetColors(
            Color back,
            Color bcborder, Color bcfore,
            Color bcb1, Color bcb2, Color bcb3)
        {
            if (back != Color.Empty)
                this.BackColor = back;

            if (bcb1 != Color.Empty)
                btnHookdown.BackColor = btnStop.BackColor = bcb1;
            if (bcb2 != Color.Empty)
                btnHookdown.BackColor2 = btnStop.BackColor2 = bcb2;
            if (bcb3 != Color.Empty)
                btnHookdown.BackColor3 = btnStop.BackColor3 = bcb3;
            if (bcborder != Color.Empty)
                btnHookdown.BorderColor = btnStop.BorderColor = bcborder;

            if (bcfore != Color.Empty)
                btnHookdown.ForeColor = btnStop.ForeColor = bcfore;
        }

        bool m_IsHeadset;
        public bool IsHeadset
        {
            get { return m_IsHeadset; }
        }

        bool m_IsLocalDevice;
        public bool IsLocalDevice
        {
            get { return m_IsLocalDevice; }
        }

        bool m_IsHoldState = false;

        public void SetupProperties(bool isheadset, bool islocaldevice, bool isholdstate)
        {
            m_IsHeadset = isheadset;
            m_IsLocalDevice = islocaldevice;
            m_IsHoldState = isholdstate;

            if (Application.MessageLoop)
                this.UpdateView();
            else if (ClientStatic.GetParentCtrl(this).IsHandleCreated)
                ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvoker(UpdateView));
        }

        public int BtnLeftOffset
        {
            get { return m_BtnLeftOffset; }
            set { m_BtnLeftOffset = value; ResizeControls(); }
        }

        EVisualMode m_VisualMode = EVisualMode.Simple;

        public EVisualMode VisualMode
        {
            get { return m_VisualMode; }
            set { m_VisualMode = value; UpdateView(); }
        }

        public void UpdateView()
        {
            switch (m_VisualMode)
            {
                case EVisualMode.Simple:
                    btnHookdown.Visible = m_IsHeadset;
                    btnStop.Visible = false;
                    this.Height = 36;

                    break;

                case EVisualMode.Flashing:
                    btnHookdown.Visible = false;
                    btnStop.Visible = true;
                    this.Height = 36;
                    break;
            }
        }

        #region Events

        public event BusyButtonPressedInvoker OnButtonClicked;
        public enum EVisualMode { Simple = 1, Flashing = 2 }
        public enum ECmdButtons { Hookdown = 1, Stop = 2 }

        #endregion

        #region Отрисовка

        int m_MiddleX;

        private void Waiting_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                System.Drawing.Brush b1 = new SolidBrush(this.BackColor);
                e.Graphics.FillRectangle(b1, e.ClipRectangle);
                b1.Dispose();

                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                string txt, txt1;
                txt = m_TxtOnline;
                txt1 = m_TxtBusy;

                Rectangle rc;

                Font f;

                int cTop = PhoneVisualControl.TopMargin, cLeft = PhoneVisualControl.LeftMargin, cRight = PhoneVisualControl.RightMargin;

                int top = cTop, left = cLeft, width = m_MiddleX - 8;

                if (txt != "")
                {
                    int fs = PhoneVisualControl.SizeHeader;
                    f = CGraphic.GetFontInPixel(fs);
                    rc = new Rectangle(left, top, width, fs + 2);
                    e.Graphics.DrawString(txt, f, Brushes.Gray, rc, ClientStatic.SF_NearNear_dots);
                    top += fs + PhoneVisualControl.OffsetHeaderAbonent;
                    f.Dispose();
                }

                if (txt1 != "")
                {
                    int fs = PhoneVisualControl.SizeAbonent;
                    f = CGraphic.GetFontInPixel(fs);
                    rc = new Rectangle(left, top, width, fs + 2);
                    e.Graphics.DrawString(txt1, f, Brushes.Black, rc, ClientStatic.SF_NearNear_dots);

                    top += fs + 4;
                    f.Dispose();
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        #endregion

        #region Изменение размера

        private void Waiting_SizeChanged(object sender, EventArgs e)
        {
            this.ResizeControls();
        }

        int m_LowIndentsLevel;

        private void ResizeControls()
        {
            //Нормальные размеры
            int btnLeftOffset = PhoneVisualControl.OffsetBtnLeft, padding = 8, leftOffsetIndigital = 12;

            int right = PhoneVisualControl.RightMargin;
            m_LowIndentsLevel = 0;

            //Проверка на узкий размер, когда нужно "сровнять" границы
            if (this.Width < PhoneVisualControl.WidthToLowIndents2)
            {
                m_LowIndentsLevel = 2;
            }
            else if (this.Width < PhoneVisualControl.WidthToLowIndents1)
            {
                m_LowIndentsLevel = 1;
            }

            //Уменьшенные отступы, если слишком узко
            if (m_LowIndentsLevel > 0)
            {
                padding = 4;
                leftOffsetIndigital = 8;
            }

            //Еще один выравнивающий отступ, если очень узко
            if (m_LowIndentsLevel == 2)
            {
                btnLeftOffset = 8;
            }

            int addWidth = (this.Width - btnLeftOffset - right);

            int bw = addWidth - leftOffsetIndigital - padding * 2;
            int sWidthCmd = bw * PhoneVisualControl.BtnCmdSizeCoef / (PhoneVisualControl.BtnCmdSizeCoef + PhoneVisualControl.BtnDigitSizeCoef * 3);
            int sWidthDigt = (bw - sWidthCmd) / 3;
            sWidthCmd = bw - sWidthDigt * 3;

            m_MiddleX = this.Width - right - sWidthCmd;

            this.SuspendLayout();
            {
                btnHookdown.Width = btnStop.Width = sWidthCmd;

                btnHookdown.Left = btnStop.Left = this.Width - right - sWidthCmd;
                btnHookdown.Top = btnStop.Top = PhoneVisualControl.TopButtonMargin;
            }
            this.ResumeLayout();
        }
        #endregion

        #region Кнопки

        private void btnHookdown_Click(object sender, EventArgs e)
        {
            if (OnButtonClicked != null)
                OnButtonClicked(ECmdButtons.Hookdown);
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (OnButtonClicked != null)
                OnButtonClicked(ECmdButtons.Stop);
        }

        #endregion
    }

}
