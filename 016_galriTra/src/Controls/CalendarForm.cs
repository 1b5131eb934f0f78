/*
 * A borderless, topmost popup form that hosts a calendar control, a column of six quick-range
 * links, a title and two view-switch icons, and reports what the user picks through events. The
 * calendar control's callbacks store StartDate and StopDate, hide the form and then raise
 * OnPeriodSelected or OnDateSelected. Each link computes a date range from today and passes it to
 * OnSelected when clicked or to OnHover while the pointer rests on it. Callers position the form
 * with ShowAt, and it hides itself on deactivation only while ComboBoxLeave is true. Clicking an
 * icon raises OnViewChanged, and a caller then sets CalendarView to swap the icon images.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;

namespace galriTra.Controls
{
   public class CalendarForm : lanvariaForm
   {
      private IContainer components;
      private lanvariaLabel lblInterval1;
      private lanvariaLabel lblInterval2;
      private lanvariaLabel lblInterval3;
      private lanvariaLabel lblInterval6;
      private lanvariaLabel lblInterval5;
      private lanvariaLabel lblInterval4;
      /// <summary>
      /// Read in CalendarForm_Deactivate: when true, losing activation reactivates the owner and
      /// hides the form, and when false the form stays open. It is set from outside through
      /// ComboBoxLeave.
      /// </summary>
      private volatile bool m_ComboBoxMouseLeave;
      /// <summary>
      /// Both fonts copy lblTitle's family, size and unit. They are swapped onto the interval
      /// labels so hovering drops the underline and leaving or clicking restores it.
      /// </summary>
      private Font FontRegular;
      private Font FontUnderline;
      private lanvariaLabel lblTitle;
      private lanvariaLabel lanvariaLabel1;
      private PictureBox pictureBox1;
      private PictureBox box1;
      private PictureBox box2;
      /// <summary>
      /// Cloned copies of the resource images, assigned to box1 and box2 by the CalendarView
      /// setter.
      /// </summary>
      private Bitmap calendarActive1;
      private Bitmap calendarInactive1;
      private Bitmap calendarActive2;
      private Bitmap calendarInactive2;
      private lanvariaCalendarCtrl lanvariaCalendarCtrl1;
      public lanvariaCalendarCtrl lanvariaCalendar { get { return lanvariaCalendarCtrl1; } }
      public bool ComboBoxLeave
      {
         get { return m_ComboBoxMouseLeave; }
         set { m_ComboBoxMouseLeave = value; }
      }

      /// <summary>
      /// InitializeComponent must run first, because SetLanguage and the font copies read the
      /// labels it creates. All six links share the same three handlers, which tell the labels
      /// apart by reference.
      /// </summary>
      public CalendarForm()
      {
         InitializeComponent();

         SetLanguage();

         calendarActive1 = XmlResource.GetImageByName("ICON_calendar_circle_bright").Clone() as Bitmap;
         calendarInactive1 = XmlResource.GetImageByName("ICON_calendar_circle_light").Clone() as Bitmap;

         calendarActive2 = XmlResource.GetImageByName("ICON_calendar_grid_bright").Clone() as Bitmap;
         calendarInactive2 = XmlResource.GetImageByName("ICON_calendar_grid_light").Clone() as Bitmap;

         FontRegular = new Font(lblTitle.Font.FontFamily, lblTitle.Font.Size, FontStyle.Regular, lblTitle.Font.Unit);
         FontUnderline = new Font(lblTitle.Font.FontFamily, lblTitle.Font.Size, FontStyle.Underline, lblTitle.Font.Unit);

         // Double-buffered user painting, so the OnPaint override draws the white panel and border
         // without flicker.
         SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

         lblInterval1.Click += IntervalClick;
         lblInterval2.Click += IntervalClick;
         lblInterval3.Click += IntervalClick;
         lblInterval4.Click += IntervalClick;
         lblInterval5.Click += IntervalClick;
         lblInterval6.Click += IntervalClick;

         lblInterval1.MouseHover += IntervalHover;
         lblInterval2.MouseHover += IntervalHover;
         lblInterval3.MouseHover += IntervalHover;
         lblInterval4.MouseHover += IntervalHover;
         lblInterval5.MouseHover += IntervalHover;
         lblInterval6.MouseHover += IntervalHover;

         lblInterval1.MouseLeave += IntervalLeave;
         lblInterval2.MouseLeave += IntervalLeave;
         lblInterval3.MouseLeave += IntervalLeave;
         lblInterval4.MouseLeave += IntervalLeave;
         lblInterval5.MouseLeave += IntervalLeave;
         lblInterval6.MouseLeave += IntervalLeave;

         box1.Click += BoxClick;
         box2.Click += BoxClick;
      }

      protected override void Dispose(bool disposing)
      {
         if ( disposing && components != null )
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// The calendar control starts hidden, and the "#"-prefixed link texts are replaced by
      /// SetLanguage. pictureBox1 is added last, so it lies behind box1 and box2 as a white strip
      /// beneath both icons.
      /// </summary>
      private void InitializeComponent()
      {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(CalendarForm));
         lanvariaCalendarCtrl1 = new lanvariaCalendarCtrl();
         lblInterval1 = new lanvariaLabel();
         lblInterval2 = new lanvariaLabel();
         lblInterval3 = new lanvariaLabel();
         lblInterval6 = new lanvariaLabel();
         lblInterval5 = new lanvariaLabel();
         lblInterval4 = new lanvariaLabel();
         lblTitle = new lanvariaLabel();
         box1 = new PictureBox();
         box2 = new PictureBox();
         lanvariaLabel1 = new lanvariaLabel();
         pictureBox1 = new PictureBox();
         ((ISupportInitialize)(box1)).BeginInit();
         ((ISupportInitialize)(box2)).BeginInit();
         ((ISupportInitialize)(pictureBox1)).BeginInit();
         SuspendLayout();
         // 
         // lanvariaCalendarCtrl1
         // 
         lanvariaCalendarCtrl1.BackColor = System.Drawing.Color.White;
         lanvariaCalendarCtrl1.ColorBorder = System.Drawing.Color.Black;
         lanvariaCalendarCtrl1.ColorDefault = System.Drawing.Color.FromArgb(((int)(((byte)(115)))), ((int)(((byte)(155)))), ((int)(((byte)(77)))));
         lanvariaCalendarCtrl1.ColorNowMonthArc = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(214)))), ((int)(((byte)(184)))));
         lanvariaCalendarCtrl1.ColorSelectedSector = System.Drawing.Color.FromArgb(((int)(((byte)(227)))), ((int)(((byte)(233)))), ((int)(((byte)(219)))));
         lanvariaCalendarCtrl1.ColorTodayArc = System.Drawing.Color.FromArgb(((int)(((byte)(213)))), ((int)(((byte)(67)))), ((int)(((byte)(67)))));
         lanvariaCalendarCtrl1.DateStart = new System.DateTime(0L);
         lanvariaCalendarCtrl1.DateStop = new System.DateTime(9999, 12, 31, 23, 59, 59, 999);
         lanvariaCalendarCtrl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
         lanvariaCalendarCtrl1.HoverSectorsTransparency = 30;
         lanvariaCalendarCtrl1.JanuaryDegree = 0;
         lanvariaCalendarCtrl1.Location = new System.Drawing.Point(232, 86);
         lanvariaCalendarCtrl1.Name = "lanvariaCalendarCtrl1";
         lanvariaCalendarCtrl1.Size = new System.Drawing.Size(272, 307);
         lanvariaCalendarCtrl1.SizingMonthIdentityAngleChange = 120F;
         lanvariaCalendarCtrl1.SizingMonthMaxTimes = 1;
         lanvariaCalendarCtrl1.StatusBarHeight = 24;
         lanvariaCalendarCtrl1.TabIndex = 0;
         lanvariaCalendarCtrl1.Type = ECalendarType.ctPeriod;
         lanvariaCalendarCtrl1.UseSelfView = false;
         lanvariaCalendarCtrl1.Visible = false;
         lanvariaCalendarCtrl1.YearEnable = true;
         lanvariaCalendarCtrl1.OnSelectedFirstDate += lanvariaCalendarCtrl1_OnSelectedFirstDate;
         lanvariaCalendarCtrl1.OnSelectedPeriod += lanvariaCalendarCtrl1_OnSelectedPeriod;
         lanvariaCalendarCtrl1.OnCloseCrossClicked += lanvariaCalendarCtrl1_OnCloseCrossClicked;
         // 
         // lblInterval1
         // 
         lblInterval1.AutoSize = true;
         lblInterval1.Cursor = System.Windows.Forms.Cursors.Hand;
         lblInterval1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
         lblInterval1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
         lblInterval1.Location = new System.Drawing.Point(8, 34);
         lblInterval1.Name = "lblInterval1";
         lblInterval1.Size = new System.Drawing.Size(51, 13);
         lblInterval1.TabIndex = 1;
         lblInterval1.Text = "#сегодня";
         // 
         // lblInterval2
         // 
         lblInterval2.AutoSize = true;
         lblInterval2.Cursor = System.Windows.Forms.Cursors.Hand;
         lblInterval2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
         lblInterval2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
         lblInterval2.Location = new System.Drawing.Point(8, 52);
         lblInterval2.Name = "lblInterval2";
         lblInterval2.Size = new System.Drawing.Size(67, 13);
         lblInterval2.TabIndex = 2;
         lblInterval2.Text = "#эта неделя";
         // 
         // lblInterval3
         // 
         lblInterval3.AutoSize = true;
         lblInterval3.Cursor = System.Windows.Forms.Cursors.Hand;
         lblInterval3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
         lblInterval3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
         lblInterval3.Location = new System.Drawing.Point(8, 69);
         lblInterval3.Name = "lblInterval3";
         lblInterval3.Size = new System.Drawing.Size(66, 13);
         lblInterval3.TabIndex = 3;
         lblInterval3.Text = "#этот месяц";
         // 
         // lblInterval6
         // 
         lblInterval6.AutoSize = true;
         lblInterval6.Cursor = System.Windows.Forms.Cursors.Hand;
         lblInterval6.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
         lblInterval6.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(80)))), ((int)(((byte)(200)))));
         lblInterval6.Location = new System.Drawing.Point(8, 129);
         lblInterval6.Name = "lblInterval6";
         lblInterval6.Size = new System.Drawing.Size(90, 13);
         lblInterval6.TabIndex = 6;
         lblInterval6.Text = "#прошлый месяц";
         // 
         // lblInterval5
         // 
         lblInterval5.AutoSize = true;
         lblInterval5.Cursor = System.Windows.Forms.Cursors.Hand;
         lblInterval5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
         lblInterval5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(80)))), ((int)(((byte)(200)))));
         lblInterval5.Location = new System.Drawing.Point(8, 112);
         lblInterval5.Name = "lblInterval5";
         lblInterval5.Size = new System.Drawing.Size(94, 13);
         lblInterval5.TabIndex = 5;
         lblInterval5.Text = "#прошлая неделя";
         // 
         // lblInterval4
         // 
         lblInterval4.AutoSize = true;
         lblInterval4.Cursor = System.Windows.Forms.Cursors.Hand;
         lblInterval4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
         lblInterval4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(80)))), ((int)(((byte)(200)))));
         lblInterval4.Location = new System.Drawing.Point(8, 95);
         lblInterval4.Name = "lblInterval4";
         lblInterval4.Size = new System.Drawing.Size(41, 13);
         lblInterval4.TabIndex = 4;
         lblInterval4.Text = "#вчера";
         // 
         // lblTitle
         // 
         lblTitle.AutoSize = true;
         lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
         lblTitle.Location = new System.Drawing.Point(8, 9);
         lblTitle.Name = "lblTitle";
         lblTitle.Size = new System.Drawing.Size(25, 13);
         lblTitle.TabIndex = 7;
         lblTitle.Text = "Title";
         // 
         // box1
         // 
         box1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
         box1.BackColor = System.Drawing.Color.White;
         box1.Cursor = System.Windows.Forms.Cursors.Hand;
         box1.Image = ((Image)(resources.GetObject("box1.Image")));
         box1.Location = new System.Drawing.Point(376, 9);
         box1.Name = "box1";
         box1.Size = new System.Drawing.Size(12, 13);
         box1.TabIndex = 8;
         box1.TabStop = false;
         // 
         // box2
         // 
         box2.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
         box2.BackColor = System.Drawing.Color.White;
         box2.Cursor = System.Windows.Forms.Cursors.Hand;
         box2.Image = ((Image)(resources.GetObject("box2.Image")));
         box2.Location = new System.Drawing.Point(356, 9);
         box2.Name = "box2";
         box2.Size = new System.Drawing.Size(12, 13);
         box2.TabIndex = 9;
         box2.TabStop = false;
         // 
         // lanvariaLabel1
         // 
         lanvariaLabel1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
         lanvariaLabel1.BackColor = System.Drawing.Color.White;
         lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
         lanvariaLabel1.Location = new System.Drawing.Point(296, 9);
         lanvariaLabel1.Name = "lanvariaLabel1";
         lanvariaLabel1.Size = new System.Drawing.Size(48, 16);
         lanvariaLabel1.TabIndex = 10;
         lanvariaLabel1.Text = "#Вид";
         lanvariaLabel1.TextAlign = System.Drawing.ContentAlignment.TopRight;
         // 
         // pictureBox1
         // 
         pictureBox1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
         pictureBox1.BackColor = System.Drawing.Color.White;
         pictureBox1.Location = new System.Drawing.Point(352, 9);
         pictureBox1.Name = "pictureBox1";
         pictureBox1.Size = new System.Drawing.Size(36, 13);
         pictureBox1.TabIndex = 11;
         pictureBox1.TabStop = false;
         // 
         // CalendarForm
         // 
         BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(250)))), ((int)(((byte)(240)))));
         ClientSize = new Size(400, 400);
         Controls.Add(lanvariaLabel1);
         Controls.Add(box2);
         Controls.Add(box1);
         Controls.Add(lblTitle);
         Controls.Add(lblInterval6);
         Controls.Add(lblInterval5);
         Controls.Add(lblInterval4);
         Controls.Add(lblInterval3);
         Controls.Add(lblInterval2);
         Controls.Add(lblInterval1);
         Controls.Add(lanvariaCalendarCtrl1);
         Controls.Add(pictureBox1);
         FormBorderStyle = FormBorderStyle.None;
         Name = "CalendarForm";
         ShowInTaskbar = false;
         StartPosition = FormStartPosition.Manual;
         Text = "CalendarForm";
         TopMost = true;
         Activated += CalendarForm_Activated;
         Deactivate += CalendarForm_Deactivate;
         ((ISupportInitialize)(box1)).EndInit();
         ((ISupportInitialize)(box2)).EndInit();
         ((ISupportInitialize)(pictureBox1)).EndInit();
         ResumeLayout(false);
         PerformLayout();
      }

      private string m_LangPref = "cli.controls.calendar.";
      /// <summary>
      /// Each label's text is looked up by m_LangPref plus a key, with the Russian text passed as
      /// the second argument.
      /// </summary>
      private void SetLanguage()
      {
         lblInterval1.Text = Lang.Get(m_LangPref + "datelink.today", "сегодня");
         lblInterval2.Text = Lang.Get(m_LangPref + "datelink.thisweek", "эта неделя");
         lblInterval3.Text = Lang.Get(m_LangPref + "datelink.thismonth", "этот месяц");
         lblInterval4.Text = Lang.Get(m_LangPref + "datelink.yesterday", "вчера");
         lblInterval5.Text = Lang.Get(m_LangPref + "datelink.lastweek", "прошлая неделя");
         lblInterval6.Text = Lang.Get(m_LangPref + "datelink.lastmonth", "прошлый месяц");
         lanvariaLabel1.Text = Lang.Get(m_LangPref + "controltype", "Вид");
      }

      /// <summary>
      /// Only hides the form, so no event is raised and StartDate and StopDate keep their earlier
      /// values.
      /// </summary>
      private void lanvariaCalendarCtrl1_OnCloseCrossClicked(object sender)
      {
         this.Hide();
      }

      /// <summary>
      /// Both dates are stored before hiding and raising the event, so handlers can read StartDate
      /// and StopDate. The sender passed on is the calendar control, not this form.
      /// </summary>
      private void lanvariaCalendarCtrl1_OnSelectedPeriod(object sender, DateTime datestart, DateTime datestop)
      {
         m_StartDate = datestart;
         m_StopDate = datestop;
         Hide();
         if (OnPeriodSelected != null)
            OnPeriodSelected(sender, EventArgs.Empty);
      }

      /// <summary>
      /// Only StartDate changes here. The form hides only if OnDateSelected has a subscriber, and
      /// otherwise it stays open with StopDate unchanged.
      /// </summary>
      private void lanvariaCalendarCtrl1_OnSelectedFirstDate(object sender, DateTime date)
      {
         m_StartDate = date;
         if (OnDateSelected != null)
         {
            Hide();
            OnDateSelected(sender, EventArgs.Empty);
         }
      }

      public event EventHandler OnPeriodSelected = null;
      public event EventHandler OnDateSelected = null;
      public DateTime StartDate
      {
         get { return m_StartDate; }
      }

      public DateTime StopDate
      {
         get { return m_StopDate; }
      }

      /// <summary>
      /// Both dates start at midnight of the day the form is constructed.
      /// </summary>
      DateTime m_StartDate = DateTime.Today;
      DateTime m_StopDate = DateTime.Today;
      /// <summary>
      /// The setter is not run in the constructor, so the icons keep their designer images until a
      /// caller sets CalendarView.
      /// </summary>
      private int m_CalendarView = 2;

      private void CalendarForm_Deactivate(object sender, EventArgs e)
      {
         if (m_ComboBoxMouseLeave)
         {
            if (Owner != null)
               Owner.Activate();
            this.Hide();
         }
      }

      private void CalendarForm_Activated(object sender, EventArgs e)
      {
      }


      /// <summary>
      /// Aligns the form's right edge with right and clamps it to the working area of the screen
      /// that contains (right, top). If the form would run past the bottom, it flips above the
      /// anchor: with top 700, height 20, form Height 400 and area bottom 1040, 700+400 exceeds
      /// 1040, so newtop = 700-400-20 = 280, which puts the form's bottom at the anchor's top, 680.
      /// </summary>
      public void ShowAt(int right, int top, int height)
      {
         int left = right - Width;
         Rectangle r = Screen.GetWorkingArea(new System.Drawing.Point(right, top));
         int newtop = top;
         if (left < r.Left)
            left = r.Left;
         else
            if (left + Width > r.Right)
               left = r.Right - Width;

         if (newtop < r.Top)
            newtop = r.Top;
         else
            if (newtop + Height > r.Bottom)
               newtop = top - this.Height - height;

         this.Left = left;
         this.Top = newtop;
         base.Show();
      }

      /// <summary>
      /// The anchor point is the bottom-right corner of the control's client area in screen
      /// coordinates. TopMost is off while the form is shown and is set back afterwards.
      /// </summary>
      public void ShowAt(Control control)
      {
         Point newloc;
         Rectangle r = control.ClientRectangle;
         newloc = new Point(r.Width, control.ClientRectangle.Height);
         newloc = control.PointToScreen(newloc);
         TopMost = false;
         ShowAt(newloc.X, newloc.Y, control.Height);
         TopMost = true;
      }

      /// <summary>
      /// The calendar control is repainted on every visibility change, both show and hide.
      /// </summary>
      protected override void OnVisibleChanged(EventArgs e)
      {
         base.OnVisibleChanged(e);
         lanvariaCalendar.Repaint();
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         // With the links shown, the left 101-pixel strip is not filled, so the pale background
         // painted before OnPaint stays visible behind them.
         if (LabelsVisible)
            e.Graphics.FillRectangle(Brushes.White, 101, 0, this.Width - 101, this.Height);
         else
            e.Graphics.FillRectangle(Brushes.White, 0, 0, this.Width, this.Height);
         // Width-1 and Height-1 are used because DrawRectangle includes both edges, so this keeps
         // the one-pixel gray border inside the client area.
         e.Graphics.DrawRectangle(Pens.Gray, 0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
         base.OnPaint(e);
      }

      /// <summary>
      /// The getter reads only lblTitle, while the setter shows or hides the title and all six
      /// links together.
      /// </summary>
      public bool LabelsVisible
      {
         get { return lblTitle.Visible; }
         set { lblTitle.Visible = lblInterval1.Visible = lblInterval2.Visible = lblInterval3.Visible = lblInterval4.Visible = lblInterval5.Visible = lblInterval6.Visible = value; }
      }

      public event Selected_handler OnSelected = null;

      public event Selected_handler OnHover = null;

      /// <summary>
      /// The week starts on Monday: (DayOfWeek+6)%7 gives 6 days back for Sunday (0) and 2 for
      /// Wednesday (3). Every range is half-open, ending at the start of the next day, week or
      /// month. Going back from January 1, AddMonths(-1) gives December 1 of the prior year.
      /// </summary>
      private void IntervalClick(object sender, EventArgs e)
      {
         lanvariaLabel ctrl = sender as lanvariaLabel;
         ctrl.Font = FontUnderline;
         if (OnSelected != null)
         {
            DateTime today = DateTime.Now.Date;
            DateTime lastweek = today.AddDays(-(((int)today.DayOfWeek) + 6) % 7);
            DateTime thismonth = new DateTime(today.Year, today.Month, 1);
            DateTime yesterday = today.AddDays(-1);
            DateTime prevlastweek = lastweek.AddDays(-7);
            DateTime prevthismonth = thismonth.AddMonths(-1);
            if (ctrl == lblInterval1) // сегодня
               OnSelected(today, today.AddDays(1));
            else if (ctrl == lblInterval2) // Эта неделя
               OnSelected(lastweek, lastweek.AddDays(7));
            else if (ctrl == lblInterval3) // Этот месяц
               OnSelected(thismonth, thismonth.AddMonths(1));
            else if (ctrl == lblInterval4) // Вчера
               OnSelected(yesterday, yesterday.AddDays(1));
            else if (ctrl == lblInterval5) // прошлая неделя
               OnSelected(prevlastweek, prevlastweek.AddDays(7));
            else if (ctrl == lblInterval6) //прошлый месяц
               OnSelected(prevthismonth, prevthismonth.AddMonths(1));
         }
      }

      /// <summary>
      /// Computes the same ranges as IntervalClick, but passes them to OnHover and drops the
      /// underline while the pointer rests on a link.
      /// </summary>
      private void IntervalHover(object sender, EventArgs e)
      {
         lanvariaLabel ctrl = sender as lanvariaLabel;
         ctrl.Font = FontRegular;
         if (OnHover != null)
         {
            DateTime today = DateTime.Now.Date;
            DateTime lastweek = today.AddDays(-(((int)today.DayOfWeek) + 6) % 7);
            DateTime thismonth = new DateTime(today.Year, today.Month, 1);
            DateTime yesterday = today.AddDays(-1);
            DateTime prevlastweek = lastweek.AddDays(-7);
            DateTime prevthismonth = thismonth.AddMonths(-1);
            if (ctrl == lblInterval1) // сегодня
               OnHover(today, today.AddDays(1));
            else if (ctrl == lblInterval2) // Эта неделя
               OnHover(lastweek, lastweek.AddDays(7));
            else if (ctrl == lblInterval3) // Этот месяц
               OnHover(thismonth, thismonth.AddMonths(1));
            else if (ctrl == lblInterval4) // Вчера
               OnHover(yesterday, yesterday.AddDays(1));
            else if (ctrl == lblInterval5) // прошлая неделя
               OnHover(prevlastweek, prevlastweek.AddDays(7));
            else if (ctrl == lblInterval6) //прошлый месяц
               OnHover(prevthismonth, prevthismonth.AddMonths(1));
         }
      }

      /// <summary>
      /// A MinValue start and end tell hover listeners that no range is under the pointer.
      /// </summary>
      private void IntervalLeave(object sender, EventArgs e)
      {
         lanvariaLabel ctrl = sender as lanvariaLabel;
         ctrl.Font = FontUnderline;
         if (OnHover != null)
         {
            OnHover(DateTime.MinValue, DateTime.MinValue);
         }
      }

      /// <summary>
      /// Removes every delegate in each invocation list, which leaves OnSelected, OnHover and
      /// OnViewChanged null. OnPeriodSelected and OnDateSelected are left untouched.
      /// </summary>
      public void ClearHandlers()
      {
         Delegate[] dels;
         if (OnSelected != null)
         {
            dels = OnSelected.GetInvocationList();
            for (int i = dels.Length - 1; i >= 0; i--)
            {
               OnSelected -= (dels[i] as Selected_handler);
            }
         }

         if (OnHover != null)
         {
            dels = OnHover.GetInvocationList();
            for (int i = dels.Length - 1; i >= 0; i--)
            {
               OnHover -= (dels[i] as Selected_handler);
            }
         }

         if (OnViewChanged != null)
         {
            dels = OnViewChanged.GetInvocationList();
            for (int i = dels.Length - 1; i >= 0; i--)
            {
               OnViewChanged -= (dels[i] as ViewChangedHandler);
            }
         }
      }

      public delegate void ViewChangedHandler(int view);

      public event ViewChangedHandler OnViewChanged;

      /// <summary>
      /// Raises 1 for box1 and 2 for box2 but does not change CalendarView, so the icons swap only
      /// when a subscriber sets it.
      /// </summary>
      private void BoxClick(object sender, EventArgs e)
      {
         if (OnViewChanged == null)
            return;
         if (sender == box1)
         {
            OnViewChanged(1);
         }
         else if (sender == box2)
         {
            OnViewChanged(2);
         }
      }

      /// <summary>
      /// Any value is stored, but only 1 (circle) and 2 (grid) change the icons. Any other value
      /// leaves both images as they were.
      /// </summary>
      public int CalendarView
      {
         get
         {
            return m_CalendarView;
         }

         set
         {
            m_CalendarView = value;
            switch (m_CalendarView)
            {
               // Вид в виде круга
               case 1:
                  box1.Image = calendarActive1;
                  box2.Image = calendarInactive2;
                  break;
               // Вид в виде таблицы
               case 2:
                  box1.Image = calendarInactive1;
                  box2.Image = calendarActive2;
                  break;
            }
         }
      }

      /// <summary>
      /// Passes straight through to lblTitle's text.
      /// </summary>
      public string Title
      {
         get { return lblTitle.Text; }
         set { lblTitle.Text = value; }
      }
   }
}
