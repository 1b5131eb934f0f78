/*
 * Collapsible settings groups are drawn on their own panels. Each SettingsFolder paints a header
 * with its caption and, unless the owning SettingsList is AlwaysOpened, a triangle; it switches
 * between collapsed and expanded when the triangle or caption is clicked or the panel is
 * double-clicked. Expanding stacks the item controls vertically inside the panel and grows it,
 * while collapsing shrinks it to CollapsedHeight and hides the items; both can call the parent
 * list's UpdatePositions and then raise OnEnlarged or OnCollapsed. SettingsFolderCollection keeps
 * the folders in order, relays those two events as OnCollapsedItem and OnEnlargedItem, and
 * detaches a folder's panel when the folder is removed.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

namespace galriTra.Controls
{
	[Serializable()]
	public class SettingsFolder
	{
		private Control m_ParentControl;
		public Control ParentControl
		{
			get
			{
				return this.m_ParentControl;
			}
			// Inside a SettingsList the panel is inset by StartOffsetX on both sides and placed on
			// the list's MainPanel; for example, width 400 and offset 5 give left 5 and width 390.
			// Any other parent gets the full width. Setting null leaves the size alone and takes
			// the panel off its parent.
			set
			{
				this.m_ParentControl = value;
				if(this.m_ParentControl != null)
				{
					if(this.ParentControl is SettingsList)
					{
						this.m_BackPanel.Left = (this.ParentControl as SettingsList).StartOffsetX;
						this.m_BackPanel.Width = this.m_ParentControl.Width - (this.ParentControl as SettingsList).StartOffsetX*2;
					}
					else
					{
						this.m_BackPanel.Left = 0;
						this.m_BackPanel.Width = this.m_ParentControl.Width;
					}
				}

				if(this.ParentControl is SettingsList)
				{
					this.m_BackPanel.Parent = (this.ParentControl as SettingsList).MainPanel;
				}
				else
				{
					this.m_BackPanel.Parent = this.m_ParentControl;
				}
			}
		}

		private UserPaintPanel m_BackPanel;

		public UserPaintPanel BackPanel
		{
			get
			{
				return m_BackPanel;
			}
			set
			{
				m_BackPanel = value;
			}
		}


		private string m_Caption;
		
		public string Caption
		{
			get
			{
				return this.m_Caption;
			}
			set
			{
				this.m_Caption = value;
			}
		}


		private SettingsItemCollection m_Items;

		public SettingsItemCollection Items
		{
			get
			{
				return this.m_Items;
			}
		}

		private int m_CollapsedHeight = 20;

		public int CollapsedHeight
		{
			get
			{
				return this.m_CollapsedHeight;
			}
			set
			{
				this.m_CollapsedHeight = value;
			}
		}

		public int RealHeight
		{
			get
			{
				// Returns zero when there is no panel, and otherwise the panel's current height,
				// whether collapsed or expanded.
				if( m_BackPanel == null )
					return 0;
				else 
					return m_BackPanel.Height;
			}
		}
	
		private bool m_Collapsed;

		public bool Collapsed
		{
			get
			{
				return this.m_Collapsed;
			}
		}

		/// <summary>
		/// center, m_TextLeft and m_TextRight are written by the paint handler and read by the
		/// click handler, so hit testing uses the geometry of the last paint.
		/// </summary>
		private Point center;

		private int m_TextLeft;

		private int m_TextRight;
		
		/// <summary>
		/// roffs is the right inset of the expanded triangle's center and trianglediam is the
		/// triangle's size, both in pixels.
		/// </summary>
		private int roffs = 15;

		private int trianglediam = 8;

		private bool m_NeedRefreshItems;

		public bool NeedRefreshItems
		{
			get
			{
				return this.m_NeedRefreshItems;
			}
		}

		public SettingsFolder()
		{
			// This overrides the field's 20, and the panel starts collapsed at this height.
			this.m_CollapsedHeight = 25;
			this.m_Items = new SettingsItemCollection(this);

			this.m_BackPanel = new UserPaintPanel();
			this.m_BackPanel.Top = 0;
			this.m_BackPanel.Height = this.m_CollapsedHeight;
			this.m_Collapsed = true;
			this.m_BackPanel.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
			
			this.m_BackPanel.Paint += new PaintEventHandler(m_BackPanel_Paint);
			this.m_BackPanel.Click += new EventHandler(m_BackPanel_Click);
			this.m_BackPanel.DoubleClick += new EventHandler(m_BackPanel_DoubleClick);

			m_NeedRefreshItems = true;
		}

		public SettingsFolder(string caption) : this()
		{
			this.m_Caption = caption;
			this.m_Collapsed = true;
		}

		public SettingsFolder(string caption, bool collapsed, int collapsedheight) : this(caption)
		{
			// Only the fields change here; the panel keeps the height set in the parameterless
			// constructor until RefreshSize or UpdateSize runs.
			this.m_CollapsedHeight = collapsedheight;
			this.m_Collapsed = collapsed;
		}

		public SettingsFolder(string caption, Control parent) : this(caption)
		{
			this.ParentControl = parent;
			SettingsList parentas = parent as SettingsList;
			// An AlwaysOpened list starts its folders expanded, again without resizing the panel
			// here.
			if( parentas != null )
				if( parentas.AlwaysOpened )
					this.m_Collapsed = false;
		}

		public event galriTra.CollapsedHandler OnCollapsed;
		public event galriTra.EnlargedHandler OnEnlarged;

		private void Enlarge(bool selfupdate)
		{
			this.m_Collapsed = false;

			// Items start 10 pixels below the header and are 10 pixels apart. With CollapsedHeight
			// 25 and items 20 and 26 high, they go to tops 35 and 65 and the panel becomes 101
			// high. Items that are not Controls are skipped.
			int currheight = this.m_CollapsedHeight+10;

			for(int i = 0; i < this.m_Items.Count; i++)
			{
				ISettingItem item = this.m_Items[i].Ctrl;
				if(item is Control)
				{
					Control ctrl = item as Control;
					ctrl.Top = currheight;
					ctrl.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
					ctrl.Left = 1;
					ctrl.Width = this.m_BackPanel.Width-2;
					ctrl.Visible = true;
					ctrl.Parent = this.m_BackPanel;

					currheight += ctrl.Height+10;
				}
			}
			
			// With no Control items, the panel still opens to CollapsedHeight + 20, which is 45 by
			// default.
			if(currheight > this.m_CollapsedHeight + 10)
				this.m_BackPanel.Height = currheight;
			else
				this.m_BackPanel.Height = this.m_CollapsedHeight + 20;

			// When selfupdate is false, as when called from RefreshSize, the parent's
			// UpdatePositions is skipped.
			if(selfupdate && this.m_ParentControl is SettingsList)
				(this.m_ParentControl as SettingsList).UpdatePositions();
			this.m_BackPanel.Refresh();

			if(OnEnlarged != null)
				OnEnlarged(this);
		}

		private void Collapse(bool selfupdate)
		{
			this.m_Collapsed = true;
			// The height is reduced before the parent updates, so UpdatePositions sees the
			// collapsed size; the items are hidden afterwards.
			this.m_BackPanel.Height = this.m_CollapsedHeight;

			if(selfupdate && this.m_ParentControl is SettingsList)
				(this.m_ParentControl as SettingsList).UpdatePositions();
			this.m_BackPanel.Refresh();
			
			for(int i = 0; i < this.m_Items.Count; i++)
			{
				ISettingItem item = this.m_Items[i].Ctrl;
				if(item is Control)
				{
					(item as Control).Visible = false;
				}
			}

			if(OnCollapsed != null)
				OnCollapsed(this);
		}

		/// <summary>
		/// Toggles the state and always updates the parent; the click and double-click handlers use
		/// it.
		/// </summary>
		private void ChangeSize()
		{
			if(this.m_Collapsed)
				Enlarge(true);
			else
				Collapse(true);
		}

		/// <summary>
		/// Reapplies the current state without toggling or touching the parent, and clears
		/// NeedRefreshItems. UpdateSize does the same but also calls the parent's UpdatePositions.
		/// </summary>
		public void RefreshSize()
		{
			if(this.m_Collapsed)
				Collapse(false);
			else
				Enlarge(false);

			this.m_NeedRefreshItems = false;
		}

		public void UpdateSize()
		{
			if(this.m_Collapsed)
				Collapse(true);
			else
				Enlarge(true);

			this.m_NeedRefreshItems = false;
		}

		/// <summary>
		/// SetRefreshItems and SetItemsChanged both only set NeedRefreshItems; the flag is cleared
		/// by RefreshSize or UpdateSize.
		/// </summary>
		public void SetRefreshItems()
		{
			this.m_NeedRefreshItems = true;
		}

		public void SetItemsChanged()
		{
			this.m_NeedRefreshItems = true;
		}

		private void m_BackPanel_Paint(object sender, PaintEventArgs e)
		{
			SettingsList parent = this.m_ParentControl as SettingsList;

			// Nothing is painted unless the parent is a SettingsList, which supplies the font and
			// colors. The header is drawn into a bitmap first and then copied to the panel in one
			// call.
			if(parent != null)
			{
				System.Drawing.Rectangle backrect = this.m_BackPanel.ClientRectangle;
				Bitmap bmp = new Bitmap(backrect.Width, this.m_BackPanel.ClientRectangle.Height);
				Graphics localg = Graphics.FromImage(bmp);
				localg.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				localg.TextRenderingHint = CGraphic.TextRenderingHint;

				Brush backbr = new SolidBrush(((this.m_Collapsed)? Color.White : parent.ColorBack));
				localg.FillRectangle(backbr, this.m_BackPanel.ClientRectangle);
				backbr.Dispose();
				
				// g is the triangle size, and it is 0 when the list is AlwaysOpened so no room is
				// reserved. The text width also leaves roffs and 10 more pixels, so a 300-pixel
				// panel gives 300 - 15 - 8 - 10 = 267.
				int g = (parent.AlwaysOpened)? 0: this.trianglediam;

				int width = this.m_BackPanel.Width-roffs-g-10;

				Font folderfont;
				if(this.m_Collapsed)
					folderfont = new Font(parent.Font, FontStyle.Underline);
				else
					folderfont = new Font(parent.Font, FontStyle.Regular);
				
				string ctext = TextFunctions.GetTextInWidth(localg, this.m_Caption, folderfont, width);

				// The line height comes from a fixed sample string rather than the caption, so the
				// text sits at the same height whatever letters it has. The text is then centered
				// in the header; for example, a 15-pixel line in a 25-pixel header gets top 5.
				string measuret = "AIgpq";
				SizeF measuresz = localg.MeasureString(measuret, folderfont, width);
				SizeF realsz = localg.MeasureString(ctext, folderfont, width);

				int height = (int)Math.Ceiling(measuresz.Height);

				Rectangle rect;

				if(this.m_Collapsed)
					rect = new Rectangle(0,(this.m_CollapsedHeight-height)/2,width,height);
				else
					rect = new Rectangle((parent.AlwaysOpened)? 0:8,(this.m_CollapsedHeight-height)/2,width-10,height);
					
				m_TextLeft = rect.Left;
				// The clickable text span ends at the measured width of the fitted caption, not at
				// the edge of the layout rectangle.
				m_TextRight = m_TextLeft + (int)Math.Ceiling(realsz.Width);

				Brush textb = new SolidBrush(parent.ColorTextFolder);
				localg.DrawString(ctext,folderfont,textb,rect);
				textb.Dispose();
				folderfont.Dispose();

				if(!parent.AlwaysOpened)
				{
					Brush leftb = new SolidBrush(parent.ColorTriangle);
	
					PointF[] points = new PointF[3];

					// When expanded, the triangle sits roffs from the right edge and points up;
					// when collapsed, it follows the caption text and points down. With
					// CollapsedHeight 25 and g 8, center.Y is 11 and the collapsed points are (x,
					// 15), (x - 4, 9) and (x + 4, 9).
					if(!this.m_Collapsed)
						center = new Point(this.m_BackPanel.Width - roffs,m_CollapsedHeight/2 - 1);
					else
						center = new Point((int)realsz.Width + 10,m_CollapsedHeight/2 - 1);
					
					if(!this.m_Collapsed)
					{
						points[0] = new PointF(center.X,center.Y - g/2);
						points[1] = new PointF(center.X + g/2,center.Y + g/4);
						points[2] = new PointF(center.X - g/2,center.Y + g/4);
					}
					else
					{
						points[0] = new PointF(center.X,center.Y + g/2);
						points[1] = new PointF(center.X - g/2,center.Y - g/4);
						points[2] = new PointF(center.X + g/2,center.Y - g/4);
					}
					localg.FillPolygon(leftb,points);
					leftb.Dispose();
				}

				localg.Dispose();

				e.Graphics.DrawImage(bmp, this.m_BackPanel.ClientRectangle, 0, 0, bmp.Width, bmp.Height,  GraphicsUnit.Pixel);
				bmp.Dispose();
			}
		}

		private void m_BackPanel_Resize(object sender, EventArgs e)
		{
			
		}

		private void m_BackPanel_Click(object sender, EventArgs e)
		{
			SettingsList parent = this.m_ParentControl as SettingsList;

			if(parent != null && !parent.AlwaysOpened)
			{
				// Click carries no location, so the cursor's screen position is converted to panel
				// coordinates.
				Point p = Cursor.Position;
				Point clientp = (sender as Panel).PointToClient(p);

				Panel panel = sender as Panel;
				if(panel != null)
				{
					int g = this.trianglediam;

					// The triangle box is the open square g wide around center. A click in its
					// column but above or below it does nothing. Only clicks outside that column
					// are tested against the text span, and that check ignores Y.
					if(clientp.X > this.center.X - g / 2 &&
						clientp.X < this.center.X + g / 2)
					{
						if(clientp.Y > this.center.Y - g / 2 && 
							clientp.Y < this.center.Y + g / 2)
						{
							ChangeSize();
						}
					}
					else if(clientp.X >= m_TextLeft && clientp.X <= m_TextRight)
					{
						ChangeSize();
					}
				}
			}
		}

		private void m_BackPanel_DoubleClick(object sender, EventArgs e)
		{
			SettingsList parent = this.m_ParentControl as SettingsList;

			// Double-clicking anywhere on the panel toggles, again only when the list is not
			// AlwaysOpened.
			if(parent != null && !parent.AlwaysOpened)
			{
				Panel panel = sender as Panel;
				if(panel != null)
				{
					ChangeSize();
				}
			}
		}	
	}

	[Serializable()]
	public class SettingsFolderCollection : IList
	{
		private ArrayList list; 

		public SettingsFolderCollection()
		{
			// 100 is only the initial capacity; the list grows past it.
			list = new ArrayList(100);
		}

		/// <summary>
		/// Hides the folder's panel and takes it off its parent; Remove, RemoveAt and Clear call
		/// this before the folder leaves the list.
		/// </summary>
		private void RemoveControl(SettingsFolder sf)
		{
			sf.BackPanel.Hide();
			sf.BackPanel.Parent = null;
		}

		/// <summary>
		/// Add, Insert and the indexer setter, including their IList routes, subscribe this
		/// collection to the folder's events.
		/// </summary>
		public int Add(SettingsFolder value) 
		{
			if (value == null)
				throw new ArgumentNullException();

			value.OnCollapsed +=new galriTra.CollapsedHandler(value_OnCollapsed);
			value.OnEnlarged +=new galriTra.EnlargedHandler(value_OnEnlarged);
			
			return list.Add(value);
		}

		public void Insert(int index,SettingsFolder value) 
		{
			if (value == null)
				throw new ArgumentNullException();

			value.OnCollapsed +=new galriTra.CollapsedHandler(value_OnCollapsed);
			value.OnEnlarged +=new galriTra.EnlargedHandler(value_OnEnlarged);

			list.Insert(index,value);
		}

		public void Remove(SettingsFolder value)
		{
			if (value == null) 
				throw new ArgumentNullException();

			RemoveControl(value);
			
			list.Remove(value);
		}

		public void RemoveAt(int index)
		{
			// An index out of range throws from the ArrayList read before anything is detached.
			SettingsFolder sf = list[index] as SettingsFolder;
			RemoveControl(sf);
			list.RemoveAt(index);
		}

		public bool Contains(SettingsFolder value)
		{
			if (value == null)
				return false;

			return list.Contains(value);
		}

		public void Clear()
		{
			// Every panel is detached first, and then the list is emptied.
			for(int i = 0; i < list.Count; i++)
			{
				SettingsFolder sf = list[i] as SettingsFolder;
				RemoveControl(sf);
			}
			list.Clear();
		}

		public int IndexOf(SettingsFolder value)
		{
			if (value == null)
				return -1;

			return list.IndexOf(value);
		}

		public SettingsFolder this[int index]
		{
			get
			{
				return (SettingsFolder)list[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// The replaced folder stops relaying its events and the new one starts. An index
				// out of range throws when the old folder is read, before anything changes.
				SettingsFolder old = (SettingsFolder)list[index];
				old.OnCollapsed -=new galriTra.CollapsedHandler(value_OnCollapsed);
				old.OnEnlarged -=new galriTra.EnlargedHandler(value_OnEnlarged);

				value.OnCollapsed +=new galriTra.CollapsedHandler(value_OnCollapsed);
				value.OnEnlarged +=new galriTra.EnlargedHandler(value_OnEnlarged);

				list[index] = value;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public void CopyTo(Array array,int index)
		{
			list.CopyTo(array,index);
		}

		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		#region IList Members

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (!(value is SettingsFolder))
					throw new ArgumentException();

				this[index]= (SettingsFolder) value;
			}
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			if (value == null)
				throw new ArgumentNullException();

			if (!(value is SettingsFolder))
				throw new ArgumentException();
			
			Insert(index, (SettingsFolder) value);
		}

		void System.Collections.IList.Remove(object value)
		{
			if (value == null)
				throw new ArgumentNullException();

			if (!(value is SettingsFolder))
				throw new ArgumentException();
			
			Remove((SettingsFolder) value);		
		}

		/// <summary>
		/// Unlike the typed overloads, the object overloads of Contains and IndexOf throw
		/// ArgumentException for a non-null value that is not a SettingsFolder.
		/// </summary>
		bool System.Collections.IList.Contains(object value)
		{
			if (value == null)
				return false;

			if (!(value is SettingsFolder))
				throw new ArgumentException();
			
			return Contains((SettingsFolder) value);		
		}

		int System.Collections.IList.IndexOf(object value)
		{
			if (value == null)
				return -1;

			if (!(value is SettingsFolder))
				throw new ArgumentException();
			
			return IndexOf((SettingsFolder) value);
		}

		int System.Collections.IList.Add(object value)
		{
			// A null value fails this type test, so null throws ArgumentException here.
			if (!(value is SettingsFolder))
				throw new ArgumentException();

			return Add((SettingsFolder) value);		
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		#endregion

		/// <summary>
		/// These are the backing delegates for the relay events; the accessors below only add and
		/// remove handlers on them.
		/// </summary>
		private event galriTra.CollapsedHandler oncollapsed;
		private event galriTra.EnlargedHandler onenlarged;

		/// <summary>
		/// This relays OnCollapsed from any folder placed in the collection.
		/// </summary>
		public event galriTra.CollapsedHandler OnCollapsedItem
		{
			add
			{
				oncollapsed += value;
			}
			remove
			{
				oncollapsed -= value;
			}
		}

		public event galriTra.EnlargedHandler OnEnlargedItem
		{
			add
			{
				onenlarged += value;
			}
			remove
			{
				onenlarged -= value;
			}
		}

		/// <summary>
		/// Subscribed to every folder that is added, inserted or assigned, this forwards the folder
		/// to the collection's own subscribers, if there are any.
		/// </summary>
		private void value_OnCollapsed(SettingsFolder sf)
		{
			if(this.oncollapsed != null)
				this.oncollapsed(sf);
		}

		private void value_OnEnlarged(SettingsFolder sf)
		{
			if(this.onenlarged != null)
				this.onenlarged(sf);
		}
	}
}
