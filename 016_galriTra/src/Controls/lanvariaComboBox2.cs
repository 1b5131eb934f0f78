/*
 * A combo box built on a text box: its items are shown in a borderless, topmost popup form that
 * holds a list box and, when the items overflow, a scroll bar kept in step with that list. Items
 * live in Properties.Items, and UpdateItems copies them into the list box, marking the one equal
 * to EditValue. EditValue, Text, SelectedItem and SelectedIndex set one another, and the shared
 * change flag, taken under xlock, stops Text and EditValue from calling back into each other. The
 * popup opens through MakePopup, after QueryPopUp may cancel it, and picking an item writes the
 * text, selection and edit value and then raises the change events. Typing at the end of the text
 * appends the rest of the first item that starts with it, selected so that further typing replaces
 * it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Drawing.Text;
using lanvaria.UI;
using OScroll = galriTra.Activation.Components.OScroll;

namespace galriTra.Controls
{
	public partial class lanvariaComboBox2: OTextBox
	{
		/// <summary>
		/// Static, so it is shared by every instance: GetBmpButton adds arrow bitmaps here, keyed
		/// by thread hash code and ARGB colour, and reuses them.
		/// </summary>
		private static Hashtable m_Hash = new Hashtable();
		private EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;
		private Color m_MainColor = Color.Black;
		private Color m_HighLightColor = Color.Black;

		protected bool m_UseScroll = true;

		lanvariaListBox listBox = new lanvariaListBox();
		private NoClosingForm	m_PopupForm;
		private OScroll		m_scroll;
		private Graphics	m_graphics;

		#region Forms Methods
		/// <summary>
		/// Created on first read; VisibleChanged is hooked only at creation, so the handler is
		/// attached once.
		/// </summary>
		private NoClosingForm PopupForm 
		{
			get 
			{
				if(m_PopupForm == null)
				{
					m_PopupForm = new NoClosingForm();
					m_PopupForm.VisibleChanged += new EventHandler(m_PopupForm_VisibleChanged);
				}
				return m_PopupForm;
			}
		}

		/// <summary>
		/// On show, the owning form is recorded so that OnDeactivate can reactivate it. On hide,
		/// QueryCloseUp is raised with fresh args whose Cancel is not read afterward.
		/// </summary>
		private void m_PopupForm_VisibleChanged(object sender, EventArgs e)
		{
			if(m_PopupForm.Visible)
				m_PopupForm.mainForm = FindForm();
			else
				OnQueryCloseUp(new System.ComponentModel.CancelEventArgs());
		}

		/// <summary>
		/// The first read creates the 13 px bar on the popup and also hooks listBox.PageTopChanged,
		/// so the bar and the list copy each other's PageTop from then on.
		/// </summary>
		private OScroll scroll
		{
			get
			{
				if(m_scroll==null)
				{
					m_scroll = new OScroll();
					m_scroll.Width = 13;
					m_scroll.Visible = false;
					m_scroll.Parent = PopupForm;
					m_scroll.OnScroll += new OScroll.ScrollHandler(m_scroll_OnScroll);
					listBox.PageTopChanged+=new EventHandler(listBox_PageTopChanged);
				}
				return m_scroll;
			}
		}

		private void listBox_PageTopChanged(object sender, EventArgs e)
		{
			scroll.PageTop = listBox.PageTop;
		}

		private void m_scroll_OnScroll()
		{
			listBox.PageTop = scroll.PageTop;
		}

		/// <summary>
		/// Leaves a 1 px frame inside the popup. Example: popup 160x102 and ItemHeight 16; 5 items
		/// (80 ≤ 100) give a 158x100 list with no bar; 10 items (160 &gt; 100) give a 145x100 list,
		/// and a bar at x 146 with ScreenHeight 100 and PageHeight 160.
		/// </summary>
		private void ListBoxResize()
		{
			int PopupHeight = PopupForm.Height - 2;
			if(listBox.ItemHeight*listBox.Items.Count<=PopupHeight)
			{
				scroll.Visible = false;
				listBox.Bounds = new Rectangle(
					1, 
					1, 
					PopupForm.Width-2,
					PopupHeight);
			}
			else
			{
				// Start at the first item before the bar's range is set, so the list and the bar
				// agree.
				listBox.PageTop = 0;
				listBox.Bounds = new Rectangle(
					1, 
					1, 
					PopupForm.Width-2-scroll.Width,
					PopupHeight);

				scroll.Bounds = new Rectangle(listBox.Bounds.Right, listBox.Top, scroll.Width, PopupHeight);
				scroll.PageTop = 0;
				scroll.ScreenHeight = listBox.Bounds.Height;
				scroll.PageHeight = listBox.ItemHeight*listBox.Items.Count;
				scroll.Visible = true;
				scroll.PageTop = 0;
			}
		}

		protected bool m_UseColorGroup = false;
		[DefaultValue(EColorGroup.cgCallcenter)]
		[Category("Appearance")]
		public EColorGroup ColorGroup
		{
			get
			{
				return m_ColorGroup;}
			// MainColor is updated from the ClientColors table on every set, and its setter
			// already calls ChangeColors; the call below runs only when UseColorGroup is on.
			set
			{
				m_ColorGroup = value;
				MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];

				if(m_UseColorGroup) 
				{
					ChangeColors();
					Invalidate();
				}
			}
		}
		[DefaultValue(false)]
		[Category("Appearance")]
		public bool UseColorGroup
		{
			get{
				return m_UseColorGroup;}
			set
			{
				m_UseColorGroup = value;
				if(m_UseColorGroup) ChangeColors();
			}
		}
		#endregion

		[Category("Data")]
		public object EditValue
		{
			get 
			{
				return this.m_EditValue;
			}
			// The new value is stored before Text is set, so the Text setter, which skips
			// SelectedItem while change is true, cannot overwrite it. The event test compares
			// references, so two equal boxed values still count as a change.
			set
			{
				object prev = this.m_EditValue;

				this.m_EditValue = value;
				lock(xlock)
				{
					if(!change)
					{
						change = true;
						this.Text = this.m_EditValue==null ? "" : m_EditValue.ToString();
						change = false;
					}
				}
				// Rebuilds the list so the highlighted row follows the new value.
				UpdateItems();

				if(EditValueChanged!=null && prev!=value)
					EditValueChanged(this, new EventArgs());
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
				ChangeColors();
			}
		}

		public Color HighLightColor
		{
			get
			{
				return m_HighLightColor;
			}
			set
			{
				m_HighLightColor = value;
			}
		}

		private CProperties	m_Properties;
		[Browsable(true)]
		public CProperties Properties 
		{
			get
			{
				return m_Properties;
			}
		}

		public delegate void CancelEventHandler(object sender, CancelEventArgs e);
		public event EventHandler EditValueChanged;
		public event System.ComponentModel.CancelEventHandler QueryPopUp;
		public event System.ComponentModel.CancelEventHandler QueryCloseUp;
		public event EventHandler SelectedIndexChanged;
		public event EventHandler SelectedValueChanged;

		protected virtual void OnQueryPopUp(System.ComponentModel.CancelEventArgs e)
		{
			if(QueryPopUp!=null)
				QueryPopUp(this, e);
		}

		protected virtual void OnQueryCloseUp(System.ComponentModel.CancelEventArgs e)
		{
			if(QueryCloseUp!=null)
				QueryCloseUp(this, e);
		}

		/// <summary>
		/// For ItemSelecting, OldValue and NewValue carry list indices as boxed ints, as
		/// listBox_ItemSelecting casts them.
		/// </summary>
		public class CancelEventArgs
		{
			public	object	OldValue;
			public	object	NewValue;
			public	bool Cancel;

			public CancelEventArgs()
			{
			}
			public CancelEventArgs(object oldValue, object newValue, bool cancel)
			{
				OldValue = oldValue;
				NewValue = newValue;
				Cancel = cancel;
			}
		}

		#region Handlers
		private void listBox_ItemSelect(object sender, EventArgs e)
		{
			PopupForm.Hide();

			int si = listBox.SelectedItem;
			object o = listBox.Items[listBox.SelectedItem];
			// The picked item's text is set as EditValue sets it, not looked up as typed text: an
			// editable box whose items are not strings finds none and clears the selection.
			change = true;
			Text = (o==null)? "": o.ToString();
			change = false;
			m_SelectedIndex = listBox.SelectedItem;
			m_SelectedItem = m_EditValue = listBox.Items[si];

			if(EditValueChanged!=null)
				EditValueChanged(this, new EventArgs());
			
			if(SelectedValueChanged!=null)
				SelectedValueChanged(this, new EventArgs());

			if(SelectedIndexChanged!=null)
				SelectedIndexChanged(this, new EventArgs());
		}

		/// <summary>
		/// Indices outside the item range map to null. AutoHide stays off while DoEditValueChanging
		/// runs, so a deactivation during that call does not hide the popup; finally restores it
		/// even if the call throws.
		/// </summary>
		private void listBox_ItemSelecting(object sender, CancelEventArgs e)
		{
			try
			{
				PopupForm.AutoHide = false;
				object oldValue = ((int)e.OldValue<0 || (int)e.OldValue>=listBox.Items.Count) ? null : listBox.Items[(int)e.OldValue];
				object newValue = ((int)e.NewValue<0 || (int)e.NewValue>=listBox.Items.Count) ? null : listBox.Items[(int)e.NewValue];
				e.Cancel = this.Properties.DoEditValueChanging(oldValue, newValue);
			}
			finally
			{
				PopupForm.AutoHide = true;
			}
		}
		private void PopupForm_Resize(object sender, EventArgs e)
		{
			ListBoxResize();
		}
		#endregion

		#region Methods

		/// <summary>
		/// A 1x1 bitmap surface is used only to measure item text widths in ShowPopup, and it is
		/// kept for later calls.
		/// </summary>
		private Graphics graphics
		{
			get 
			{
				if(m_graphics==null)
				{
					Bitmap tmpBitmap = new Bitmap(1,1);
					m_graphics = Graphics.FromImage(tmpBitmap);
					m_graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				}
				return m_graphics;
			}
		}

		/// <summary>
		/// Uses the working area of the screen under the mouse pointer, not the screen under the
		/// control.
		/// </summary>
		private static Rectangle GetScreenArea()
		{
			Point position = Control.MousePosition;
			return Screen.GetWorkingArea(position);
		}
		public void MakePopup()
		{
			System.ComponentModel.CancelEventArgs cea = new System.ComponentModel.CancelEventArgs(false);
			OnQueryPopUp(cea);
			if(!cea.Cancel)
				ShowPopup();
		}
	
		/// <summary>
		/// The first call wires the list box into the popup and hooks its events once. Nothing
		/// happens if the popup is already shown or the control is hidden.
		/// </summary>
		private void ShowPopup()
		{
			if(listBox.Parent==null)
			{
				listBox.CreateControl();
				listBox.ItemSelect += new EventHandler(listBox_ItemSelect);
				listBox.ItemSelecting += new CancelEventHandler(listBox_ItemSelecting);
				listBox.MainColor = this.MainColor;
				listBox.Parent = PopupForm;
				PopupForm.Resize += new EventHandler(PopupForm_Resize);
			}
			if(PopupForm.Visible || !Visible) 
				return;

			ListBoxResize();

			UpdateItems();

			Rectangle area = GetScreenArea();
			area.Inflate(0,-10);
			Rectangle rect;

			// The popup opens below if its full height fits, else above if it fits there, else on
			// the side with more room, clipped to that room. Example: bottomDelta 50, topDelta 900
			// and mh 162 (10 items × 16 + 2) put it above, 162 high.
			Rectangle ctrlRect = RectangleToScreen(this.ClientRectangle);
			int bottomDelta = area.Bottom - ctrlRect.Bottom;
			int topDelta = ctrlRect.Top - area.Top;
			PopupForm.PopupHeight = this.Properties.Items.Count*listBox.ItemHeight+2;
			int mh = PopupForm.PopupHeight;
			int height = mh;
			height = Math.Min(height, this.listBox.ItemHeight * this.listBox.Items.Count + 2);

			bool down;
			if(bottomDelta>=mh) 
				down = true;
			else
				if(topDelta>=mh) 
				down = false;
			else
				if(bottomDelta>=topDelta) 
				{
					down = true;
					if(bottomDelta>0) 
						height = bottomDelta;
				}
				else
				{
					down = false;
					if(topDelta>0) 
						height = topDelta;
				}

			// Width is the widest item text plus 2 px, plus the bar width when the items exceed
			// the height, clamped between the control width and 400. The control width wins when
			// it is over 400.
			int maxWidth = 400;
			int minWidth = ctrlRect.Width;
			int itemWidth = 0;
			for(int idx=0; idx<listBox.Items.Count ; idx++)
			{
				object item = listBox.Items[idx];
				if(item!=null)
				{
					string s = item.ToString();
					int itemW = (int)(Math.Ceiling(graphics.MeasureString(s, listBox.Font, 0, lanvariaListBox.StringFormat).Width)+2);
					if(itemWidth<itemW)
						itemWidth = itemW;
				}
			}

			if(listBox.ItemHeight*listBox.Items.Count > height)
				itemWidth += scroll.Width;

			itemWidth = Math.Max(minWidth, Math.Min(maxWidth, itemWidth));

			int width = itemWidth;
			int left = ctrlRect.Left;

			// Keeps the popup inside the area horizontally; the left edge wins when the popup is
			// wider than the area.
			left = Math.Min(area.Right-width, left);
			left = Math.Max(area.Left, left);

			if(down) 
				rect = new Rectangle(left, ctrlRect.Bottom, width, height);
			else 
				rect = new Rectangle(left, ctrlRect.Top-height, width, height);

			if(PopupForm.Bounds!=rect) 
				PopupForm.Bounds = rect;
			// With no items the popup is not shown; the bounds are applied again after Show, so
			// the popup ends up at rect.
			if(listBox.Items.Count>0)
				PopupForm.Show();
			if(PopupForm.Bounds!=rect) 
				PopupForm.Bounds = rect;
		}
		#endregion

		#region Base Methods overriding
		/// <summary>
		/// Exact, case-sensitive match on ToString. With no match, SelectedItem becomes the typed
		/// text and the index is -1; EditValue becomes the text string in both cases.
		/// </summary>
		protected override void internal_OnTextChanged()
		{
			string text = Text;

			int idx = -1;

			object foundObj=null;

			for(int i=0; i<this.Properties.Items.Count; i++)
			{
				object item = this.Properties.Items[i];
				if(item.ToString().Equals(text))
				{
					idx = i;
					foundObj = item;
					break;
				}
			}
				
			m_SelectedIndex = idx;
			m_SelectedItem = (idx==-1) ? text : foundObj; 
			m_EditValue = text; 
		}

		/// <summary>
		/// In ViewOnly mode a click acts like the right button and toggles the popup.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(this.ViewOnly)
				lanvariaComboBox2_ButtonRightClick(this, e);
			else
				base.OnMouseDown (e);

			this.Properties.DoMouseDown(e);
		}

		/// <summary>
		/// When Properties allows a button click, the click goes to DoButtonClick unless the editor
		/// is disabled. Otherwise the popup is toggled, and AutoHide is left off after opening
		/// until the pointer leaves the control.
		/// </summary>
		private void lanvariaComboBox2_ButtonRightClick(object sender, EventArgs e)
		{
			if(this.Properties.IsButtonClickEnabled())
			{
				if(this.Properties.TextEditStyle != TextEditStyles.DisableTextEditor)
					this.Properties.DoButtonClick();
			}
			else
			{
				if(PopupForm.Visible)
				{
					PopupForm.Hide();
					PopupForm.AutoHide = true;
				}
				else
					if(Visible)
				{
					MakePopup();
					PopupForm.AutoHide = false;
				}
			}
		}

		/// <summary>
		/// AutoHide follows the pointer: while it is over the control, deactivating the popup does
		/// not hide it, so a click here can toggle the popup itself.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			PopupForm.AutoHide = true;
			base.OnMouseLeave (e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			PopupForm.AutoHide = false;
			base.OnMouseEnter (e);
		}

		/// <summary>
		/// Takes the border colour as the main colour, bypassing the MainColor setter, then
		/// reapplies the colours.
		/// </summary>
		public override void OnBorderColorChanged(EventArgs e)
		{
			m_MainColor = BorderColor;
			ChangeColors();
		}
		#endregion


		#region Colors
		private static GraphicsPath m_path = null;
		/// <summary>
		/// A downward triangle inside 10x10: (0,2.5), (10,2.5), (5,7.5).
		/// </summary>
		private static GraphicsPath gPath
		{
			get
			{
				if(m_path==null)
				{
					m_path = new GraphicsPath();
					Point start = new Point(5, 5);
					m_path.AddLine(start.X-5, start.Y-2.5f, start.X+5, start.Y-2.5f);
					m_path.AddLine(start.X+5, start.Y-2.5f, start.X, start.Y+2.5f);
					m_path.AddLine(start.X, start.Y+2.5f, start.X-5, start.Y-2.5f);
				}
				return m_path;
			}
		}

		private static Bitmap GetBmpButton(System.Drawing.Color color)
		{
			string key = System.Threading.Thread.CurrentThread.GetHashCode() + " " + color.ToArgb().ToString();

			Bitmap retValue = m_Hash[key] as Bitmap;
			if(retValue==null)
			{
				retValue = new Bitmap(10, 10);
				Graphics gr = Graphics.FromImage(retValue);
				using(SolidBrush sb = new SolidBrush(color))
				{
					gr.FillPath(sb, gPath);
				}
				gr.Dispose();
				m_Hash[key] = retValue;
			}
			return retValue;
		}

		/// <summary>
		/// A new right button is built on each call, with one cached bitmap for the down, hover and
		/// up states; SetColors then lets subclasses add their own colours.
		/// </summary>
		private void ChangeColors()
		{
			Color mainColor = MainColor;
			if( listBox != null )
				listBox.MainColor = mainColor;
			Properties.Appearance.BorderColor = mainColor;
			this.BorderColor = mainColor;

			ControlButton button = new ControlButton();
			button.Width = 16;
			button.ButtonDown = GetBmpButton(mainColor);
			button.ButtonHover = GetBmpButton(mainColor);
			button.ButtonUp = GetBmpButton(mainColor);
			this.ButtonRight = button;
			
			SetColors();
		}

		protected virtual void OnLoaded()
		{
		}

		protected virtual void SetColors()
		{
		}


		#endregion

		#region Constructor
		public lanvariaComboBox2()
		{
			AutoSize = false;
			Height = 19;
			// Properties must exist before ChangeColors, which writes Properties.Appearance.
			m_Properties = new CProperties(this);
			m_Properties.Items.Updated +=new EventHandler(Items_Updated);
			ChangeColors();

			ButtonRightClick += new EventHandler(lanvariaComboBox2_ButtonRightClick);
		}

		#endregion

		#region Custom Methods
		private bool m_UseLeftDots = false;
		public bool UseLeftDots
		{
			get { return m_UseLeftDots;}
			set { m_UseLeftDots = value;}
		}


		private string			m_SelectedText = "";
		public string SelectedText
		{
			get { return m_SelectedText;}
			set { m_SelectedText = value;}
		}

		private int				m_SelectedIndex = -1;
		/// <summary>
		/// The setter also moves the list highlight. An index outside the items sets SelectedItem
		/// and EditValue to null, and the events fire only when the index differs from before.
		/// </summary>
		public int SelectedIndex
		{
			get { return m_SelectedIndex;}
			set
			{
				int prevIndex = m_SelectedIndex;
				m_SelectedIndex = value;
				listBox.SelectedItem = value;
				if(this.Properties.Items.Count>m_SelectedIndex && m_SelectedIndex>=0)
					m_SelectedItem = EditValue = this.Properties.Items[m_SelectedIndex];
				else
					m_SelectedItem = EditValue = null;

				if(prevIndex!=value)
				{
					if(SelectedIndexChanged!=null)
						SelectedIndexChanged(this, new EventArgs());

					if(SelectedValueChanged!=null)
						SelectedValueChanged(this, new EventArgs());
				}
			}
		}

		private object			m_SelectedItem;

		/// <summary>
		/// Matches by Equals. With DisableTextEditor, a value not in the list is ignored; otherwise
		/// the index becomes -1 but the value is still stored as EditValue, replacing the null that
		/// SelectedIndex wrote.
		/// </summary>
		public object SelectedItem
		{
			get { return m_SelectedItem;}
			set 
			{ 
				int idx = -1;
				for(int i=0; i<this.Properties.Items.Count; i++)
				{
					if(this.Properties.Items[i].Equals(value))
					{
						idx = i;
						break;
					}
				}
				if(this.Properties.TextEditStyle == TextEditStyles.DisableTextEditor && idx==-1) 
					return;
				this.SelectedIndex = idx;
				m_SelectedItem = EditValue = value;
			}
		}

		public override string Text
		{
			set
			{				
				// Example: Text = "abc" sets change, then SelectedItem "abc" leads to
				// SelectedIndex and EditValue; since change is true, EditValue does not set Text
				// again.
				base.Text = value;
				lock(xlock)
				{
					if(!change)
					{
						change = true;
						SelectedItem = value;
						change = false;
					}
				}
			}
			get
			{
				return base.Text;
			}
		}

		private object	m_EditValue;

		private static bool EqualsObjects(object obj1, object obj2)
		{
			if(obj1==null && obj2==null)
				throw new Exception("null is not null!!!!");

			if(obj1==null || obj2==null)
				return false;

			return obj1.Equals(obj2);
		}	

		/// <summary>
		/// The loop does not break, so with equal items the last one wins: duplicates at 1 and 3
		/// select 3.
		/// </summary>
		private void UpdateItems()
		{
			int selectedIndex = -1;
			listBox.Items.Clear();
			for(int i=0; i<this.Properties.Items.Count; i++)
			{
				object item = this.Properties.Items[i];
				listBox.Items.Add(item);

				if(EqualsObjects(item, m_EditValue))
					selectedIndex = i;
			}
			listBox.SelectedItem = selectedIndex;
			m_SelectedIndex = selectedIndex;
		}


		private bool change;
		private bool changing;
		private object xlock = new object();
		private string lasttext = "";

		/// <summary>
		/// Completion runs only when the lowercased text grew. Example: items "Apple" and
		/// "Apricot", with "ap" typed and the caret at 2, make the text "apple" with "ple"
		/// selected. The inner Text assignment returns early through changing, so lasttext stays
		/// "ap" and the next typed letter is again seen as growth.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);

			if(changing)
				return;

			if(ReadOnly || ViewOnly)
				return;

			string text = Text.ToLower();
			bool fl = lasttext.Length>=text.Length;
			lasttext = text;

			if(fl) 
				return;

			changing = true;

			int selectionStart = SelectionStart;
			if(selectionStart==text.Length && selectionStart>0)
			{
				// select next text
				int foundIndex	= -1;
				string foundText = null;
				CProperties.CItemCollection items = this.Properties.Items;
				for(int i=0; i<items.Count ; i++)
				{
					object item = items[i];
					if(item!=null)
					{
						foundText = item.ToString();
						if(foundText.Length>=selectionStart && 
							foundText.Substring(0, selectionStart).ToLower() == text)
						{
							foundIndex = i;
							break;
						}
					}
				}
				if(foundIndex!=-1) 
				{
					Text = Text + foundText.Substring(selectionStart);
					SelectionStart = selectionStart;
					SelectionLength = foundText.Length-selectionStart;
				}
			}

			changing = false;
		}
		#endregion

		#region NoClosingForm
		/// <summary>
		/// Closing is cancelled, so the form is only hidden and the same instance is reused for
		/// each popup.
		/// </summary>
		private class NoClosingForm : Form
		{
			public Form mainForm;
			public int PopupHeight
			{
				get 
				{
					return m_PopupHeight;
				}
				set 
				{
					m_PopupHeight = value;
					if(Visible) 
						Height = m_PopupHeight;
				}
			}

			private int m_PopupHeight = 100;
			public bool AutoHide = true;
			public NoClosingForm()
			{
				this.AutoScaleMode = AutoScaleMode.None;
				this.SetStyle(ControlStyles.UserMouse, false);
				TopMost = true;
				this.CreateControl();
				StartPosition = FormStartPosition.Manual;
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				Size = new Size(160, m_PopupHeight);
			}

			protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
			{
				base.OnClosing(e);
				e.Cancel = true;
			}
			
			/// <summary>
			/// With AutoHide on, the owning form, or the owner of a modal one, is activated before
			/// the popup hides.
			/// </summary>
			protected override void OnDeactivate(EventArgs e)
			{
				base.OnDeactivate(e);
				if(AutoHide) 
				{
					if(mainForm!=null)
					{
						if(mainForm.Modal && mainForm.Owner!=null)
							mainForm.Owner.Activate();
						else
							mainForm.Activate();
					}

					this.Hide();
				}
			}
			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				e.Graphics.DrawRectangle(Pens.DarkGray, 0, 0, Width-1, Height-1);
			}
		}
		#endregion

		#region Menu
		/// <summary>
		/// Keeps SelectedIndex on the same item as the list changes. A removal before the selection
		/// shifts it down by one, and a removal of the selected item searches for EditValue again,
		/// giving -1 if it is gone.
		/// </summary>
		private void Items_Updated(object sender, EventArgs e)
		{
			CProperties.CItemCollection.AddEventArgs args = e as CProperties.CItemCollection.AddEventArgs;
			if(args==null)
				return;

			if(args.IsRemoved)
			{
				if(this.SelectedIndex==-1)
					return;
				if(this.SelectedIndex>args.Index)
					this.SelectedIndex = this.SelectedIndex-1;
				else
					if(this.SelectedIndex== args.Index)
					this.SelectedIndex = this.Properties.Items.IndexOf(EditValue);
			}
			else
			{
				// Additions matter only while nothing is selected. A single item is compared
				// directly, and a sorted list is searched by IndexOf.
				if(this.SelectedIndex!=-1)
					return;

				int idx = -1;
				if(!args.IsCollection)
				{
					object item = this.Properties.Items[args.Index];
					if(this.EditValue!=null && item.Equals(this.EditValue))
						idx = args.Index;
				}
				else
					if(this.Properties.Items.Sorted)
					idx = this.Properties.Items.IndexOf(EditValue);
				else
				{
					// An unsorted batch is taken to sit at the end, so counting starts at Count
					// minus the batch size and steps only past non-null items. Example: 5 items
					// after adding 3 start at index 2.
					ICollection coll = args.Value as ICollection;
					int i = this.Properties.Items.Count-coll.Count;
					IEnumerator en = coll.GetEnumerator();
					while(en.MoveNext())
					{
						object item = en.Current;
						if(item!=null)
						{
							if(item.Equals(EditValue))
							{
								idx = i;
								break;
							}
							i++;
						}
					}
				}
				this.SelectedIndex = idx;
			}
		}
		#endregion
	}
}
