/*
 * A Windows Forms control that draws a set of task resources as a grid of squares, each filled
 * from the bottom in proportion to its load value. Assigning Items splits the incoming list into
 * four lists: all, active, controlled-by-me, and controlled-and-active. Two flags then pick which
 * of those lists m_Items points to. Drawing runs in two passes: DrawBackImage renders the squares,
 * caption and fog into backbmp, and DrawImage copies that into bmp and adds the selection frame
 * and labels; the Paint handler then blits bmp. Mouse handlers hit-test the grid to select, start
 * drags and open a context menu whose commands call the server. When the rows do not fit, hovering
 * opens a second instance of this class over the first (UseExtend false) that shares the same
 * lists. Two timers animate that panel open and closed, and it forwards its events back to the
 * owner.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using lanvaria.Objects;
using Lanvaria.Common.Utils;
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Resources
{
	/// <summary>
	/// Also serves as the IClientControl through ClientShow and ClientHide. The same class is used
	/// both as the main list and as the pop-out extend panel, and UseExtend tells the two roles
	/// apart.
	/// </summary>
	public class ResourceSquareList : System.Windows.Forms.UserControl, IClientControl
	{
		/// <summary>
		/// Base colour for the load fill, and for the item count when there is no caption.
		/// GetLighterColor blends it toward white for lower loads.
		/// </summary>
		private System.Drawing.Color m_MainColor = System.Drawing.Color.Green;
		public System.Drawing.Color MainColor
		{
			get { return m_MainColor; }
			set { m_MainColor = value; }
		}

		/// <summary>
		/// Side of one square in pixels. Together with SquareDistance it gives the grid pitch: 18 +
		/// 8 = 26 pixels per column and per row by default.
		/// </summary>
		private int m_SquareSize = 18;
		public int SquareSize
		{
			get { return m_SquareSize; }
			set { m_SquareSize = value; }
		}

		private int m_SquareDistance = 8;
		public int SquareDistance
		{
			get { return m_SquareDistance; }
			set { m_SquareDistance = value; }
		}

		/// <summary>
		/// Pen width of the selection frame. DrawImage widens the frame by this amount and shifts
		/// it by half, so the pen surrounds the square instead of covering it.
		/// </summary>
		private int m_SelectionWidth = 4;
		public int SelectionWidth
		{
			get { return m_SelectionWidth; }
			set { m_SelectionWidth = value; }
		}

		private bool m_TypeCaption = true;
		public bool TypeCaption
		{
			get { return m_TypeCaption; }
			// Setting this also sets the margins. With a caption, a 30-pixel top band holds the
			// caption text and the squares start 4 pixels further right. Without a caption, a
			// 4-pixel top band is used and the squares start 25 pixels right, leaving room for the
			// item count that DrawBackImage writes at the left of the first row.
			set {
					m_TypeCaption = value;
					m_Offset = 16;

				m_YOffset = (m_TypeCaption) ? 30 : 4;
				m_XOffset = m_TypeCaption ? 4 : 25;
				}
		}

		private string m_Caption = "";
		public string Caption
		{
			get { return m_Caption; }
			set { m_Caption = value; }
		}

		/// <summary>
		/// Compared with MONITOR_CALLCENTER_ITEMSTYPE_USER to choose the filtering rules and menu
		/// behaviour. It is also appended to the registry keys that store the two show flags.
		/// </summary>
		private int m_ItemMode;
		public int ItemMode
		{
			get { return m_ItemMode; }
			set { m_ItemMode = value; }
		}

		/// <summary>
		/// The four candidate lists. Only the Items setter refills them. It replaces m_ItemsAll
		/// with the caller's list but clears and refills the other three in place, and
		/// ShowExtendPanel hands the same list objects to the extend panel.
		/// </summary>
		ArrayList m_ItemsAll = new ArrayList();
		ArrayList m_ItemsActive = new ArrayList();
		ArrayList m_ItemsMyAll = new ArrayList();
		ArrayList m_ItemsMyActive = new ArrayList();

		/// <summary>
		/// Ids of the resources the current user controls, as returned by the server. Only Contains
		/// is used on it. In user mode it is reloaded at most once every 60 seconds.
		/// </summary>
		System.Collections.Hashtable m_MyControlled=new System.Collections.Hashtable();
		uint m_MyControlledLoadTick=0;


		/// <summary>
		/// These private accessors are used on another instance, the extend panel, so that it can
		/// share the owner's lists directly without running the Items filter again.
		/// </summary>
		private ArrayList ItemsAll
		{
			get { return m_ItemsAll; }
			set { m_ItemsAll = value; }
		}

		private ArrayList ItemsActive
		{
			get { return m_ItemsActive; }
			set { m_ItemsActive = value; }
		}

		private ArrayList ItemsMyAll
		{
			get { return m_ItemsMyAll; }
			set { m_ItemsMyAll = value; }
		}

		private ArrayList ItemsMyActive
		{
			get { return m_ItemsMyActive; }
			set { m_ItemsMyActive = value; }
		}

		/// <summary>
		/// The list actually shown. RefreshArrayByFlags points it at one of the four lists, and
		/// grid positions, m_SelectedIndex and menu commands all index into it. Note that the
		/// public Items getter returns the unfiltered list instead.
		/// </summary>
		ArrayList m_Items = new ArrayList();
		public ArrayList Items
		{
			get { return m_ItemsAll; }
			set {
				// A null value points all five fields at one new empty list and returns before any
				// redraw.
				if (value == null)
				{
					m_Items = m_ItemsAll = m_ItemsActive = m_ItemsMyAll = m_ItemsMyActive = new ArrayList();
					return;
				}
				
				if (this.m_ItemMode == ResourceInfo.MONITOR_CALLCENTER_ITEMSTYPE_USER)
				{
					// The int minus uint subtraction is done in long, and masking to 32 bits turns
					// it into an elapsed count that survives TickCount wraparound. For example,
					// loading at TickCount -100 stores 4294967196; at TickCount 59900 the masked
					// difference is exactly 60000, which is not above 60000, so no reload happens
					// yet.
					if (((System.Environment.TickCount - m_MyControlledLoadTick) & 0xffffffff) > 60000)
					{
						m_MyControlled = ClientStatic.CP.User_GetControlledInCC();
						m_MyControlledLoadTick = (uint)System.Environment.TickCount;
					}
				}

				m_ItemsAll = value;
				m_ItemsActive.Clear();
				m_ItemsMyAll.Clear();
				m_ItemsMyActive.Clear();

				for (int i = 0; i < m_ItemsAll.Count; i++)
				{
					// An entry that is not a CTaskResourceInfo is left out of the derived lists.
					// It stays in m_ItemsAll, where it takes a grid slot without being drawn.
					CTaskResourceInfo xm = m_ItemsAll[i] as CTaskResourceInfo;
					if (xm != null)
					{
						if (m_ItemMode != ResourceInfo.MONITOR_CALLCENTER_ITEMSTYPE_USER)
						{
							// Outside user mode, an item counts as active when its load value is
							// zero or more, and the two controlled lists stay empty.
							double dval = (double)xm.Val;
							if (dval >= 0)
							{
								m_ItemsActive.Add(xm);
							}
						}
						else
						{
							// In user mode, activity is judged by the tag read as an int, with 0
							// when absent, rather than by the load value. Controlled items go to
							// the controlled lists using the same threshold.
							int tagval = lanvaria.Objects.Utils.IsNullInt(xm.Tag, 0);
							if (tagval >= ResourceInfo.MONITOR_USER_INCC)
							{
								m_ItemsActive.Add(xm);
							}

							if (m_MyControlled.Contains(xm.Id))
							{
								m_ItemsMyAll.Add(xm);
								if (tagval >= ResourceInfo.MONITOR_USER_INCC)
								{
									m_ItemsMyActive.Add(xm);
								}
							}
						}
					}
				}

				// Passing false keeps the drag id and raises no selection event; the selection
				// index is found again by id in the refilled list.
				m_SelectedIndex = -1;
				RefreshArrayByFlags(false);
				SelectItem(m_SelectedTaskId, m_SelectedItem);
			}
		}

		private bool m_ShowDisabled=true;
		/// <summary>
		/// The setter always re-points m_Items and redraws. Only a real change of value also drops
		/// the selection index and drag id and raises an empty selection event.
		/// </summary>
		private bool ShowDisabled
		{
			set
			{
				bool bchanged=false;
				if(m_ShowDisabled!=value)
				{
					// Изменилось!
					m_ShowDisabled=value;
					bchanged=true;
				}
				RefreshArrayByFlags(bchanged);
			}
			get
			{
				return m_ShowDisabled;
			}
		}

		private bool m_ShowControlled=true;
		private bool ShowControlled
		{
			set
			{
				bool bchanged=false;
				if(m_ShowControlled!=value)
				{
					// Изменилось!
					m_ShowControlled=value;
					bchanged=true;
				}
				RefreshArrayByFlags(bchanged);
			}
			get
			{
				return m_ShowControlled;
			}
		}

		public void Update_ShowDisabled()
		{
			// Only the field is updated, with a registry default of 1 meaning shown. m_Items keeps
			// its current list until the next RefreshArrayByFlags, which the Items setter runs.
			m_ShowDisabled=ClientStatic.Registry_GetInt("ResourceShowDisabled_"+m_ItemMode.ToString(),1)>0;
		}

		public void Update_ShowControlled()
		{
			// The registry default of 0 means the list is not limited to controlled resources
			// unless the user has switched that on.
			m_ShowControlled=ClientStatic.Registry_GetInt("ResourceShowControlled_"+m_ItemMode.ToString(),0)>0;
		}

		/// <summary>
		/// Maps the flags to a list: controlled and disabled gives MyAll; controlled only gives
		/// MyActive; disabled only gives All; neither gives Active. m_Items becomes a reference to
		/// that list, not a copy.
		/// </summary>
		private void RefreshArrayByFlags(bool changed)
		{
			if(m_ShowControlled)
			{
				if(m_ShowDisabled)
				{
					m_Items=m_ItemsMyAll;
				}
				else
				{
					m_Items=m_ItemsMyActive;
				}
			}
			else
			{
				if(m_ShowDisabled)
				{
					m_Items=m_ItemsAll;
				}
				else
				{
					m_Items=m_ItemsActive;
				}
			}

			// m_SelectedItem is deliberately kept. SelectItem can then find it again, and
			// DrawImage can still show its label in the header when it has left the visible list.
			if(changed)
			{
				m_SelectedIndex=-1;
				m_DragId=Guid.Empty;
				if(OnItemSelected!=null)
				{
					OnItemSelected(Guid.Empty,Guid.Empty);
				}
			}

			RedrawFullSelf();
		}




		/// <summary>
		/// Left margin of the grid. m_YOffset is the height of the top band that holds the caption
		/// and the selection labels; square rows start below it.
		/// </summary>
		int m_Offset = 16;
		int m_YOffset = 30;

		///////////////////////////////////////////////////////
		//Colors
		private string m_LangPref = "cli.modules.cc.resources.";
		/// <summary>
		/// Placeholder colours. The constructor replaces them through SetColors.
		/// </summary>
		Color с_SqBorder = Color.FromArgb(180, 180, 180);
		Color с_EnlargeBack = Color.FromArgb(245, 245, 245);
		Color с_EnlargeBorder = Color.FromArgb(230, 230, 230);

		//Events
		public event handler_ClickedResourceItem OnItemSelected;
		public event handler_DragStart OnStartedDrag;
		public event handler_DragOutFromTask OnDragOutFromTask;
		public event handler_DragOutFromTaskVirtual OnDragOutFromTaskVirtual;
		public event MethodInvokerBool OnShowDisabledChanged;
		public event MethodInvokerBool OnShowControlledChanged;

		private System.Windows.Forms.PictureBox pBox;
		private System.Windows.Forms.ContextMenu Popup;
		private System.Windows.Forms.MenuItem miSend;
		private System.Windows.Forms.MenuItem miScreen;
		private System.Windows.Forms.MenuItem miCall;
		private System.Windows.Forms.MenuItem miGhost;
		private System.Windows.Forms.MenuItem miTakeOffCC;
		private System.Windows.Forms.MenuItem miPutOnCCManualMode;
		private System.Windows.Forms.MenuItem miTakeOffCCManualMode;
		private System.Windows.Forms.MenuItem miDivider;
		private System.Windows.Forms.MenuItem miShowDisabled;
		private System.Windows.Forms.MenuItem miShowControlled;
		/// <summary>
		/// Index into m_Items of the framed square, or -1. m_SelectedItem and m_SelectedTaskId hold
		/// the selection by id so it survives refills. An empty task id marks a selection made by
		/// clicking this control, and only that kind gets the pop-up bubble in DrawImage.
		/// </summary>
		private int m_SelectedIndex = -1;
		private System.Guid m_SelectedItem = System.Guid.Empty;
		private System.Guid m_SelectedTaskId = System.Guid.Empty;
		private System.Drawing.Pen m_BorderPen;
		/// <summary>
		/// Stays 0 until TypeCaption is set, so the margins depend on that setter having run.
		/// </summary>
		private int m_XOffset = 0;
		private System.Guid m_DragId = System.Guid.Empty;
		/// <summary>
		/// 0 means automatic height in GetHeight. SetHeight stores a clamped user height here.
		/// </summary>
		private int m_UsedHeight;
		/// <summary>
		/// Set by a left click on an item. A drag starts only once the mouse leaves m_NoDragRect, a
		/// 10×10 box around the press point.
		/// </summary>
		private bool m_WaitingDrag;
		private System.Drawing.Rectangle m_NoDragRect;

		private System.ComponentModel.Container components = null;

		public ResourceSquareList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// SetColors must run before any drawing, because it creates m_BorderPen, which
			// DrawBackImage and DrawImage use for every square outline.
			SetLanguage();
			SetColors();
			// Drops land on the picture box, which fills the whole control, so drop permission is
			// set there.
			pBox.AllowDrop=true;

			this.Font=galriTra.Controls.CGraphic.UpdateFont(this.Font,galriTra.Controls.CGraphic.DefaultFontSize);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pBox = new System.Windows.Forms.PictureBox();
			this.Popup = new System.Windows.Forms.ContextMenu();
			this.miSend = new System.Windows.Forms.MenuItem();
			this.miScreen = new System.Windows.Forms.MenuItem();
			this.miCall = new System.Windows.Forms.MenuItem();
			this.miGhost = new System.Windows.Forms.MenuItem();
			this.miDivider = new System.Windows.Forms.MenuItem();
			this.miShowDisabled = new System.Windows.Forms.MenuItem();
			this.miShowControlled = new System.Windows.Forms.MenuItem();
			this.miPutOnCCManualMode = new System.Windows.Forms.MenuItem();
			this.miTakeOffCCManualMode = new System.Windows.Forms.MenuItem();
			this.miTakeOffCC = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.pBox)).BeginInit();
			this.SuspendLayout();
			// 
			// pBox
			// 
			this.pBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pBox.Location = new System.Drawing.Point(0, 0);
			this.pBox.Name = "pBox";
			this.pBox.Size = new System.Drawing.Size(624, 144);
			this.pBox.TabIndex = 0;
			this.pBox.TabStop = false;
			this.pBox.SizeChanged += new System.EventHandler(this.pBox_SizeChanged);
			this.pBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.pBox_DragDrop);
			this.pBox.DragOver += new System.Windows.Forms.DragEventHandler(this.pBox_DragOver);
			this.pBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pBox_Paint);
			this.pBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseDown);
			this.pBox.MouseLeave += new System.EventHandler(this.pBox_MouseLeave);
			this.pBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseMove);
			this.pBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pBox_MouseUp);
			// 
			// Popup
			// 
            this.Popup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSend,
            this.miScreen,
            this.miCall,
            this.miGhost,
            this.miTakeOffCC,
            this.miPutOnCCManualMode,
            this.miTakeOffCCManualMode,
            this.miDivider,
            this.miShowDisabled,
            this.miShowControlled});
			this.Popup.Popup += new System.EventHandler(this.Popup_Popup);
			// 
			// miSend
			// 
			this.miSend.Index = 0;
			this.miSend.Text = "#Отправить сообщение";
			this.miSend.Click += new System.EventHandler(this.miSend_Click);
			// 
			// miScreen
			// 
			this.miScreen.Index = 1;
			this.miScreen.Text = "#Посмотреть экран";
			this.miScreen.Click += new System.EventHandler(this.miScreen_Click);
			// 
			// miCall
			// 
			this.miCall.Index = 2;
			this.miCall.Text = "#Позвонить";
			this.miCall.Click += new System.EventHandler(this.miCall_Click);
			// 
			// miGhost
			// 
			this.miGhost.Index = 3;
			this.miGhost.Text = "#Подключиться к разговору";
			this.miGhost.Click += new System.EventHandler(this.miGhost_Click);
			// 
			// miDivider
			// 
			this.miDivider.Index = 7;
			this.miDivider.Text = "-";
			// 
			// miShowDisabled
			// 
			this.miShowDisabled.Checked = true;
			this.miShowDisabled.Index = 8;
			this.miShowDisabled.Text = "#Показывать неактивных";
			this.miShowDisabled.Click += new System.EventHandler(this.miShowDisabled_Click);
			// 
			// miShowControlled
			// 
			this.miShowControlled.Checked = true;
			this.miShowControlled.Index = 9;
			this.miShowControlled.Text = "#Показывать только подчиненных";
			this.miShowControlled.Visible = false;
			this.miShowControlled.Click += new System.EventHandler(this.miShowControlled_Click);
			// 
			// miPutOnCCManualMode
			// 
			this.miPutOnCCManualMode.Index = 5;
			this.miPutOnCCManualMode.Text = "#Включить ручной режим call-центра";
			this.miPutOnCCManualMode.Click += new System.EventHandler(this.miPutOnCCManualMode_Click);
			// 
			// miTakeOffCCManualMode
			// 
			this.miTakeOffCCManualMode.Index = 6;
			this.miTakeOffCCManualMode.Text = "#Выключить ручной режим call-центра";
			this.miTakeOffCCManualMode.Click += new System.EventHandler(this.miTakeOffCCManualMode_Click);
			// 
			// miTakeOffCC
			// 
			this.miTakeOffCC.Index = 4;
			this.miTakeOffCC.Text = "#Вывести из call-центра";
			this.miTakeOffCC.Click += new System.EventHandler(this.miTakeOffCC_Click);
			// 
			// ResourceSquareList
			// 
			this.Controls.Add(this.pBox);
			this.Name = "ResourceSquareList";
			this.Size = new System.Drawing.Size(624, 144);
			this.LostFocus += new System.EventHandler(this.ResourceSquareList_LostFocus);
			((System.ComponentModel.ISupportInitialize)(this.pBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void SetLanguage()
		{
			// Each menu text is looked up by key under m_LangPref, with the Russian text as the
			// fallback. This replaces the designer's placeholder texts.
			miSend.Text = Lang.Get(m_LangPref + "commands.sendmessage","Отправить сообщение");
			miScreen.Text = Lang.Get(m_LangPref + "commands.screenshot","Посмотреть экран");
			miCall.Text = Lang.Get(m_LangPref + "commands.call","Позвонить");
			miGhost.Text = Lang.Get(m_LangPref + "commands.ghost","Подключиться к разговору");
			miShowDisabled.Text = Lang.Get(m_LangPref + "commands.showdisabled","Показывать неактивных");
			miShowControlled.Text = Lang.Get(m_LangPref + "commands.showcontrolledonly","Показывать только подчиненных");
			miTakeOffCC.Text = Lang.Get(m_LangPref + "commands.takeoffcc","Вывести из call-центра");
			miTakeOffCCManualMode.Text = Lang.Get(m_LangPref + "commands.takeoffccmanual","Выключить ручной режим call-центра");
			miPutOnCCManualMode.Text = Lang.Get(m_LangPref + "commands.putonccmanual","Включить ручной режим call-центра");
		}




		private void SetColors()
		{
			с_SqBorder = galriTra.ClientColors.c_ResourceSquareBorder;
			с_EnlargeBack = galriTra.ClientColors.c_ResourceEnlargeBack;
			с_EnlargeBorder = galriTra.ClientColors.c_ResourceEnlargeBorder;
			// Reusing the existing pen means a colour change only needs a new colour, not a new
			// pen.
			if (m_BorderPen != null)
			{
				m_BorderPen.Color = с_SqBorder;
			}
			else
			{
				m_BorderPen = new System.Drawing.Pen(с_SqBorder);
			}
		}



		/// <summary>
		/// Example for a 624-pixel box with caption (margins 16, 16 and 4) and pitch 26: there are
		/// 588 / 26 = 22 columns. For 30 items that gives 2 rows, so the height is 2·26 + 30 = 82.
		/// For 50 items that gives 3 rows, and the height caps at 2.5·26 + 30 = 95, leaving the
		/// third row half shown. A non-zero m_UsedHeight overrides both cases.
		/// </summary>
		public int GetHeight()
		{
			int cols = (pBox.Width - 2*m_Offset -m_XOffset) / (m_SquareSize + m_SquareDistance);
			int rows_count = (int)Math.Ceiling(((double)m_Items.Count / cols));
			if (rows_count < 1)
			{
				rows_count = 1;
			}
			if (m_UsedHeight != 0)
			{
				return m_UsedHeight;
			}
			else
			{
				if (rows_count >= 3)
				{
					return (int)(2.5f * (m_SquareSize + m_SquareDistance) + m_YOffset);
				}
				else
				{
					return rows_count * (m_SquareSize + m_SquareDistance) + m_YOffset;
				}
			}
		}

		/// <summary>
		/// Ignored when fewer than 3 rows exist, since the list then fits anyway. Otherwise the
		/// height is clamped between 1.5 and 10.5 row pitches plus the top band; with pitch 26 and
		/// band 30 that is 69 to 303, so a request of 500 stores 303.
		/// </summary>
		public void SetHeight(int newheight)
		{
			int cols = (pBox.Width - 2*m_Offset -m_XOffset) / (m_SquareSize + m_SquareDistance);
			int rows_count = (int)Math.Ceiling(((double)m_Items.Count / cols));
			if (rows_count < 1)
			{
				rows_count = 1;
			}

			if (rows_count < 3)
			{
				return;
			}

			int minheight = (int)(1.5f * (m_SquareSize + m_SquareDistance) + m_YOffset);
			int maxheight = (int)(10.5f * (m_SquareSize + m_SquareDistance) + m_YOffset);
			m_UsedHeight = Math.Min(maxheight, Math.Max(minheight, newheight));

			RedrawFullSelf();
		}

		/// <summary>
		/// Height needed to show every row with no cap. For 50 items in 22 columns this is 3·26 +
		/// 30 = 108. The extend-panel animation uses it as its target height.
		/// </summary>
		public int GetRealImageHeight()
		{
			int cols = (pBox.Width - 2*m_Offset -m_XOffset) / (m_SquareSize + m_SquareDistance);
			int rows_count = (int)Math.Ceiling(((double)m_Items.Count / cols));
			if (rows_count < 1)
			{
				rows_count = 1;
			}

			return rows_count * (m_SquareSize + m_SquareDistance) + m_YOffset;
		}

		/// <summary>
		/// Moves each channel toward 255 by 0.75·(1 − val/100). For Color.Green (0,128,0) at load 0
		/// the result is about (191,223,191); at load 100 it is the main colour itself.
		/// </summary>
		private Color GetLighterColor(double val)
		{
			double k = 0.75;
			return Color.FromArgb(
								(int)(m_MainColor.R + (255f - m_MainColor.R) * k * (1 - val / 100)),
								(int)(m_MainColor.G + (255f - m_MainColor.G) * k * (1 - val / 100)),
								(int)(m_MainColor.B + (255f - m_MainColor.B) * k * (1 - val / 100))
								);
		}

		private void DisposeImages()
		{
			// The bitmaps are nulled as well as disposed, so the next DrawBackImage or DrawImage
			// creates fresh ones.
			if (backbmp != null)
			{
				backbmp.Dispose();
				backbmp = null;
			}
			if (bmp != null)
			{
				bmp.Dispose();
				bmp = null;
			}
		}


		/// <summary>
		/// backbmp holds squares, caption and fog, and only DrawBackImage rebuilds it. bmp is a
		/// copy of it plus the selection overlay, and the Paint handler draws from bmp. Rebuilding
		/// bmp alone is enough for selection changes.
		/// </summary>
		Bitmap backbmp;
		Bitmap bmp;
		/// <summary>
		/// Cached by DrawBackImage. DrawImage and the mouse hit test read them, so both rely on a
		/// prior DrawBackImage with the current width and list.
		/// </summary>
		int m_ColCount = 0;
		int m_RowCount = 0;

		/// <summary>
		/// m_FogBottom is set when the main list is cut off. CheckShowExtendPanel opens the extend
		/// panel only when a fog flag is set.
		/// </summary>
		bool m_FogTop=false;
		bool m_FogBottom=false;
		int m_FogOffset=0;

		/// <summary>
		/// Right edge of the caption text. DrawImage subtracts it from the width available for the
		/// name label in the top band.
		/// </summary>
		int m_TitleHeaderRight;

		/// <summary>
		/// True while DrawBackImage resizes the control, so pBox_SizeChanged does not start a
		/// second redraw from inside the first.
		/// </summary>
		bool m_insideresize=false;
		
		void DrawBackImage()
		{
			try
			{
				if (pBox.Width <= 0 || pBox.Height <= 0)
				{
					return;
				}

				// Same column and row formula as GetHeight. The result is stored here for the hit
				// test and selection drawing.
				m_ColCount = (pBox.Width - 2*m_Offset -m_XOffset) / (m_SquareSize + m_SquareDistance);
				m_RowCount = (int)Math.Ceiling(((double)m_Items.Count / m_ColCount));
				if (m_RowCount < 1)
				{
					m_RowCount = 1;
				}
				int need_height=m_RowCount * (m_SquareSize + m_SquareDistance) + m_YOffset;

				m_FogTop=false;
				m_FogBottom=false;
				m_FogOffset=0;

				int w=0;
				int h=0;
				Size wantsize=new Size(w,h);
				// As the main list, the control sets its own height to GetHeight and draws only
				// what fits, marking fog when rows are cut. Setting Height raises SizeChanged,
				// hence the m_insideresize guard.
				if(m_UseExtend)
				{
					int neededh=this.GetHeight();
					if(need_height>neededh)
					{
						m_FogBottom=true;
						need_height=neededh;
					}
					if(need_height!=this.Height)
					{
						m_insideresize=true;
						this.Height=need_height;
						pBox.Height=need_height;
						m_insideresize=false;
					}

					w=pBox.Width;
					h=pBox.Height;
					wantsize=new Size(w,h);
				}
				else
				{
					// As the extend panel, the bitmap always holds the full content height, while
					// the panel's own height is animated. DrawImage copies only the visible top
					// part, so growing the panel reveals more rows.
					w=pBox.Width;
					h=need_height;
					wantsize=new Size(w,h);
				}

				if(backbmp==null)
				{
					backbmp=new Bitmap(w,h);
				}

				// The bitmap is reused only while its size matches. Any change of width or row
				// count allocates a new one.
				if (backbmp.Size != wantsize)
				{
					backbmp.Dispose();
					backbmp = new Bitmap(w,h);
				}
				Graphics g = Graphics.FromImage(backbmp);
				g.FillRectangle(System.Drawing.Brushes.White, 0, 0, w, h);
				if(!m_UseExtend)
				{
					// The extend panel gets a light inset background. Its matching border is drawn
					// in pBox_Paint rather than into the bitmap.
					Brush brBack = new SolidBrush(с_EnlargeBack);
					Rectangle rBack = pBox.ClientRectangle;
					rBack = new Rectangle(12,4,rBack.Width - 25, rBack.Height - 5);
					g.FillRectangle(brBack, rBack);
					brBack.Dispose();
				}
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.TextRenderingHint = galriTra.Controls.CGraphic.TextRenderingHint;

				m_TitleHeaderRight=16;

				if (m_TypeCaption)
				{
					StringFormat sf=new StringFormat();
					sf.LineAlignment=StringAlignment.Center;
					// The caption is measured at a 200-pixel limit, and its right edge plus 2
					// pixels becomes m_TitleHeaderRight.
					SizeF sizexx = g.MeasureString(m_Caption, this.Font, 200, sf);
					m_TitleHeaderRight = m_Offset+(int)sizexx.Width + 2;
					g.DrawString(m_Caption, this.Font, System.Drawing.Brushes.Black, new RectangleF(m_Offset, 0, 200, m_YOffset), sf);
					sf.Dispose();
				}
				else
				{
					// Without a caption, the item count is written left of the first row, in the
					// space that the larger m_XOffset leaves free.
					StringFormat sfResCount=new StringFormat();
					sfResCount.LineAlignment=StringAlignment.Center;

					Font font10=galriTra.Controls.CGraphic.GetFont(8);
					Brush brRes = new SolidBrush(m_MainColor);
					g.DrawString(m_Items.Count.ToString(), font10, brRes,
						new System.Drawing.Rectangle(m_Offset, m_YOffset, 200, m_SquareSize+2), sfResCount);

					sfResCount.Dispose();
					font10.Dispose();
					brRes.Dispose();
				}
				Pen penBorder = new Pen(m_MainColor, 1f);
				for (int i = 0; i < m_Items.Count; i++)
				{
					CTaskResourceInfo xm = m_Items[i] as CTaskResourceInfo;
					if (xm != null)
					{
						// Example with 22 columns: item 23 lands in row 1, column 1, at x = 16 + 4
						// + 26 = 46 and y = 30 + 26 = 56.
						int row = i / m_ColCount;
						int col = i % m_ColCount;
						int x = m_Offset + m_XOffset + col * (m_SquareSize + m_SquareDistance);
						int y = m_YOffset + row * (m_SquareSize + m_SquareDistance);

						int monitortag = lanvaria.Objects.Utils.IsNullInt(xm.Tag, 0);

						bool need_draw_c = false;

						double dval = (double)xm.Val;
						if (dval >= 0)
						{
							Color fillColor = GetLighterColor(dval);
							Brush brFill = new SolidBrush(fillColor);
							// The fill rises from the bottom edge by the load percentage. With
							// size 18, a load of 10 gives 1 pixel, which is below 18/4, so it is
							// bumped to 2; this keeps small non-zero loads visible. A load of 0
							// draws nothing.
							int spaceSize = (int)(dval * m_SquareSize / 100.0);
							if (spaceSize < m_SquareSize / 4 && dval > 0) spaceSize = spaceSize + 1;
							g.FillRectangle(brFill, x, y + m_SquareSize - spaceSize, m_SquareSize, spaceSize);
							brFill.Dispose();
						}
						else
						{
							penBorder.Width = 1;
							penBorder.Color = System.Drawing.Color.Gray;
							g.DrawLine(penBorder, x + 4, y + 4, x + m_SquareSize - 4, y + m_SquareSize - 4);
							g.DrawLine(penBorder, x + m_SquareSize - 4, y + 4, x + 4, y + m_SquareSize - 4);
							need_draw_c = true;
						}
						if (!need_draw_c)
						{
							// The tag overrides the look. Tags 10 to 14 paint the square white,
							// hiding the fill, and add a grey cross. Tags 15 and 16 paint it
							// yellow, or only a small gold centre when load is above zero. Tags 19
							// and 20, which the context menu treats as manual mode, draw a grey M.
							switch (monitortag)
							{
								case 10:
								case 11:
								case 12:
								case 13:
								case 14:
									g.FillRectangle(System.Drawing.Brushes.White, x, y, m_SquareSize, m_SquareSize);
									penBorder.Width = 1;
									penBorder.Color = System.Drawing.Color.Gray;
									g.DrawLine(penBorder, x + 4, y + 4, x + m_SquareSize - 4, y + m_SquareSize - 4);
									g.DrawLine(penBorder, x + m_SquareSize - 4, y + 4, x + 4, y + m_SquareSize - 4);
									break;
								case 15:
								case 16:
									Brush brYellow = Brushes.Yellow;
									if (dval > 0)
									{
										brYellow = Brushes.Gold;
										Rectangle rcPaint = new Rectangle(x + (m_SquareSize - 6) / 2, y + (m_SquareSize - 6) / 2, 6, 6);
										g.FillRectangle(brYellow, rcPaint);
									}
									else
									{
										Rectangle fillRc = new Rectangle(x, y, m_SquareSize, m_SquareSize);
										g.FillRectangle(brYellow, fillRc);
									}
									break;
								case 19:
								case 20:
									Rectangle rcText = new Rectangle(x, y + 1, m_SquareSize, m_SquareSize - 1);
									Font mfont = galriTra.Controls.CGraphic.GetFontInPixel(15, FontStyle.Regular);
									g.DrawString("M", mfont, Brushes.Gray, rcText, ClientStatic.SF_CenterCenter);
									mfont.Dispose();

									break;
								default:
									break;
							}
						}

						// The outline is drawn last so that it frames the fill and any tag
						// overlay.
						g.DrawRectangle(m_BorderPen, x, y, m_SquareSize, m_SquareSize);
					}
				}

				if(m_FogBottom)
				{
					// A 24-pixel vertical gradient from transparent to white fades out the cut-off
					// last row.
					int fogH=24;
					Rectangle fogRc=new Rectangle(0,h-fogH,w,fogH);
					Color fc1=Color.FromArgb(0,255,255,255);
					Color fc2=Color.FromArgb(255,255,255,255);										
					Brush fogBr=new LinearGradientBrush(fogRc,fc1,fc2,LinearGradientMode.Vertical);
					g.FillRectangle(fogBr,fogRc);
					fogBr.Dispose();
				}

				penBorder.Dispose();
				g.Dispose();
			}
			catch (Exception e)
			{
				// Errors are only logged, and the previous bitmap contents stay in place.
				ClientStatic.Log(e);
			}
		}

		/// <summary>
		/// Requires backbmp to exist. It copies the top-left block of backbmp the size of the box,
		/// which for the extend panel is only part of a taller image.
		/// </summary>
		void DrawImage()
		{
			try
			{
				if (pBox.Width <= 0 || pBox.Height <= 0)
				{
					return;
				}

				int w=pBox.Width;
				int h=pBox.Height;

				if (bmp==null)
				{
					bmp = new Bitmap(w, h);
				}

				if (bmp.Size != pBox.Size)
				{
					bmp.Dispose();
					bmp = new Bitmap(w, h);
				}

				Graphics g = Graphics.FromImage(bmp);
				g.DrawImage(backbmp, new Rectangle(0, 0,
					w,
					h),
					new Rectangle(0, 0,
					w, h)
					, System.Drawing.GraphicsUnit.Pixel
					);

				if (m_SelectedIndex >= 0)
				{
					// The square position is computed with the same grid formula as DrawBackImage,
					// using its cached m_ColCount.
					int sel_row = m_SelectedIndex / m_ColCount;
					int sel_col = m_SelectedIndex % m_ColCount;
					int sel_x = m_Offset + m_XOffset + sel_col * (m_SquareSize + m_SquareDistance);
					int sel_y = m_YOffset + sel_row * (m_SquareSize + m_SquareDistance);
					g.TextRenderingHint = galriTra.Controls.CGraphic.TextRenderingHint;
					g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					Pen selPen = new Pen(galriTra.ClientColors.c_MainColor[1], m_SelectionWidth);
					g.DrawRectangle(selPen, sel_x - m_SelectionWidth / 2, sel_y - m_SelectionWidth / 2, m_SquareSize + m_SelectionWidth, m_SquareSize + m_SelectionWidth);
					selPen.Dispose();

					CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
					// A negative load is shown as an "outside call centre" text instead of a
					// percentage.
					double loadlevel = (double)xm.Val;
					string LoadText=Lang.Get(m_LangPref+"label.loadlevel","нагрузка");
					string str_level = LoadText + " " + ((int)Math.Round(loadlevel,0)).ToString()+"%";
					if (loadlevel < 0)
					{
						str_level = Lang.Get(m_LangPref + "label.outcc","вне call-центра");
					}

					bool bDrawTopLabel = true;
					if (bDrawTopLabel)
					{
						// The name and load are right-aligned in the top band, 16 pixels from the
						// right edge, with the load placed last. The name is trimmed to the width
						// left after the caption and a margin.
						int l = 30;
						Font fName = galriTra.Controls.CGraphic.GetFontInPixel(11);
						string str_name = galriTra.TextFunctions.GetTextInWidth(g, xm.Name, fName, pBox.Width - 16-m_TitleHeaderRight  - l - 20) + ", ";
						SizeF sName = g.MeasureString(str_name, fName, pBox.Width - 16-m_TitleHeaderRight  - l);
						SizeF sLevel = g.MeasureString(str_level, fName, pBox.Width - 16-m_TitleHeaderRight  - l - (int)sName.Width - 1);
						StringFormat sfCenter=new StringFormat();
						sfCenter.LineAlignment=StringAlignment.Center;
						int namex = pBox.Width - 16 - (int)sName.Width - (int)sLevel.Width-1;
						int levelx = pBox.Width - 16 - (int)sLevel.Width;

						Rectangle rectName=new Rectangle(namex,0,(int)sName.Width+1,m_YOffset);
						g.DrawString(str_name, fName, System.Drawing.Brushes.Gray, rectName, sfCenter);

						Rectangle rectLevel=new Rectangle(levelx,0,(int)sLevel.Width+1,m_YOffset);
						g.DrawString(str_level, fName, System.Drawing.Brushes.Gray, rectLevel, sfCenter);

						sfCenter.Dispose();
						fName.Dispose();
					}

					// The bubble appears only for a selection made by clicking this list (empty
					// task id) and only in caption mode. It sits 7 pixels above the square, with a
					// small triangle pointing at one third of the square's width.
					bool inshortmode=(m_SelectedTaskId==Guid.Empty);
					if(m_TypeCaption)
					{
						if(inshortmode)
						{
						Font fMain = galriTra.Controls.CGraphic.GetFont(7.5f);
						string str_name = galriTra.TextFunctions.GetTextInWidth(g, xm.Name, fMain, pBox.Width - 100 - 10) + ", ";
						SizeF sName = g.MeasureString(str_name, fMain, pBox.Width - 0 - 100 - 0);
						SizeF sLevel = g.MeasureString(str_level, fMain, 100);

						int tail=7;
						Color backdark=Color.FromArgb(255,galriTra.ClientColors.c_GridMainColumnBackColor[1]);
						Brush backBr = new SolidBrush(backdark);
						Rectangle rectBack = new Rectangle(sel_x - 4, sel_y, (int)(sName.Width + sLevel.Width + 8), (int)(sLevel.Height + 3));
						rectBack.Offset(0,-rectBack.Height-tail);
						// A bubble that would run past the right edge is shifted left by the
						// overflow.
						if(rectBack.Right>w)
						{
							rectBack.Offset(w-rectBack.Right,0);
						}
						g.FillRectangle(backBr, rectBack);
						g.DrawRectangle(m_BorderPen, rectBack);

						Point[] arrPoint=new Point[3];
						arrPoint[0]=new Point (sel_x+m_SquareSize/3,sel_y);
						arrPoint[1]=new Point(sel_x+m_SquareSize/3-tail/2,sel_y-tail);
						arrPoint[2]=new Point(sel_x+m_SquareSize/3+tail/2,sel_y-tail);
						g.SmoothingMode=SmoothingMode.None;
						g.FillPolygon(Brushes.White,arrPoint);
						g.FillPolygon(backBr,arrPoint);
						g.SmoothingMode=SmoothingMode.AntiAlias;
						g.DrawLine(m_BorderPen, arrPoint[0],arrPoint[1]);
						g.DrawLine(m_BorderPen, arrPoint[0],arrPoint[2]);
						arrPoint=null;

						backBr.Dispose();

						StringFormat sfCenterText=new StringFormat();
						sfCenterText.Alignment=StringAlignment.Near;
						sfCenterText.LineAlignment=StringAlignment.Center;

						Rectangle rectName=new Rectangle(rectBack.Left+4,rectBack.Top,(int)sName.Width+3,rectBack.Height-1);
						g.DrawString(str_name+",", fMain, System.Drawing.Brushes.Black,rectName, sfCenterText);

						Rectangle rectLevel=new Rectangle(rectBack.Left+4+rectName.Width,rectBack.Top,(int)sLevel.Width+2,rectBack.Height-1);
						g.DrawString(str_level, fMain, System.Drawing.Brushes.Gray, rectLevel, sfCenterText);

						sfCenterText.Dispose();
						fMain.Dispose();
						}
					}
					
				}
				else
				{
					// With no index in the current list but a known id (for example, the item has
					// been filtered out), the item is looked up in m_ItemsAll and only its header
					// label is drawn.
					if(m_SelectedItem!=Guid.Empty)
					{
						// draw load for selected item
						CTaskResourceInfo xm=null;
						for (int i = 0; i < m_ItemsAll.Count; i++)
						{
							CTaskResourceInfo xx = m_ItemsAll[i] as CTaskResourceInfo;
							if(m_SelectedItem==xx.Id)
							{
								xm=xx;
								break;
							}
						}
						if(xm!=null)
						{
						double loadlevel = (double)xm.Val;
						string LoadText=Lang.Get(m_LangPref+"label.loadlevel","нагрузка");
						string str_level = LoadText + " " + ((int)Math.Round(loadlevel,0)).ToString()+"%";
						if (loadlevel < 0)
						{
							str_level = Lang.Get(m_LangPref + "label.outcc","вне call-центра");
						}

						bool bDrawTopLabel = true;
						if (bDrawTopLabel)
						{
							int l = 30;
							Font fName = galriTra.Controls.CGraphic.GetFontInPixel(11);
							string str_name = galriTra.TextFunctions.GetTextInWidth(g, xm.Name, fName, pBox.Width - 16-m_TitleHeaderRight  - l - 20) + ", ";
							SizeF sName = g.MeasureString(str_name, fName, pBox.Width - 16-m_TitleHeaderRight  - l);
							SizeF sLevel = g.MeasureString(str_level, fName, pBox.Width - 16-m_TitleHeaderRight  - l - (int)sName.Width - 1);
							StringFormat sfCenter=new StringFormat();
							sfCenter.LineAlignment=StringAlignment.Center;
							int namex = pBox.Width - 16 - (int)sName.Width - (int)sLevel.Width-1;
							int levelx = pBox.Width - 16 - (int)sLevel.Width;

							Rectangle rectName=new Rectangle(namex,0,(int)sName.Width+1,m_YOffset);
							g.DrawString(str_name, fName, System.Drawing.Brushes.Gray, rectName, sfCenter);

							Rectangle rectLevel=new Rectangle(levelx,0,(int)sLevel.Width+1,m_YOffset);
							g.DrawString(str_level, fName, System.Drawing.Brushes.Gray, rectLevel, sfCenter);

							sfCenter.Dispose();
							fName.Dispose();
						}
						}
					}
				}
				g.Dispose();
			}
			catch (Exception e)
			{
				ClientStatic.Log(e);
			}
		}

		/// <summary>
		/// The order matters: DrawImage copies from backbmp, so the back image must be rebuilt
		/// first. Invalidate followed by Update paints at once, not on the next idle cycle.
		/// </summary>
		void RedrawFullSelf()
		{
			DrawBackImage();
			DrawImage();
			pBox.Invalidate();
			pBox.Update();
		}


		/// <summary>
		/// Used both by outside callers and by the extend panel's relay. The stored ids are
		/// forwarded to the panel only while it is visible, then the index is found by id in
		/// m_Items, giving -1 when the item is not shown.
		/// </summary>
		public void SelectItem(Guid taskid, Guid id)
		{
			m_SelectedItem = id;
			m_SelectedTaskId = taskid;
			if(m_UseExtend)
			{
				if(m_ExtendPanel!=null)
				{
					if(m_ExtendPanel.Visible)
					{
						m_ExtendPanel.SelectItem(taskid,id);
					}
				}
			}
			
			
			int new_selectedindex = -1;
			for (int i = 0; i < m_Items.Count; i++)
			{
				CTaskResourceInfo ri = m_Items[i] as CTaskResourceInfo;
				if (id == ri.Id)
				{
					new_selectedindex = i;
					break;
				}
			}
			m_SelectedIndex = new_selectedindex;
			// Until the first DrawBackImage there is no back image to copy, so only the fields are
			// updated.
			if (backbmp != null)
			{
				DrawImage();
				pBox.Invalidate();
				pBox.Update();
			}
		}

		/// <summary>
		/// Unlike SelectItem, this clears the extend panel's selection even when the panel is
		/// hidden.
		/// </summary>
		public void UnselectItems()
		{
			m_SelectedItem = Guid.Empty;
			m_SelectedTaskId = Guid.Empty;
			if(m_UseExtend)
			{
				if(m_ExtendPanel!=null)
				{
					m_ExtendPanel.UnselectItems();
				}
			}
			m_SelectedIndex = -1;
			if (backbmp != null)
			{
				DrawImage();
				pBox.Invalidate();
				pBox.Update();
			}
		}

		public void SetCanDrop(bool can)
		{
			pBox.AllowDrop = can;
		}

		private void pBox_SizeChanged(object sender, System.EventArgs e)
		{
			// Resizes made by DrawBackImage itself skip the redraw. The extend panel follows this
			// control's width in either case.
			if(!m_insideresize)
			{
				RedrawFullSelf();
			}
            if (m_ExtendPanel != null)
            {
                m_ExtendPanel.Width = this.Width;
            }
		}

		private void pBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (this.DesignMode==false)
			{
				try
				{
					// Only the damaged area is copied from bmp. The extend panel's border is drawn
					// on top here each time.
					e.Graphics.DrawImage(bmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);

					if(!m_UseExtend)
					{
						e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
						Pen penBorder = new Pen(с_EnlargeBorder);
						Rectangle rBorder = pBox.ClientRectangle;
						rBorder = new Rectangle(12,4,rBorder.Width - 25, rBorder.Height - 5);
						e.Graphics.DrawRectangle(penBorder, rBorder);
						penBorder.Dispose();
					}
				}
				catch(Exception ex){ClientStatic.Log(ex);}
			}
			else
			{
				// In the designer, the control renders itself inside a black frame so that it is
				// visible on the form.
				DrawBackImage();
				DrawImage();
				e.Graphics.FillRectangle(System.Drawing.Brushes.White, this.pBox.ClientRectangle);
				e.Graphics.DrawRectangle(System.Drawing.Pens.Black, 0, 0, this.pBox.ClientRectangle.Width - 1, this.pBox.ClientRectangle.Height - 1);
				e.Graphics.DrawImage(bmp, pBox.ClientRectangle);
			}
		}


		private void pBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				Point p = new Point(e.X, e.Y);
				// Half the gap is added before dividing, so a click up to half a gap before a
				// square still hits it. With pitch 26 and a grid start of 20, x = 42 gives (42 −
				// 20 + 4) / 26 = 1, i.e. column 1, whose square starts at 46.
				int col = (p.X - m_Offset - m_XOffset + m_SquareDistance / 2) / (m_SquareSize + m_SquareDistance);
				int row = (p.Y - m_YOffset + m_SquareDistance / 2) / (m_SquareSize + m_SquareDistance);
				int idx = (row) * m_ColCount + col;
				// Integer division truncates toward zero, so points just above or left of the grid
				// would map to row or column 0. This check turns them into a miss.
				if (p.X - m_Offset - m_XOffset + m_SquareDistance / 2 < 0 || p.Y - m_YOffset + m_SquareDistance / 2 < 0) idx = -1;

				int rows_count = Math.Max(1, (m_Items.Count - 1) / m_ColCount + 1);
				int cols_count = (rows_count > 1) ? m_ColCount : m_Items.Count;
				// With a single row, only as many columns as there are items count. Clicks after
				// the end of a multi-row list fall to the idx >= Count branch; for example, 30
				// items in 22 columns with row 1, column 10 gives 32, which is cleared.
				if (col >= cols_count || row > rows_count) idx = -1;

				if (idx < m_Items.Count)
				{
					m_SelectedIndex = idx;
					if (idx < 0)
					{
						m_SelectedItem = System.Guid.Empty;
					}
				}
				else if (idx >= m_Items.Count)
				{
					m_SelectedItem = System.Guid.Empty;
					idx = -1;
					m_SelectedIndex = -1;
				}

				// A click always clears the task id, which puts the selection into the mode where
				// DrawImage shows the bubble.
				m_SelectedTaskId=Guid.Empty;

				// The frame is redrawn before the event is raised, so handlers see the new
				// selection already painted.
				DrawImage();
				pBox.Invalidate();
				pBox.Update();
				if (m_SelectedIndex >= 0)
				{
					CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
					if (OnItemSelected != null)
					{
						OnItemSelected(Guid.Empty,xm.Id);
					}
					m_DragId = xm.Id;
					m_SelectedItem=xm.Id;
				}
				else
				{
					if (OnItemSelected != null)
					{
						OnItemSelected(Guid.Empty,Guid.Empty);
					}
					m_DragId = System.Guid.Empty;
					m_SelectedItem=System.Guid.Empty;
				}

				if (e.Button == MouseButtons.Left)
				{
					if (m_DragId != System.Guid.Empty)
					{
						// The drag is only armed here. pBox_MouseMove starts it once the pointer
						// leaves the 10×10 box.
						int delta = 5;
						m_WaitingDrag = true;
						m_NoDragRect = new Rectangle(p.X - delta, p.Y - delta, delta * 2, delta * 2);
					}
				}
				else if (e.Button == MouseButtons.Right)
				{
					// Every command is hidden first, then shown according to mode, item type and
					// user rights. Outside user mode no menu appears at all.
					miDivider.Visible = false;
					miScreen.Visible = false;
					miSend.Visible = false;
					miCall.Visible = false;
					miGhost.Visible = false;
					miShowControlled.Visible = false;
					miTakeOffCC.Visible = false;
					miPutOnCCManualMode.Visible=false;
					miTakeOffCCManualMode.Visible = false;

					if (this.m_ItemMode == ResourceInfo.MONITOR_CALLCENTER_ITEMSTYPE_USER)
					{
						miShowControlled.Visible = true;
						if (m_SelectedIndex >= 0)
						{
							CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
							if (xm.Type == ETaskResourceType.CTaskResourceType_User)
							{
								miScreen.Visible = ClientStatic.User.RightIsSet("CanWatchScreenShot");
								miSend.Visible = ClientStatic.User.RightIsSet("CanUseMessagingOut");
								miCall.Visible = true;
								miGhost.Visible = ClientStatic.User.RightIsSet("VoiceMonitor");

								miTakeOffCC.Visible = true;

								if (ClientStatic.User.RightIsSet("CanManageCCManualMode"))
								{
									// Manual mode is read from the tag being boxed 19 or 20, and
									// exactly one of the two manual-mode commands is offered.
									bool inmanual=(xm.Tag!=null)&&((xm.Tag.Equals(19))
										||(xm.Tag.Equals(20)));
									miTakeOffCCManualMode.Visible=inmanual;
									miPutOnCCManualMode.Visible=!inmanual;
								}
							}
							// The divider is shown only when some command above it is visible.
							bool vis = miScreen.Visible | miSend.Visible | miCall.Visible | miGhost.Visible | miTakeOffCC.Visible | miPutOnCCManualMode.Visible | miTakeOffCCManualMode.Visible;
							miDivider.Visible = vis;
						}

						miShowControlled.Checked=m_ShowControlled;
						miShowDisabled.Checked=m_ShowDisabled;
						// The point is in picture-box coordinates. It is passed relative to this
						// control, and the two match because the picture box is docked at the
						// origin.
						Popup.Show(this,p);
					}
				}
			}
			catch (Exception ex) { ClientStatic.Log(ex); }
		}

		private void pBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Every move restarts the hover delay, so the extend panel opens only after the
			// pointer rests for the timer interval.
			CheckShowExtendPanel();
			if (m_WaitingDrag)
			{
				if (!m_NoDragRect.Contains(e.X, e.Y))
				{
					m_WaitingDrag = false;
					if (OnStartedDrag!=null)
					{
						OnStartedDrag(m_DragId);
					}
					CDragResourceHelper helper=new CDragResourceHelper(m_DragId,System.Guid.Empty);
					// The helper carries the item id and an empty source id. DoDragDrop does not
					// return until the drop ends.
					this.DoDragDrop(helper, DragDropEffects.Copy | DragDropEffects.Move);
				}
			}
		}

		private void pBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_WaitingDrag = false;
		}

		private void pBox_MouseLeave(object sender, System.EventArgs e)
		{
			CheckHideExtendPanel();
		}

		private void ResourceSquareList_LostFocus(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Only resource drags are accepted here, and a drop on this list always counts as a move.
		/// </summary>
		private void pBox_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(CDragResourceHelper)))
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// A drop here removes the resource from its task. The virtual line goes to its own handler
		/// with -1; a false result from that handler shows a rights warning. All other ids go to
		/// OnDragOutFromTask, whose result is ignored.
		/// </summary>
		private void pBox_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(CDragResourceHelper)))
			{
				CDragResourceHelper dragResource = (CDragResourceHelper)e.Data.GetData(typeof(CDragResourceHelper));
				if (dragResource.Id == TaskGrid.idVirtualLine)
				{
					if (OnDragOutFromTaskVirtual != null)
					{
						if (!OnDragOutFromTaskVirtual(dragResource.SourceId,-1))
						{
							string warnStr = Lang.Get(m_LangPref + "label.changedenied","Изменение задачи запрещено правами");
							ClientStatic.Notify.ShowWarning(warnStr);
							return;
						}
					}
				}
				else
				{
					if (OnDragOutFromTask != null)
					{
						OnDragOutFromTask(dragResource.SourceId, dragResource.Id);
					}
				}
			}
		}

		private void Popup_Popup(object sender, System.EventArgs e)
		{
			// The hover timer is stopped so that the extend panel does not open while the menu is
			// shown.
			if (m_ExtendTimer != null)
			{
				m_ExtendTimer.Stop();
			}
		}

		private void miSend_Click(object sender, System.EventArgs e)
		{
			// Each command acts on the item under the selection index, and only on resources of
			// user type.
			if (m_SelectedIndex < 0) return;
			CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
			if (xm.Type == ETaskResourceType.CTaskResourceType_User)
			{
				Guid operatorKey = xm.Id;
				galriTra.Controls.UserMessageForm.Messaging_ShowWindow(operatorKey);
			}
		}

		private void miScreen_Click(object sender, System.EventArgs e)
		{
			if (m_SelectedIndex < 0) return;
			CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
			if (xm.Type == ETaskResourceType.CTaskResourceType_User)
			{
				Guid operatorKey = xm.Id;
				ClientStatic.spyViewer.Request(operatorKey);
			}
		}

		private void miCall_Click(object sender, System.EventArgs e)
		{
			if (m_SelectedIndex < 0) return;
			CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
			if (xm.Type == ETaskResourceType.CTaskResourceType_User)
			{
				Guid operatorKey = xm.Id;
				// The call name is U followed by the id as 32 hex digits without dashes.
				string name = string.Format("U{0}", operatorKey.ToString("N"));
				ClientStatic.Call(operatorKey, name, lanvaria.Objects.EOutcomingDirection.ctATS);
			}
		}

		private void miGhost_Click(object sender, System.EventArgs e)
		{
			if (m_SelectedIndex < 0) return;
			CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
			if (xm.Type == ETaskResourceType.CTaskResourceType_User)
			{
				Guid operatorKey = xm.Id;
				string errstr;
				int cmderr = 0;
				bool bval = ClientStatic.CP.Conf_AttachToGhost(operatorKey, out errstr, out cmderr);
				if (!bval)
				{
					// On failure the warning text comes from the returned error code.
					ClientStatic.Notify.ShowWarning(lanvaria.Objects.ErrorPack.GetMessage(cmderr));
				}
			}
		}

		private void miTakeOffCC_Click(object sender, System.EventArgs e)
		{
			if (m_SelectedIndex < 0) return;
			CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
			if (xm.Type == ETaskResourceType.CTaskResourceType_User)
			{
				Guid operatorKey = xm.Id;
				bool bval = ClientStatic.CP.CallCenter_UserState_TakeOffFromCC(operatorKey);
				// After a successful state change, the shared resource control reloads from the
				// server, so the squares pick up the new state.
				if (bval)
				{
					if (BaseResourceControl.ResourceControl != null)
					{
						BaseResourceControl.ResourceControl.RefreshDataFromServer(true);
					}
				}
			}
		}

		private void miPutOnCCManualMode_Click(object sender, System.EventArgs e)
		{
			if (m_SelectedIndex < 0) return;
			CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
			if (xm.Type == ETaskResourceType.CTaskResourceType_User)
			{
				Guid operatorKey = xm.Id;
				bool bval = ClientStatic.CP.CallCenter_UserState_PutOnCCManualMode(operatorKey);
				if (bval)
				{
					if (BaseResourceControl.ResourceControl != null)
					{
						BaseResourceControl.ResourceControl.RefreshDataFromServer(true);
					}
				}
			}
		}

		private void miTakeOffCCManualMode_Click(object sender, System.EventArgs e)
		{
			if (m_SelectedIndex < 0) return;
			CTaskResourceInfo xm = m_Items[m_SelectedIndex] as CTaskResourceInfo;
			if (xm.Type == ETaskResourceType.CTaskResourceType_User)
			{
				Guid operatorKey = xm.Id;
				bool bval = ClientStatic.CP.CallCenter_UserState_TakeOffCCManualMode(operatorKey);
				if (bval)
				{
					if (BaseResourceControl.ResourceControl != null)
					{
						BaseResourceControl.ResourceControl.RefreshDataFromServer(true);
					}
				}
			}
		}

		private void miShowDisabled_Click(object sender, System.EventArgs e)
		{
			// The check mark is toggled first, then applied through the setter, which re-filters
			// and redraws. The setting is saved per item mode. The event lets the owner follow
			// when this instance is the extend panel, and the owner's own panel is hidden because
			// its lists are now stale.
			miShowDisabled.Checked=!miShowDisabled.Checked;
			ShowDisabled=miShowDisabled.Checked;
			ClientStatic.Registry_Set("ResourceShowDisabled_"+this.m_ItemMode.ToString(),m_ShowDisabled?1:0);
			if(OnShowDisabledChanged!=null)
			{
				OnShowDisabledChanged(m_ShowDisabled);
			}
			if(m_ExtendPanel!=null)
			{
				if(m_ExtendPanel.Visible)
				{
					this.HideExtendForce();
				}
			}
			RedrawFullSelf();
		}

		private void miShowControlled_Click(object sender, System.EventArgs e)
		{
			miShowControlled.Checked=!miShowControlled.Checked;
			ShowControlled=miShowControlled.Checked;
			ClientStatic.Registry_Set("ResourceShowControlled_"+this.m_ItemMode.ToString(),m_ShowControlled?1:0);
			if(OnShowControlledChanged!=null)
			{
				OnShowControlledChanged(m_ShowControlled);
			}
			if(m_ExtendPanel!=null)
			{
				if(m_ExtendPanel.Visible)
				{
					this.HideExtendForce();
				}
			}
			RedrawFullSelf();
		}

		/// <summary>
		/// True for a normal list and false for the pop-out panel made by InitExtendPanel. Drawing,
		/// sizing and the hover and hide logic all branch on it.
		/// </summary>
		private bool m_UseExtend=true;
		public bool UseExtend
		{
			get
			{
				return m_UseExtend;
			}
			set
			{
				m_UseExtend=value;
			}
		}

		////////////////////////////////////////////////////////////////////////////////
		// Timer
		int m_TickInterval=5;

		/// <summary>
		/// Timers are created lazily on first hover. The extend timer defaults to a 100 ms hover
		/// delay.
		/// </summary>
		private void InitTimer()
		{
			if(m_ExtendTimer==null)
			{
				m_ExtendTimer=new Timer();
				m_ExtendTimer.Interval=100;
				m_ExtendTimer.Tick+=new EventHandler(this.ExtendTimer_Tick);
			}

			if(m_TickTimer==null)
			{
				m_TickTimer=new Timer();
				m_TickTimer.Interval=20;
				m_TickTimer.Tick+=new EventHandler(this.TickTimer_Tick);
			}
		}

		// Tick
		Timer m_TickTimer;
		uint m_TickTimerStart;
		uint m_TickTimerLast;

		private void TickTimer_Tick(object sender, EventArgs e)
		{
			Timer timer = sender as Timer;
			// The timer acts as a one-shot. TickTick starts it again while the animation still has
			// height to cover.
			timer.Stop();
			m_TickTimerLast=(uint)System.Environment.TickCount;
			TickTick();
		}

		/// <summary>
		/// Set by ShowExtendPanel (opening) and Extended_OnHideExtend (closing) before the tick
		/// timer starts.
		/// </summary>
		int m_MotionAction=0;// 1 - in; 2 - out
		const int MOTION_IN=1;
		const int MOTION_OUT=2;

		private void StartTickTimer()
		{
			InitTimer();
			m_TickTimerStart=(uint)System.Environment.TickCount;
			m_TickTimer.Interval=this.m_TickInterval;
			m_TickTimer.Start();
		}

		/// <summary>
		/// Runs on the owner. Height is derived from the elapsed time since the start, not from the
		/// count of ticks, so late ticks still land on schedule. Opening example: full height 290,
		/// own height 95, so the gap is 195 and the step is 195/30 = 6. After 100 ms (20 steps) the
		/// panel is 95 + 120 = 215, and it reaches 290 after about 33 steps.
		/// </summary>
		private void TickTick()
		{
			switch(m_MotionAction)
			{
				case MOTION_IN:
					if(m_ExtendPanel.Visible==false)
					{
						return;
					}
					uint mtk=(uint)System.Environment.TickCount-m_TickTimerStart;
					int divider=30;

					int achievedstep=(int)mtk/m_TickInterval;
					int fullheight=GetRealImageHeight();
					int maxdelta=fullheight-this.Height;
					int curstep=Math.Max(1,maxdelta/divider);
					m_ExtendPanel.Height=Math.Min(fullheight,this.Height+curstep*achievedstep);
									
					if(m_ExtendPanel.Height<fullheight)
					{
						m_TickTimer.Start();
					}
					break;
				case MOTION_OUT:
					if(m_ExtendPanel.Visible==false)
					{
						return;
					}
					uint mtk2=(uint)System.Environment.TickCount-m_TickTimerStart;
					int divider2=20;//достигает цели за 20 итераций

					int achievedstep2=(int)mtk2/m_TickInterval;
					int fullheight2=GetRealImageHeight();
					int maxdelta2=fullheight2-this.Height;
					int curstep2=Math.Max(1,maxdelta2/divider2);
					// Closing starts from the full height and subtracts one twentieth of the gap
					// per step. It is clamped at the owner's height, where the panel is hidden for
					// good.
					int newh=Math.Min(fullheight2,this.Height+maxdelta2 - curstep2*achievedstep2);
					if(newh<this.Height)
					{
						newh=this.Height;
					}

					m_ExtendPanel.Height=newh;
									
					if(m_ExtendPanel.Height>this.Height)
					{
						m_TickTimer.Start();
					}
					else
					{
						HideExtendForce();
					}
					break;
			}
		}
		///////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////
		// Extend
		Timer m_ExtendTimer;
		const int PAUSE_SELF_IN=1;
		const int PAUSE_SELF_OUT=2;
		int m_PauseAction=0;
		
		private void ExtendTimer_Tick(object sender, EventArgs e)
		{
			Timer timer = sender as Timer;
			timer.Stop();
			CheckExtendTimer();
		}

		/// <summary>
		/// Runs after the delay. Opening happens only if the pointer is still over the control, so
		/// a pointer that merely passed over opens nothing. The out case runs on the panel itself.
		/// </summary>
		private void CheckExtendTimer()
		{
			switch(m_PauseAction)
			{
				case PAUSE_SELF_IN:
					if(this.pBox==null||!this.pBox.Visible)
					{
						return;
					}
					Point pt=this.PointToClient(Control.MousePosition);
					if(this.ClientRectangle.Contains(pt))
					{
						ShowExtendPanel();
					}
					break;
				case PAUSE_SELF_OUT:
					if(this.pBox==null||!this.pBox.Visible)
					{
						HideExtendForceSelf();
						return;
					}

					HideExtend();
					break;
			}
		}

		/// <summary>
		/// Raised by the extend panel to ask its owner to animate it closed, instead of hiding at
		/// once.
		/// </summary>
		public event MethodInvoker OnHideExtend;
		/// <summary>
		/// Only a main list whose rows are cut off reacts. Stop then Start restarts the full delay.
		/// </summary>
		private void CheckShowExtendPanel()
		{
			if(m_ExtendTimer!=null)
			{
				m_ExtendTimer.Stop();
			}
			if(!m_UseExtend)
			{
				return;
			}

			if(!m_FogBottom&&!m_FogTop)
			{
				return;
			}
			
			m_PauseAction=PAUSE_SELF_IN;
			InitTimer();
			m_ExtendTimer.Stop();
			m_ExtendTimer.Start();
		}

		/// <summary>
		/// Only the extend panel reacts, with a longer 300 ms delay before it starts to close after
		/// the pointer leaves.
		/// </summary>
		private void CheckHideExtendPanel()
		{
			if(m_ExtendTimer!=null)
			{
				m_ExtendTimer.Stop();
			}
			if(m_UseExtend)
			{
				return;
			}

			m_PauseAction=PAUSE_SELF_OUT;
			InitTimer();
			m_ExtendTimer.Interval=300;
			m_ExtendTimer.Stop();
			m_ExtendTimer.Start();
		}

		/// <summary>
		/// A second instance of this class created lazily. It sits in the same parent at the same
		/// location and is brought to the front over this control.
		/// </summary>
		ResourceSquareList m_ExtendPanel;

		/// <summary>
		/// ItemMode is copied before the lists are shared, and TypeCaption goes through its setter
		/// so the panel computes the same kind of margins. The panel's events are wired back to
		/// relays on this owner.
		/// </summary>
		private void InitExtendPanel()
		{
			if(m_ExtendPanel!=null)
			{
				return;
			}
			m_ExtendPanel=new ResourceSquareList();
			m_ExtendPanel.UseExtend=false;
			m_ExtendPanel.ItemMode=this.m_ItemMode;

			m_ExtendPanel.MainColor=this.m_MainColor;
			m_ExtendPanel.SquareSize=this.m_SquareSize;
			m_ExtendPanel.SquareDistance=this.m_SquareDistance;

			m_ExtendPanel.Caption=this.Caption;
			m_ExtendPanel.TypeCaption=this.TypeCaption;

			m_ExtendPanel.OnStartedDrag+=new handler_DragStart(this.Extended_OnStartedDrag);
			m_ExtendPanel.OnDragOutFromTask+=new handler_DragOutFromTask(this.Extended_OnDragOutFromTask);
			m_ExtendPanel.OnItemSelected+=new handler_ClickedResourceItem(this.Extended_OnItemSelected);
			m_ExtendPanel.OnHideExtend+=new MethodInvoker(this.Extended_OnHideExtend);
			m_ExtendPanel.OnShowDisabledChanged+=new MethodInvokerBool(this.Extended_OnShowDisabledChanged);
			m_ExtendPanel.OnShowControlledChanged+=new MethodInvokerBool(this.ExtendPanel_OnShowControlledChanged);

			m_ExtendPanel.Parent=this.Parent;
			m_ExtendPanel.Location=this.Location;
			m_ExtendPanel.Width=this.Width;
		}

		private void ShowExtendPanel()
		{
			InitExtendPanel();
			// The lists are shared by reference through the private accessors, with no
			// refiltering. The flags then go through the setters, which pick the panel's list and
			// redraw it.
			m_ExtendPanel.ItemsAll=this.m_ItemsAll;
			m_ExtendPanel.ItemsActive=this.m_ItemsActive;
			m_ExtendPanel.ItemsMyAll=this.m_ItemsMyAll;
			m_ExtendPanel.ItemsMyActive=this.m_ItemsMyActive;
			m_ExtendPanel.ShowDisabled=this.m_ShowDisabled;
			m_ExtendPanel.ShowControlled=this.m_ShowControlled;
			m_ExtendPanel.UnselectItems();
			if(m_SelectedItem!=Guid.Empty)
			{
				m_ExtendPanel.SelectItem(m_SelectedTaskId,m_SelectedItem);
			}
			m_ExtendPanel.Width=this.Width;
			// The panel starts at this control's height, and the open animation grows it from
			// there.
			m_ExtendPanel.SetHeight(this.Height);
			m_ExtendPanel.Height=this.Height;
			m_ExtendPanel.Show();
			m_ExtendPanel.BringToFront();
			m_MotionAction=MOTION_IN;
			StartTickTimer();
		}

		private void HideExtend()
		{
			// Only the extend panel hides this way. With an owner listening, hiding becomes the
			// owner's closing animation.
			if(m_UseExtend)
			{
				return;
			}
			if(OnHideExtend!=null)
			{
				OnHideExtend();
			}
			else
			{
				HideExtendForceSelf();
			}
		}

		private void HideExtendForceSelf()
		{
			if(m_UseExtend)
			{
				return;
			}
			// The panel frees its bitmaps and empties its items before hiding, so no shared list
			// is held while it is hidden.
			this.DisposeImages();
			this.Items=null;
			this.Hide();
		}

		private void HideExtendForce()
		{
			// Hides the panel at once from the owner's side, dropping its references to the shared
			// lists.
			if(m_ExtendPanel==null)
			{
				return;
			}
			m_ExtendPanel.DisposeImages();
			m_ExtendPanel.ItemsAll=null;
			m_ExtendPanel.ItemsActive=null;
			m_ExtendPanel.ItemsMyAll=null;
			m_ExtendPanel.ItemsMyActive=null;
			m_ExtendPanel.Hide();
		}

		private void Extended_OnHideExtend()
		{
			m_MotionAction=MOTION_OUT;
			StartTickTimer();
		}

		private void Extended_OnShowDisabledChanged(bool bval)
		{
			this.ShowDisabled=bval;
		}

		private void ExtendPanel_OnShowControlledChanged(bool bval)
		{
			this.ShowControlled=bval;
		}

		private void Extended_OnStartedDrag(Guid itemid)
		{
			if(OnStartedDrag!=null)
			{
				OnStartedDrag(itemid);
			}
		}

		/// <summary>
		/// Passes the owner's handler result back to the panel, or false when no handler is
		/// attached.
		/// </summary>
		private bool Extended_OnDragOutFromTask(Guid taskid, Guid itemid)
		{
			if(OnDragOutFromTask!=null)
			{
				return OnDragOutFromTask(taskid,itemid);
			}
			return false;
		}

		private void Extended_OnItemSelected(Guid taskid,Guid itemid)
		{
			if(OnItemSelected!=null)
			{
				OnItemSelected(taskid,itemid);
			}
			// A choice made in the panel also becomes the owner's selection.
			this.SelectItem(taskid,itemid);
		}

		public void ClientShow()
		{
		}


		public void ClientHide()
		{
			// Hiding the client also closes the pop-out panel immediately, without animation.
			if (m_ExtendPanel != null)
			{
				this.HideExtendForce();
			}
		}
	}
}
