/*
 * A scrollable tree control drawn from a pool of row cells rather than one control per node. Items
 * is a flat list of nodes linked by Parent IDs. Redraw flattens the open part of the tree into
 * VisibleList and StepList. It caches that result and fills the cells in cbc with the rows from
 * FirstVisible on. Cell events come back as a row index within the pool; each handler maps it
 * through VisibleList, updates the node, redraws and raises the matching public event. The scroll
 * bar and the mouse wheel both move FirstVisible.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for lanvariaTree.
	/// </summary>
	public class lanvariaTree : System.Windows.Forms.UserControl
	{
		#region Variables

		private System.ComponentModel.Container components;

		private System.Drawing.Color m_BackColor = System.Drawing.Color.White;
		private System.Drawing.Color m_ScrollArrowsColor = System.Drawing.Color.FromArgb(152,192,109);
		private System.Drawing.Color m_ScrollColor = System.Drawing.Color.FromArgb(230, 237, 217);
		private System.Drawing.Color m_SelColor = System.Drawing.Color.FromArgb(245, 247, 236);
		private System.Drawing.Color m_BorderColor = System.Drawing.Color.FromArgb(185, 214, 153);

		private lanvariaScrollV_up Scroll;
		private System.Windows.Forms.Panel panel;

		private TreeItemInfo m_SelectedItem = new TreeItemInfo();
		/// <summary>
		/// Row height in pixels, used both to place cells and to work out how many rows fit in the
		/// panel.
		/// </summary>
		private int ItemHeight = 20;

		/// <summary>
		/// Index into VisibleList of the row shown in the top cell.
		/// </summary>
		private int FirstVisible;
		public TreeItemCollection Items = new TreeItemCollection();
		/// <summary>
		/// Pool of row cells. Redraw only adds to it, and hides the cells it does not need.
		/// </summary>
		private TreeCheckBoxCollection cbc = new TreeCheckBoxCollection();

		/// <summary>
		/// Parallel lists filled by CountItemsVisible: VisibleList holds the node IDs in display
		/// order and StepList holds each row's depth, starting at 0 for roots.
		/// </summary>
		private ArrayList VisibleList = new System.Collections.ArrayList();
		private ArrayList StepList = new System.Collections.ArrayList();

		/// <summary>
		/// Cache state for CountItemsVisible. It is reused while SkipCalcVisible is set and the
		/// item count is unchanged, so setting Opened on an item directly does not refresh it.
		/// </summary>
		private bool SkipCalcVisible;
		private int d_CountItemsVisible;
		private int d_CountItems;

		/// <summary>
		/// Windows message number for the mouse wheel, handled in WndProc.
		/// </summary>
		private int WM_MOUSEWHEEL = 522;
		#endregion

		#region Initialization
		public lanvariaTree()
		{
			this.cbc.OnNodeCheck += new NodeCheck(this.cbc_OnNodeCheck);
			this.cbc.OnNodeExpand += new NodeExpand(this.cbc_OnNodeExpand);
			this.cbc.OnNodeSelect += new NodeSelect(this.cbc_OnNodeSelect);
			this.cbc.OnNodeDblClick += new NodeDblClick(this.cbc_OnNodeDblClick);
			// The control draws itself, repaints on resize and double-buffers its painting.
			this.SetStyle(ControlStyles.UserPaint|ControlStyles.ResizeRedraw|ControlStyles.Selectable|ControlStyles.UserMouse| ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			InitializeComponent();

			this.Font = CGraphic.UpdateFont( Font, CGraphic.DefaultFontSize );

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
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.Scroll = new lanvariaScrollV_up();
			this.panel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// Scroll
			// 
			this.Scroll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Scroll.ArrowColor = System.Drawing.Color.Empty;
			this.Scroll.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
			this.Scroll.BarColor = System.Drawing.Color.Empty;
			this.Scroll.ColorGroup = EColorGroup.cgOffice;
			this.Scroll.EmptyColor = System.Drawing.Color.Empty;
			this.Scroll.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)), ((System.Byte)(158)), ((System.Byte)(166)));
			this.Scroll.FramesPerSecond = 15;
			this.Scroll.Horizontal = false;
			this.Scroll.LargeChange = 10;
			this.Scroll.Location = new System.Drawing.Point(306, 1);
			this.Scroll.Maximum = 100;
			this.Scroll.Minimum = 0;
			this.Scroll.Name = "Scroll";
			this.Scroll.PageHeight = 100;
			this.Scroll.PageTop = 0;
			this.Scroll.ScreenHeight = 10;
			this.Scroll.ScrollBarAutoSize = true;
			this.Scroll.Size = new System.Drawing.Size(13, 404);
			this.Scroll.SmallChange = 1;
			this.Scroll.TabIndex = 3;
			this.Scroll.Value = 0;
			this.Scroll.Visible = false;
			this.Scroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.Scroll_Scroll);
			// 
			// panel
			// 
			this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel.Location = new System.Drawing.Point(1, 3);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(305, 400);
			this.panel.TabIndex = 2;
			//
			// lanvariaTree
			//
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.Scroll);
			this.Controls.Add(this.panel);
			this.Name = "lanvariaTree";
			this.Size = new System.Drawing.Size(320, 406);
			this.Resize += new System.EventHandler(this.lanvariaTree_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		#region Properties


		/// <summary>
		/// Keeps the colour used for unselected cells and also passes it to the base control.
		/// </summary>
		public System.Drawing.Color BackColor
		{
			get { return m_BackColor; }
			set 
			{
				m_BackColor = value;
				base.BackColor = m_BackColor;
				Redraw();
			}
		}


		public System.Drawing.Color ScrollArrowsColor
		{
			get { return m_ScrollArrowsColor; }
			set 
			{
				m_ScrollArrowsColor = value;
				Redraw();
			}
		}


		public System.Drawing.Color ScrollColor
		{
			get { return m_ScrollColor; }
			set 
			{
				m_ScrollColor = value;
				Redraw();
			}
		}


		public System.Drawing.Color SelColor
		{
			get { return m_SelColor; }
			set 
			{
				m_SelColor = value;
				Redraw();
			}
		}


		public System.Drawing.Color BorderColor
		{
			get { return m_BorderColor; }
			set 
			{
				m_BorderColor = value;
				Redraw();
			}
		}


		public TreeItemInfo SelectedItem
		{
			get { return m_SelectedItem; }
			set
			{
				// Clears Selected on every item, so only the new value stays marked.
				this.DeselectAll();
				this.m_SelectedItem = value;
				this.m_SelectedItem.Selected = true;
				Redraw();				
			}
		}

		public void DeselectAll()
		{
			for(int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].Selected = false;
			}
		}

		public void DecheckAll()
		{
			for(int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].Checked = false;
			}
		}

		public void EmptyAll()
		{
			for(int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].Selected = false;
				this.Items[i].Checked = false;
			}
		}

		private DoOnNodeSelected _NodeSelected;
		public event DoOnNodeSelected NodeSelected
		{
			add    { _NodeSelected = (DoOnNodeSelected)System.Delegate.Combine( _NodeSelected, value ); }
			remove { _NodeSelected = (DoOnNodeSelected)System.Delegate.Remove( _NodeSelected, value ); }
		}

		private DoOnNodeDblClicked _NodeDblClicked;
		public event DoOnNodeDblClicked NodeDblClicked
		{
			add    { _NodeDblClicked = (DoOnNodeDblClicked)System.Delegate.Combine( _NodeDblClicked, value ); }
			remove { _NodeDblClicked = (DoOnNodeDblClicked)System.Delegate.Remove( _NodeDblClicked, value ); }
		}

		private DoOnNodeChecked _NodeChecked;
		public event DoOnNodeChecked NodeChecked
		{
			add    { _NodeChecked = (DoOnNodeChecked)System.Delegate.Combine( _NodeChecked, value ); }
			remove { _NodeChecked = (DoOnNodeChecked)System.Delegate.Remove( _NodeChecked, value ); }
		}

		private DoOnNodeExpanded _NodeExpanded;
		public event DoOnNodeExpanded NodeExpanded
		{
			add    { _NodeExpanded = (DoOnNodeExpanded)System.Delegate.Combine( _NodeExpanded, value ); }
			remove { _NodeExpanded = (DoOnNodeExpanded)System.Delegate.Remove( _NodeExpanded, value ); }
		}

		#endregion

		#region Events
		private void cbc_OnNodeCheck( int id, bool Value )
		{
			// The cell index is relative to the top cell, so FirstVisible is added to reach the
			// row in VisibleList.
			TreeItemInfo Item = this.Items.GetById( (Guid)VisibleList[id + FirstVisible] );
			Item.Checked = Value;
			if ( _NodeChecked != null ) _NodeChecked( Item, Value );
		}

		private void cbc_OnNodeExpand( int id, bool Value )
		{
			TreeItemInfo Item = this.Items.GetById( (Guid)VisibleList[id + FirstVisible] );
			Item.Opened = Value;

			// Expanding or collapsing changes which rows are visible without changing Items.Count,
			// so the cache must be dropped here.
			SkipCalcVisible = false;

			Redraw();
			if ( _NodeExpanded != null ) _NodeExpanded( Item, Value );
		}

		private void cbc_OnNodeSelect( int id )
		{
			if ( SelectedItem != null && SelectedItem.ID != Guid.Empty ) this.Items.GetById ( SelectedItem.ID ).Selected = false;
			TreeItemInfo Item = this.Items.GetById( (Guid)VisibleList[id + FirstVisible] );
			Item.Selected = true;
			this.SelectedItem = Item;

			Redraw();
			if ( _NodeSelected != null ) _NodeSelected( Item );
		}

		private void cbc_OnNodeDblClick( int id )
		{
			TreeItemInfo Item = this.Items.GetById( (Guid)VisibleList[id + FirstVisible] );
			Item.Opened = !Item.Opened;

			SkipCalcVisible = false;

			Redraw();
			if ( _NodeDblClicked != null ) _NodeDblClicked( Item );

		}

		private void Scroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			FirstVisible = e.NewValue;
			Redraw();
		}
		#endregion

		#region Redraw
		
		private void lanvariaTree_Resize(object sender, System.EventArgs e)
		{
			Redraw();
		}
        
		/// <summary>
		/// Paints only a one-pixel border; rows are drawn by the cells on the panel.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Pen p = new Pen(m_BorderColor,1);
			e.Graphics.DrawRectangle(p, 0,0,this.ClientRectangle.Width-1, this.ClientRectangle.Height-1);
			p.Dispose();
		}

		/// <summary>
		/// Count visible items in Items
		/// </summary>
		private int CountItemsVisible()
		{
			// Reuses the last result while nothing has invalidated it and no items were added or
			// removed.
			if ( SkipCalcVisible && d_CountItems == Items.Count )
			{
				return d_CountItemsVisible;
			}

			int RetVal = 0;
			VisibleList.Clear();
			StepList.Clear();
			
			for( int i=0; i < Items.Count; i++ )
			{
				// Traversal starts only from roots. A node whose Parent ID matches no item is
				// never reached.
				if ( Items[i].Parent == Guid.Empty ) 
					RetVal += CountVisibleInItem( Items[i].ID, 0 );
			}

			d_CountItems = Items.Count;
			d_CountItemsVisible = RetVal;
			SkipCalcVisible = true;
			return RetVal;
		}

		/// <summary>
		/// Depth-first walk that adds this node, then the children of an opened node at depth
		/// step+1. For an open root with two leaf children it returns 3, VisibleList becomes [root,
		/// c1, c2] and StepList becomes [0, 1, 1].
		/// </summary>
		private int CountVisibleInItem( Guid id, int step )
		{
			int RetVal = 0;
			RetVal++; // current object visible
			VisibleList.Add (id);
			StepList.Add(step);

			int CountChildren = Items.GetById( id ).Child.Count;
			if ( Items.GetById( id ).Opened )
			{
				for (int i=0;i<CountChildren;i++)
				{
					RetVal += CountVisibleInItem( Items.GetById( id ).Child[i].ID, step+1 );
				}
			}
			return RetVal;
		}

		
		
		public void Redraw()
		{
			int i=0;

			// если вообще нету элементов - то всё прячем
			if ( Items.Count == 0 )
			{
				FirstVisible = 0;
				Scroll.Visible = false;
				Scroll.Value = 0;
				panel.Width = this.Width-2;
			}

			// высчитываем количество видимых элементов и количество ячеек в видимой области
			int VisibleItemCount = CountItemsVisible();
			// Counts a partly shown last cell as well. A 400-pixel panel with 20-pixel rows gives
			// 21.
			int VisiblePanelCount = panel.Height / ItemHeight + 1;

			galriTra.Controls.Tree.lanvariaTreeCheckBox cb = new galriTra.Controls.Tree.lanvariaTreeCheckBox();
			
			// корректируем скроллинг
			// если ячеек больше чем видимых айтемов - убираем скроллинг и сдвигаем панельку ячеек
			// если ячеек меньше - двигаем панельку ячеек, включаем скроллинг и корректируем его
			if (VisibleItemCount > VisiblePanelCount - 1)
			{
				Scroll.ArrowColor = m_ScrollArrowsColor;
				Scroll.BarColor = m_ScrollColor;
				Scroll.Maximum = VisibleItemCount;
				Scroll.LargeChange = VisiblePanelCount;
				Scroll.Visible = true;
				panel.Width = this.Width - Scroll.Width - 1;
			}
			else
			{
				// When everything fits, the view is reset to the top.
				FirstVisible = 0;
				Scroll.Value = 0;
				Scroll.Visible = false;
				panel.Width = this.Width - 2;
			}

			// если осталось меньше видимых ячеек, чем ячеек в видимой области ( конец скроллинга )
			// то подправляем количество видимых ячеек 
			if ( VisiblePanelCount > VisibleItemCount - FirstVisible ) VisiblePanelCount = VisibleItemCount - FirstVisible;

			// подрубаем недостающие ячейки
			if ( VisiblePanelCount > cbc.Count )
			{
				i=cbc.Count;
				while ( i < VisiblePanelCount )
				{
					cb = new galriTra.Controls.Tree.lanvariaTreeCheckBox();

					cb.CheckByRow = false;
					cb.BackColor   = BackColor;
					cb.SelColor = SelColor;

					// Each new cell sits below the previous one, at y = ItemHeight * i.
					cb.SetBounds( 0, ItemHeight * i, panel.Width, ItemHeight );
					cb.Visible = false;
					cb.Parent = panel;
					cbc.Add( cb );
					i++;
				}
			}

			// работаем на видимой области
			int j = 0;
			// The last row index, exclusive, to fill: it is limited both by the size of the pool
			// and by the number of visible rows.
			int k = cbc.Count + FirstVisible;
			
			if ( k > VisibleItemCount ) k = VisibleItemCount;
			
			for( i = FirstVisible; i < k; i++ )
			{
				TreeItemInfo CurItemInfo = Items.GetById( (Guid)VisibleList[i] );

				cbc[j].Width = panel.Width;
				// данные
				cbc[j].Text = CurItemInfo.Text;
				cbc[j].GrayText = CurItemInfo.SubText;
				cbc[j].MainColor = CurItemInfo.Color;
				cbc[j].ForeColor = CurItemInfo.ForeColor;
				cbc[j].Selected = CurItemInfo.Selected;
				if ( CurItemInfo.Selected )
				{
					cbc[j].BackColor = SelColor;
				}
				else
				{
					cbc[j].BackColor = BackColor;
				}

				// Depth and connector string drive the cell's indentation and tree lines.
				cbc[j].Step = (int)StepList[i];
				cbc[j].StepLine = CreateStepLine( i );

				// имеются ли дети у объекта
				if ( CurItemInfo.Child.Count != 0 )
				{
					// открыт ли объект
					if ( CurItemInfo.Opened )
						cbc[j].StepPlusImage = "-";//opened;
					else
						cbc[j].StepPlusImage = "+";//closed;
				}
				else
				{
					// An empty marker means a leaf with no expand sign.
					cbc[j].StepPlusImage = "";//leaf;
				}
				cbc[j].Checked = CurItemInfo.Checked;
				cbc[j].Visible = true;
				cbc[j].Invalidate();
				cbc[j].Refresh();
				j++;

			}
			// прячем лишние ячейки
			for( i = j; i < cbc.Count; i++ )
			{
				// Cells past the last filled row stay in the pool but are hidden.
				cbc[j].Visible = false;
				j++;
			}
		}

		/// <summary>
		/// Builds one connector character per depth level, working from the row's own depth up to
		/// level 1 and prepending each one. For each level it scans the following rows; the first
		/// row at that level or shallower decides the character. At the row's own level the result
		/// is "+" when a later sibling follows, else "-". At ancestor levels it is "|" or " ". If
		/// no row decides, the result is "-" for the first character and " " for the rest. For
		/// example, depths [0, 1, 1] give "+" for row 1 and "-" for row 2.
		/// </summary>
		private string CreateStepLine( int id )
		{
			string retVal = "";
			string AddVal = "";
			for ( int i=(int)StepList[id];i>0;i-- )
			{
				AddVal = ( retVal.Length > 0 ? " " : "-" );
				for ( int j=id+1;j<StepList.Count;j++ )
				{
					if ( (int)StepList[j] == i ) 
					{
						if (i == (int)StepList[id] )
						{
							AddVal = "+";
							break;
						}
						else
						{
							AddVal = "|";
							break;
						}
					}
					else if ( (int)StepList[j] < i ) 
					{
						if (i == (int)StepList[id] )
						{
							AddVal = "-";
							break;
						}
						else
						{
							AddVal = " ";
							break;
						}
					}
				}
				retVal = AddVal + retVal;
			}
			return retVal;
		}
		#endregion

		protected override void WndProc (ref Message m)
		{
			// The wheel message is handled here and returns without calling the base, so the base
			// control never sees it.
			if (m.Msg == WM_MOUSEWHEEL)
			{
				int numberOfTextLinesToMove;
				// The high word of WParam holds the signed wheel delta; shifting an int right
				// keeps its sign.
				if (IntPtr.Size == 8)
					numberOfTextLinesToMove = ((int)m.WParam.ToInt64()) >> 16;
				else
					numberOfTextLinesToMove = ((int)m.WParam) >> 16;

				// LParam carries the X and Y coordinates in its low and high words.
				Point mousePosition = new Point((int)m.LParam);
				MouseEventArgs args = new MouseEventArgs(MouseButtons.None, 0, mousePosition.X, mousePosition.Y, numberOfTextLinesToMove);
				MouseWheelDetected(this, args);
				return;
			}
			base.WndProc (ref m);
		}

		private void MouseWheelDetected(object sender, MouseEventArgs e)
		{
			if (e.Delta == 0)
				return;

			if (!Scroll.Visible)
				return;

			try
			{
				// Reduces the delta to its sign, +1 or -1, so each wheel message moves a fixed 5 ×
				// SmallChange rows. With SmallChange 1 that is 5 rows.
				int AA = (int)(e.Delta / Math.Abs((decimal)e.Delta));
				AA = AA * Scroll.SmallChange * 5;
				
				// Clamp to [Minimum, Maximum - LargeChange + 1], since LargeChange also counts the
				// partly shown cell, so the last page stays full; e.g. Maximum 30 and LargeChange 21
				// give at most 10. Minimum is applied last and wins if that range is empty.
				int tmp = Math.Max( Math.Min(Scroll.Value - AA,Scroll.Maximum-Scroll.LargeChange+1), Scroll.Minimum );
				
				Scroll.Value = tmp; 

				Scroll.Update();
				// A positive delta (wheel turned away from the user) lowers Value, which scrolls
				// toward the top.
				ScrollEventType ttt = (AA>0) ? ScrollEventType.SmallDecrement : ScrollEventType.SmallIncrement;
				ScrollEventArgs stt =  new ScrollEventArgs(ttt, tmp);
				// Calls the scroll handler directly so FirstVisible and the redraw follow the new
				// value.
				this.Scroll_Scroll(this.Scroll, stt);
			}
			catch (Exception x)
			{
				// Any exception from scrolling is logged and not rethrown.
				galriTra.ClientStatic.Log( x );

			}
		}
	}
}
