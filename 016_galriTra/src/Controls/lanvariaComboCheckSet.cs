/*
 * A drop-down control whose popup holds a ComboCheckContainer with its tree of checkable items,
 * and whose text box shows how many of those items are ticked. The constructor makes the container
 * the popup control, wires the tree's node events to protected handlers that re-raise them as this
 * control's public events, and hooks the popup's open and close. Before each opening, QueryPopUp
 * fits the popup width to the control and recomputes its height from the item count, the opened
 * nodes and the screen space. On each closing, the text is rebuilt from the ticked items and then
 * OnCloseUp is raised.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using DevExpress.XtraEditors.ButtonPanel;
using lanvaria;
using lanvaria.Objects;


namespace galriTra.Controls
{
	/// <summary>
	/// Control TreeViewComboBox
	/// </summary>
	public partial class lanvariaComboCheckSet : PopupContainerEdit2
	{
		/// <summary>
		/// Raised by the handlers further down, which forward each matching tree event with the
		/// same arguments.
		/// </summary>
		public event DoOnNodeCheckedTreeSimple OnNodeChecked;
		public event DoOnNodeExpandedTreeSimple OnNodeExpanded;
		public event DoOnNodeDblClickedTreeSimple OnNodeDblClicked;
		public event DoOnNodeSelectedTreeSimple OnNodeSelected;
		public event ClosedEventHandler OnCloseUp;

		/// <summary>
		/// When true, the popup width is set to the control's own width each time the popup opens.
		/// </summary>
		private bool m_AutoWidth = true;
		private bool m_AutoHeight = true;
		/// <summary>
		/// Defaults to false; when set, UpdatePopupHeight never leaves the popup shorter than half
		/// the screen height minus 20.
		/// </summary>
		bool m_AutoHeightMinS2;

		public bool AutoWidth
		{
			get { return m_AutoWidth; }
			set { m_AutoWidth = value; }
		}

		public bool AutoHeight
		{
			get { return m_AutoHeight; }
			set { m_AutoHeight = value; }
		}

		public bool AutoHeightMinS2
		{
			get { return m_AutoHeightMinS2; }
			set { m_AutoHeightMinS2 = value; }
		}

		/// <summary>
		/// The setter recolours the control at once through SetColors, so a group change shows
		/// without other calls.
		/// </summary>
		public EColorGroup ColorGroup
		{
			get { return m_ColorGroup; }
			set { m_ColorGroup = value; SetColors(); }
		}

        /// <summary>
        /// Setting a width turns AutoWidth off, so QueryPopUp does not overwrite the chosen width
        /// at the next opening.
        /// </summary>
        [DefaultValue(200)]
        public int PopupWindowWidth
        {
            get
            {
                return Properties.PopupFormWidth;
            }
            set
            {
                Properties.PopupFormWidth = value;
                m_AutoWidth = false;
            }
        }

		/// <summary>
		/// Reads and writes the height of the popup container, which AutoHeight recomputes before
		/// each opening.
		/// </summary>
		public int PopupWindowHeight
		{
			get
			{
				return CheckContainer.Height;
			}
			set
			{
				CheckContainer.Height = value;
			}
		}

		/// <summary>
		/// The flat list of tree entries that UpdateText and GetCheckedItems walk; the setter swaps
		/// the whole collection in the inner tree.
		/// </summary>
		public TreeSimpleItemCollection Items
		{
			get
			{
				return CheckContainer.TreeCheck.Items;
			}
			set
			{
				CheckContainer.TreeCheck.Items = value;
			}
		}

		
		/// <summary>
		/// When false, closing the popup leaves Text as the caller set it.
		/// </summary>
		public bool ShouldUpdateText
		{
			get{return m_ShouldUpdateText;}
			set{m_ShouldUpdateText = value;}
		}
		public lanvariaTreeSimple BoxTree
		{
			get{return CheckContainer.TreeCheck;}
		}


		public TextEditStyles TextEditStyle
		{
			get { return this.Properties.TextEditStyle; }
			set { this.Properties.TextEditStyle = value; }
		}

		
		private ComboCheckContainer CheckContainer;
		protected bool m_ShouldUpdateText = true;

		/// <summary>
		/// Sets up a fixed, borderless, non-resizable popup that closes on lost focus or an outside
		/// click.
		/// </summary>
		public lanvariaComboCheckSet()
		{
			CheckContainer = new ComboCheckContainer();
			Properties.PopupControl = CheckContainer;

			Properties.AutoHeight = false;

			Properties.Closed += new ClosedEventHandler(Properties_Closed);

			Properties.AllowFocused = false;
			Properties.ShowPopupShadow = false;
			// The text cannot be typed in; it only changes through UpdateText or the Text setter.
			Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			Properties.PopupFormWidth = 200;
			Properties.ShowPopupCloseButton = false;
			Properties.CloseOnLostFocus = true;
			Properties.CloseOnOuterMouseClick = true;
			Properties.PopupBorderStyle = PopupBorderStyles.NoBorder;
			Properties.PopupSizeable = false;

			Properties.Appearance.Options.UseBorderColor = true;
			Properties.AppearanceDisabled.Options.UseBorderColor = true;
			Properties.AppearanceDisabled.Options.UseBackColor = true;

			CheckContainer.TreeCheck.NodeChecked += new DoOnNodeCheckedTreeSimple(TreeCheck_NodeChecked);
			CheckContainer.TreeCheck.NodeExpanded += new DoOnNodeExpandedTreeSimple(TreeCheck_NodeExpanded);
			CheckContainer.TreeCheck.NodeDblClicked += new DoOnNodeDblClickedTreeSimple(TreeCheck_NodeDblClicked);
			CheckContainer.TreeCheck.NodeSelected += new DoOnNodeSelectedTreeSimple(TreeCheck_NodeSelected);
			// Ticks made from the tree's popup menu are routed through the same handler as
			// ordinary ticks.
			CheckContainer.TreeCheck.NodeCheckedFromPopupMenu += new DoOnNodeExpandedTreeSimple(TreeCheck_NodeCheckedFromPopupMenu);

			this.QueryPopUp += new System.ComponentModel.CancelEventHandler(lanvariaComboCheckSet_QueryPopUp);
			this.Height = 19;
			this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);

			// Both handlers only invalidate, so the control repaints whenever it gains or loses
			// focus.
			this.GotFocus += new EventHandler(lanvariaComboCheckSet_GotFocus);
			this.LostFocus += new EventHandler(lanvariaComboCheckSet_LostFocus);
		}

		/// <summary>
		/// Every colour comes from the ClientColors tables indexed by the numeric value of
		/// m_ColorGroup, except the tree's background, which is always white.
		/// </summary>
		void SetColors()
		{
			Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Properties.AppearanceDisabled.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];

			this.CheckContainer.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.CheckContainer.TreeCheck.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.CheckContainer.TreeCheck.BackColor = Color.White;
			this.CheckContainer.TreeCheck.ScrollArrowsColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.CheckContainer.TreeCheck.ScrollColor = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
			this.CheckContainer.TreeCheck.SelColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
			this.CheckContainer.TreeCheck.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.CheckContainer.TreeCheck.ColorGroup = m_ColorGroup;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			if (this != null)
			return;

			DrawButton(e);
		}

		void DrawButton(PaintEventArgs e)
		{
			Rectangle r = this.ClientRectangle;

			if (Focused)
			{
				Pen pp = new Pen(Properties.Appearance.BorderColor);
				pp.DashStyle = DashStyle.Dot;
				e.Graphics.DrawRectangle(pp, r.Left + 2, r.Top + 2, r.Width - 24, r.Height - 5);
				pp.Dispose();
			}

			if (UseBorder)
			{
				r.Inflate(-1, -1);
				r.X = r.Right - 20;
				r.Width = 20;
			}
			else
			{
				r.X = r.Right - 20;
				r.Width = 20;
			}

			Color bcolor = (Enabled ? Properties.Appearance.BackColor : Properties.AppearanceDisabled.BackColor);
			if (bcolor == Color.Empty)
				bcolor = (Enabled ? Color.FromKnownColor(KnownColor.Window) : Color.FromKnownColor(KnownColor.InactiveBorder));
			
			using (SolidBrush b = new SolidBrush(bcolor))
			{
				e.Graphics.FillRectangle(b, r);
				r.Inflate(0, -(r.Height - 16)/2);
				b.Color = Properties.Appearance.BorderColor;
				Pen pen = new Pen(Properties.Appearance.BorderColor);
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				e.Graphics.FillPolygon(b, new PointF[] { new Point(r.X + 6, r.Y + 6), new Point(r.X + 12, r.Y + 6), new Point(r.X + 9, r.Y + 9) });
				e.Graphics.DrawPolygon(pen, new PointF[] { new Point(r.X + 6, r.Y + 6), new Point(r.X + 12, r.Y + 6), new Point(r.X + 9, r.Y + 9) });
				pen.Dispose();
			}
		}
		
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}
		
		/// <summary>
		/// Every entry of Items, children included, is counted. For example, 3 ticked entries give the
		/// language-specific phrase for 3 objects, and 0 gives the "not selected" text.
		/// </summary>
		public virtual void UpdateText()
		{
			int tsCount = 0;

			for (int i=0; i < CheckContainer.TreeCheck.Items.Count; i++)
			{
				TreeSimpleItemInfo item = CheckContainer.TreeCheck.Items[i];
				if (item.Checked)
					tsCount++;
			}

			if (tsCount > 0)
				Text = TextRuler.GetLangNumber(tsCount, true, ENumberText.Elements);
			else
				Text = Lang.Get("cli.controls.tree.notselected","Не выбрано");
			OnQueryDisplayText();
		}

		/// <summary>
		/// Returns the ticked entries of Items in list order, as a new ArrayList; it is empty when
		/// nothing is ticked.
		/// </summary>
		public ArrayList GetCheckedItems()
		{
			ArrayList alChecked = new ArrayList();
			alChecked.Clear();
            foreach (TreeSimpleItemInfo item in Items)
            {
                if (item.Checked)
                    alChecked.Add(item);
            }
			return alChecked;
		}

		public void Redraw()
		{
			this.CheckContainer.TreeCheck.Redraw();
		}

		public void RedrawFull()
		{
			this.CheckContainer.TreeCheck.Redraw(true);
		}

		public void SortByName()
		{
			CheckContainer.SortByName();
		}

		public void Sort(IComparer cmp)
		{
			CheckContainer.Sort(cmp);
		}

		protected virtual void TreeCheck_NodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			if (OnNodeChecked != null)
				OnNodeChecked(item, Value);
		}

		protected virtual void TreeCheck_NodeExpanded(TreeSimpleItemInfo item, bool Value)
		{
			if (OnNodeExpanded != null)
				OnNodeExpanded(item, Value);
		}

		protected virtual void TreeCheck_NodeDblClicked(TreeSimpleItemInfo item)
		{
			if (OnNodeDblClicked != null)
				OnNodeDblClicked(item);
		}

		protected virtual void TreeCheck_NodeSelected(TreeSimpleItemInfo item)
		{
			if (OnNodeSelected != null)
				OnNodeSelected(item);
		}

		/// <summary>
		/// The text is updated before OnCloseUp is raised, so handlers of that event already see
		/// the new count.
		/// </summary>
		protected virtual void Properties_Closed(object sender, System.EventArgs e)
		{
			if (m_ShouldUpdateText) 
				UpdateText();

			if (OnCloseUp != null)
				OnCloseUp(this, e);
		}

		/// <summary>
		/// Does nothing when AutoHeight is off, so the last height set through PopupWindowHeight
		/// stays.
		/// </summary>
		public void UpdatePopupHeight()
		{
			if (AutoHeight)
			{
				int PopupHeight = 0;
				int itemscount = this.Items.Count;
				int itemheight = this.BoxTree.ItemHeight;
				int scrHeight = Screen.GetWorkingArea(RectangleToScreen(ClientRectangle)).Height;
				Point curpos = PointToScreen(new Point(0,0));
				// Takes the larger of the space below the control and the space above it, each
				// less 10. With a 1000-pixel screen and a 19-pixel control at y 600, below gives
				// 371 and above gives 590, so 590.
				int maxHeight = Math.Max(scrHeight - curpos.Y - this.Height - 10, curpos.Y - 10);
				int maxHeightHalf = scrHeight / 2 - 20;
				
				int maxVisible = scrHeight/itemheight;
				int realvisible = 0;
				int i;
				
				// Counts top-level entries and entries whose direct parent is Opened, and stops
				// once the count passes the number of rows that fit on the screen.
				for (i=0; i<BoxTree.Items.Count; i++)
				{
					if (BoxTree.Items[i].Parent == null)
						realvisible += 1;
					else 
						if (BoxTree.Items[i].Parent.Opened)
							realvisible += 1;

					if (realvisible > maxVisible)
						break;
				}

				// Half the screen is the fallback. With 20-pixel rows on a 1000-pixel screen the
				// half is 480. Ten entries need 200, so the height is 210. With 40 visible entries
				// and the 590 limit above, both sizes exceed 590, so the height is 590. With 28
				// visible entries, 560 lies between 480 and 590, so the height is 570.
				PopupHeight = maxHeightHalf;

				if (itemscount * itemheight <= (maxHeightHalf))
					PopupHeight = itemscount * itemheight + 10;
				else if (realvisible * itemheight <= (maxHeightHalf))
					PopupHeight = maxHeightHalf;
				else if (itemscount * itemheight > maxHeight && realvisible * itemheight > maxHeight)
					PopupHeight = maxHeight;
				else if (itemscount * itemheight > maxHeightHalf && realvisible * itemheight > maxHeightHalf)
					PopupHeight = realvisible * itemheight + 10;
				
				// With this flag set, the ten-entry case above grows from 210 to 480.
				if (this.m_AutoHeightMinS2 && PopupHeight < maxHeightHalf)
					PopupHeight = maxHeightHalf;
				
				PopupWindowHeight = PopupHeight;

				return;

			}
		}

		/// <summary>
		/// Runs before the popup opens, so the size reflects the control's current width, screen
		/// position and opened nodes.
		/// </summary>
		protected virtual void lanvariaComboCheckSet_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.AutoWidth)
				this.Properties.PopupFormWidth = this.Width;

			UpdatePopupHeight();
			
		}

		/// <summary>
		/// Going through TreeCheck_NodeChecked means overrides of that handler and OnNodeChecked
		/// subscribers receive menu ticks as well.
		/// </summary>
		private void TreeCheck_NodeCheckedFromPopupMenu(TreeSimpleItemInfo item, bool Value)
		{
			this.TreeCheck_NodeChecked(item,Value);
		}

		private void lanvariaComboCheckSet_GotFocus(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		private void lanvariaComboCheckSet_LostFocus(object sender, EventArgs e)
		{
			this.Invalidate();
		}
	}
}
