/*
 * Bottom-docked strip of lanvariaButton controls split into a left and a right group, each built
 * from a ButtonPropertiesCollection of ButtonProperty entries. RefreshButtons disposes and
 * recreates the live buttons from those collections. ResizeButtons then gives them one shared
 * width, positions them, and renders a cached background bitmap with separator lines and each
 * entry's shortcut caption above its button; Paint only copies that bitmap. A click, or a matching
 * key passed in through KeyDownFromMainForm, raises OnButtonPressed with the entry's Tag, which is
 * also what every rename, enable, focus and delete method searches by. Paint rebuilds all buttons
 * whenever a live list and its collection differ in count.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using galriTra;

namespace galriTra.Controls
{
	public class lanvariaButtonBar : System.Windows.Forms.UserControl, IClientKeyDown
	{
		/// <summary>
		/// Raised with the pressed entry's Tag, both from mouse clicks and from shortcut keys.
		/// </summary>
		public event ButtonPressed_handler OnButtonPressed = null;
		/// <summary>
		/// Upper bound on the shared button width computed in ResizeButtons; a narrow bar shrinks
		/// buttons below it.
		/// </summary>
		int m_MaxWidth = 110;
		/// <summary>
		/// Button height; the shortcut caption gets the remaining lineheight - m_Height pixels
		/// above the button, 45 - 24 = 21 by default.
		/// </summary>
		int m_Height = 24;
		Color m_BorderColor = Color.Gray;
		Color m_BackColor = Color.Silver;
		Color m_TopColor = Color.White;
		Color m_TopColorDown = Color.WhiteSmoke;
		Color m_ColorShortCutText = Color.Gray;

        /// <summary>
        /// One delegate instance attached to every created button, so all clicks route into
        /// btn_Click.
        /// </summary>
        public EventHandler ClickHandler;

		public ButtonPropertiesCollection LeftButtons
		{
			get
			{
				return m_LeftButtons;
			}
		}

		public ButtonPropertiesCollection RightButtons
		{
			get
			{
				return m_RightButtons;
			}
		}

		public int MaxWidth
		{
			get
			{
				return m_MaxWidth;
			}
			set
			{
				m_MaxWidth = value;
			}
		}

		public int ButtonHeight
		{
			get
			{
				return m_Height;
			}
			set
			{
				m_Height = value;
			}
		}

		public EColorGroup ColorGroup
		{
			get
			{
				return m_ColorGroup;
			}
			set
			{
				// The enum value indexes each ClientColors array. Only buttons created later and
				// the next background render use the new colors; existing buttons keep theirs
				// until RefreshButtons rebuilds them.
				m_ColorGroup = value;
				m_BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
				m_BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
				m_TopColor = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
				m_TopColorDown = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
				m_ColorShortCutText = ClientColors.c_ButtonShortCutColor[(int)m_ColorGroup];
			}
		}

		static FontFamily m_family = null;
		static float m_sizecoef = 1.0f;

		/// <summary>
		/// Устанавливаться один раз, на старте программы
		/// </summary>
		public static void SetLongFont(FontFamily family, float sizecoef)
		{
			// A non-positive coefficient falls back to 1, so fonts are never scaled to zero or a
			// negative size.
			m_sizecoef = (sizecoef>0)?(sizecoef):(1);
			m_family = family;
		}


		/// <summary>
		/// Once SetLongFont has set a family, any assigned font is swapped to that family and its
		/// size multiplied, e.g. size 10 with coefficient 1.2 becomes 12, keeping style and unit.
		/// </summary>
		[DefaultValue(typeof(Font), "Microsoft Sans Serif, 11px")]
		public override Font Font
		{
			get { return base.Font; }
			set
			{
				if ((m_family != null) && (value != null))
				{ base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit); }
				else
				{ base.Font = value; }
			}
		}

		Font m_ShortCutFont = null;
		public Font ShortCutFont
		{
			// Falls back to the control font when no shortcut font was set.
			get { return (m_ShortCutFont != null) ? (m_ShortCutFont) : (Font); }
			set
			{
				if ((m_family != null) && (value != null))
				{ m_ShortCutFont = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit); }
				else
				{ m_ShortCutFont = value; }
			}
		}



		/// <summary>
		/// Layout distances in pixels. One step from a button to the next in the same group is
		/// WidthAll + distbetween1 + linewidth + distbetween2, i.e. WidthAll + 18; distbetweendiap
		/// is the extra gap reserved between the two groups.
		/// </summary>
		int distbottom = 12;
		int distleft = 16;
		int distright = 16;
		int distbetween1 = 8;
		int linewidth = 2;
		/// <summary>
		/// Height of the separator lines and of the area holding caption plus button; ResizeButtons
		/// fixes the control height at distbottom + lineheight + 2 = 59.
		/// </summary>
		int lineheight = 45;
		int distbetween2 = 8;
		int distbetweendiap = 32;

        System.ComponentModel.Container components;
		/// <summary>
		/// Sample button shown only in design mode, created once and then reused.
		/// </summary>
		lanvariaButton DesignButton;
		ButtonPropertiesCollection m_LeftButtons;
		ButtonPropertiesCollection m_RightButtons;
		EColorGroup m_ColorGroup;
		ArrayList LeftBtns;
		/// <summary>
		/// RightBtns stores the right group reversed: RightBtns[k] belongs to RightButtons[Count -
		/// 1 - k], so RightBtns[0] is the rightmost button and the last collection entry.
		/// LeftBtns[i] pairs directly with LeftButtons[i].
		/// </summary>
		ArrayList RightBtns;
		/// <summary>
		/// Cached background, redrawn by ResizeButtons and copied onto the screen in Paint.
		/// </summary>
		Bitmap BackBmp = null;

		public lanvariaButtonBar()
		{
			// InitializeComponent hooks the Load, SizeChanged and Paint handlers; the Font and
			// ShortCutFont assignments below go through their setters, so SetLongFont scaling
			// applies if it was called earlier.
			InitializeComponent();
			m_LeftButtons = new ButtonPropertiesCollection();
			m_RightButtons = new ButtonPropertiesCollection();
			LeftBtns = new ArrayList();
			RightBtns = new ArrayList();
			Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
			ShortCutFont = CGraphic.GetFont(CGraphic.DefaultFontSize);
			ClickHandler = new System.EventHandler(btn_Click);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BackColor = System.Drawing.Color.White;
			this.Name = "lanvariaButtonBar";
			this.Size = new System.Drawing.Size(832, 112);
			this.Load += new System.EventHandler(this.lanvariaButtonBar_Load);
			this.SizeChanged += new System.EventHandler(this.lanvariaButtonBar_SizeChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.lanvariaButtonBar_Paint);
		}
		#endregion

		/// <summary>
		/// Recomputes the shared button width and positions, then redraws BackBmp. Example: client
		/// width 400 with 3 left and 2 right buttons reserves 16 + 16 margins, 32 between groups
		/// and 18 for each of the 2 + 1 gaps, 118 in all, so each button is (400 - 118) / 5 = 56
		/// wide; at width 832 the result 142 is capped at MaxWidth 110.
		/// </summary>
		public void ResizeButtons()
		{
			// An empty client area cannot back a bitmap, and the null guards make the call a no-op
			// until the constructor has created the lists.
			if ((this.ClientRectangle.Width <= 0) || (this.ClientRectangle.Height <= 0)) return;
			if (RightBtns == null) return;
			if (LeftBtns == null) return;
			if (m_LeftButtons == null) return;
			if (m_RightButtons == null) return;
			this.SuspendLayout();
			int countleft = m_LeftButtons.Count;
			int countright = m_RightButtons.Count;
			int count = countleft + countright;
			int WidthAll = 0;
			if (count > 0)
			{
				int widthbuttonsall = 0;
				widthbuttonsall = distleft + distright;
				// The gap between groups is reserved only when both groups have buttons.
				widthbuttonsall += (countleft != 0 && countright != 0) ? (distbetweendiap) : (0);
				if (countleft > 1)
				{
					widthbuttonsall += (linewidth + distbetween1 + distbetween2)*(countleft-1);
				}
				if (countright > 1)
				{
					widthbuttonsall += (linewidth + distbetween1 + distbetween2) * (countright - 1);
				}

				WidthAll = (this.ClientRectangle.Width - widthbuttonsall)/count;
				if (WidthAll > MaxWidth)
					WidthAll = MaxWidth;
				int i;
				for(i=0;i<RightBtns.Count;i++)
				{
					lanvariaButton btn = RightBtns[i] as lanvariaButton;
					btn.Width = WidthAll;
					// RightBtns[0] sits flush against the right margin and later ones step
					// leftwards.
					btn.Left = this.ClientRectangle.Right - distright - (WidthAll + distbetween1 + linewidth + distbetween2)*i - WidthAll;
				}
				for(i=0;i<LeftBtns.Count;i++)
				{
					lanvariaButton btn = LeftBtns[i] as lanvariaButton;
					btn.Width = WidthAll;
					btn.Left = distleft + (WidthAll + distbetween1 + linewidth + distbetween2)* i;
				}
			}

			// The previous bitmap is released before a new one matching the current client size is
			// drawn.
			if (BackBmp != null) BackBmp.Dispose();
			this.BackBmp = new Bitmap(this.ClientRectangle.Width,this.ClientRectangle.Height);
			System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(BackBmp);
			gr.TextRenderingHint = CGraphic.TextRenderingHint;
			System.Drawing.Brush backbrush = new SolidBrush(this.BackColor);
			gr.FillRectangle(backbrush,this.ClientRectangle);
			backbrush.Dispose();
			Pen linepen = new Pen(m_BorderColor, 2);
			System.Drawing.Brush ShortCutBrush = new SolidBrush(m_ColorShortCutText);
			
			if (this.DesignMode)
			{
				System.Drawing.Font font = CGraphic.GetFont(16);
				gr.DrawLine(Pens.Red ,this.ClientRectangle.Right-20, this.ClientRectangle.Bottom - distbottom - lineheight ,this.ClientRectangle.Right-20, this.ClientRectangle.Bottom - distbottom);
				gr.DrawLine(Pens.Red ,20, this.ClientRectangle.Bottom - distbottom - lineheight ,20, this.ClientRectangle.Bottom - distbottom);
				font.Dispose();
				if (DesignButton == null)
				{
					DesignButton = new lanvariaButton();
				}
				DesignButton.Height = m_Height;
				DesignButton.BorderColor = m_BorderColor;
				DesignButton.BackColor = m_BackColor;
				DesignButton.BackColor2 = m_TopColor;
				DesignButton.BackColor3 = m_TopColorDown;
				DesignButton.Text = "#Кнопка";
				DesignButton.Tag = "1";
				DesignButton.Left = 25;
				DesignButton.Width = 70;
				DesignButton.Top = this.ClientRectangle.Height - distbottom - m_Height;
				DesignButton.Parent = this;
				DesignButton.Show();
				
			}
			// Forces the bar to a fixed height docked at the bottom; changing Height raises
			// SizeChanged, which calls ResizeButtons again.
			if (this.Height != distbottom + lineheight + 2)
			{
				this.Dock = DockStyle.Bottom;
				this.Height = distbottom + lineheight + 2;
			}

			for(int i = 0; i < m_RightButtons.Count; i++)
			{
				// Walks the right collection from its last entry, so index i matches RightBtns[i]
				// and the same step used for positioning.
				ButtonProperty prop = m_RightButtons[m_RightButtons.Count - 1 - i];
				int width = distright + (WidthAll + distbetween1 + linewidth + distbetween2)*i + distbetween2 + linewidth + WidthAll;
				// A separator goes on the left of every right button except the leftmost, so lines
				// only sit between buttons.
				if (i != m_RightButtons.Count - 1)
				{
					gr.DrawLine(linepen,this.ClientRectangle.Right - width, 
						this.ClientRectangle.Bottom - distbottom - lineheight, 
						this.ClientRectangle.Right - width,  
						this.ClientRectangle.Bottom - distbottom+2);
				}
				// The caption box starts 2 pixels right of the button's left edge, spans WidthAll
				// - 6 pixels and lies above the button with height lineheight - m_Height.
				Rectangle rec = new Rectangle(
					this.ClientRectangle.Right - width + linewidth + distbetween2 + 2,
					this.ClientRectangle.Bottom - distbottom - lineheight, 
					WidthAll - 6, lineheight - m_Height );
				gr.DrawString(prop.ShortCutName,ShortCutFont,ShortCutBrush,rec, ClientStatic.SF_NearNear_dots);
			}
			for(int i = 0; i < m_LeftButtons.Count; i++)
			{
				ButtonProperty prop = m_LeftButtons[i];
				// left is the separator x, linewidth + distbetween2 before the button's left edge;
				// the first left button gets no separator.
				int left  = distleft + (WidthAll + distbetween1 + linewidth + distbetween2)*i - distbetween2 - linewidth;
				if (i != 0)
				{
					gr.DrawLine(linepen,left,this.ClientRectangle.Bottom - distbottom - lineheight, 
						left, this.ClientRectangle.Bottom - distbottom);
				}
				Rectangle rec = new Rectangle(
					left + linewidth + distbetween2 + 2,
					this.ClientRectangle.Bottom - distbottom - lineheight, 
					WidthAll - 6, lineheight - m_Height );
				gr.DrawString(prop.ShortCutName,ShortCutFont,ShortCutBrush,rec, ClientStatic.SF_NearNear_dots);
			}
			linepen.Dispose();
			ShortCutBrush.Dispose();
			gr.Dispose();
			this.Refresh();
			this.ResumeLayout();
		}

		private void lanvariaButtonBar_Load(object sender, EventArgs e)
		{
			RefreshButtons();
		}

		/// <summary>
		/// Disposes every current left button and creates one per LeftButtons entry in collection
		/// order; Width and Left stay unset until ResizeButtons runs.
		/// </summary>
		public void RefreshButtonsLeft()
		{
			for(int i = 0;i < LeftBtns.Count;i++)
			{
				lanvariaButton btn = (lanvariaButton)LeftBtns[i];
				btn.Parent = null;
				btn.Dispose();
			}
			LeftBtns.Clear();

			for(int i = 0;i < m_LeftButtons.Count;i++)
			{
				ButtonProperty prop = m_LeftButtons[i];
				lanvariaButton btn = new lanvariaButton(); 
				btn.Height = m_Height;
				btn.BorderColor = m_BorderColor;
				btn.BackColor = m_BackColor;
				btn.BackColor2 = m_TopColor;
				btn.BackColor3 = m_TopColorDown;
				// Places the button distbottom above the bottom of the current client area.
				btn.Top = this.ClientRectangle.Height - btn.Height - distbottom;
				btn.Text = prop.Name;
				btn.Tag = prop.Tag;
				btn.Enabled = prop.Enable;
                btn.Click += ClickHandler;
				this.Controls.Add(btn);
				LeftBtns.Add(btn);
			}
		}
		
		public void RefreshButtonsRight()
		{
			for(int i = 0;i < RightBtns.Count;i++)
			{
				lanvariaButton btn = (lanvariaButton)RightBtns[i];
				btn.Parent = null;
				btn.Dispose();
			}
			RightBtns.Clear();
			// Iterates backwards so RightBtns holds the entries reversed, which ResizeButtons
			// relies on to put the last entry at the far right.
			for(int i = m_RightButtons.Count - 1;i >= 0;i--)
			{
				ButtonProperty prop = m_RightButtons[i];
				lanvariaButton btn = new lanvariaButton(); 
				btn.Height = m_Height;
				btn.BorderColor = m_BorderColor;
				btn.BackColor = m_BackColor;
				btn.BackColor2 = m_TopColor;
				btn.BackColor3 = m_TopColorDown;
				btn.Top = this.ClientRectangle.Height - btn.Height - distbottom;
				btn.Text = prop.Name;
				btn.Tag = prop.Tag;
				btn.Enabled = prop.Enable;
                btn.Click += ClickHandler;
				this.Controls.Add(btn);
				RightBtns.Add(btn);
			}
		}


		
		/// <summary>
		/// Both groups are rebuilt before layout, since ResizeButtons only positions buttons that
		/// already exist.
		/// </summary>
		public void RefreshButtons()
		{
			RefreshButtonsLeft();
			RefreshButtonsRight();
			ResizeButtons();
			this.Refresh();
		}

		/// <summary>
		/// Removes the first live right button with the tag and the last collection entry with an
		/// equal tag, keeping both lists the same length so Paint does not trigger a rebuild;
		/// nothing changes when no live button matches.
		/// </summary>
		public void RightDelBtn(object tag)
		{
			for(int i = 0;i < RightBtns.Count;i++)
			{
				lanvariaButton btn = (lanvariaButton)RightBtns[i];
				if (btn.Tag.Equals(tag))
				{
					btn.Parent = null;
					btn.Dispose();
					RightBtns.RemoveAt(i);
					for(int k = m_RightButtons.Count - 1;k >= 0;k--)
					{
						if (m_RightButtons[k].Tag.Equals(tag))
						{
							m_RightButtons.RemoveAt(k);
							break;
						}
					}
					ResizeButtons();
					return;
				}
			}
		}

		/// <summary>
		/// Only the collection changes here, losing every entry with the tag; the invalidated Paint
		/// then sees the count mismatch and rebuilds both groups from the collections.
		/// </summary>
		public void LeftDelBtn(object tag)
		{
			for(int i=m_LeftButtons.Count-1;i>=0;i--)
			{
				ButtonProperty prop = m_LeftButtons[i];
				if (prop.Tag.Equals(tag))
				{
					m_LeftButtons.RemoveAt(i);
				}
			}			
			this.Invalidate();
		}
		
		/// <summary>
		/// Creates a live button only, inserted at index 0 so it becomes the rightmost;
		/// RightButtons is untouched, and Width and Left come from the next ResizeButtons. Paint
		/// rebuilds from the collections whenever their counts differ from the live lists.
		/// </summary>
		public void RightAddBtn(ButtonProperty prop)
		{
			lanvariaButton btn = new lanvariaButton(); 
			btn.Height = m_Height;
			this.Controls.Add(btn);
			btn.BorderColor = m_BorderColor;
			btn.BackColor = m_BackColor;
			btn.BackColor2 = m_TopColor;
			btn.BackColor3 = m_TopColorDown;
			btn.Top = this.ClientRectangle.Height - btn.Height - distbottom;
			btn.Text = prop.Name;
			btn.Tag = prop.Tag;
			btn.Enabled = prop.Enable;
            btn.Click += ClickHandler;
			RightBtns.Insert(0, btn);
		}
		
		/// <summary>
		/// Appends a live left button without touching LeftButtons; as with RightAddBtn, the counts
		/// must match the collection or the next Paint rebuilds.
		/// </summary>
		public void LeftAddBtn(ButtonProperty prop)
		{
			lanvariaButton btn = new lanvariaButton(); 
			btn.Height = m_Height;
			this.Controls.Add(btn);
			btn.BorderColor = m_BorderColor;
			btn.BackColor = m_BackColor;
			btn.BackColor2 = m_TopColor;
			btn.BackColor3 = m_TopColorDown;
			btn.Top = this.ClientRectangle.Height - btn.Height - distbottom;
			btn.Text = prop.Name;
			btn.Tag = prop.Tag;
			btn.Click += ClickHandler;
			LeftBtns.Add(btn);
		}
		
		/// <summary>
		/// The right scan runs j down from the end while i counts up from 0, so i = Count - 1 - j
		/// is the collection index of RightBtns[j]; e.g. with 3 right buttons a match at j = 2
		/// updates RightButtons[0]. Both groups are searched and the first match in each is
		/// changed.
		/// </summary>
		public void ChangeButtonName(object Tag, string NewName)
		{
			int i = 0;
			for(int j = RightBtns.Count - 1;j >= 0;j--)
			{
				lanvariaButton btn = RightBtns[j] as lanvariaButton;
				if (btn.Tag.Equals(Tag))
				{
					btn.Text = NewName;
					this.RightButtons[i].Name = NewName;
					break;
				}
				i++;
			}
			i = 0;
			foreach(lanvariaButton btn in LeftBtns)
			{
				if(btn.Tag.Equals(Tag))
				{
					btn.Text = NewName;
					this.LeftButtons[i].Name = NewName;
					break;
				}
				i++;
			}
		}

		/// <summary>
		/// Uses the same index pairing as ChangeButtonName, updating both the live button and its
		/// collection entry.
		/// </summary>
		public void ChangeButtonEnable(object Tag, bool Enable)
		{
			int i = 0;
			for(int j = RightBtns.Count - 1;j >= 0;j--)
			{
				lanvariaButton btn = RightBtns[j] as lanvariaButton;
				if (btn.Tag.Equals(Tag))
				{
					btn.Enabled = Enable;
					this.RightButtons[i].Enable = Enable;
					break;
				}
				i++;
			}
			i = 0;
			foreach(lanvariaButton btn in LeftBtns)
			{
				if(btn.Tag.Equals(Tag))
				{
					btn.Enabled = Enable;
					this.LeftButtons[i].Enable = Enable;
					break;
				}
				i++;
			}
		}

		/// <summary>
		/// Both groups are searched; if the tag occurs in each, the left button is focused last.
		/// </summary>
		public void FocusButton(object Tag)
		{
			for(int j = RightBtns.Count - 1;j >= 0;j--)
			{
				lanvariaButton btn = RightBtns[j] as lanvariaButton;
				if (btn.Tag.Equals(Tag))
				{
					btn.Focus();
					break;
				}
			}
			foreach(lanvariaButton btn in LeftBtns)
			{
				if(btn.Tag.Equals(Tag))
				{
					btn.Focus();
					break;
				}
			}
		}

		/// <summary>
		/// A count mismatch means the collections and live buttons have drifted apart, so the
		/// buttons are rebuilt before drawing.
		/// </summary>
		private void lanvariaButtonBar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			
			if (LeftBtns.Count != LeftButtons.Count || RightBtns.Count != RightButtons.Count)
			{
				RefreshButtons();
			}
			
			// Copies only the invalidated part of the cached background, using the same
			// coordinates for source and destination.
			if (this.BackBmp != null)
				e.Graphics.DrawImage(BackBmp,e.ClipRectangle, e.ClipRectangle.X ,e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height, GraphicsUnit.Pixel);
		}

		private void lanvariaButtonBar_SizeChanged(object sender, System.EventArgs e)
		{
			ResizeButtons();
		}

		/// <summary>
		/// A click is dropped when ClientStatic.CursorCheckControl returns true for the wait cursor
		/// on this bar. Otherwise the wait cursor is set and the clicked button disabled while the
		/// handler runs; the finally block re-enables it and clears the cursor even if the handler
		/// throws.
		/// </summary>
		private void btn_Click(object sender, EventArgs e)
		{
			if (ClientStatic.CursorCheckControl(Cursors.WaitCursor, this))
				return;
			if (this.OnButtonPressed != null)
			{
				var g = ClientStatic.CursorSet(Cursors.WaitCursor, this);
				try
				{
					(sender as lanvariaButton).Enabled = false;
					this.OnButtonPressed((sender as lanvariaButton).Tag);
				}
				finally
				{
					(sender as lanvariaButton).Enabled = true;
					ClientStatic.CursorClear(g);
				}
			}
		}

		/// <summary>
		/// Checks the right group first, then the left; the first enabled button whose entry's
		/// ShortCutKey equals e.KeyData raises OnButtonPressed and marks the key handled, even when
		/// no handler is attached. Exceptions are logged, not rethrown.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			bool bWasRaised = false;
			e.Handled = false;
			try
			{
				if(!bWasRaised)
				{
					for(int i = 0; i < m_RightButtons.Count; i ++)
					{
						// Entry Count - i - 1 pairs with RightBtns[i] because of the reversed
						// storage; the i < Count checks skip entries that have no live button.
						ButtonProperty prop = m_RightButtons[m_RightButtons.Count - i - 1];
						if(i < RightBtns.Count)
						{
							lanvariaButton btn = RightBtns[i] as lanvariaButton;
							if(btn.Enabled && prop.ShortCutKey == e.KeyData)
							{
								if (this.OnButtonPressed != null)
								{
									this.OnButtonPressed(prop.Tag);
								}
								bWasRaised = true;
								e.Handled = true;
								break;
							}
						}
					}
				}
				if(!bWasRaised)
				{
					for(int i=0;i<m_LeftButtons.Count;i++)
					{
						ButtonProperty prop = m_LeftButtons[i];
						if(i < LeftBtns.Count)
						{
							lanvariaButton btn = LeftBtns[i] as lanvariaButton;
							if(btn.Enabled && prop.ShortCutKey == e.KeyData)
							{
								if (this.OnButtonPressed != null)
								{
									this.OnButtonPressed(prop.Tag);
								}
								bWasRaised = true;
								e.Handled = true;
								break;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}


	}

	/// <summary>
	/// Describes one bar button: its caption, shortcut caption, shortcut key and a Tag that
	/// identifies it to every lookup and to OnButtonPressed.
	/// </summary>
	public class ButtonProperty
	{
		string m_Name;
		string m_ShortCutName;
		object m_Tag;
		Keys m_ShortCutKey;
		bool m_Enable;

		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		public string ShortCutName
		{
			get
			{
				return m_ShortCutName;
			}
			set
			{
				m_ShortCutName = value;
			}
		}

		public object Tag
		{
			get
			{
				return m_Tag;
			}
			set
			{
				m_Tag = value;
			}
		}

		public Keys ShortCutKey
		{
			get
			{
				return m_ShortCutKey;
			}
			set
			{
				m_ShortCutKey = value;
			}
		}

		public bool Enable
		{
			get
			{
				return m_Enable;
			}
			set
			{
				m_Enable = value;
			}
		}

		/// <summary>
		/// New entries start enabled.
		/// </summary>
		public ButtonProperty(string name, string shortcuttext, Keys shortcutkey, object tag)
		{
			m_Name = name;
			m_ShortCutName = shortcuttext;
			m_ShortCutKey = shortcutkey;
			m_Tag = tag;
			m_Enable = true;
		}

	}
}
