/*
 * Shows a panel saying the phone is unavailable: a header, a warning icon and a gray line of text
 * explaining why. Setting Reason picks the localized explanation and starts a blink timer. On each
 * timer tick the countdown drops and the control repaints, and the paint handler hides the icon on
 * odd counts. Header text is loaded once in the constructor through the language lookup, using the
 * key prefix stored in the field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls.PhoneSubcontrols
{
    public class NoPhone : UserControl
    {
        /// <summary>
        /// Values 1 to 5 each map to one explanation text in the Reason setter; Undefined has no
        /// case there.
        /// </summary>
        public enum EReasons
        {
            Undefined = 0,
            NotConnected = 1,
            LineOff = 2,
            LineDisconnect = 3,
            LineAbsent = 4,
            LineUndefined = 5,
        }

        private System.ComponentModel.Container components;

        /// <summary>
        /// Prefix joined with each text key, such as "header" or "txtlineoff", before the language
        /// lookup.
        /// </summary>
        string m_LangPref = "cli.modules.phone.nophone.";

        string m_TxtNoPhone = "";

        EReasons m_Reason;
        /// <summary>
        /// Blink countdown: the icon is drawn when the value is even, so 0 leaves it showing
        /// steadily.
        /// </summary>
        int m_BlinkTimeCount;

        string m_ReasonText = "";
        Timer m_BlinkTimer;


        public NoPhone()
        {
            InitializeComponent();
            // Opaque and AllPaintingInWmPaint stop the background from being erased, so
            // NoPhone_Paint must fill the area itself before drawing.
            SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);



            SetLanguage();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.Name = "NoPhone";
            this.Size = new System.Drawing.Size(232, 136);
            this.SizeChanged += new System.EventHandler(this.NoPhone_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.NoPhone_Paint);
            this.ResumeLayout(false);

        }

        private void SetLanguage()
        {
            m_TxtNoPhone = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Телефон недоступен");
        }


        public void SetColors(Color back)
        {
            // Color.Empty means "no change" and keeps the current background.
            if (back != Color.Empty)
            {
                BackColor = back;
            }
        }

        public EReasons Reason
        {
            get
            {
                return m_Reason;
            }
            set
            {
                m_Reason = value;

                // Undefined matches no case, so the previous explanation text stays in place.
                switch (m_Reason)
                {
                    case EReasons.NotConnected:
                        m_ReasonText = lanvaria.Objects.Lang.Get(m_LangPref + "txtunitnotconnected", "Локальное устройство не обнаружено.");
                        break;
                    case EReasons.LineOff:
                        m_ReasonText = lanvaria.Objects.Lang.Get(m_LangPref + "txtlineoff", "Линия переведена в состояние «Нет на месте».");
                        break;
                    case EReasons.LineDisconnect:
                        m_ReasonText = lanvaria.Objects.Lang.Get(m_LangPref + "txtlinedisconnected", "Канал не подключен или не зарегистрирован.");
                        break;
                    case EReasons.LineAbsent:
                        m_ReasonText = lanvaria.Objects.Lang.Get(m_LangPref + "txtlineabsent", "Рабочее место не оснащено телефоном в карте сети.");
                        break;
                    case EReasons.LineUndefined:
                        m_ReasonText = lanvaria.Objects.Lang.Get(m_LangPref + "txtlineundefined", "Линия в неопределенном состоянии. Положите трубку.");
                        break;

                }

                // From 8, the icon is hidden at counts 7, 5, 3 and 1 and shown at 6, 4, 2 and 0.
                // That gives four flashes over about four seconds at 500 ms per tick. Setting
                // Reason again restarts the countdown but reuses the running timer.
                m_BlinkTimeCount = 8;
                if (m_BlinkTimer == null)
                {
                    m_BlinkTimer = new Timer();
                    m_BlinkTimer.Tick += new System.EventHandler(m_BlinkTimer_Tick);
                    m_BlinkTimer.Interval = 500;
                    m_BlinkTimer.Start();
                }

                Refresh();
            }
        }

        public void SecondTick()
        {
            
        }

        void m_BlinkTimer_Tick(object sender, System.EventArgs e)
        {

            m_BlinkTimeCount--;
            // A hidden control stops blinking at once, and the count is forced to 0 so the icon is
            // drawn steadily when it is shown again.
            if (m_BlinkTimeCount == 0 || !Visible )
            {
                m_BlinkTimeCount = 0;

                ((Timer)sender).Stop();
                ((Timer)sender).Dispose();
                // Clearing the field lets the next Reason change create a new timer.
                m_BlinkTimer = null;
            }

            Refresh();
        }

        private void NoPhone_Paint(object sender, PaintEventArgs e)
        {

            try
            {
                Brush backbr = new SolidBrush(BackColor);
                // Only the clip rectangle is filled, because the control is opaque and nothing
                // else clears it.
                e.Graphics.FillRectangle(backbr, e.ClipRectangle);
                backbr.Dispose();
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                string txt = m_TxtNoPhone;

                int x = 8;
                int rightMargin = PhoneVisualControl.RightMargin;
                int y = 12;
                
                int width = Width - x - rightMargin;


                Image img = lanvaria.Objects.XmlResource.GetImageByName("ICON_phone_nophone");

                int imgW = 0, imgH = 0;
                lock (img)
                {
                    imgH = img.Height;
                    imgW = img.Width;
                }

                // An image of width 1 or less is treated as absent: no icon is drawn and the text
                // starts at x = 8.
                if (imgW > 1)
                {
                    if (m_BlinkTimeCount % 2 == 0)
                    {
                        Rectangle r = new Rectangle(x, y, imgW, imgH);
                        CGraphic.DrawResourceImage(e.Graphics, img, r);
                    }

                    // The icon's 2-pixel gap is kept even while the icon is blinked off, so the
                    // text does not jump.
                    x += imgW + 2;
                    width -= imgW + 2;
                }

                


                    if (txt != "")
                    {
                        int txX = x;
                        int fontSize = 12;

                        Font f = CGraphic.GetFontInPixel(fontSize);

                        int txH2 = Math.Max(imgH, fontSize + 2);
                        // Centers the header on the icon. With imgH 10, txH2 is 14 and the text
                        // box starts at y = 12 - 2 = 10; with imgH 24 it starts at 12.
                        int txYImg = y - (txH2 - imgH) / 2;

                        Rectangle rImg = new Rectangle(txX, txYImg, width, txH2);
                        e.Graphics.DrawString(txt, f, Brushes.Black, rImg, ClientStatic.SF_NearCenter_dots);

                        // Moves y below the header, plus 4 pixels, so the explanation starts under
                        // the taller of the icon and the text.
                        y += Math.Max(imgH, txH2) + 4;
                        f.Dispose();
                    }


                    if (m_ReasonText != "")
                    {
                        int th = 10;

                        Font f = CGraphic.GetFontInPixel(th);
                        // The explanation gets all the remaining height down to a 4-pixel bottom
                        // margin.
                        Rectangle r = new Rectangle(x, y, width, Height - y - 4);

                        e.Graphics.DrawString(m_ReasonText, f, Brushes.Gray, r, ClientStatic.SF_NearNear);

                        f.Dispose();
                    }
            }
            catch (Exception xx)
            {
                // Drawing errors are logged and not rethrown, so a failed paint leaves a partly
                // drawn panel.
                ClientStatic.Log(xx);
            }
        }

        private void NoPhone_SizeChanged(object sender, EventArgs e)
        {
            ResizeButtons();
        }

        private void ResizeButtons()
        {
            this.Refresh();
        }


    }
}
