/*
 * Draws and handles one row of a checkbox tree as an owner-painted CheckBox: dotted guide lines
 * for each nesting level, an optional expand/collapse box, a square check box with a cross mark,
 * and clipped text with an optional gray suffix. OnPaint and OnMouseDown compute the same geometry
 * from LeftMargin, TopMargin, Step, StepSize, RectSize and PlusSize, so a layout change in one
 * must be mirrored in the other. Mouse hits become the five node events, which a container
 * subscribes to; the can-check handler is asked before a toggle and can cancel it. Most colour and
 * layout setters call Invalidate, but DrawBox, Step, StepSize, StepLine, StepPlusImage and
 * ColorGroup do not request a repaint themselves.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using galriTra;
namespace galriTra.Controls.Tree
{
	/// <summary>
	/// Handler signature for a single click on a node row; the sender is the node itself.
	/// </summary>
	public delegate void DoNodeClick(lanvariaTreeCheckBox s);

	public delegate void DoNodeDblClick(lanvariaTreeCheckBox s);

	/// <summary>
	/// Value is the new Checked state after the toggle.
	/// </summary>
	public delegate void DoNodeCheck(lanvariaTreeCheckBox s, bool Value);

	/// <summary>
	/// Value is true when the node is being expanded and false when it is being collapsed.
	/// </summary>
	public delegate void DoNodeExpand(lanvariaTreeCheckBox s, bool Value);

	/// <summary>
	/// Returning false cancels the toggle; Value is the Checked state before the toggle, not the
	/// requested one.
	/// </summary>
	public delegate bool DoNodeCanCheck(lanvariaTreeCheckBox s, bool Value);

	/// <summary>
	/// Row height is the control's Height; all vertical positions are centred on Height / 2 plus
	/// TopMargin.
	/// </summary>
	public class lanvariaTreeCheckBox : CheckBox
	{
		private Color m_NotCheckedColor = Color.FromArgb(200,200,200);	//Цвет checkBox при выключении

		private Color m_DisabledColor = Color.FromArgb(248,249,250);	//Цвет checkBox при выключении

		private Color m_MainColor = Color.FromArgb(185,214,153);		//Цвет checkBox при включении

		private Color m_RectColor = Color.FromArgb(185,214,153);		//Цвет рамки checkBox

		/// <summary>
		/// Also colours the expand box and the check cross, not only the guide lines.
		/// </summary>
		private Color m_MarkColor = Color.FromArgb(185,214,153);		//Цвет линий Step

		/// <summary>
		/// Fill of the check box when Gray is set and the row is not selected.
		/// </summary>
		private Color m_GrayColor = Color.FromArgb(234,238,242);

		/// <summary>
		/// Fill of the check box when Selected; it takes priority over the gray fill.
		/// </summary>
		private Color m_SelColor = Color.FromArgb(245,247,236);

		/// <summary>
		/// Setting ColorGroup overwrites the colours only while this is true, so this must be set
		/// first.
		/// </summary>
		private bool m_UseColorGroup;

		private EColorGroup m_ColorGroup;

		/// <summary>
		/// When false, no check box is drawn, text starts at the box position, and clicks never
		/// toggle Checked.
		/// </summary>
		private bool m_DrawBox = true;

		private bool m_CheckByRow;

		/// <summary>
		/// Pixel width of one nesting level; the box of a node at depth Step starts at LeftMargin +
		/// Step * StepSize.
		/// </summary>
		private int m_StepSize = 24;

		/// <summary>
		/// Empty hides the expand box; "+" draws a plus, and any other non-empty value draws a
		/// minus.
		/// </summary>
		private string m_StepPlusImage = "";

		/// <summary>
		/// One character per level from 0 to Step - 1: '|' draws a full vertical guide, '+' a full
		/// guide with a branch to the right, '-' an upper half guide with a branch; other
		/// characters draw nothing. OnPaint reads one character per level with Substring, so the
		/// string needs at least Step characters.
		/// </summary>
		private string m_StepLine = "";

		/// <summary>
		/// Nesting depth of the node, 0 for a top-level row.
		/// </summary>
		private int m_Step;

		/// <summary>
		/// When true, clicks on the box do not toggle Checked but still fall through to the click
		/// handlers.
		/// </summary>
		private bool m_BlockCheckBoxes;

		private bool m_Selected;

		private bool m_Gray;

		/// <summary>
		/// Side length of the square check box in pixels; it also places each guide line at
		/// RectSize / 2 inside its level.
		/// </summary>
		private int m_RectSize = 13;

		/// <summary>
		/// Shown in parentheses after the text in a fixed gray, and only when the main text fits
		/// uncut.
		/// </summary>
		private string m_GrayText = "";

		private int m_LeftMargin = 3;

		private int m_TopMargin;

		/// <summary>
		/// Side of the expand box; with 9 the drawn rectangle starts at centre - 4 and spans 8
		/// pixels.
		/// </summary>
		private int PlusSize = 9;

		/// <summary>
		/// Backing fields of the custom event accessors; null means no listener.
		/// </summary>
		private DoNodeClick nodeClickHandler;

		private DoNodeDblClick nodeDblClickHandler;

		private DoNodeCheck nodeCheckHandler;

		private DoNodeExpand nodeExpandHandler;

		private DoNodeCanCheck nodeCanCheckHandler;

		public Color NotCheckedColor
		{
			get
			{
				return m_NotCheckedColor;
			}
			set
			{
				m_NotCheckedColor = value;
				Invalidate();
			}
		}

		public Color DisabledColor
		{
			get
			{
				return m_DisabledColor;
			}
			set
			{
				m_DisabledColor = value;
				Invalidate();
			}
		}

		public Color MainColor
		{
			get
			{
				return m_MainColor;
			}
			set
			{
				m_MainColor = value;
				// Frame and mark colours follow MainColor, so a later MainColor overrides any
				// separate setting of them.
				m_RectColor = m_MainColor;
				m_MarkColor = m_MainColor;
				Invalidate();
			}
		}

		public Color GrayColor
		{
			get
			{
				return m_GrayColor;
			}
			set
			{
				m_GrayColor = value;
				Invalidate();
			}
		}

		public Color SelColor
		{
			get
			{
				return m_SelColor;
			}
			set
			{
				m_SelColor = value;
				Invalidate();
			}
		}

		public bool UseColorGroup
		{
			get
			{
				return m_UseColorGroup;
			}
			set
			{
				m_UseColorGroup = value;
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
				// The enum value indexes the ClientColors tables; when UseColorGroup is false only
				// the group is stored.
				m_ColorGroup = value;
				if (m_UseColorGroup)
				{
					m_MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
					m_RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];
					m_MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
					m_GrayColor = ClientColors.c_Shadow[(int)m_ColorGroup];
					m_SelColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
					m_NotCheckedColor = ClientColors.c_Shadow[(int)m_ColorGroup];
					m_DisabledColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
				}
			}
		}

		public bool DrawBox
		{
			get
			{
				return m_DrawBox;
			}
			set
			{
				m_DrawBox = value;
			}
		}

		public bool CheckByRow
		{
			get
			{
				return m_CheckByRow;
			}
			set
			{
				m_CheckByRow = value;
				Invalidate();
			}
		}

		public int StepSize
		{
			get
			{
				return m_StepSize;
			}
			set
			{
				m_StepSize = value;
			}
		}

		public int Step
		{
			get
			{
				return m_Step;
			}
			set
			{
				m_Step = value;
			}
		}

		public string StepPlusImage
		{
			get
			{
				return m_StepPlusImage;
			}
			set
			{
				m_StepPlusImage = value;
			}
		}

		public string StepLine
		{
			get
			{
				return m_StepLine;
			}
			set
			{
				m_StepLine = value;
			}
		}

		public bool BlockCheckBoxes
		{
			get
			{
				return m_BlockCheckBoxes;
			}
			set
			{
				m_BlockCheckBoxes = value;
			}
		}

		public bool Selected
		{
			get
			{
				return m_Selected;
			}
			set
			{
				m_Selected = value;
				Invalidate();
			}
		}

		public bool Gray
		{
			get
			{
				return m_Gray;
			}
			set
			{
				m_Gray = value;
				Invalidate();
			}
		}

		public int RectSize
		{
			get
			{
				return m_RectSize;
			}
			set
			{
				m_RectSize = value;
				Invalidate();
			}
		}

		public string GrayText
		{
			get
			{
				return m_GrayText;
			}
			set
			{
				m_GrayText = value;
				Invalidate();
			}
		}

		public int LeftMargin
		{
			get
			{
				return m_LeftMargin;
			}
			set
			{
				m_LeftMargin = value;
				Invalidate();
			}
		}

		public int TopMargin
		{
			get
			{
				return m_TopMargin;
			}
			set
			{
				m_TopMargin = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Lock-free add and remove: each combines onto a snapshot and publishes it with
		/// CompareExchange, retrying if another thread changed the field in between. The other four
		/// events use the same pattern.
		/// </summary>
		public event DoNodeClick OnNodeClick
		{
			add
			{
				DoNodeClick doNodeClick;
				DoNodeClick onNodeClick = nodeClickHandler;
				do
				{
					doNodeClick = onNodeClick;
					DoNodeClick updated = (DoNodeClick)Delegate.Combine(doNodeClick, value);
					onNodeClick = System.Threading.Interlocked.CompareExchange(ref nodeClickHandler, updated, doNodeClick);
				}
				while (onNodeClick != doNodeClick);
			}
			remove
			{
				DoNodeClick doNodeClick;
				DoNodeClick onNodeClick = nodeClickHandler;
				do
				{
					doNodeClick = onNodeClick;
					DoNodeClick updated = (DoNodeClick)Delegate.Remove(doNodeClick, value);
					onNodeClick = System.Threading.Interlocked.CompareExchange(ref nodeClickHandler, updated, doNodeClick);
				}
				while (onNodeClick != doNodeClick);
			}
		}

		public event DoNodeDblClick OnNodeDblClick
		{
			add
			{
				DoNodeDblClick doNodeDblClick;
				DoNodeDblClick onNodeDblClick = nodeDblClickHandler;
				do
				{
					doNodeDblClick = onNodeDblClick;
					DoNodeDblClick updated = (DoNodeDblClick)Delegate.Combine(doNodeDblClick, value);
					onNodeDblClick = System.Threading.Interlocked.CompareExchange(ref nodeDblClickHandler, updated, doNodeDblClick);
				}
				while (onNodeDblClick != doNodeDblClick);
			}
			remove
			{
				DoNodeDblClick doNodeDblClick;
				DoNodeDblClick onNodeDblClick = nodeDblClickHandler;
				do
				{
					doNodeDblClick = onNodeDblClick;
					DoNodeDblClick updated = (DoNodeDblClick)Delegate.Remove(doNodeDblClick, value);
					onNodeDblClick = System.Threading.Interlocked.CompareExchange(ref nodeDblClickHandler, updated, doNodeDblClick);
				}
				while (onNodeDblClick != doNodeDblClick);
			}
		}

		public event DoNodeCheck OnNodeCheck
		{
			add
			{
				DoNodeCheck doNodeCheck;
				DoNodeCheck onNodeCheck = nodeCheckHandler;
				do
				{
					doNodeCheck = onNodeCheck;
					DoNodeCheck updated = (DoNodeCheck)Delegate.Combine(doNodeCheck, value);
					onNodeCheck = System.Threading.Interlocked.CompareExchange(ref nodeCheckHandler, updated, doNodeCheck);
				}
				while (onNodeCheck != doNodeCheck);
			}
			remove
			{
				DoNodeCheck doNodeCheck;
				DoNodeCheck onNodeCheck = nodeCheckHandler;
				do
				{
					doNodeCheck = onNodeCheck;
					DoNodeCheck updated = (DoNodeCheck)Delegate.Remove(doNodeCheck, value);
					onNodeCheck = System.Threading.Interlocked.CompareExchange(ref nodeCheckHandler, updated, doNodeCheck);
				}
				while (onNodeCheck != doNodeCheck);
			}
		}

		public event DoNodeExpand OnNodeExpand
		{
			add
			{
				DoNodeExpand doNodeExpand;
				DoNodeExpand onNodeExpand = nodeExpandHandler;
				do
				{
					doNodeExpand = onNodeExpand;
					DoNodeExpand updated = (DoNodeExpand)Delegate.Combine(doNodeExpand, value);
					onNodeExpand = System.Threading.Interlocked.CompareExchange(ref nodeExpandHandler, updated, doNodeExpand);
				}
				while (onNodeExpand != doNodeExpand);
			}
			remove
			{
				DoNodeExpand doNodeExpand;
				DoNodeExpand onNodeExpand = nodeExpandHandler;
				do
				{
					doNodeExpand = onNodeExpand;
					DoNodeExpand updated = (DoNodeExpand)Delegate.Remove(doNodeExpand, value);
					onNodeExpand = System.Threading.Interlocked.CompareExchange(ref nodeExpandHandler, updated, doNodeExpand);
				}
				while (onNodeExpand != doNodeExpand);
			}
		}

		public event DoNodeCanCheck OnNodeCanCheck
		{
			add
			{
				DoNodeCanCheck doNodeCanCheck;
				DoNodeCanCheck onNodeCanCheck = nodeCanCheckHandler;
				do
				{
					doNodeCanCheck = onNodeCanCheck;
					DoNodeCanCheck updated = (DoNodeCanCheck)Delegate.Combine(doNodeCanCheck, value);
					onNodeCanCheck = System.Threading.Interlocked.CompareExchange(ref nodeCanCheckHandler, updated, doNodeCanCheck);
				}
				while (onNodeCanCheck != doNodeCanCheck);
			}
			remove
			{
				DoNodeCanCheck doNodeCanCheck;
				DoNodeCanCheck onNodeCanCheck = nodeCanCheckHandler;
				do
				{
					doNodeCanCheck = onNodeCanCheck;
					DoNodeCanCheck updated = (DoNodeCanCheck)Delegate.Remove(doNodeCanCheck, value);
					onNodeCanCheck = System.Threading.Interlocked.CompareExchange(ref nodeCanCheckHandler, updated, doNodeCanCheck);
				}
				while (onNodeCanCheck != doNodeCanCheck);
			}
		}

		public lanvariaTreeCheckBox()
		{
			// Focus changes repaint the control so the dotted focus square inside the box appears
			// or disappears.
			GotFocus += lanvariaTreeCheckBox_GotFocus;
			LostFocus += lanvariaTreeCheckBox_LostFocus;
			// Replaces the inherited font with one at CGraphic.DefaultFontSize.
			Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);
		}

		/// <summary>
		/// Draws in this order: background, selection lines, guides, expand box, check box, text.
		/// Later layers cover earlier ones, so the expand box fill hides the guide beneath it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Left edge of the check box. With LeftMargin 3, Step 2 and StepSize 24 it is 3 + 48 =
			// 51.
			int x = LeftMargin + m_Step * m_StepSize;
			Brush brush = new SolidBrush(base.BackColor);
			e.Graphics.FillRectangle(brush, e.ClipRectangle);
			brush.Dispose();
			Pen pen = new Pen(m_MarkColor, 1f);
			pen.DashStyle = DashStyle.Dot;
			// A selected row gets dotted lines along its top and bottom edges.
			if (Selected)
			{
				e.Graphics.DrawLine(pen, new Point(0, 0), new Point(base.Width, 0));
				e.Graphics.DrawLine(pen, new Point(0, base.Height - 1), new Point(base.Width, base.Height - 1));
			}
			Point guideTop = default(Point);
			Point guideMiddle = default(Point);
			Point guideBottom = default(Point);
			Point branchStart = default(Point);
			Point branchEnd = default(Point);
			Rectangle rectangle;
			// Level i has its guide at i * StepSize + RectSize / 2 + LeftMargin, which with the
			// defaults is 9 for level 0 and 33 for level 1. The branch runs to i * StepSize +
			// StepSize + LeftMargin - 2, which is 25 for level 0, two pixels before the box of a
			// node one level deeper.
			for (int i = 0; i < m_Step; i++)
			{
				int levelOffset = i * m_StepSize;
				guideTop = new Point(levelOffset + RectSize / 2 + LeftMargin, 1);
				guideMiddle = new Point(levelOffset + RectSize / 2 + LeftMargin, base.Height / 2 + TopMargin);
				guideBottom = new Point(levelOffset + RectSize / 2 + LeftMargin, base.Height);
				branchStart = new Point(levelOffset + RectSize / 2 + LeftMargin, base.Height / 2 + TopMargin);
				branchEnd = new Point(levelOffset + m_StepSize + LeftMargin - 2, base.Height / 2 + TopMargin);
				switch (m_StepLine.Substring(i, 1))
				{
				case "|":
					e.Graphics.DrawLine(pen, guideTop, guideBottom);
					break;
				case "+":
					e.Graphics.DrawLine(pen, guideTop, guideBottom);
					e.Graphics.DrawLine(pen, branchStart, branchEnd);
					break;
				case "-":
					e.Graphics.DrawLine(pen, guideTop, guideMiddle);
					e.Graphics.DrawLine(pen, branchStart, branchEnd);
					break;
				}
			}
			// The expand box is centred on the guide of level Step - 1, so it sits on the parent's
			// guide line. With Step 2 the centre X is 33 and the rectangle runs from 29 to 37.
			if (m_StepPlusImage != "")
			{
				guideMiddle = new Point((m_Step - 1) * m_StepSize + RectSize / 2 + LeftMargin, base.Height / 2 + TopMargin);
				Rectangle rect = new Rectangle(guideMiddle.X - PlusSize / 2, guideMiddle.Y - PlusSize / 2, PlusSize - 1, PlusSize - 1);
				Brush boxBrush = new SolidBrush(base.BackColor);
				Pen boxPen = new Pen(m_MarkColor, 1f);
				e.Graphics.FillRectangle(boxBrush, rect);
				e.Graphics.DrawRectangle(boxPen, rect);
				// The horizontal stroke is always drawn and gives a minus; the vertical stroke
				// added for "+" turns it into a plus.
				e.Graphics.DrawLine(boxPen, guideMiddle.X - PlusSize / 2 + 2, guideMiddle.Y, guideMiddle.X + PlusSize / 2 - 2, guideMiddle.Y);
				if (m_StepPlusImage == "+")
				{
					e.Graphics.DrawLine(boxPen, guideMiddle.X, guideMiddle.Y - PlusSize / 2 + 2, guideMiddle.X, guideMiddle.Y + PlusSize / 2 - 2);
				}
				boxPen.Dispose();
				boxBrush.Dispose();
			}
			pen.Dispose();
			// Fill priority: the disabled colour when the control is disabled, otherwise
			// selection, then gray, then the background.
			if (m_DrawBox)
			{
				if (base.Enabled)
				{
					if (Selected)
					{
						brush = new SolidBrush(m_SelColor);
					}
					else if (Gray)
					{
						brush = new SolidBrush(m_GrayColor);
					}
					else
					{
						brush = new SolidBrush(base.BackColor);
					}
				}
				else
				{
					brush = new SolidBrush(m_DisabledColor);
				}
				// Vertically centred: with Height 20, RectSize 13 and TopMargin 0 the top is (20 -
				// 13) / 2 = 3.
				rectangle = new Rectangle(x, TopMargin + (base.Height - RectSize) / 2, RectSize, RectSize);
				e.Graphics.FillRectangle(brush, rectangle);
				brush.Dispose();
				rectangle = new Rectangle(x, TopMargin + (base.Height - RectSize) / 2, RectSize, RectSize);
				pen = new Pen(m_RectColor);
				e.Graphics.DrawRectangle(pen, rectangle);
				if (Focused)
				{
					Pen focusPen = new Pen(m_RectColor);
					focusPen.DashStyle = DashStyle.Dot;
					// Inset by 2 on each side, so with RectSize 13 the focus square is 9 pixels
					// wide.
					Rectangle focusRect = new Rectangle(x + 2, TopMargin + (base.Height - RectSize) / 2 + 2, RectSize - 4, RectSize - 4);
					e.Graphics.DrawRectangle(focusPen, focusRect);
					focusPen.Dispose();
				}
				if (base.Checked)
				{
					pen = new Pen(m_MarkColor);
					pen.Width = 2f;
					// The cross runs between quarter points; with RectSize 13 it goes from offset
					// 3 to 3 * 13 / 4 + 1 = 10 on both axes.
					e.Graphics.DrawLine(pen, x + RectSize / 4, TopMargin + (base.Height - RectSize) / 2 + RectSize / 4, x + 3 * RectSize / 4 + 1, TopMargin + (base.Height - RectSize) / 2 + 3 * RectSize / 4 + 1);
					e.Graphics.DrawLine(pen, x + 3 * RectSize / 4 + 1, TopMargin + (base.Height - RectSize) / 2 + RectSize / 4, x + RectSize / 4, TopMargin + (base.Height - RectSize) / 2 + 3 * RectSize / 4 + 1);
				}
				pen.Dispose();
			}
			// Text starts three pixels right of the box, or at the box position when no box is
			// drawn.
			int textX = x + (m_DrawBox ? (RectSize + 3) : 0);
			e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
			brush = new SolidBrush(base.ForeColor);
			int textY = TopMargin + base.Height / 2;
			string text = base.Text;
			// The text is cut to the remaining width, and the result differs from Text only when
			// it was shortened.
			text = TextFunctions.GetTextInWidth(e.Graphics, text, Font, base.Width - textX);
			SizeF sizeF = default(SizeF);
			// The measured width places the gray suffix right after the main text.
			sizeF = e.Graphics.MeasureString(text, Font);
			e.Graphics.DrawString(text, Font, brush, textX, textY, ClientStatic.SF_NearCenter_dots);
			// The suffix is shown only when the main text was not shortened, and it is itself cut
			// to the width that is left.
			if (text == base.Text && GrayText != "")
			{
				brush = new SolidBrush(Color.FromArgb(131, 130, 129));
				text = "(" + GrayText + ")";
				text = TextFunctions.GetTextInWidth(e.Graphics, text, Font, base.Width - textX - sizeF.Width);
				e.Graphics.DrawString(text, Font, brush, textX + sizeF.Width, textY, ClientStatic.SF_NearCenter_dots);
			}
			brush.Dispose();
		}

		/// <summary>
		/// Hit tests run in this order: expand box, check box, then row click. A hit on either box
		/// ends the method only when a matching handler is subscribed; otherwise the click falls
		/// through to the later tests.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			int boxX = LeftMargin + m_Step * m_StepSize;
			Point plusCenter = default(Point);
			// Same expand box geometry as OnPaint. Its edges count as hits here, while the check
			// box test below uses strict bounds.
			plusCenter = new Point((m_Step - 1) * m_StepSize + RectSize / 2 + LeftMargin, base.Height / 2 + TopMargin);
			Rectangle rectangle = new Rectangle(plusCenter.X - PlusSize / 2, plusCenter.Y - PlusSize / 2, PlusSize - 1, PlusSize - 1);
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			bool expanding = false;
			if (m_StepPlusImage != "" && e.X >= rectangle.Left && e.X <= rectangle.Left + rectangle.Width && e.Y >= rectangle.Top && e.Y <= rectangle.Top + rectangle.Height)
			{
				// A minus means the node is open, so clicking collapses it and stores a plus;
				// anything else expands and stores a minus. The new glyph is stored before
				// listeners run.
				switch (m_StepPlusImage)
				{
				case "-":
					expanding = false;
					m_StepPlusImage = "+";
					break;
				default:
					expanding = true;
					m_StepPlusImage = "-";
					break;
				}
				if (nodeExpandHandler != null)
				{
					nodeExpandHandler(this, expanding);
					return;
				}
			}
			// Strict bounds exclude the frame pixels, so with boxX 51 and RectSize 13, X must be
			// between 52 and 63.
			if (m_DrawBox && e.X > boxX && e.X < boxX + RectSize && e.Y > TopMargin + (base.Height - RectSize) / 2 && e.Y < TopMargin + (base.Height - RectSize) / 2 + RectSize && !BlockCheckBoxes)
			{
				// The can-check handler sees the state before the toggle and can cancel it.
				if (nodeCanCheckHandler != null && !nodeCanCheckHandler(this, base.Checked))
				{
					return;
				}
				base.Checked = !base.Checked;
				if (nodeCheckHandler != null)
				{
					nodeCheckHandler(this, base.Checked);
					return;
				}
			}
			// Clicks more than 20 pixels left of the box, in the guide area, raise no click
			// events; with boxX 51 that is any X below 31.
			if (e.X < boxX - 20)
			{
				return;
			}
			// A count of 1 raises click and 2 raises double-click; higher counts raise nothing.
			if (e.Clicks == 1)
			{
				if (nodeClickHandler != null)
				{
					nodeClickHandler(this);
				}
			}
			else if (e.Clicks == 2 && nodeDblClickHandler != null)
			{
				nodeDblClickHandler(this);
			}
		}

		private void lanvariaTreeCheckBox_GotFocus(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void lanvariaTreeCheckBox_LostFocus(object sender, EventArgs e)
		{
			Invalidate();
		}
	}
}
