/*
 * Draws a header strip with a large caption and a row of clickable tab labels into an off-screen
 * bitmap shown by a picture box, and passes title-bar actions (close, maximize, minimize,
 * full-screen toggle) on to the parent form. Tab names live in m_Tabs and their text rectangles in
 * m_Rects at matching indices. AddTab, DeleteTab and ClearTabs keep the two lists in step and
 * update m_RightBound, while BuildTabsRect slides all tabs sideways when the width changes. All
 * drawing goes through the shared m_Gr/m_Bmp pair, so OnResize recreates both before DrawControl
 * paints again. Setting ActiveTabIndex first raises ValidateTabChanging, which can cancel the
 * change, then TabChange.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Collections.Specialized;

using lanvaria;
using lanvaria.Objects;
using System.Runtime.InteropServices;

using galriTra;



namespace galriTra.Controls
{
	/// <summary>
	/// Информация о табе.
	/// </summary>
	public class	CTabInfo
	{
		/// <summary>
		/// Хранит именно имя таба.
		/// </summary>
		public			string			Name = "";
		/// <summary>
		/// Хранит кооординаты прямоугольника вокруг имени.
		/// </summary>
		public			RectangleF		Rect;
		/// <summary>
		/// Используется в CTabPanel для обопзначения мигающих табов.
		/// </summary>
		public			bool			ToBlink;
		/// <summary>
		/// Используется в CTabPanel для обопзначения выделенных табов.
		/// </summary>
		public			bool			Highlighted;

		/// <summary>
		/// Создает экземпляр класса инфо
		/// </summary>
			public					CTabInfo() { }
		/// <summary>
		/// Создает заполненный экземпляер класса
		/// </summary>
		/// <param name="tabname">Имя таба</param>
		/// <param name="r">Координаты таба</param>
		public					CTabInfo(string tabname, RectangleF r) : this() { Name = tabname;	Rect = r; }
	}

	/// <summary>
	///  данные для рисования панели табов
	/// </summary>
	public class lanvariaTabPanel : System.Windows.Forms.UserControl
	{
		#region Opinionate constants

			/// <summary>
			/// Upper limit and starting value for the x offset of the first tab; also the value
			/// m_RightBound returns to when no tabs are left.
			/// </summary>
			private const	int				m_MaxOffset		= 170;
			/// <summary>
			/// Static, so it is shared by every panel; it picks which way the MMBox arrow points
			/// and which of MakeSmallToField or MakeLarge the next click calls.
			/// </summary>
			private static	bool			b_FullScreen	= true;
			/// <summary>
			/// Lower limit for the first tab's offset when BuildTabsRect moves the tabs left on a
			/// narrow panel.
			/// </summary>
			private const	int				m_MinOffset		= 20;

		#endregion Opinionate constants

		#region Controls
			private System.Windows.Forms.Panel	pnlContainer;
			/// <summary>
			/// Fills the panel and shows m_Bmp; its mouse events drive tab selection, and it drags
			/// the parent form unless pb_MouseDown turns CanDragForm off.
			/// </summary>
			private PictureBoxMovingForm pb;
			/// <summary>
			/// Required designer variable.
			/// </summary>
			private System.ComponentModel.Container components = null;
			/// <summary>
			/// Off-screen image that everything is drawn into; m_Gr draws on it, so the two are
			/// always disposed and recreated together.
			/// </summary>
			private Bitmap				m_Bmp;
			private Graphics			m_Gr;
			/// <summary>
			/// Caption text area, inset 15 px from each side; DrawCaption fills it with the
			/// background before drawing the text.
			/// </summary>
			private	RectangleF			m_StrRect;
			private	Font				m_CaptionFont;
			private	Font				m_TabActiveFont;
			private	Font				m_TabUnactiveFont;
			/// <summary>
			/// 12x12 box at the top left that toggles between the full-screen and small layouts of
			/// the parent form.
			/// </summary>
			private PictureBox			MMBox;
		#endregion Controls

		#region Private fields
			private string					m_Caption			= "#Заголовок";
			private StringCollection		m_Tabs				= new StringCollection();
			/// <summary>
			/// Reused buffer for the four corners of the active tab's shape in DrawTabs.
			/// </summary>
			private Point[]					m_points			= new Point[4];
			/// <summary>
			/// -1 means no tab is active; AddTab sets it to 0 when the first tab arrives.
			/// </summary>
			private int						m_ActiveTabIndex	= -1;
			private int						m_PreviousTabIndex	= -1;
			/// <summary>
			/// Stops ActiveTabIndex from running again while its own handlers run; a set made
			/// during that time is dropped.
			/// </summary>
			private volatile bool			m_IsTabChanging		= false;
			/// <summary>
			/// Text rectangles of the tabs, stored as boxed RectangleF values in the same order as
			/// m_Tabs.
			/// </summary>
			private	ArrayList				m_Rects				= new ArrayList();


			/// <summary>
			/// Current x position of the first tab, kept between m_MinOffset and m_MaxOffset by
			/// BuildTabsRect.
			/// </summary>
			private int			m_FirstTabOffset		= m_MaxOffset;  
			/// <summary>
			/// Padding on each side of a tab's text; a tab shape is its text width plus two of
			/// these.
			/// </summary>
			private int			m_BorderWidth			= 12;			
			/// <summary>
			/// Extra gap between the padded shapes of neighbouring tabs.
			/// </summary>
			private int			m_Zazor					= 25;			
			/// <summary>
			/// Right edge of the last tab's text plus two border widths; BuildTabsRect compares it
			/// with the picture box width.
			/// </summary>
			private int			m_RightBound			= m_MaxOffset;		
			/// <summary>
			/// dstx and dsty place the rightmost glyph in DrawCross, measured from the top-right
			/// corner, dist spaces the glyphs and w1 is their half-size; pb_WhereClicked also uses
			/// dsty and w1 to ignore clicks in that band.
			/// </summary>
			private int			dstx					= 12;		
			private int			dsty					= 12;	
			private int			dist					= 12;
			private int			w1						= 3;			
			private EventHandler				TabChangeEvent;
			private	CancelEventHandler			ValidateTabEvent;
			private lanvariaControlBox			ctrlBox = new lanvariaControlBox();
			/// <summary>
			/// Hit result saved on mouse-down: 0 for none, otherwise the tab index plus one;
			/// mouse-up acts only if the release hits the same value.
			/// </summary>
			private int							clickpos = 0;
			/// <summary>
			/// True while the pointer is over MMBox, which then paints a light highlight.
			/// </summary>
			private bool						m_OverMM = false;
		#endregion Private fields
		
		public lanvariaTabPanel()
		{
			// The control draws itself in one double-buffered pass instead of letting the system
			// erase the background first.
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint | 
				System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | 
				System.Windows.Forms.ControlStyles.DoubleBuffer, true);

			// m_Gr and the fonts must exist before DrawControl runs below; the first bitmap uses
			// the default client size and OnResize replaces it.
			CreateGraphicsObj();

			InitializeComponent();


			ctrlBox.OnButtonClick += new EventHandler(ctrlBox_OnButtonClick);
			UpdateCtrlBox();
			this.Font	= CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
			this.Dock = DockStyle.Top;
			// 84 px is the fixed header height; DrawCaption and OnResize set it back if anything
			// changes it.
			this.Height = 84; 
			pb.Image = m_Bmp;
			DrawControl();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			// Runs whether or not disposing is true, so the bitmap, graphics object and fonts are
			// released on both paths.
			DestroyGraphics();

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.pb = new PictureBoxMovingForm();
			this.MMBox = new System.Windows.Forms.PictureBox();
			this.pnlContainer.SuspendLayout();
			this.SuspendLayout();

			// 
			// pnlContainer
			// 
			this.pnlContainer.BackColor = System.Drawing.Color.Transparent;
			this.pnlContainer.Controls.Add(this.MMBox);
			this.pnlContainer.Controls.Add(this.pb);
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 0);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(520, 136);
			this.pnlContainer.TabIndex = 0;
			// 
			// pb
			// 
			this.pb.CanDragForm = true;
			this.pb.Location = new System.Drawing.Point(0, 0);
			this.pb.Size = new System.Drawing.Size(520, 136);
			this.pb.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pb.Name = "pb";
			this.pb.TabIndex = 0;
			this.pb.TabStop = false;
			this.pb.Click += new System.EventHandler(this.pb_Click);
			this.pb.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pb_MouseUp);
			this.pb.DoubleClick += new System.EventHandler(this.pb_DoubleClick);
			this.pb.MouseMove += new MouseEventHandler(this.pb_MouseMove);
			this.pb.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pb_MouseDown);
			// 
			// MMBox
			// 
			this.MMBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
			this.MMBox.Location = new System.Drawing.Point(8, 4);
			this.MMBox.Name = "MMBox";
			this.MMBox.Size = new System.Drawing.Size(12, 12);
			this.MMBox.TabIndex = 4;
			this.MMBox.TabStop = false;
			this.MMBox.Visible = true;
			this.MMBox.Click += new System.EventHandler(this.MMBox_Click);
			this.MMBox.Paint += new System.Windows.Forms.PaintEventHandler(this.MMBox_Paint);
			this.MMBox.MouseMove += new MouseEventHandler(this.MMBox_MouseMove);
			this.MMBox.MouseLeave += new EventHandler(this.MMBox_MouseLeave);

			// 
			// lanvariaTabPanel
			// 
			this.Controls.Add(this.pnlContainer);
			this.Name = "lanvariaTabPanel";
			this.Size = new System.Drawing.Size(520, 136);
			this.pnlContainer.ResumeLayout(false);

			this.ResumeLayout(false);

		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Свойство заголовка вкладки.
		/// </summary>
		public string Caption
		{
			get { return m_Caption; }
			set 
			{
				// An unchanged caption causes no redraw.
				if (m_Caption != value)
				{
					m_Caption = value;
					DrawControl();
					pb.Invalidate();
				}
			}
		}

		/// <summary>
		/// Свойство установления индекса выделенного таба.
		/// </summary>
		public int ActiveTabIndex
		{
			get 
			{
				return m_ActiveTabIndex;
			}

			set
			{
				// A set that arrives while an earlier set's handlers are still running is ignored,
				// not queued.
				if (m_IsTabChanging)
					return;

				try 
				{
					m_IsTabChanging = true;
					// All ValidateTabChanging handlers share one CancelEventArgs, so any one of
					// them setting Cancel stops the change.
					CancelEventArgs e = new CancelEventArgs();
					if (ValidateTabEvent!=null)
					{
						// The token from CursorSet is handed back to CursorClear in finally, even
						// if a handler throws.
						Guid guid = ClientStatic.CursorSet(Cursors.WaitCursor, this);
						try
						{
							ValidateTabEvent(this , e);
						}
						finally
						{
							ClientStatic.CursorClear(guid);
						}
					}

					// When cancelled, the index, the previous index and the drawing stay as they
					// were; the outer finally still clears the guard.
					if(e.Cancel)
						return;

					// PreviousTabIndex changes only when the index really changes; setting the
					// same value still redraws and raises TabChange. The value is not
					// range-checked, and DrawTabs highlights no tab for an index it never reaches.
					if (m_ActiveTabIndex != value)
						m_PreviousTabIndex = m_ActiveTabIndex;
					m_ActiveTabIndex = value;
					DrawTabs();
					pb.Invalidate();
					Guid g = ClientStatic.CursorSet(Cursors.WaitCursor, this);
					try
					{
						OnTabChange();
					}
					finally
					{
						ClientStatic.CursorClear(g);
					}
				}
				finally 
				{
					m_IsTabChanging = false;
				}
			}
		}

		/// <summary>
		/// Свойство, показывающее индекс предыдущего выделенного таба.
		/// </summary>
		public int PreviousTabIndex
		{
			get
			{
				return m_PreviousTabIndex;
			}
		}

		/// <summary>
		/// Свойство, показывающее число табов на панели.
		/// </summary>
		public int TabCount
		{
			get 
			{
				return m_Tabs.Count;
			}
		}

		#endregion  Public Properties


		
		/// <summary>
		/// Событие, сигнализирующее о регистрации изменения выделенного таба.
		/// </summary>
		public event EventHandler TabChange
		{
			add
			{
				TabChangeEvent = (EventHandler)Delegate.Combine(TabChangeEvent, value);
			}
			remove
			{
				TabChangeEvent = (EventHandler)Delegate.Remove(TabChangeEvent, value);
			}
		}
		/// <summary>
		/// Событие, позволяющее попытаться аннулировать изменение таба.
		/// </summary>
		public event CancelEventHandler ValidateTabChanging
		{
			add
			{
				ValidateTabEvent = (CancelEventHandler)Delegate.Combine(ValidateTabEvent,value);
			}
			remove
			{
				ValidateTabEvent = (CancelEventHandler)Delegate.Remove(ValidateTabEvent, value);
			}
		}

		/// <summary>
		/// Called only from the ActiveTabIndex setter, after the new active tab has been drawn.
		/// </summary>
		private void OnTabChange()
		{
			if (TabChangeEvent != null)
				TabChangeEvent(this, EventArgs.Empty);
		}

		#region Private Methods
		/// <summary>
		/// Функция, которая вычисляет местоположение табов на плоскости для их верного отображения.
		/// </summary>
		private void BuildTabsRect()
		{
			// delta is the current offset plus the free space right of the last tab. Example:
			// width 600, m_RightBound 400 and offset 170 give 370, clamped to 170; width 300 gives
			// 70, which moves every tab 100 px left.
			int delta = (pb.ClientSize.Width - m_RightBound) + m_FirstTabOffset;
			
			// Nothing is done when there are no tabs or when the offset already fits exactly.
			if (delta != m_FirstTabOffset && m_Rects.Count > 0)
			{
				// Offsets outside 20..170 are clamped; a delta of exactly 20 falls to the last
				// branch and also becomes 20.
				if (delta > m_MinOffset && delta < m_MaxOffset)
				{
					m_FirstTabOffset = delta;
				}
				else if (delta >= m_MaxOffset)
				{
					m_FirstTabOffset = m_MaxOffset;;
				}
				else
				{
					m_FirstTabOffset = m_MinOffset;
				}

				// Tabs are laid out again from left to right; each text starts 49 px (12+12+25)
				// past the previous text's right edge.
				int left = m_FirstTabOffset + m_BorderWidth;
				for (int i = 0; i < m_Rects.Count; i++)
				{
					RectangleF r = (RectangleF)m_Rects[i];
					r.X = left;
					m_Rects[i] = r;
					left = (int)(2*m_BorderWidth + m_Zazor + r.Right);
				}
				// Refreshed so the next call measures against the new layout.
				m_RightBound = (int)(((RectangleF)m_Rects[m_Rects.Count-1]).Right + 2*m_BorderWidth);
			}
		}

		/// <summary>
		/// Returns 0 for no hit, otherwise the 1-based index of the tab under a left click. It only
		/// hits when the parent form implements IStateMainForm, and clicks with y from 9 to 15
		/// (dsty±w1) are ignored.
		/// </summary>
		private int pb_WhereClicked(MouseEventArgs e)
		{
			int clickedIndex = 0;
			if (e.Button == MouseButtons.Left && this.ParentForm is IStateMainForm)
			{
				if (e.Y < dsty-w1 || e.Y > dsty+w1)
				{
					if (TabCount == 0)
					{
						clickedIndex = 0;
					}
					else
					{
						// Rectangles are tested in order and the first hit wins; only the text
						// rectangle is clickable, not the padded tab shape.
						for(int i=0; i<TabCount; i++)
						{
							if (((RectangleF)m_Rects[i]).Contains(e.X, e.Y))
							{
								clickedIndex = i+1;
								break;
							}
						}
					}
				}
			}
			return clickedIndex;
		}

		private void pb_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			clickpos = pb_WhereClicked(e);
			// A press on a tab must not start dragging the form, so dragging is turned off and the
			// tab is handled on mouse-up.
			if (clickpos != 0)
			{
				// перехватили какую либо кнопку
				pb.CanDragForm = false; // запрещаем перетаскивание панели формы
				return;
			}
			
			// The form counts as maximized when it fills the screen's working area. A
			// lanvariaResizableFormByFrame reports this itself instead.
			bool max = ParentForm.Width == Screen.GetWorkingArea(ParentForm.Bounds).Width 
				&& ParentForm.Height == Screen.GetWorkingArea(ParentForm.Bounds).Height;

			if (ParentForm is lanvariaResizableFormByFrame)
			{
				max = (ParentForm as lanvariaResizableFormByFrame).IsMaximized;				
			}				

			// A maximized form is never dragged by its header.
			pb.CanDragForm = !max;
		}

		private void pb_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only presses that started on a tab are acted on.
			if (clickpos == 0)
				return;
			int clickedIndex = pb_WhereClicked(e);
			// Pressing on one tab and releasing over another, or over no tab, cancels the click.
			if (clickedIndex != clickpos)
			{
				clickpos = 0;
				return;
			}
			
			if (clickpos==100)
			{
				ClientStatic.Log("User has clicked CROSS on TAB");

				String message = Lang.Get("cli.inside.quitconfirm", "Вы действительно хотите выйти?");
				if (lanvariaMB.ShowQuestion(message, StyleType.mbsYesNo) == DialogResult.Yes)
				{
					ClientStatic.Log("User has accepted exit");
					IStateMainForm form = this.ParentForm as IStateMainForm;
					form.CloseApp();
				}
			}
			else if (clickpos==101)
			{
				ClientStatic.Log("User has clicked MAX on TAB");

				IStateMainForm form = this.ParentForm as IStateMainForm;
				form.Maximize();
			}
			else if (clickpos==102)
			{
				ClientStatic.Log("User has clicked MAX on TAB");
			
				IStateMainForm form = this.ParentForm as IStateMainForm;
				form.Minimize();
			}
			else
				ActiveTabIndex = clickpos-1;
		}

		private void pb_Click(object sender, System.EventArgs e)
		{
		}

		private void pb_DoubleClick(object sender, System.EventArgs e)
		{
			// The double-click event carries no position, so the cursor's screen position is
			// converted and tested again; a double click outside any tab maximizes the form.
			Point p = Cursor.Position;
			p = PointToClient(p);
			MouseEventArgs mev = new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0);
			clickpos = pb_WhereClicked(mev);
			
			if (clickpos==0 && this.ParentForm is IStateMainForm)
			{
				ClientStatic.Log("User has clicked MAX on TAB");
			
				IStateMainForm form = this.ParentForm as IStateMainForm;
				form.Maximize();
			}
		}

		/// <summary>
		/// Creates the fonts and the first bitmap and graphics object; DestroyGraphics releases the
		/// same five objects.
		/// </summary>
		private void CreateGraphicsObj()
		{
			m_CaptionFont = CGraphic.GetFont(26.25f);
			m_StrRect = new RectangleF(15,20,this.ClientSize.Width-30, 40);
			m_TabActiveFont = CGraphic.GetFont(8);
			m_TabUnactiveFont = CGraphic.GetFont(8, FontStyle.Underline);

			this.m_Bmp = new Bitmap(ClientSize.Width, ClientSize.Height);
			this.m_Gr			= Graphics.FromImage(this.m_Bmp);
			this.m_Gr.TextRenderingHint = CGraphic.TextRenderingHint;
			this.m_Gr.SmoothingMode = SmoothingMode.AntiAlias;
		}

		private void DestroyGraphics()
		{
			if (m_Gr != null) m_Gr.Dispose();
			if (m_Bmp != null) m_Bmp.Dispose();
			if (m_CaptionFont != null) m_CaptionFont.Dispose();
			if (m_TabActiveFont != null) m_TabActiveFont.Dispose();
			if (m_TabUnactiveFont != null) m_TabUnactiveFont.Dispose();
		}

		/// <summary>
		/// Full redraw: clears the whole bitmap, with a 2 px margin past each edge, to pb's back
		/// colour, then draws the caption and the tabs.
		/// </summary>
		private void DrawControl()
		{
			SolidBrush	br			= new SolidBrush(pb.BackColor);
			this.m_Gr.FillRectangle(br, -2,-2, m_Bmp.Width+4, m_Bmp.Height+4);
			br.Dispose();

			DrawCaption();
			DrawTabs();
			pb.Invalidate();
		}

		/// <summary>
		/// Also enforces top docking and the 84 px height before drawing.
		/// </summary>
		private void DrawCaption()
		{
			if (this.Dock != System.Windows.Forms.DockStyle.Top)
				this.Dock = System.Windows.Forms.DockStyle.Top;
			
			if (this.Height != 84)
				this.Height = 84;

			m_Gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			
			using (SolidBrush br = new SolidBrush(pb.BackColor))
			{
				// Anti-aliasing is off only while the caption area is cleared, then turned back on
				// for later drawing.
				m_Gr.SmoothingMode = SmoothingMode.None;
				m_Gr.FillRectangle(br, this.m_StrRect);
				this.m_Gr.SmoothingMode = SmoothingMode.AntiAlias;
			}

			m_Gr.DrawString(m_Caption, m_CaptionFont, Brushes.White, this.m_StrRect);
		}

		/// <summary>
		/// Clears only the bottom 22 px strip, so the caption stays, then draws each label at the
		/// position stored in m_Rects by AddTab, DeleteTab or BuildTabsRect.
		/// </summary>
		private void DrawTabs() 
		{
			m_Gr.SmoothingMode = SmoothingMode.None;
			SolidBrush br = new SolidBrush(pb.BackColor);
			m_Gr.FillRectangle(br, 0, pb.ClientSize.Height-22, pb.ClientSize.Width, 22);
			br.Dispose();


			m_Gr.SmoothingMode = SmoothingMode.AntiAlias;
			if (m_Tabs.Count == 0) return;

			int i = 0;
			int x1X = 0;
			int x2X = 0;
			
			x2X = m_FirstTabOffset;

			this.m_Gr.TextRenderingHint = CGraphic.TextRenderingHint;
			foreach (string tab in m_Tabs) 
			{
				RectangleF			r	= (RectangleF)m_Rects[i];
				int L					= (int)r.Width+2*m_BorderWidth;
				x2X						= ((int)r.X)-m_BorderWidth;

				// The active tab gets a white shape 18 px high, 5 px wider than the padded tab at
				// the bottom and 5 px narrower at the top. Example: text at x 182 and 40 wide
				// gives x2X 170 and L 64, so corners (165,h), (175,h-18), (229,h-18), (239,h).
				m_points[0] = new Point(x2X - 5, pb.ClientSize.Height); 
				m_points[3] = new Point(x2X + L + 5, pb.ClientSize.Height); 
				m_points[1] = new Point(x2X + 5, pb.ClientSize.Height - 18); 
				m_points[2] = new Point(x2X -5 + L, pb.ClientSize.Height - 18);

				// Text is drawn 3 px below the stored top; r is an unboxed copy, so m_Rects keeps
				// its value.
				r.Y		+= 3;
				if (m_ActiveTabIndex == i)	m_Gr.FillPolygon(Brushes.White, m_points);

				// The active label is black on the white shape; the others are white and
				// underlined, in the same font AddTab measures with.
				if (m_ActiveTabIndex == i)	m_Gr.DrawString(tab, m_TabActiveFont, Brushes.Black, r);
				else	m_Gr.DrawString(tab, m_TabUnactiveFont, Brushes.White, r);

				i++;
			}
		}

		/// <summary>
		/// Draws the close, maximize and minimize glyphs from right to left, dist px apart,
		/// starting dstx from the right edge and dsty from the top; ResetTransform then undoes the
		/// shifts.
		/// </summary>
		private void DrawCross()
		{
			m_Gr.SmoothingMode = SmoothingMode.AntiAlias;

			m_Gr.TranslateTransform(Width-dstx, dsty);
			m_Gr.DrawLine(Pens.White, -w1,-w1, w1,w1);
			m_Gr.DrawLine(Pens.White, -w1,w1, w1,-w1);

			m_Gr.TranslateTransform(-dist, 0);
			m_Gr.DrawRectangle(Pens.White, -w1,-w1, 2*w1,2*w1);

			m_Gr.TranslateTransform(-dist, 0);
			m_Gr.DrawLine(Pens.White, -w1,w1, w1,w1);
			m_Gr.ResetTransform();
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Функция добавления таба.
		/// </summary>
		/// <param name="tabname">Имя таба.</param>
		public void	AddTab(string tabname)
		{
			// Duplicate names are accepted; DeleteTab then removes only the first match.
			m_Tabs.Add(tabname);

			if (m_ActiveTabIndex == -1)
				m_ActiveTabIndex = 0;
			
			// Width is measured with the underlined font, with text wrapping at 1000 px.
			SizeF			sf		= m_Gr.MeasureString(tabname, m_TabUnactiveFont, 1000);

			if (m_Rects.Count == 0)
			{
				// The first tab starts at the offset plus padding and later tabs 49 px past the
				// previous right edge, all 17 px above the bottom.
				m_Rects.Add(new RectangleF(new PointF(m_FirstTabOffset+m_BorderWidth,pb.ClientSize.Height-17),sf));
			}
			else
			{
				m_Rects.Add(new RectangleF(new PointF(((RectangleF)m_Rects[m_Rects.Count-1]).Right+2*m_BorderWidth+m_Zazor
					,pb.ClientSize.Height-17),sf));
			}
			m_RightBound = (int)(((RectangleF)m_Rects[m_Rects.Count-1]).Right + 2*m_BorderWidth);

			// BuildTabsRect may then shift every tab to fit the current width.
			BuildTabsRect();
			DrawTabs();
			pb.Invalidate();
		}

		/// <summary>
		/// Функция удаления таба.
		/// </summary>
		/// <param name="tabname">Имя удаляемого таба.</param>
		public void DeleteTab(string tabname)
		{
			// A name that is not present is ignored.
			int ind = m_Tabs.IndexOf(tabname);
			if (ind > -1) 
			{
				m_Tabs.RemoveAt(ind);
				// The index is corrected when a tab before the active one is removed, or when it
				// falls past the end. Removing the last remaining tab leaves -1.
				if (ind < m_ActiveTabIndex || m_ActiveTabIndex >= m_Tabs.Count)
					m_ActiveTabIndex--;

				// Each tab right of the removed one moves left by the removed tab's full
				// footprint, its text width plus 49 px.
				RectangleF		r	= (RectangleF)m_Rects[ind];
				for (int i=ind+1; i<m_Rects.Count; i++)
				{
					RectangleF	r2	= (RectangleF)m_Rects[i];
					r2.X -= r.Width + 2*m_BorderWidth + m_Zazor;
					m_Rects[i] = r2;
				}
				
				m_Rects.RemoveAt(ind);
				// With no tabs left, m_RightBound returns to its starting value.
				m_RightBound = (m_Rects.Count != 0) ? (int)(((RectangleF)m_Rects[m_Rects.Count-1]).Right + 2*m_BorderWidth) : m_MaxOffset;

				DrawTabs();
				pb.Invalidate();
			}
		}
		
		/// <summary>
		/// Функция удаления всех табов
		/// </summary>
		public void ClearTabs()
		{
			// m_FirstTabOffset keeps its value; only the lists, the bound and the selection are
			// reset, and TabChange is not raised.
			m_Tabs.Clear();
			m_Rects.Clear();
			m_RightBound = m_MaxOffset;
			m_ActiveTabIndex = -1;
			
			DrawControl();
		}

		/// <summary>
		/// Функция перерисовки панели.
		/// </summary>
		public void Redraw()
		{
			// Also points pb.Image at the current bitmap again.
			DrawControl();
			if (m_Bmp != null)
				pb.Image = this.m_Bmp;
			pb.Invalidate();
		}
		#endregion Public Methods
		#region Luxury

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
			// pb's back colour is what DrawControl and DrawTabs use to clear the bitmap, so it has
			// to follow the panel's.
			pb.BackColor = this.BackColor;
			DrawControl();
		}		
		
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// A bitmap cannot be created with zero width or height, so zero-sized layouts are
			// skipped and the old bitmap is kept.
			if (pb.ClientSize.Width <= 0 || pb.ClientSize.Height <= 0)
				return;
			
			if (this.Dock != System.Windows.Forms.DockStyle.Top)
				this.Dock = System.Windows.Forms.DockStyle.Top;
			
			if (this.Height != 84)
				this.Height = 84;
			
			// pb.Image is cleared before the bitmap is disposed, so pb never holds a disposed
			// image.
			pb.Image = null;
			if (m_Bmp != null) m_Bmp.Dispose();
			if (m_Gr != null) m_Gr.Dispose();

			if (pb.ClientSize.Width == 0 || pb.ClientSize.Height == 0) return;

			this.m_Bmp = new Bitmap(pb.ClientSize.Width, pb.ClientSize.Height);
			this.m_Gr			= Graphics.FromImage(this.m_Bmp);
			this.m_Gr.TextRenderingHint = CGraphic.TextRenderingHint;
			this.m_Gr.SmoothingMode = SmoothingMode.AntiAlias;
			
			this.m_StrRect = new RectangleF(15,20,pb.ClientSize.Width-30, 40);

			// Tabs are fitted to the new width and the control box is moved to the right edge
			// before the full redraw.
			BuildTabsRect();
			ctrlBox.Left = pb.Width - 2 - ctrlBox.Width;
			pb.Image = m_Bmp;

			DrawControl();
		}

		#endregion

		#region формo

		/// <summary>
		/// Static, so it reads and writes the flag shared by every panel.
		/// </summary>
		public static bool FullScreen
		{
			get{ return b_FullScreen; }
			set{ b_FullScreen = value; }
		}
		
		private void MMBox_Click(object sender, EventArgs e)
		{
			ClientStatic.Log("User has clicked SIZE2 button");
			Control form = ParentForm;
			if (form is Form && form is IStateMainForm)
			{
				IStateMainForm f = form as IStateMainForm;
				// The parent's call returns the new state, which is stored and picks the arrow
				// direction the next time MMBox paints.
				b_FullScreen = b_FullScreen ?  f.MakeSmallToField() : f.MakeLarge();
			}
		}

		private void MMBox_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// Draws a filled triangle of radius 3 around the box centre; angles 0/120/240
				// against 180/300/60 turn it the other way.
				int arrowRadius = 3;
				Brush b = new SolidBrush(BackColor);
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				e.Graphics.FillRectangle(b, MMBox.ClientRectangle);
				
				Brush ob;
				if (m_OverMM)
				{
					ob = new SolidBrush(Color.FromArgb(50, Color.White));
					e.Graphics.FillRectangle(ob, MMBox.ClientRectangle);
					ob.Dispose();
				}

				e.Graphics.TranslateTransform(MMBox.ClientRectangle.Width/2, MMBox.ClientRectangle.Height/2);
				Pen pen = new Pen(Color.White, 1.5f);
				Point[] pionts = new Point[3];
				int x, y;
			
				DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0((b_FullScreen) ? 0 : 180, arrowRadius, out x, out y);
				pionts[0] = new Point(x, y);
				DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0((b_FullScreen) ? 120 : 300, arrowRadius, out x, out y);
				pionts[1] = new Point(x, y);
				DrawReversible.GetCoordinatePointOfAngleAndRadiusLeft0((b_FullScreen) ? 240 : 60, arrowRadius, out x, out y);
				pionts[2] = new Point(x, y);
			
				e.Graphics.FillPolygon(Brushes.White, pionts);
				pen.Dispose();
				b.Dispose();
			}
			catch(Exception ex)
			{
				ClientStatic.Log("TabPanel - MMBox.OnPaint", ex);
			}
		}

		private void MMBox_MouseLeave(object sender, EventArgs e)
		{
			m_OverMM = false;
			MMBox.Refresh();
		}

		private void MMBox_MouseMove(object sender, MouseEventArgs e)
		{
			// Each move over MMBox sets the hover flag and repaints the box.
			m_OverMM = true;
			MMBox.Refresh();
		}

		/// <summary>
		/// Sets the arrow direction without calling MakeSmallToField or MakeLarge on the form.
		/// </summary>
		public void SetMMBoxDirection(bool isFullScreen)
		{
			b_FullScreen = isFullScreen;
			MMBox.Refresh();
		}

		/// <summary>
		/// Movement over pb clears the MMBox hover state and repaints it.
		/// </summary>
		private void pb_MouseMove(object sender, MouseEventArgs e)
		{
			if (m_OverMM)
			{
				m_OverMM = false;
				MMBox.Refresh();
			}
		}

		#endregion

		#region ControlBox Management

		/// <summary>
		/// Builds the close, maximize and minimize buttons; their Tag strings are what
		/// ctrlBox_OnButtonClick switches on.
		/// </summary>
		void UpdateCtrlBox()
		{
			lanvariaControlBox.ControlButton[] b = new lanvariaControlBox.ControlButton[3];

			lanvariaControlBox.ControlButton button = new lanvariaControlBox.ControlButton();
			button.ButtonUp = XmlResource.GetImageByName("ICON_frameup_close14");
			button.ButtonOver = XmlResource.GetImageByName("ICON_frameover_close14");
			button.ButtonDown = XmlResource.GetImageByName("ICON_framedown_close14");
			button.Tag = "close";
			button.Hint = Lang.Get("cli.mainform.hints.close", "Закрыть");
			b[0] = button;

			button = new lanvariaControlBox.ControlButton();
			button.ButtonUp = XmlResource.GetImageByName("ICON_frameup_maximize14");
			button.ButtonOver = XmlResource.GetImageByName("ICON_frameover_maximize14");
			button.ButtonDown = XmlResource.GetImageByName("ICON_framedown_maximize14");
			button.Tag = "maximize";
			button.Hint = Lang.Get("cli.mainform.hints.maximize", "Развернуть");
			b[1] = button;

			button = new lanvariaControlBox.ControlButton();
			button.ButtonUp = XmlResource.GetImageByName("ICON_frameup_minimize14");
			button.ButtonOver = XmlResource.GetImageByName("ICON_frameover_minimize14");
			button.ButtonDown = XmlResource.GetImageByName("ICON_framedown_minimize14");
			button.Tag = "minimize";
			button.Hint = Lang.Get("cli.mainform.hints.minimize", "Свернуть");
			b[2] = button;

			ctrlBox.Buttons = b;
			ctrlBox.ButtonSize = 14;
			ctrlBox.ButtonMargin = 1;

			// Three 14 px buttons with 1 px gaps give 3*14 + 2*1 = 44 px of width, placed 2 px
			// from the top and right edges.
			int w = ctrlBox.Buttons.Length*ctrlBox.ButtonSize + (ctrlBox.Buttons.Length - 1)*ctrlBox.ButtonMargin;
			int h = ctrlBox.ButtonSize;

			int y = 2;
			int x = pb.Width - 2 - w;

			ctrlBox.Bounds = new Rectangle(x, y, w, h);			
			if (ctrlBox.Parent != pb) 
				ctrlBox.Parent = pb;
		}

		/// <summary>
		/// Unknown tags do nothing; closing asks for confirmation before CloseApp is called.
		/// </summary>
		void ctrlBox_OnButtonClick(object sender, EventArgs e)
		{
			lanvariaControlBox.ControlButton b = sender as lanvariaControlBox.ControlButton;
			switch (b.Tag as string)
			{
				case "close":
					ClientStatic.Log("User has clicked CROSS on TAB");

					string message = Lang.Get("cli.inside.quitconfirm", "Вы действительно хотите выйти?");
					if (lanvariaMB.ShowQuestion(message, StyleType.mbsYesNo) == DialogResult.Yes)
					{
						ClientStatic.Log("User has accepted exit");
						IStateMainForm form = this.ParentForm as IStateMainForm;
						form.CloseApp();
					}
					break;

				case "maximize":
					ClientStatic.Log("User has clicked MAX on TAB");
			
					IStateMainForm form1 = this.ParentForm as IStateMainForm;
					form1.Maximize();
					break;

				case "minimize":
					ClientStatic.Log("User has clicked MAX on TAB");
			
					IStateMainForm form2 = this.ParentForm as IStateMainForm;
					form2.Minimize();
					break;
			}
		}

		#endregion
	}
}
