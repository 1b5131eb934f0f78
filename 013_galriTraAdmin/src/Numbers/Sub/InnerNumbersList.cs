/*
 * Shows internal numbers (number plans) in a grid and lets an administrator add, edit, delete,
 * validate and search them. Each plan is wrapped in a row object that works out its number, type
 * and description text. In All mode the rows come from StaticWhare.cNumbers, and deletes are sent
 * straight to ClientStatic.CP. In UserOnly mode the control keeps its own list of plans whose rule
 * records point at m_UserID; it edits that list in memory and writes it out through
 * SaveUserNumberList. RefreshData rebuilds the grid's data source and restores focus, and a
 * one-second timer delays the search so that matching rows can be grouped and highlighted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Security.Cryptography;
using System.Threading;
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using System.Text.RegularExpressions;

namespace galriTra.Admin.Numbers.Sub
{
	/// <summary>
	/// Summary description for InnerNumbersList.
	/// </summary>
	public class InnerNumbersList : UserControl, IClientKeyDown, IClientControl
	{
		/// <summary>
		/// Row object bound to the grid. The CDataColumns in InitializeGridControl name its public
		/// properties Number, ID, Type, Description and SearchTop as their fields, so those
		/// property names have to stay in step with the columns.
		/// </summary>
		private class CInnerNumbersRow
		{
			private CNumberPlan m_NP;
			/// <summary>
			/// Returns the plan's Prefix, or an empty string when no plan is set.
			/// </summary>
			public string Number
			{
				get
				{
					if(m_NP != null)
						return m_NP.Prefix;
					return "";
				}
			}

			public Guid ID
			{
				get
				{
					if(m_NP != null)
						return m_NP.ID;
					return Guid.Empty;
				}
			}

			/// <summary>
			/// Only the first action decides the type. A plan with no actions, or with an action
			/// type not listed below, shows an empty string.
			/// </summary>
			public string Type
			{
				get
				{
					if(m_NP != null && m_NP.Actions.Count > 0)
					{
						CNumberAction act = m_NP.Actions[0];
						switch(act.Type)
						{
							case EIntNumberType.itUsual:
								return Lang.Get(m_LangPref + "sets.numbertype.standard", "Стандартный");
							case EIntNumberType.itIvr:
								return Lang.Get(m_LangPref + "sets.numbertype.ivr", "Запуск IVR");
							case EIntNumberType.itFast:
								return Lang.Get(m_LangPref + "sets.numbertype.fast", "Быстрый");
							case EIntNumberType.itService:
								return Lang.Get(m_LangPref + "sets.numbertype.service", "Служебный");
							case EIntNumberType.itEmergency:
								return Lang.Get(m_LangPref + "sets.numbertype.emergency", "Экстренный");
						}
					}
					return "";
				}
			}

			/// <summary>
			/// The text depends on the first action's type. A standard number shows the rule name,
			/// with its targets in parentheses when there are any, for example rule "Sales" with
			/// users A and B gives "Sales (A, B)". IVR shows the script address in quotes. Fast and
			/// emergency numbers show the plan's own Description. A service number shows the
			/// localized name of its special type.
			/// </summary>
			public string Description
			{
				get
				{
					CNumberAction act = m_NP.Actions[0];
					if(act.Type == EIntNumberType.itUsual)
					{
						CRule rule = act.ReactObject as CRule;
						if(rule != null)
						{
							string str = BuildDescription(0);
							if(str == "")
								return rule.Name;
							return rule.Name + " (" + str + ")";
						}
					}
					else if(act.Type == EIntNumberType.itIvr)
					{
						return "IVR «" + act.Address + "»";
					}
					else if(act.Type == EIntNumberType.itFast)
					{
						return m_NP.Description;
					}
					else if(act.Type == EIntNumberType.itEmergency)
					{
						return m_NP.Description;
					}
					else if(act.Type == EIntNumberType.itService)
					{
						switch((ESpecialNumType)act.SpecialType)
						{
							case ESpecialNumType.stFlash:
								return Lang.Get(m_LangPref + "sets.servicetype.flash", "Flash");
							case ESpecialNumType.stCity:
								return Lang.Get(m_LangPref + "sets.servicetype.city", "Город");
							case ESpecialNumType.stPBX:
								return Lang.Get(m_LangPref + "sets.servicetype.pbx", "АТС");
							case ESpecialNumType.stAutoAnswer:
								return Lang.Get(m_LangPref + "sets.servicetype.intercept", "Перехват");
							case ESpecialNumType.SIPHotline:
								return Lang.Get(m_LangPref + "sets.servicetype.siphotline", "SIP hotline");
							case ESpecialNumType.stConfManage:
								return Lang.Get(m_LangPref + "sets.servicetype.confmanage", "Управление конференцией");
						}	
					}
					return "";
				}
			}

			public CInnerNumbersRow(CNumberPlan np)
			{
				m_NP = np;
			}

			public CNumberPlan NumberPlan
			{
				get { return m_NP; }
				set { m_NP = value; }
			}

			/// <summary>
			/// Works only when the rule has more than count records, so with 0 any non-empty rule
			/// qualifies. Each record is resolved by its AddrType through the StaticWhare lookups:
			/// a user's name, a line's system number, another plan's prefix, a stream name joined
			/// to the account, or the raw account for an outside address. A target that is not
			/// found adds an empty item; after the first item this still adds a ", " separator.
			/// </summary>
			private string BuildDescription(int count)
			{
				CNumberAction act = m_NP.Actions[0];
				if(act.Type == EIntNumberType.itUsual)
				{
					CRule rule = act.ReactObject as CRule;
					if(rule != null && rule.RuleRec.Count > count)
					{
						string result = "";
						foreach(CRuleRecord rr in rule.RuleRec)
						{
							string curitem = "";
							switch(rr.AddrType)
							{
								case EInnerPhAddress.ipUser:
									CGuidString user = StaticWhare.cUsers.GetById(rr.ReactID);
									if(user != null)
									{
										string tpl = "{0}";
										tpl = Lang.Get(m_LangPref + "sets.objectdescr.user", tpl);
										curitem = string.Format(tpl, user.Name);
									}
									break;
								case EInnerPhAddress.ipLine:
									CIntLine il = StaticWhare.cIntLines.GetById(rr.ReactID);
									if(il != null)
									{
										string tpl = "линия {0}";
										tpl = Lang.Get(m_LangPref + "sets.objectdescr.line", tpl);
										curitem = string.Format(tpl, il.SystemNumStr);
									}
									break;
								case EInnerPhAddress.ipNumber:
									CNumberPlan np = StaticWhare.cNumbers.GetById(rr.ReactID);
									if(np != null)
									{
										string tpl = "номер {0}";
										tpl = Lang.Get(m_LangPref + "sets.objectdescr.number", tpl);
										curitem = string.Format(tpl, np.Prefix);
									}
									break;
								case EInnerPhAddress.ipQueue:
									CLineStream iq = StaticWhare.cIntStreams.GetById(rr.ReactID);
									if(iq != null)
									{
										string tpl = "поток {0}-{1}";
										tpl = Lang.Get(m_LangPref + "sets.objectdescr.stream", tpl);
										curitem = string.Format(tpl, iq.Name, rr.Account);
									}
									break;
								case EInnerPhAddress.ipOutside:
									curitem = rr.Account;
									break;
							}
							if(result == "")
								result = curitem;
							else
								result += ", " + curitem;
						}

						return result;
					}
				}
				return "";
			}
			/// <summary>
			/// GridSearch sets this when the row's number or description contains the search text.
			/// Drawing and AnalyseFreeSearch read it, and the hidden sort column uses it.
			/// </summary>
			public bool m_SearchTop = false;

			public bool SearchTop
			{
				get {return m_SearchTop;}
				set {m_SearchTop = value;}
			}
		}
		/// <summary>
		/// Prefix shared by every localization key in this control.
		/// </summary>
		private const string m_LangPref = "cli.modules.admin.numbers.";

        private System.Windows.Forms.ContextMenu menu = new System.Windows.Forms.ContextMenu();
		private System.ComponentModel.Container components;
		private lanvariaButtonBar ButtonBar;
		private Panel TopPanel;
		private Panel FindPanel;
		private lanvariaLabel lblSearch;
		private Panel panel1;
		private galriTra.Controls.lanvariaLabel lblList;
		/// <summary>
		/// Colour group that the constructor applies to the grid and to the search box.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.egSunkissed;
		/// <summary>
		/// Hidden column bound to SearchTop; GridSearch sorts by it so that matching rows are
		/// grouped together.
		/// </summary>
		private CDataColumn ocolSearchSort;
		private CDataColumn gridColumnId;
		private CDataColumn gridColumnNumber;
		private CDataColumn gridColumnType;
		private CDataColumn gridColumnDescription;
		private EInnerNumbersControlsType m_CType;
		private galriTra.Controls.lanvariaGridUI grdNumbers;
		/// <summary>
		/// The grid's current data source. RefreshData replaces it with a new list each time, and
		/// the grid's data-source row indexes point into it.
		/// </summary>
		private ArrayList alNumbers = new ArrayList();
		/// <summary>
		/// After RefreshData this refers to StaticWhare.cNumbers; CheckNumberPlan looks for prefix
		/// conflicts in it.
		/// </summary>
		private NumberPlanCollection m_NumberPlanCollection = new NumberPlanCollection();
		/// <summary>
		/// Working list for UserOnly mode. AddUserNumberPlan and DeleteNumber change it in memory,
		/// and SaveUserNumberList writes it to the server.
		/// </summary>
		private NumberPlanCollection m_UserNumberPlanCollection = new NumberPlanCollection();
		/// <summary>
		/// IDs of the user's plans as they were at load or at the last save. After saving, any ID
		/// still left here belongs to a plan that was removed locally.
		/// </summary>
		private ArrayList m_UserNumberPlanIDs = new ArrayList();
		private lanvariaTextEdit2 FindEdit;
		private System.Guid m_UserID = Guid.Empty;
		/// <summary>
		/// Both events carry the plan concerned; null means a new number is wanted (Add) or no row
		/// is focused.
		/// </summary>
		public event InnerNumbersListEventHandler InnerNumbersListDblClick;
		public event InnerNumbersListEventHandler InnerNumbersListFocusedRecordChanged;
		/// <summary>
		/// Makes RefreshData reload the plans. In UserOnly mode the user's plans are gathered only
		/// while this is true, and it is then cleared, so later refreshes keep local edits. Setting
		/// UserID sets it again.
		/// </summary>
		private bool m_FirstTime = true;
		/// <summary>
		/// Prefix to focus after the next refresh; it is cleared once a row with that prefix has
		/// been found.
		/// </summary>
		private string m_LocatedNumber = "";
		/// <summary>
		/// Set while the code itself clears FindEdit, so FindEdit_EditValueChanged does not start
		/// the search timer.
		/// </summary>
		private bool selfsearchchange = false;
		private System.Windows.Forms.Timer m_SearchTimer;
		/// <summary>
		/// Text captured on the last keystroke; the timer tick searches only if the box still holds
		/// it.
		/// </summary>
		private string m_SearchString = "";
		/// <summary>
		/// Text of the last search that ran; typing back to the same text does not start the timer
		/// again.
		/// </summary>
		private string m_LastSearch = "";
		/// <summary>
		/// Set while GridSearch moves the focus, so grdNumbers_SelectedIndexChanged does not take
		/// that move as the user leaving the matches.
		/// </summary>
		private bool selfselchange = false;
		private object m_SearchLock = new object();
		/// <summary>
		/// Active search text, lowercased when it is not empty. An empty value means no search, and
		/// drawing and AnalyseFreeSearch depend on it.
		/// </summary>
		private string m_SearchValue = "";

		/// <summary>
		/// The order matters: InitializeComponent creates grdNumbers, InitializeGridControl then
		/// creates the columns, and SetLanguage captions those columns.
		/// </summary>
		public InnerNumbersList()
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

			string Caption = "";

			// The context menu holds a single export item and is shown on a right click over the
			// grid.
			EventHandler dynHandler1 = new EventHandler(MenuItemClick);

            MenuItem mi = new MenuItem(Lang.Get("cli.buttons.export", "Экспорт"), dynHandler1);
            menu.MenuItems.Add(mi);

			Caption = Lang.Get("cli.buttons.apply", "Применить");
			// The tags 153, 1, 2 and 3 are the values ButtonBar_OnButtonPressed switches on.
			ButtonBar.LeftButtons.Add (new ButtonProperty (Caption, "", Keys.None, 153));
			Caption = Lang.Get("cli.buttons.add", "Добавить");
			ButtonBar.RightButtons.Add (new ButtonProperty(Caption, "Ctrl+N", Keys.Control | Keys.N, 1));
			Caption = Lang.Get("cli.buttons.edit", "Редактировать");
			ButtonBar.RightButtons.Add (new ButtonProperty(Caption, "Ctrl+E", Keys.Control | Keys.E, 2));
			Caption = Lang.Get("cli.buttons.delete", "Удалить");
			ButtonBar.RightButtons.Add (new ButtonProperty(Caption, "Ctrl+Del", Keys.Control | Keys.Delete, 3));

			grdNumbers.ColorGroup = m_ColorGroup;
			gridColumnNumber.HighLighted = true;

			FindPanel.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			FindEdit.UseColorGroup = true;
			FindEdit.ColorGroup = m_ColorGroup;

			// Each keystroke restarts this timer, so the search runs only once typing has paused
			// for a second.
			m_SearchTimer = new System.Windows.Forms.Timer();
			m_SearchTimer.Tick += new EventHandler(m_SearchTimer_Tick);
			m_SearchTimer.Interval = 1000;
		}

		/// <summary>
		/// Each column is bound by field name to a CInnerNumbersRow property, and the grid starts
		/// sorted by the Number column. The column array set here matches the one ControlType sets
		/// for All mode.
		/// </summary>
		private void InitializeGridControl()
		{
			ocolSearchSort = new CDataColumn("", "SearchTop");
			ocolSearchSort.Visible = false;
			
			gridColumnId = new CDataColumn("", "ID");
			gridColumnId.Visible = false;
			
			gridColumnNumber = new CDataColumn("", "Number");
			gridColumnNumber.Width = 70;

			gridColumnType = new CDataColumn("", "Type");
			gridColumnType.Width = 100;

			gridColumnDescription = new CDataColumn("", "Description");
			gridColumnDescription.Width = 400;

			grdNumbers.Columns = new CDataColumn[]{ocolSearchSort, gridColumnId, gridColumnNumber, gridColumnType, gridColumnDescription};
			grdNumbers.SortColumn(gridColumnNumber, true);
			grdNumbers.CustomDrawCell += new CustomDrawHandler(grdNumbers_CustomDrawCell);
			grdNumbers.FocusedRowChanged += new FocusedRowChangedEventHandler(grdNumbers_SelectedIndexChanged);
			grdNumbers.MouseDown += new MouseEventHandler(grdNumbers_MouseDown);
			grdNumbers.DoubleClick +=new EventHandler(grdNumbers_DoubleClick);
			grdNumbers.KeyDown += new KeyEventHandler(grdNumbers_KeyDown);
			// Starts on the empty list; RefreshData swaps in the real rows.
			grdNumbers.DataSource = alNumbers;
		}

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ButtonBar = new lanvariaButtonBar();
			this.TopPanel = new System.Windows.Forms.Panel();
			this.FindPanel = new System.Windows.Forms.Panel();
			this.FindEdit = new lanvariaTextEdit2();
			this.lblSearch = new lanvariaLabel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.grdNumbers = new galriTra.Controls.lanvariaGridUI();
			this.TopPanel.SuspendLayout();
			this.FindPanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.egSunkissed;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(640, 59);
			this.ButtonBar.TabIndex = 2;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// TopPanel
			// 
			this.TopPanel.Controls.Add(this.FindPanel);
			this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopPanel.Location = new System.Drawing.Point(0, 0);
			this.TopPanel.Name = "TopPanel";
			this.TopPanel.Size = new System.Drawing.Size(640, 60);
			this.TopPanel.TabIndex = 4;
			// 
			// FindPanel
			// 
			this.FindPanel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.FindPanel.Controls.Add(this.FindEdit);
			this.FindPanel.Controls.Add(this.lblSearch);
			this.FindPanel.Location = new System.Drawing.Point(16, 16);
			this.FindPanel.Name = "FindPanel";
			this.FindPanel.Size = new System.Drawing.Size(608, 38);
			this.FindPanel.TabIndex = 0;
			// 
			// FindEdit
			// 
			this.FindEdit.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.FindEdit.ColorGroup = galriTra.Controls.EColorGroup.egSunkissed;
			this.FindEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.FindEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.FindEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.FindEdit.EditValue = "";
			this.FindEdit.ForeColor = System.Drawing.Color.Black;
			this.FindEdit.Location = new System.Drawing.Point(80, 10);
			this.FindEdit.MainColor = System.Drawing.Color.Empty;
			this.FindEdit.Name = "FindEdit";
			this.FindEdit.SelectionLength = 0;
			this.FindEdit.SelectionStart = 0;
			this.FindEdit.Size = new System.Drawing.Size(512, 19);
			this.FindEdit.TabIndex = 1;
			this.FindEdit.UseColorGroup = false;
			this.FindEdit.EditValueChanged += new System.EventHandler(this.FindEdit_EditValueChanged);
			this.FindEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FindEdit_KeyDown);
			// 
			// lblSearch
			// 
			this.lblSearch.AutoSize = true;
			this.lblSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblSearch.Location = new System.Drawing.Point(8, 12);
			this.lblSearch.Name = "lblSearch";
			this.lblSearch.Size = new System.Drawing.Size(48, 13);
			this.lblSearch.TabIndex = 1;
			this.lblSearch.Text = "#Найти:";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.grdNumbers);
			this.panel1.Controls.Add(this.lblList);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 60);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(640, 361);
			this.panel1.TabIndex = 5;
			// 
			// lblList
			// 
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblList.Location = new System.Drawing.Point(16, 8);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(161, 13);
			this.lblList.TabIndex = 0;
			this.lblList.Text = "#Список внутренних номеров:";
			// 
			// grdNumbers
			// 
			this.grdNumbers.AllowColumnResize = true;
			this.grdNumbers.AllowSort = true;
			this.grdNumbers.AllowToolTip = false;
			this.grdNumbers.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.grdNumbers.BackColor = System.Drawing.Color.White;
			this.grdNumbers.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdNumbers.BorderWidth = 1;
			this.grdNumbers.ColorGroup = galriTra.Controls.EColorGroup.egGreenApple;
			this.grdNumbers.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdNumbers.DataSource = null;
			this.grdNumbers.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.grdNumbers.DisabledForeColor = System.Drawing.Color.Gray;
			this.grdNumbers.DrawLines = false;
			this.grdNumbers.FocusedColumn = null;
			this.grdNumbers.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdNumbers.HeaderHeight = 22;
			this.grdNumbers.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdNumbers.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdNumbers.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.grdNumbers.LoadColumnWidthFromRegistry = true;
			this.grdNumbers.Location = new System.Drawing.Point(16, 24);
			this.grdNumbers.MultiSelect = false;
			this.grdNumbers.Name = "grdNumbers";
			this.grdNumbers.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdNumbers.Size = new System.Drawing.Size(608, 329);
			this.grdNumbers.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdNumbers.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdNumbers.TabIndex = 6;
			this.grdNumbers.Text = "oGrid1";
			this.grdNumbers.TopPixel = 0;
			this.grdNumbers.TopRowIndex = 0;
			// 
			// InnerNumbersList
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.TopPanel);
			this.Controls.Add(this.ButtonBar);
			this.Name = "InnerNumbersList";
			this.Size = new System.Drawing.Size(640, 480);
			this.Load += new System.EventHandler(this.InnerNumbersList_Load);
			this.TopPanel.ResumeLayout(false);
			this.FindPanel.ResumeLayout(false);
			this.FindPanel.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Replaces the "#"-prefixed placeholder texts from the designer with localized captions.
		/// </summary>
		private void SetLanguage()
		{
			lblList.Text = Lang.Get(m_LangPref+"labels.intnumberlist", "Список внутренних номеров:");
			lblSearch.Text = Lang.Get(m_LangPref+"labels.search", "Найти:");
			gridColumnNumber.Caption = Lang.Get(m_LangPref+"table.number", "Номер");
			gridColumnType.Caption = Lang.Get(m_LangPref+"table.type", "Тип");
			gridColumnDescription.Caption = Lang.Get(m_LangPref+"table.description", "Описание");
		}
		/// <summary>
		/// Changing the user forces a full reload. The reload happens at once only if the control
		/// is visible; otherwise OnVisibleChanged does it when the control is shown.
		/// </summary>
		public Guid UserID
		{
			get {return m_UserID;}
			set
			{
				m_UserID = value;
				m_FirstTime = true;
				if(Visible)
					RefreshData();
			}
		}

		public GuidStringItemCollection GetDepartments()
		{
			return StaticWhare.GetDepartments();
		}

		/// <summary>
		/// All mode shows the buttons, a 60-pixel top panel and the Type column. Any other mode
		/// hides the buttons, leaves the Type column out of the grid and shrinks the top panel to 8
		/// pixels.
		/// </summary>
		public EInnerNumbersControlsType ControlType
		{
			get { return m_CType; }
			set
			{
				m_CType = value;
				if(m_CType == EInnerNumbersControlsType.All)
				{
					ButtonBar.Visible = true;
					TopPanel.Height = 60;
					gridColumnType.Visible = true;
					// The column array is rebuilt so that the grid shows exactly the columns for
					// this mode.
					grdNumbers.Columns = new CDataColumn[]{ocolSearchSort, gridColumnId, gridColumnNumber, gridColumnType, gridColumnDescription};
					grdNumbers.Refresh();
				}
				else
				{
					gridColumnType.Visible = false;
					grdNumbers.Columns = new CDataColumn[]{ocolSearchSort, gridColumnId, gridColumnNumber, gridColumnDescription};
					grdNumbers.Refresh();
					ButtonBar.Visible = false;
					//move top panel
					TopPanel.Height = 8;
				}
			}
		}

		/// <summary>
		/// Writes the grid's current rows to a CSV file chosen in a save dialog. Cancelling writes
		/// nothing, and the dialog is disposed either way.
		/// </summary>
		private void MenuItemClick(object sender, EventArgs e)
		{
            FileDialog dlg = new SaveFileDialog();
            string title = Lang.Get("cli.inside.exporttocsv", "Экспорт в файл данных (csv)");
            string filetype = Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
            dlg.Title = title;
            dlg.Filter = filetype + " (*.csv)|*.csv";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                grdNumbers.ExportToCsv(dlg.FileName);
            }
            dlg.Dispose();
        }

		/// <summary>
		/// The event args are cast to MouseEventArgs. The hit test uses the current mouse position
		/// converted to grid coordinates, and only a left double-click on a row opens that row's
		/// plan.
		/// </summary>
		private void grdNumbers_DoubleClick(object sender, EventArgs e)
		{
			if(((MouseEventArgs)e).Button == MouseButtons.Left)
			{
				Point p = grdNumbers.PointToClient(MousePosition);
				OGrid2.GridHitInfo ghi = grdNumbers.CalcHitInfo(p);
				if(ghi.InRow)
				{
					CInnerNumbersRow row = grdNumbers.GetRow(ghi.RowHandle) as CInnerNumbersRow;
					if (row != null)
					{
						OnRowDblClick(row.NumberPlan);
					}
				}
			}
		}
		
		/// <summary>
		/// Pressing Enter on the focused row acts like a double-click. The row handle is mapped to
		/// a data-source index because sorting and search change the display order.
		/// </summary>
		private void grdNumbers_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && grdNumbers.FocusedRowHandle > -1)
			{
				int rowHandle = grdNumbers.FocusedRowHandle;
				if (! grdNumbers.IsValidRowHandle(rowHandle))
				{
					return;
				}
				int dataSourceRowIndex = grdNumbers.GetDataSourceRowIndex(rowHandle);
				CInnerNumbersRow row = alNumbers[dataSourceRowIndex] as CInnerNumbersRow;
				OnRowDblClick(row.NumberPlan);
			}
		}

		/// <summary>
		/// A null plan means "add new" and skips the rights check. An existing plan reaches the
		/// subscribers only if CanEditNumber allows it; otherwise a warning is shown and no event
		/// is raised.
		/// </summary>
		private void OnRowDblClick(CNumberPlan numberPlan)
		{
			// User can edit
			if (numberPlan == null  ||  numberPlan.CanEditNumber())
			{
				// Call subscribers if any
				if (InnerNumbersListDblClick != null)
				{
					InnerNumbersListDblClick(numberPlan);
				}
			}
			// User has no rights to edit number
			else
			{
				string msg = "Редактирование номера запрещено";
				msg = Lang.Get(m_LangPref+"notify.editrestricted", msg);
				ClientStatic.Notify.ShowWarning(msg);
			}
		}

		/// <summary>
		/// Переместить курсор на номер после обновления данных
		/// </summary>
		public string LocatedNumber
		{
			set {m_LocatedNumber = value;}
		}

		/// <summary>
		/// Does nothing without a server connection (CP) or in the designer. Each call reloads the
		/// StaticWhare collections. In All mode, or on the first load, it takes the global number
		/// collection; in UserOnly mode on the first load with a user set, it collects the plans
		/// whose first action is standard and has a user record pointing at m_UserID. It then
		/// builds new rows, swaps the data source and restores focus. Any exception is logged and
		/// not rethrown.
		/// </summary>
		public void RefreshData()
		{
			if (ClientStatic.CP == null || DesignMode) { return; }

			try
			{
				StaticWhare.RefreshCollections();
				if(m_CType == EInnerNumbersControlsType.All || m_FirstTime)
				{
					m_NumberPlanCollection.Clear();
					m_UserNumberPlanCollection.Clear();
					m_UserNumberPlanIDs.Clear();
					m_NumberPlanCollection = StaticWhare.cNumbers;
					if(m_CType == EInnerNumbersControlsType.UserOnly && m_FirstTime && m_UserID != Guid.Empty)
					{
						for	(int i=0; i<m_NumberPlanCollection.Count; i++)
						{
							// Categorize numberplans: which are user-related
							CNumberPlan np = m_NumberPlanCollection[i];
							// Only the first action of each plan is checked against the user.
							if(m_UserID != Guid.Empty && np.Actions[0].Type == EIntNumberType.itUsual)
							{
								CNumberAction action = np.Actions[0];
								if(action.ReactObject != null)
								{
									RuleRecordCollection rules = (action.ReactObject as CRule).RuleRec;
									for(int j=0; j<rules.Count; j++)
									{
										CRuleRecord rule = rules[j];
										if(rule.AddrType == EInnerPhAddress.ipUser &&
											rule.ReactID == m_UserID)
										{
											m_UserNumberPlanCollection.Add(np);
											// These IDs record what the user had at load time or last save.
											// SaveUserNumberList compares against them to find
											// deletions.
											m_UserNumberPlanIDs.Add(np.ID);
										}
									}
								}								
							}
						}
						m_FirstTime = false;
					}
				}

				if (m_NumberPlanCollection != null)
				{
					// The focused row object is saved before the swap so that its prefix can be
					// found again in the new rows.
					CInnerNumbersRow focused_before = null;
					int focusedrowhandle = grdNumbers.FocusedRowHandle;
					if (grdNumbers.IsValidRowHandle(focusedrowhandle))
					{
						focused_before = grdNumbers.GetRow(focusedrowhandle) as CInnerNumbersRow;
					}

					ArrayList users = new ArrayList();
					if(m_CType == EInnerNumbersControlsType.All)
					{
						for(int i=0; i<m_NumberPlanCollection.Count; i++)
						{
							CNumberPlan np = m_NumberPlanCollection[i];
							users.Add(new CInnerNumbersRow(np));
						}
					}
					else
					{
						for(int i=0; i<m_UserNumberPlanCollection.Count; i++)
						{
							CNumberPlan np = m_UserNumberPlanCollection[i];
							users.Add(new CInnerNumbersRow(np));
						}
					}

					try
					{
						grdNumbers.BeginUpdate();
						alNumbers = users;
						grdNumbers.DataSource = alNumbers;
					}
					finally
					{
						// Focus is restored in this order: a pending LocatedNumber, then the
						// prefix that was focused before, then the same row handle if it is still
						// valid, otherwise row 0. For example, if the focused number "105" was
						// deleted and handle 3 is still valid, focus stays on handle 3.
						grdNumbers.EndUpdate();

						// Move cursor
						int focusHandle = 0;
						if(m_LocatedNumber != "")
						{
							focusedrowhandle = grdNumbers.LocateByValue(0, gridColumnNumber, m_LocatedNumber);
							if(grdNumbers.IsValidRowHandle(focusedrowhandle))
							{
								focusHandle = focusedrowhandle;
								m_LocatedNumber = "";
							}
						}
						else if(focused_before != null)
						{
							int focusedBeforeRowHandle = focusedrowhandle;
							focusedrowhandle = grdNumbers.LocateByValue(0, gridColumnNumber, focused_before.Number);
							if(grdNumbers.IsValidRowHandle(focusedrowhandle))
							{
								focusHandle = focusedrowhandle;
							}
							else if(grdNumbers.IsValidRowHandle(focusedBeforeRowHandle))
							{
								focusHandle = focusedBeforeRowHandle;
							}
						}
						else if(grdNumbers.RowCount > 0)
						{
							focusHandle = 0;
						}
						// When the handle does not change, the focus event is raised directly, so
						// listeners still receive the plan of the newly built row at that
						// position.
						if(grdNumbers.FocusedRowHandle != focusHandle)
							grdNumbers.FocusedRowHandle = focusHandle;
						else
							MakeEventRowChanged(focusHandle);
					}
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Replaces the plan of the row with the matching ID and refreshes only that row, without a
		/// full reload. The row is found again by ID before focusing it, because refreshing may
		/// re-sort the grid. If no row matches, nothing changes, including m_LocatedNumber.
		/// </summary>
		public void RefreshList(CNumberPlan np)
		{
			int index = grdNumbers.LocateByValue(0, gridColumnId, np.ID);
			if (grdNumbers.IsValidRowHandle(index))
			{
				CInnerNumbersRow row = grdNumbers.GetRow(index) as CInnerNumbersRow;
				row.NumberPlan = np;
				grdNumbers.RefreshRow(index);
                int refreshedIndex = grdNumbers.LocateByValue(0, gridColumnId, np.ID);
                if (grdNumbers.IsValidRowHandle(refreshedIndex))
                {
                    grdNumbers.FocusedRowHandle = refreshedIndex;
                }
				m_LocatedNumber = "";
			}
		}

		/// <summary>
		/// Validates every working plan first. The first plan that fails has its row focused (list
		/// index i maps to its row handle), and the method returns false with nothing saved. Then
		/// each plan is saved and its ID removed from the baseline; the IDs left over are deleted
		/// on the server, and the baseline is reset to the current list. Example: loaded {A,B}, B
		/// removed and C added: A and C are saved, B is deleted, and the new baseline is {A,C}.
		/// </summary>
		public bool SaveUserNumberList()
		{
			// CHECK all numbers (conflicts on duplicate prefixes)
			for(int i=0; i<m_UserNumberPlanCollection.Count; i++)
			{
				CNumberPlan np = m_UserNumberPlanCollection[i];
				if(!CheckNumberPlan(np))
				{
					grdNumbers.FocusedRowHandle = grdNumbers.GetRowHandle(i);
					return false;
				}
			}

			// SAVE
			if(ClientStatic.CP == null)
				return true;
			// In All mode DeleteNumber has already sent deletions to the server, so validation is
			// the only work here.
			if(m_CType == EInnerNumbersControlsType.All)
				return true;
			for(int i=0; i<m_UserNumberPlanCollection.Count; i++)
			{
				CNumberPlan np = m_UserNumberPlanCollection[i];
				ClientStatic.CP.Admin_Numbers_Save(np);
				int delIndex = m_UserNumberPlanIDs.IndexOf(np.ID);
				if(delIndex > -1)
					m_UserNumberPlanIDs.RemoveAt(delIndex);
			}
			for(int i=0; i<m_UserNumberPlanIDs.Count; i++)
			{
				Guid ID = (Guid)m_UserNumberPlanIDs[i];
				ClientStatic.CP.Admin_Numbers_Delete(ID);
			}
			m_UserNumberPlanIDs.Clear();
			for(int i=0; i<m_UserNumberPlanCollection.Count; i++)
				m_UserNumberPlanIDs.Add(m_UserNumberPlanCollection[i].ID);
			return true;
		}

		/// <summary>
		/// Each failed check shows an alert and returns false; a null plan passes. The checks run
		/// in this order: the prefix is set, the prefix uses only digits, * and #, no prefix
		/// conflicts, then the rules for the first action's type.
		/// </summary>
		public bool CheckNumberPlan(CNumberPlan np)
		{
			if (np == null) { return true; }

			// CHECK new number entered
			if(np.Prefix == "")
			{
				string msg = "Не задан номер"; msg = Lang.Get(m_LangPref+"notify.numbernotset", msg);
				lanvariaMB.ShowAlert(msg);
				return false;
			}			
			string num = np.Prefix;

			// CHECK symbol set
			Regex exp = new Regex(@"^[\d\*#]+$");
			Match m = exp.Match(num);
			if(!m.Success)	
			{
				string msg = "Недопустимый символ"; msg = Lang.Get(m_LangPref+"notify.incorrectsymbol", msg);
				lanvariaMB.ShowAlert(msg);
				return false;
			}

			// CHECK number conflicts (case 1)
			foreach(CNumberPlan k in m_NumberPlanCollection)
			{
				if (k.ID != np.ID)
				{
					if(k.Prefix == np.Prefix)
					{
						string msg = "Такой номер уже существует";
						msg = Lang.Get(m_LangPref + "notify.numberdublicate", msg);
						lanvariaMB.ShowAlert(msg);
						return false;
					}
					else if(k.Prefix.StartsWith(np.Prefix))
					{
						string msg = "Обнаружен конфликт номеров\nДополнительная информация: номер {0}";
						msg = Lang.Get(m_LangPref + "notify.numberconflict", msg);
						msg = String.Format(msg, k.Prefix);
						lanvariaMB.ShowAlert(msg);
						return false;
					}
				}
			}
			// CHECK number conflicts (case 2)
			for (int l=1; l<=np.Prefix.Length; l++)
			{
				foreach(CNumberPlan k in m_NumberPlanCollection)
				{
					if (k.ID != np.ID)
					{
						num = np.Prefix.Substring(0, l);
						if(k.Prefix == num)
						{
							string msg = "Обнаружен конфликт номеров\nДополнительная информация: номер {0}";
							msg = Lang.Get(m_LangPref + "notify.numberconflict", msg);
							msg = String.Format(msg, k.Prefix);
							lanvariaMB.ShowAlert(msg);
							return false;
						}
					}
				}
			}

			// CHECK under special types
			CNumberAction np_Action = np.Actions[0];
			if(np_Action.Type == EIntNumberType.itUsual)
			{
				CRule np_Rule = np_Action.ReactObject as CRule;
				if(np_Rule.Name == "")
				{
					string msg = "Не задано описание"; msg = Lang.Get(m_LangPref+"notify.descriptionnotset", msg);
					lanvariaMB.ShowAlert(msg);
					return false;
				}
				if(np_Rule.RuleRec.Count == 0)
				{
					string msg = "Не выбраны объекты"; msg = Lang.Get(m_LangPref+"notify.sheetempty", msg);
					lanvariaMB.ShowAlert(msg);
					return false;
				}
				if (np_Rule.HuntMode == CRule.EMode.Sequence)
				{
					for(int i=0; i<np_Rule.RuleRec.Count; i++)
					{
						CRuleRecord rr = np_Rule.RuleRec[i];
						if(rr.StartTime == 0 && rr.FinishTime == 0)
						{
							string msg = "Не задан временной интервал для объекта {0}"; msg = Lang.Get(m_LangPref+"notify.timenotset", msg);
							msg = String.Format(msg, rr.Caption);
							lanvariaMB.ShowAlert(msg);
							return false;
						}
					}
				}
			}
			else if(np_Action.Type == EIntNumberType.itIvr)
			{
				if(np_Action.Address == "")
				{
					string msg = "Не выбран сценарий IVR"; msg = Lang.Get(m_LangPref+"notify.ivrnotset", msg);
					lanvariaMB.ShowAlert(msg);
					return false;	
				}
			}
			else if(np_Action.Type == EIntNumberType.itFast)
			{
				if(np_Action.Address == "")
				{
					string msg = "Не введен быстрый номер"; msg = Lang.Get(m_LangPref+"notify.fastempty", msg);
					lanvariaMB.ShowAlert(msg);
					return false;
				}
				string s = np_Action.Address;
				Regex ex = new Regex(@"^[\d\*#Ww]+$");
				Match match = ex.Match(s);
				if(!match.Success)	
				{
					string msg = "Недопустимый символ в быстром номере"; msg = Lang.Get(m_LangPref+"notify.incorrectsymbolfast", msg);
					lanvariaMB.ShowAlert(msg);
					return false;
				}
			}
			else if(np_Action.Type == EIntNumberType.itEmergency)
			{
				if(np_Action.Address == "")
				{
					string msg = "Не введен номер экстренной службы"; 
					msg = Lang.Get(m_LangPref+"notify.emergencyempty", msg);
					lanvariaMB.ShowAlert(msg);
					return false;
				}
				string s = np_Action.Address;
				Regex ex = new Regex(@"^[\d\*#Ww]+$");
				Match match = ex.Match(s);
				if(!match.Success)	
				{
					string msg = "Недопустимый символ в быстром номере";
					msg = Lang.Get(m_LangPref+"notify.incorrectsymbolfast", msg);
					lanvariaMB.ShowAlert(msg);
					return false;
				}
			}
			else if(np_Action.Type == EIntNumberType.itService)
			{
				if(np_Action.SpecialType < 0)
				{
					string msg = "Не выбрано действие"; msg = Lang.Get(m_LangPref+"notify.actionnotset", msg);
					lanvariaMB.ShowAlert(msg);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// UserOnly mode waits for UserID or visibility to trigger loading; the other modes load as
		/// soon as the control loads.
		/// </summary>
		private void InnerNumbersList_Load(object sender, EventArgs e)
		{
			if(m_CType != EInnerNumbersControlsType.UserOnly)
				RefreshData();
		}

		/// <summary>
		/// The pressed button is disabled and a wait cursor is shown while the action runs. The
		/// finally block restores both, including on an early return when the admin block check
		/// fails. The tag is cast to int.
		/// </summary>
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			if(Tag != null)
			{
				Guid cur = ClientStatic.CursorSet(Cursors.WaitCursor);
				try
				{
					ButtonBar.ChangeButtonEnable(Tag, false);
					switch((int)Tag)
					{
						case 153: //cli.buttons.apply
							if (!ClientStatic.BlockAdmin_Check()) return;
							string error = "";
							// Asks the server to reload its configuration from the database.
							ClientStatic.Admin_ReloadServerFromDB(ESrvReloadDirection.DBServer, ref error);
							break;
						case 2: // редактировать
							if (grdNumbers.FocusedRowHandle > -1)
							{
								// The focused handle is mapped to the data-source index before the
								// row is read from alNumbers.
								CNumberPlan np = (alNumbers[grdNumbers.GetDataSourceRowIndex(grdNumbers.FocusedRowHandle)] as CInnerNumbersRow).NumberPlan;
								OnRowDblClick(np);
							}
							break;
						case 1: // Добавить
							OnRowDblClick(null);
							break;
						case 3: // Удалить
							DeleteNumber();
							break;
                        // Tag 4 exports to CSV in the same way as the context menu item.
                        case 4:
                            FileDialog dlg = new SaveFileDialog();
                            string title = Lang.Get("cli.inside.exporttocsv", "Экспорт в файл данных (csv)");
                            string filetype = Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
                            dlg.Title = title;
                            dlg.Filter = filetype + " (*.csv)|*.csv";
                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                grdNumbers.ExportToCsv(dlg.FileName);
                            }
                            dlg.Dispose();
                            break;
						}
				}
				finally
				{
					ButtonBar.ChangeButtonEnable(Tag, true);
					ClientStatic.CursorClear(cur);
				}
			}
		}

		/// <summary>
		/// In All mode the delete goes to the server after a rights check, a confirmation and the
		/// admin block check. In UserOnly mode the plan is only removed from the working list, and
		/// the server deletion happens later in SaveUserNumberList. RefreshData runs afterwards in
		/// both modes, even when the user cancels.
		/// </summary>
		public void DeleteNumber()
		{
			if (ClientStatic.CP == null) { return; }
			// Delete specific row from grid
			int focusedrowhandle = grdNumbers.FocusedRowHandle;
			if (!grdNumbers.IsValidRowHandle(focusedrowhandle))
			{
				return;
			}
			int focusedrow = grdNumbers.GetDataSourceRowIndex(focusedrowhandle);

			if(m_CType == EInnerNumbersControlsType.All)
			{
				// Check restrictions
				CNumberPlan np = (alNumbers[focusedrow] as CInnerNumbersRow).NumberPlan;
				if (np.CanEditNumber())
				{
					// Ask confirmation
					string msg = "Удалить номер?";
					msg = Lang.Get(m_LangPref + "notify.deletequery", msg);
					if(lanvariaMB.ShowQuestion(msg) == DialogResult.Yes)
					{
                        if (!ClientStatic.BlockAdmin_Check()) return;
                        ClientStatic.CP.Admin_Numbers_Delete(np.ID);
					}
				}
				// User has no rights
				else
				{
					string msg = "Редактирование номера запрещено";
					msg = Lang.Get(m_LangPref+"notify.editrestricted", msg);
					ClientStatic.Notify.ShowWarning(msg);
				}
			}
			else
			{
				// Data-source indexes match the working list because RefreshData builds the rows
				// in the list's order.
				m_UserNumberPlanCollection.RemoveAt(focusedrow);
			}
			RefreshData();
		}

		/// <summary>
		/// Reloads every time the control becomes visible.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible)
			{
				RefreshData();
			}
		}

		/// <summary>
		/// Nothing happens without subscribers. An invalid handle sends null so that listeners can
		/// clear their view.
		/// </summary>
		private void MakeEventRowChanged(int focusedrowhandle)
		{
			if(InnerNumbersListFocusedRecordChanged != null)
			{
				if (grdNumbers.IsValidRowHandle(focusedrowhandle))
				{
					CInnerNumbersRow row = grdNumbers.GetRow(focusedrowhandle) as CInnerNumbersRow;
					InnerNumbersListFocusedRecordChanged(row.NumberPlan);
				}
				else
				{
					InnerNumbersListFocusedRecordChanged(null);
				}
			}
		}

		/// <summary>
		/// Works in UserOnly mode only. A plan with a new ID is appended; a plan with a known ID
		/// replaces the old entry by removal and a fresh append, so an edited plan moves to the end
		/// of the list. After the refresh the last working-list row, which is the one just added,
		/// is focused.
		/// </summary>
		public void AddUserNumberPlan(CNumberPlan numberPlan)
		{
			if(m_CType == EInnerNumbersControlsType.UserOnly && numberPlan != null)
			{
				CNumberPlan np = m_UserNumberPlanCollection.GetById(numberPlan.ID);
				if(np == null)
					m_UserNumberPlanCollection.Add(numberPlan);
				else
				{
					for(int i=0; i<m_UserNumberPlanCollection.Count; i++)
					{
						if(m_UserNumberPlanCollection[i].ID == numberPlan.ID)
						{
							m_UserNumberPlanCollection.RemoveAt(i);
							m_UserNumberPlanCollection.Add(numberPlan);
							break;
						}
					}
				}
			}
			RefreshData();
			int pos = m_UserNumberPlanCollection.Count - 1;
			grdNumbers.FocusedRowHandle = grdNumbers.GetRowHandle(pos);
		}

		/// <summary>
		/// Builds a plan with a placeholder prefix and one standard action, linked to the plan both
		/// ways. The action holds a rule named after the user, in Sequence mode, with one user
		/// record. The plan goes into the working list. A null user returns null and adds nothing.
		/// </summary>
		public CNumberPlan CreateUserNumberPlan(CUser user)
		{
			if(user == null)
				return null;
			CNumberPlan result = new CNumberPlan();
			result.ID = Guid.NewGuid();
			result.Prefix = Lang.Get(m_LangPref + "newnumberitem", "<новый номер>");
			result.Description = "";
			result.Visible = true;
			CNumberAction action = new CNumberAction();
			action.ID = Guid.NewGuid();
			action.Type = EIntNumberType.itUsual;
			result.Actions.Add(action);
			action.NumberPlan = result;
			CRule rule = new CRule();
			rule.ID = Guid.NewGuid();
			rule.Name = user.Name;
			rule.HuntMode = CRule.EMode.Sequence;
			action.ReactID = rule.ID;
			action.ReactObject = rule;
			CRuleRecord rr = new CRuleRecord();
			rule.RuleRec.Add(rr);
			rr.AddrType = EInnerPhAddress.ipUser;
			rr.ID = Guid.NewGuid();
			rr.ReactObject = user;
			rr.ReactID = user.ID;

			AddUserNumberPlan(result);
			return result;
		}

		/// <summary>
		/// Кнопки управления от формы, к которой подключен данный контрол (Например AdminPanel)
		/// </summary>
		/// <param name="e"></param>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		/// <summary>
		/// A right click opens the export menu at the click point.
		/// </summary>
		private void grdNumbers_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				menu.Show(grdNumbers, new Point(e.X, e.Y));
			}
			
		}

		/// <summary>
		/// Listeners are always told about the focus change. Unless GridSearch caused it, moving
		/// onto a row that does not match ends the search.
		/// </summary>
		private void grdNumbers_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
		{
			MakeEventRowChanged(e.FocusedRowHandle);

			// Free Search behaviour
			if(selfselchange)
				return;

			AnalyseFreeSearch();
			grdNumbers.Invalidate();
		}

		#region Toolbar Search Events

		#region Search Text Box
		/// <summary>
		/// The timer runs once per pause; it searches only if the box still holds the captured
		/// text.
		/// </summary>
		private void m_SearchTimer_Tick(object sender, EventArgs e)
		{
			m_SearchTimer.Stop();

			if (m_SearchString == FindEdit.Text)
				FindBoxSearch(m_SearchString);
		}

		private void FindBoxSearch(string s)
		{
			m_LastSearch = s;
			GridSearch(s);
		}

		private void Event_OnSearchFree()
		{
			FindBoxFreeSearch(false);
		}

		/// <summary>
		/// Clears the box without starting the timer. Passing true also restores the grid order, as
		/// ClientShow does; when GridFreeSearch calls this, it has already cleared the sort.
		/// </summary>
		private void FindBoxFreeSearch(bool onchangepage)
		{
			selfsearchchange = true;
			m_SearchTimer.Stop();
			m_SearchString = "";
			m_LastSearch = "";
			FindEdit.Text = "";
			selfsearchchange = false;
			if (onchangepage)
				GridSearch("");
		}

		/// <summary>
		/// Every edit restarts the delay unless the text equals the last search.
		/// </summary>
		private void FindEdit_EditValueChanged(object sender, System.EventArgs e)
		{
			if (selfsearchchange)
				return;
			m_SearchTimer.Stop();
			m_SearchString = FindEdit.Text;
			if (m_SearchString != m_LastSearch)
				m_SearchTimer.Start();
		}

		/// <summary>
		/// Enter searches at once, without waiting for the timer.
		/// </summary>
		private void FindEdit_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Enter || e.KeyData == Keys.Return)
			{
				m_SearchTimer.Stop();
				m_SearchString = FindEdit.Text;
				FindBoxSearch(m_SearchString);
			}
		}
		#endregion Search Text Box

		/// <summary>
		/// Clears the selection and focus with selfselchange set, so these changes do not end the
		/// search. An empty string removes the search sort. Otherwise each row is marked when its
		/// lowercased Number or Description contains the lowercased text; for example "10" marks
		/// "101" and "210". The rows are then sorted by SearchTop.
		/// </summary>
		private void GridSearch(string s)
		{
			m_SearchValue = s;

			grdNumbers.BeginDataUpdate();
			selfselchange = true;
			try
			{
				grdNumbers.ClearSelection();
				grdNumbers.FocusedRowHandle = -1;
				if (m_SearchValue == string.Empty)
				{
					grdNumbers.SortByHiddenField("");
				}
				else
				{
					ArrayList source = grdNumbers.DataSource as ArrayList;
					if (source == null)
						return; // очень странно, но честно

					m_SearchValue = m_SearchValue.ToLower();

					for(int i=0; i<alNumbers.Count; i++)
					{
						CInnerNumbersRow user = alNumbers[i] as CInnerNumbersRow;
						string prefix = user.Number;
						string descr = user.Description;
						bool f = prefix.ToLower().IndexOf(m_SearchValue) >= 0 ||
							descr.ToLower().IndexOf(m_SearchValue) >= 0;

						user.SearchTop = f;
					}
					grdNumbers.SortByHiddenField("SearchTop");
				}
			}
			finally
			{
				grdNumbers.EndDataUpdate();
			}
			selfselchange = false;
		}

		/// <summary>
		/// When a search is active and the focused row does not match, the search is ended.
		/// </summary>
		private void AnalyseFreeSearch()
		{
			bool turnoff = false;
			if (m_SearchValue != string.Empty)
			{
				int focusedRowHandle = grdNumbers.FocusedRowHandle;
				if (grdNumbers.IsValidRowHandle(focusedRowHandle))
				{
					CInnerNumbersRow user = grdNumbers.GetRow(focusedRowHandle) as CInnerNumbersRow;
					turnoff = !user.SearchTop;
				}
			}
			if (turnoff)
			{
				GridFreeSearch();
			}
		}

		/// <summary>
		/// Ends the search: clears the value, removes the hidden sort and empties the search box.
		/// </summary>
		private void GridFreeSearch()
		{
			m_SearchValue = "";
			grdNumbers.SortByHiddenField("");
			Event_OnSearchFree();
		}
		#endregion

		#region IClientControl
		/// <summary>
		/// Each time the control is shown it starts with an empty search and the original order.
		/// </summary>
		public void ClientShow()
		{
			FindBoxFreeSearch(true);
		}

		public void ClientHide()
		{
		}
		#endregion

		/// <summary>
		/// Custom drawing applies only during an active search. Rows that do not match get grey
		/// text and are left to the grid to draw. Matching rows get black text and are painted
		/// here: highlighted columns get a background for their row state, then the search text is
		/// marked inside the cell text. e.Handled stops the default drawing, and any exception is
		/// logged.
		/// </summary>
		private void grdNumbers_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
		{
			if (! grdNumbers.IsValidRowHandle(e.RowHandle))
			{
				return;
			}
			CInnerNumbersRow row = grdNumbers.GetRow(e.RowHandle) as CInnerNumbersRow;
			if (row == null)
			{
				return;
			}
			try
			{
				bool turnshit = false;
				bool searchstart = m_SearchValue != string.Empty;
				if (searchstart)
				{
					turnshit = !row.SearchTop;
				}
				if (searchstart)
				{
					if (turnshit)
						e.Appearance.ForeColor = Color.DarkGray;
					else
						e.Appearance.ForeColor = Color.Black;

					// рисуем
					if (! turnshit)
					{
						Rectangle rect = e.Bounds;
						// The fill rectangle is grown by one pixel on each side of the cell
						// bounds.
						rect.Inflate(1, 1);
						if (e.Column.HighLighted)
						{
							switch (e.RowState)
							{
								case OGrid2.RowState.RowFocused:
									e.Graphics.FillRectangle(e.Cache.GetSolidBrush(OGrid2.ColorOver(this.grdNumbers.SelectColor, e.Appearance.BackColor)), rect);
									break;

								case OGrid2.RowState.RowHovered:
									e.Graphics.FillRectangle(e.Cache.GetSolidBrush(OGrid2.ColorOver(this.grdNumbers.HoverColor, e.Appearance.BackColor)), rect);
									break;

								default:
									e.Graphics.FillRectangle(e.Cache.GetSolidBrush(e.Appearance.BackColor), rect);
									break;
							}
						}
						Brush txtforecolor = e.Cache.GetSolidBrush(e.Appearance.ForeColor);
						Brush txtbackcolor = e.Cache.GetSolidBrush(ClientColors.c_WeekGridFillColor[(int) m_ColorGroup]);
						Brush txtordercolor = Brushes.White;
						CGraphic.DrawHighlightedText(e.Graphics, e.DisplayText, m_SearchValue, e.Appearance.Font, e.Bounds, txtforecolor, txtordercolor, txtbackcolor, ClientStatic.SF_NearCenter_dots);
						e.Handled = true;
					}
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex.ToString());
			}
		}
	}
}
