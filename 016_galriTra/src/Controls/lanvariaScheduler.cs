using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// The scheduler's timeline: the days from TimeStart across HourScale hours, weekends
	/// shaded, the present marked, and the visible tasks of TaskList as bars on the rows
	/// CScheduleTaskCollection.Relocate gave them, coloured by state (done, canceled, expired,
	/// coming, present). A click on a bar raises TaskClick with the task's index; the date
	/// slider (DateInterval) moves the timeline.
	/// </summary>
	public class lanvariaScheduler : UserControl
	{
		public delegate void TaskClickHandler(int index);

		/// <summary>Days of the week as bits, Sunday the lowest (1 &lt;&lt; (int)DayOfWeek).</summary>
		[Flags]
		public enum DayOfWeekFlag
		{
			None = 0,
			Sunday = 1,
			Monday = 2,
			Tuesday = 4,
			Wednesday = 8,
			Thursday = 16,
			Friday = 32,
			Saturday = 64,
		}

		private const int HeaderHeight = 24;
		private const int RowHeight = 22;
		private CScheduleTaskCollection m_TaskList = new CScheduleTaskCollection();
		private DateTime m_TimeStart = DateTime.Today;
		private float m_HourScale = 24 * 7;
		private int m_UpdateCount;
		private lanvariaDateInterval m_DateInterval;

		public event TaskClickHandler TaskClick;

		public lanvariaScheduler()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			BackColor = Color.White;
		}

		public Color BorderColor { get; set; } = Color.Gray;
		public Color ColorCurrent { get; set; } = Color.FromArgb(255, 255, 230);
		public Color ColorTaskDone { get; set; } = Color.FromArgb(170, 200, 125);
		public Color ColorTaskCanceled { get; set; } = Color.Silver;
		public Color ColorTaskExpired { get; set; } = Color.FromArgb(230, 120, 110);
		public Color ColorTaskComing { get; set; } = Color.FromArgb(130, 190, 220);
		public Color ColorTaskPresent { get; set; } = Color.FromArgb(240, 200, 90);
		public DayOfWeekFlag WeekendDay { get; set; } = DayOfWeekFlag.Saturday | DayOfWeekFlag.Sunday;

		public CScheduleTaskCollection TaskList
		{
			get { return m_TaskList; }
			set { m_TaskList = value ?? new CScheduleTaskCollection(); m_TaskList.Relocate(); Redraw(); }
		}

		/// <summary>The left edge of the timeline.</summary>
		public DateTime TimeStart
		{
			get { return m_TimeStart; }
			set { m_TimeStart = value; Redraw(); }
		}

		/// <summary>The right edge of the timeline (TimeStart plus HourScale hours).</summary>
		public DateTime TimeStop
		{
			get { return m_TimeStart.AddHours(m_HourScale); }
			set { if (value > m_TimeStart) HourScale = (float)(value - m_TimeStart).TotalHours; }
		}

		/// <summary>The hours the width of the timeline shows.</summary>
		public float HourScale
		{
			get { return m_HourScale; }
			set { m_HourScale = Math.Max(1, value); Redraw(); }
		}

		/// <summary>The date slider under the timeline; moving it moves TimeStart by its hours from now.</summary>
		public lanvariaDateInterval DateInterval
		{
			get { return m_DateInterval; }
			set
			{
				m_DateInterval = value;
				if (value != null)
					value.Changed += delegate { MoveTo(DateTime.Now.AddHours(value.ToHour())); };
			}
		}

		public void BeginUpdate()
		{
			m_UpdateCount++;
		}

		public void EndUpdate()
		{
			if (m_UpdateCount > 0) m_UpdateCount--;
			Redraw();
		}

		/// <summary>Centres the timeline on the time.</summary>
		public void MoveTo(DateTime time)
		{
			TimeStart = time.AddHours(-m_HourScale / 2);
		}

		private void Redraw()
		{
			if (m_UpdateCount == 0) Invalidate();
		}

		private float XOf(DateTime t)
		{
			return (float)((t - m_TimeStart).TotalHours / m_HourScale * (Width - 2)) + 1;
		}

		private RectangleF BarOf(CScheduleTask t)
		{
			float x1 = XOf(t.Start), x2 = XOf(t.Stop);
			return new RectangleF(x1, HeaderHeight + 2 + t.Line * RowHeight, Math.Max(3, x2 - x1), RowHeight - 4);
		}

		/// <summary>The state colour of a task.</summary>
		public Color ColorOf(CScheduleTask t)
		{
			if (t.Done) return ColorTaskDone;
			if (t.Canceled) return ColorTaskCanceled;
			if (t.Stop < DateTime.Now) return ColorTaskExpired;
			if (t.Start > DateTime.Now) return ColorTaskComing;
			return ColorTaskPresent;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			using (Pen border = new Pen(BorderColor))
			using (Brush weekend = new SolidBrush(Color.FromArgb(245, 245, 245)))
			using (Brush text = new SolidBrush(ForeColor))
			{
				for (DateTime d = m_TimeStart.Date; d < TimeStop; d = d.AddDays(1))
				{
					float x = XOf(d), x2 = XOf(d.AddDays(1));
					if ((WeekendDay & (DayOfWeekFlag)(1 << (int)d.DayOfWeek)) != 0)
						g.FillRectangle(weekend, x, HeaderHeight, x2 - x, Height - HeaderHeight);
					g.DrawLine(border, x, 0, x, Height);
					g.DrawString(d.ToString("ddd dd.MM"), Font, text, x + 3, 5);
				}
				float now = XOf(DateTime.Now);
				using (Pen cur = new Pen(ColorCurrent, 3)) g.DrawLine(cur, now, HeaderHeight, now, Height);
				g.DrawLine(border, 0, HeaderHeight, Width, HeaderHeight);
				foreach (CScheduleTask t in m_TaskList)
				{
					if (!t.Visible || t.Stop < m_TimeStart || t.Start > TimeStop) continue;
					RectangleF r = BarOf(t);
					using (Brush b = new SolidBrush(ColorOf(t))) g.FillRectangle(b, r);
					g.DrawRectangle(border, r.X, r.Y, r.Width, r.Height);
					g.DrawString(t.Title, Font, text, r, new StringFormat() { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap });
				}
				g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
			}
		}

		/// <summary>The index in TaskList of the visible task drawn at the point, or -1.</summary>
		public int TaskAt(Point p)
		{
			for (int i = m_TaskList.Count - 1; i >= 0; i--)
				if (m_TaskList[i].Visible && BarOf(m_TaskList[i]).Contains(p)) return i;
			return -1;
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			int i = TaskAt(e.Location);
			if (i >= 0 && TaskClick != null) TaskClick(i);
		}
	}
}
