/*
 * A user control that shows two grids side by side inside a panel inset one pixel from its edges,
 * with a one-pixel splitter between them. The control paints a border in that one-pixel margin,
 * and the splitter paints a short coloured mark level with the left grid's focused row. The left
 * grid's scroll, sort-end and focus-change events each force the splitter to repaint, so the mark
 * follows the row. Setting ColorGroup pushes one colour scheme to both grids, the border and the
 * splitter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using static galriTra.Controls.OGrid2;
using galriTra;

namespace galriTra.Controls
{
	public class ODoubleGrid : System.Windows.Forms.UserControl
	{
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;

		private Color m_SplitColor = Color.White;
		private Color m_MainColor = Color.White;
		private System.Windows.Forms.Panel pnlMain;

		private System.ComponentModel.Container components = null;
		private lanvariaGridUI grdLeft;
		private System.Windows.Forms.Splitter split;
		private lanvariaGridUI grdRight;

		/// <summary>
		/// конструктор
		/// </summary>
		public ODoubleGrid()
		{
			InitializeComponent();
			InitializeGridControl();
			// Runs after the designer setup so the colour-group scheme replaces the fixed colours
			// set in InitializeComponent.
			UpdateColorsAuto();
		}

		private void InitializeGridControl()
		{
			grdLeft.BorderWidth = 0;
			// Only the left grid's events are hooked, because the splitter mark is computed from
			// the left grid's state alone.
			grdLeft.TopPixelChanged += new System.EventHandler(grdLeft_TopPixelChanged);
			grdLeft.EndSorting += new System.EventHandler(grdLeft_EndSorting);
			grdLeft.FocusedRowChanged += new OGrid2.FocusedRowChangedEventHandler(grdLeft_SelectedIndexChanged);

			grdRight.BorderWidth = 0;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.pnlMain = new System.Windows.Forms.Panel();
			this.grdRight = new galriTra.Controls.lanvariaGridUI();
			this.split = new System.Windows.Forms.Splitter();
			this.grdLeft = new galriTra.Controls.lanvariaGridUI();
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlMain.Controls.Add(this.grdRight);
			this.pnlMain.Controls.Add(this.split);
			this.pnlMain.Controls.Add(this.grdLeft);
			this.pnlMain.Location = new System.Drawing.Point(1, 1);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(606, 342);
			this.pnlMain.TabIndex = 0;
			// 
			// grdRight
			// 
			this.grdRight.AllowColumnResize = true;
			this.grdRight.AllowSort = true;
			this.grdRight.BackColor = System.Drawing.Color.White;
			this.grdRight.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdRight.BorderWidth = 1;
			this.grdRight.ColorGroup = EColorGroup.cgOffice;
			this.grdRight.Columns = new OGrid2.CDataColumn[0];
			this.grdRight.DataSource = null;
			this.grdRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdRight.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdRight.HeaderHeight = 22;
			this.grdRight.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdRight.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdRight.LoadColumnWidthFromRegistry = true;
			this.grdRight.Location = new System.Drawing.Point(227, 0);
			this.grdRight.MultiSelect = false;
			this.grdRight.Name = "grdRight";
			this.grdRight.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdRight.Size = new System.Drawing.Size(379, 342);
			this.grdRight.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdRight.TabIndex = 26;
			this.grdRight.TopPixel = 0;
			this.grdRight.TopRowIndex = 0;
			// 
			// split
			// 
			this.split.Location = new System.Drawing.Point(224, 0);
			this.split.Name = "split";
			this.split.Size = new System.Drawing.Size(1, 342);
			this.split.TabIndex = 25;
			this.split.TabStop = false;
			this.split.Paint += new System.Windows.Forms.PaintEventHandler(this.split_Paint);
			// 
			// grdLeft
			// 
			this.grdLeft.AllowColumnResize = true;
			this.grdLeft.AllowSort = true;
			this.grdLeft.BackColor = System.Drawing.Color.White;
			this.grdLeft.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdLeft.BorderWidth = 1;
			this.grdLeft.ColorGroup = EColorGroup.cgOffice;
			this.grdLeft.Columns = new OGrid2.CDataColumn[0];
			this.grdLeft.DataSource = null;
			this.grdLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.grdLeft.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdLeft.HeaderHeight = 22;
			this.grdLeft.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdLeft.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdLeft.LoadColumnWidthFromRegistry = true;
			this.grdLeft.Location = new System.Drawing.Point(0, 0);
			this.grdLeft.MultiSelect = false;
			this.grdLeft.Name = "grdLeft";
			this.grdLeft.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdLeft.Size = new System.Drawing.Size(224, 342);
			this.grdLeft.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdLeft.TabIndex = 24;
			this.grdLeft.TopPixel = 0;
			this.grdLeft.TopRowIndex = 0;
			// 
			// ODoubleGrid
			// 
			this.Controls.Add(this.pnlMain);
			this.Name = "ODoubleGrid";
			this.Size = new System.Drawing.Size(608, 344);
			this.Resize += new System.EventHandler(this.ODoubleGrid_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ODoubleGrid_Paint);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public lanvariaGridUI LeftGrid
		{
			get
			{
				return grdLeft;
			}
		}

		public lanvariaGridUI RightGrid
		{
			get
			{
				return grdRight;
			}
		}

		/// <summary>
		/// цветовая группа
		/// </summary>
		public EColorGroup ColorGroup
		{
			get
			{
				return m_ColorGroup;
			}
			set
			{
				m_ColorGroup = value;
				UpdateColorsAuto();
			}
		}

		private void UpdateColorsAuto()
		{
			grdLeft.ColorGroup = m_ColorGroup;
			grdRight.ColorGroup = m_ColorGroup;

			grdLeft.HeaderColor = Color.White;
			// The enum value is used as an array index, so each ClientColors array needs an entry
			// for every EColorGroup value.
			grdLeft.SelectColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];

			// The right grid reuses the left grid's focused-row colour for its header, highlight
			// and splitter, so both halves match.
			grdRight.HeaderColor = grdLeft.SelectColor;
			grdRight.HighLightColor = grdLeft.SelectColor;
			grdRight.SelectColor = Color.Gainsboro;
			grdRight.SplitterColor = grdLeft.SelectColor;

			m_MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.Refresh();

			m_SplitColor = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
			split.Invalidate();
			split.Refresh();
		}

		private void ODoubleGrid_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Pen p = new Pen(m_MainColor, 1.0f);
			// One is subtracted because DrawRectangle includes the far edge; at 608x344 the
			// outline runs from (0,0) to (607,343).
			e.Graphics.DrawRectangle(p, 
				0, 0, 
				this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);

			p.Dispose();
		}

		private void split_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Pen p = new Pen(Color.Gainsboro, 1.0f);
			e.Graphics.DrawLine(p, new Point(0, 0), new Point(0, split.Height));
			// The mark is drawn only when the left grid has no visible scrollbar.
			if(!grdLeft.IsScrollVisible())
			{
				int gridRowWidth = grdLeft.RowHeight + grdLeft.RowSeparatorHeight;

				// The row's top is the header height plus whole rows minus the scroll offset. For
				// example, header 22, rows 20 plus separator 1, focused row 3 and TopPixel 0 give
				// 22 + 63 = 85, so the line runs from y 86 to 103.
				int focuserRow = grdLeft.HeaderHeight + 
					grdLeft.FocusedRowHandle * gridRowWidth -
					grdLeft.TopPixel;

				p.Color = grdLeft.SelectColor;
				e.Graphics.DrawLine(p, new Point(0, focuserRow + 1), 
					new Point(0, focuserRow + grdLeft.RowHeight - 2));
			}
			p.Dispose();
		}

		private void ODoubleGrid_Resize(object sender, System.EventArgs e)
		{
			Rectangle newPanelRect = this.ClientRectangle;
			// At 608x344 this gives a panel at (1,1) sized 606x342, leaving the margin where
			// ODoubleGrid_Paint draws the border.
			newPanelRect.Inflate(-1, -1);
			pnlMain.Bounds = newPanelRect;
		}

		private void grdLeft_EndSorting(object sender, System.EventArgs e)
		{
			// Invalidate followed by Refresh repaints the splitter at once, so the mark moves as
			// soon as sorting ends.
			split.Invalidate();
			split.Refresh();
		}

		private void grdLeft_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
		{
			split.Invalidate();
			split.Refresh();
		}

		private void grdLeft_TopPixelChanged(object sender, System.EventArgs e)
		{
			split.Invalidate();
			split.Refresh();
		}
	}
}
