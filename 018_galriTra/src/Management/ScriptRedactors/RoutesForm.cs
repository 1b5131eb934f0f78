/*
 * Lets the user pick routes and external lines for a script step, either by ticking entries in a
 * check list or by giving one argument value on a second tab. Assigning Selected stores the
 * incoming collection, rebuilds the list through UpdateSelection and picks the tab from the first
 * item. Reading Selected refills that same collection from whichever tab is active.
 * UpdateSelection asks GetCachedListInvoker for the "routes" and "extlines" lists, so the delegate
 * must be set before Selected is assigned. The argument lives in m_ArgValue, which the
 * ArgumentForm dialog or typing in ArgEdit can change, and m_SkipSet keeps the parse handler quiet
 * while the form resets the editor.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using lanvaria.Objects;
using lanvaria.UI;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// Выбор направлений и внешних линий
	/// </summary>
	public class RoutesForm : PropertyForm
    {
        #region Элементы Designer

        /// <summary>
        /// ListBox
        /// </summary>
        private galriTra.Controls.lanvariaCheckBoxList CheckBoxList;

        /// <summary>
        /// Метка аргумента
        /// </summary>
        private Controls.lanvariaLabel lblArgHeader;

        /// <summary>
        /// Метка списка объектов
        /// </summary>
        private Controls.lanvariaLabel lblObjectList;

        /// <summary>
        /// Поле ввода аргумента
        /// </summary>
        private Controls.lanvariaButtonEdit2 ArgEdit;

        #endregion
        /// <summary>
        /// Set once in the constructor; its integer value indexes ClientColors.c_MainColor for the
        /// tab background, and the buttons, list and editor receive it too.
        /// </summary>
        protected EColorGroup m_ColorGroup;

        private System.ComponentModel.Container components = null;

        #region Языковые константы

        /// <summary>
        /// Языковой префикс
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.routes.";

        #endregion

        /// <summary>
        /// Хеш-таблица для проверки дублирования
        /// </summary>
        private Hashtable m_RoutesHash = new Hashtable();

        /// <summary>
        /// Функция для получения списка
        /// </summary>
        private Func<string, IList> m_GetCachedListInvoker = null;

	    /// <summary>
	    /// Делегат для заполнения списка
	    /// </summary>
	    public Func<string, IList> GetCachedListInvoker
	    {
	        get { return m_GetCachedListInvoker; }
	        // The delegate takes a list key and returns an IList. UpdateSelection calls it with
	        // "routes" and "extlines" and indexes only the entries that are CGuidStringString.
	        set { m_GetCachedListInvoker = value; }
	    }

	    /// <summary>
		/// Хендлер сценария
		/// </summary>
		private lanvaria.Service.ScriptLogicSpace.CScriptHandle m_ScriptH = null;
		/// <summary>
		/// Форма выбора аргумента
		/// </summary>
		private galriTra.Controls.ArgumentForm m_ArgForm = null;
		/// <summary>
		/// Коллекция расширенных описаний
		/// </summary>
		private lanvaria.Service.ScriptLogicSpace.CRoutesColl m_RoutesColl = null;
		/// <summary>
		/// Значение аргумента
		/// </summary>
		private lanvaria.Service.ScriptLogicSpace.CArgument m_ArgValue = null;
		/// <summary>
		/// Хендлер сценария
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH { set { m_ScriptH = value; } }
		/// <summary>
		/// Форма выбора аргумента
		/// </summary>
		public galriTra.Controls.ArgumentForm ArgForm { set { m_ArgForm = value; } }
		/// <summary>
		/// Коллекция расширенных описаний
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.CRoutesColl Selected
		{
			// Rebuilds m_RoutesColl in place, so the caller gets back the same instance it
			// assigned, holding only what the active tab shows. The setter must run first, because
			// m_RoutesColl starts as null.
			get
			{
				// Clearing first drops whatever the setter loaded, including entries that belong
				// to the inactive tab.
				m_RoutesColl.Items.Clear();
				switch(Tab.ActiveTabIndex)
				{
					// Системный список
					case 0:
						for(Int32 i=0;i<CheckBoxList.Items.Count;i++)
						{
							Controls.ItemInfo rItem = CheckBoxList.Items[i];
							if(rItem.Checked)
							{
								// Items made from ticked entries carry only the list Id; Type is
								// not set here, unlike the argument case below. For example, three
								// ticked entries give three items.
								Guid rRouteID = rItem.ID;
								lanvaria.Service.ScriptLogicSpace.CRouteItem rRouteItem = new lanvaria.Service.ScriptLogicSpace.CRouteItem();
								rRouteItem.Id = rRouteID;
								m_RoutesColl.Items.Add(rRouteItem);
							}
						}
						break;
					
					// Аргумент
					case 1:
						lanvaria.Service.ScriptLogicSpace.CRouteItem rItem2 = new lanvaria.Service.ScriptLogicSpace.CRouteItem();
						rItem2.Type =  lanvaria.Service.ScriptLogicSpace.ERouteItemType.Argument;
						// May be null when no argument has been chosen or typed since the last
						// UpdateSelection.
						rItem2.DataElement = m_ArgValue;
						m_RoutesColl.Items.Add(rItem2);
						break;
				}
				
				return m_RoutesColl; 
			}
			set
			{
				// Must be stored before UpdateSelection, which reads m_RoutesColl.Items to decide
				// what is ticked.
				m_RoutesColl = value;
				UpdateSelection();
				Int32 iTab = 0;
				// Both branches break, so only the first item decides: tab 1 if it is an Argument
				// item, otherwise tab 0. An empty collection keeps tab 0.
				for(int i=0;i<m_RoutesColl.Count;i++)
				{
					lanvaria.Service.ScriptLogicSpace.CRouteItem rRouteItem = m_RoutesColl.Items[i];
					if(rRouteItem.Type == lanvaria.Service.ScriptLogicSpace.ERouteItemType.Argument)
					{
						iTab = 1;
						break;
					}
					else
					{
						iTab = 0;
						break;
					}
				}
				
				Tab.ActiveTabIndex = iTab;
			}
		}
		#region Конструктор

		/// <summary>
		/// Конструктор
		/// </summary>
		public RoutesForm(EColorGroup cg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			//
			// Языковые константы
			//
			SetLanguage();
			//
			// Форма
			//
			Tab.Caption = Lang.Get(m_LangPref + "header","Выбор внешних линий");
			// Tabs are added in order, so the object list gets index 0 and the argument gets index
			// 1. This matches the cases in Selected and Tab_TabChange.
			string sTab = "";
			sTab = Lang.Get(m_LangPref + "tabobjects", "Список объектов");
			Tab.AddTab(sTab);
			sTab = Lang.Get(m_LangPref + "tabargument", "Аргумент");
			Tab.AddTab(sTab);
			Tab.ActiveTabIndex = 0;
			//
			// Цветовая схема
			//			
			m_ColorGroup = cg;
			Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			BtnOk.UseColorGroup = true;
			BtnOk.ColorGroup = m_ColorGroup;
			BtnCancel.UseColorGroup = true;
			BtnCancel.ColorGroup = m_ColorGroup;
			CheckBoxList.UseColorGroup = true;
			CheckBoxList.ColorGroup = m_ColorGroup;
			ArgEdit.UseColorGroup = true;
			ArgEdit.ColorGroup = m_ColorGroup;
		
			UpdateSizes();
		}
		#endregion
		#region Освобождение ресурсов
		/// <summary>
		/// Disposes the components container only on an explicit dispose, then lets the base form
		/// release the rest.
		/// </summary>
		protected override void Dispose( bool disposing)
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
		#endregion
		#region Вставка элементов из Designer
		
        /// <summary>
        /// The two labels share one location, and ArgEdit and CheckBoxList also start at the same
        /// point, so they overlap. Tab_TabChange shows one pair at a time. This also wires the
        /// ButtonPressed and ParseEditValue handlers, and the "#" texts are replaced later by
        /// SetLanguage.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblArgHeader = new Controls.lanvariaLabel();
            this.CheckBoxList = new Controls.lanvariaCheckBoxList();
            this.lblObjectList = new Controls.lanvariaLabel();
            this.ArgEdit = new Controls.lanvariaButtonEdit2();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ArgEdit.Properties)).BeginInit();
            // 
            // Tab
            // 
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(494, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(247, 333);
            this.BtnOk.Name = "BtnOk";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(359, 333);
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(24, 309);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(517, 2);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.ArgEdit);
            this.MainPanel.Controls.Add(this.CheckBoxList);
            this.MainPanel.Controls.Add(this.lblArgHeader);
            this.MainPanel.Controls.Add(this.lblObjectList);
            this.MainPanel.Location = new System.Drawing.Point(0, 48);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(490, 265);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(494, 383);
            // 
            // lblArgHeader
            // 
            this.lblArgHeader.BackColor = System.Drawing.Color.White;
            this.lblArgHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblArgHeader.Location = new System.Drawing.Point(24, 16);
            this.lblArgHeader.Name = "lblArgHeader";
            this.lblArgHeader.Size = new System.Drawing.Size(464, 16);
            this.lblArgHeader.TabIndex = 1;
            this.lblArgHeader.Text = "#Код объекта из аргумента:";
            // 
            // CheckBoxList
            // 
            this.CheckBoxList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.CheckBoxList.BlockCheckBoxes = false;
            this.CheckBoxList.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.CheckBoxList.ColorGroup = galriTra.Controls.EColorGroup.General;
            this.CheckBoxList.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.CheckBoxList.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.CheckBoxList.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.CheckBoxList.DisabledBackColor = System.Drawing.Color.White;
            this.CheckBoxList.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.CheckBoxList.FirstVisible = 0;
            this.CheckBoxList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.CheckBoxList.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.CheckBoxList.Location = new System.Drawing.Point(24, 32);
            this.CheckBoxList.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.CheckBoxList.Name = "CheckBoxList";
            this.CheckBoxList.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.CheckBoxList.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.CheckBoxList.ShowUpDown = true;
            this.CheckBoxList.Size = new System.Drawing.Size(440, 217);
            this.CheckBoxList.TabIndex = 2;
            this.CheckBoxList.UseColorGroup = false;
            // 
            // lblObjectList
            // 
            this.lblObjectList.BackColor = System.Drawing.Color.White;
            this.lblObjectList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblObjectList.Location = new System.Drawing.Point(24, 16);
            this.lblObjectList.Name = "lblObjectList";
            this.lblObjectList.Size = new System.Drawing.Size(464, 16);
            this.lblObjectList.TabIndex = 1;
            this.lblObjectList.Text = "#Список направлений и внешних линий:";
            // 
            // ArgEdit
            // 
            this.ArgEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ArgEdit.EditValue = "";
            this.ArgEdit.Location = new System.Drawing.Point(24, 32);
            this.ArgEdit.Name = "ArgEdit";
            this.ArgEdit.Properties.AllowFocused = false;
            this.ArgEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.ArgEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.ArgEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ArgEdit.Properties.Appearance.Options.UseBackColor = true;
            this.ArgEdit.Properties.Appearance.Options.UseBorderColor = true;
            this.ArgEdit.Properties.Appearance.Options.UseFont = true;
            this.ArgEdit.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.ArgEdit.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.ArgEdit.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.ArgEdit.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.ArgEdit.Properties.AutoHeight = false;
            this.ArgEdit.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
            this.ArgEdit.Properties.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.ArgEdit_Properties_ButtonPressed);
            this.ArgEdit.Size = new System.Drawing.Size(440, 19);
            this.ArgEdit.TabIndex = 17;
            this.ArgEdit.ParseEditValue += new galriTra.Controls.ConvertEditValueEventHandler(this.ArgEdit_ParseEditValue);
            // 
            // RoutesForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(510, 393);
            this.Name = "RoutesForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ArgEdit.Properties)).EndInit();

        }
		#endregion
		#region Языковые константы
		/// <summary>
		/// Runs right after InitializeComponent, replacing the placeholder label texts with
		/// localized ones.
		/// </summary>
		private void SetLanguage()
		{
		    lblArgHeader.Text = Lang.Get(m_LangPref + "argumentheader", "Идентификатор или код объекта из аргумента:");
		    lblObjectList.Text = Lang.Get(m_LangPref + "objectlistheader", "Список направлений и внешних линий:");
		}
		#endregion
		#region Методы управления управления формой
		/// <summary>
		/// Toggles visibility so only the controls of the active tab are shown, because both pairs
		/// sit in the same place on MainPanel.
		/// </summary>
		protected override void Tab_TabChange(object sender, EventArgs e)
		{
			switch(Tab.ActiveTabIndex)
			{
				// Системный список
				case 0:
					lblObjectList.Visible = true;
					CheckBoxList.Visible = true;
					lblArgHeader.Visible = false;
					ArgEdit.Visible = false;
					break;
				
					// Аргумент
				case 1:
					lblArgHeader.Visible = true;
					ArgEdit.Visible = true;
					lblObjectList.Visible = false;
					CheckBoxList.Visible = false;
					break;
				
			}
		}
		#endregion
		#region прием/возврат параметров
		/// <summary>
		/// Перезагрузить направления и внешние линии
		/// </summary>
		private void UpdateSelection()
		{	
			// While the flag is set, ArgEdit_ParseEditValue returns at once for the empty-text
			// assignment instead of building a Const argument from "".
			m_SkipSet = true;
			//очищаем всё
			CheckBoxList.Items.Clear();
			ArgEdit.EditValue = "";
			// Clears the argument after the editor reset, so a value survives only if the selected
			// collection contains an Argument item.
			m_ArgValue = null;
			m_SkipSet = false;
			//хэш
			m_RoutesHash.Clear();
			
			//получаем направления из клиентской части
			IList rAllCachedRoutes = null;
		    IList rAllCachedExtLines = null;
            if (GetCachedListInvoker != null)
            {
                // The two keys select which cached list comes back; routes and external lines are
                // indexed separately.
                rAllCachedRoutes = GetCachedListInvoker("routes");
                rAllCachedExtLines = GetCachedListInvoker("extlines");
            }

		    //все справочники делаем по ID
		    var routesTable = new Hashtable();
		    // Lookup tables keyed by Id. Entries that are not CGuidStringString are skipped, and
		    // when an Id repeats the later entry wins.
		    var extLinesTable = new Hashtable();
		    for (var I = 0; I < rAllCachedRoutes.Count; I++)
		    {
		        var item = rAllCachedRoutes[I] as CGuidStringString;
                if(item != null)
		            routesTable[item.Id] = item;
		    }
		    for (var I = 0; I < rAllCachedExtLines.Count; I++)
		    {
                var item = rAllCachedExtLines[I] as CGuidStringString;
		        if (item != null)
		            extLinesTable[item.Id] = item;
		    }

  
            //Сначала проходим по выбранным
			for(Int32 i=0;i<m_RoutesColl.Items.Count;i++)
			{
				lanvaria.Service.ScriptLogicSpace.CRouteItem rRouteItem = m_RoutesColl.Items[i];
			    // The route table is checked before the line table, so an Id present in both is
			    // shown as a route.
			    var checkedRoute = routesTable[rRouteItem.Id] as CGuidStringString;
			    var checkedLine = extLinesTable[rRouteItem.Id] as CGuidStringString;
				// Selected entries go in first, ticked, so they appear at the top. A repeated Id
				// in the collection is added only once. An Id found in neither table, and not of
				// Argument type, is dropped.
				if(!m_RoutesHash.Contains(rRouteItem.Id))
				{
				    if (checkedRoute != null)
				    {
				        m_RoutesHash.Add(rRouteItem.Id, checkedRoute);
                        var item = GetItemInfoByRoute(true, checkedRoute);
                        CheckBoxList.Items.Add(item);
				    }
				    else if(checkedLine != null)
				    {
                        m_RoutesHash.Add(rRouteItem.Id, checkedLine);
                        var item = GetItemInfoByExtLine(true, checkedLine);
                        CheckBoxList.Items.Add(item);    
				    }
				    else if (rRouteItem.Type == lanvaria.Service.ScriptLogicSpace.ERouteItemType.Argument)
				    {
				        //заполняем аргумент
				        if (rRouteItem.DataElement != null)
				        {
				            // The stored argument passes through CArgument.GetAnotherExample
				            // before it becomes m_ArgValue. Because the editor receives a
				            // CArgument, the parse handler leaves it as is.
				            m_ArgValue =
				                lanvaria.Service.ScriptLogicSpace.CArgument.GetAnotherExample(rRouteItem.DataElement as lanvaria.Service.ScriptLogicSpace.CArgument);
				            ArgEdit.EditValue = m_ArgValue;
				        }
				    }

                }
                
			}
			//Потом проходим по направлениям, которые ещё не были добавлены
            for (Int32 i = 0; i < rAllCachedRoutes.Count; i++)
            {
                // Remaining routes are added unticked; m_RoutesHash skips those already placed.
                // For example, routes A, B, C with B selected give the order B (ticked), A, C,
                // then the lines.
                CGuidStringString rRoute = rAllCachedRoutes[i] as CGuidStringString;
                if (!m_RoutesHash.Contains(rRoute.Id))
                {
                    m_RoutesHash.Add(rRoute.Id, rRoute);
                    var item = GetItemInfoByRoute(false, rRoute);
                    CheckBoxList.Items.Add(item);
                }
            }
            //Еще проходим по внешним линиям, которые ещё не были добавлены
            for (Int32 i = 0; i < rAllCachedExtLines.Count; i++)
            {
                var rLine = rAllCachedExtLines[i] as CGuidStringString;
                if (!m_RoutesHash.Contains(rLine.Id))
                {
                    m_RoutesHash.Add(rLine.Id, rLine);
                    var item = GetItemInfoByExtLine(false, rLine);
                    CheckBoxList.Items.Add(item);
                }
            }

            // Redraws once after all entries are added, not once per item.
            CheckBoxList.Redraw();
        }
        /// <summary>
        /// The list entry takes its main text from Name and its second line from Description.
        /// UpdateSelection passes true for selected entries.
        /// </summary>
        private ItemInfo GetItemInfoByRoute(bool check, CGuidStringString cr)
        {
            return new ItemInfo
            {
                Checked = check,
                ID = cr.Id,
                Selected = false,
                Gray = false,
                Text = cr.Name,
                SubText = cr.Description,
            };
        }
        /// <summary>
        /// Same layout as the route version; lines and routes differ only in which loop adds them.
        /// </summary>
        private ItemInfo GetItemInfoByExtLine(bool check, CGuidStringString el)
        {
            return new ItemInfo
            {
                Checked = check,
                ID = el.Id,
                Selected = false,
                Gray = false,
                Text = el.Name,
                SubText = el.Description,
            };
        }
	    /// <summary>
	    /// The second line is built from the on/off word, the line-count text and, when not empty,
	    /// the call command, joined with ", ".
	    /// </summary>
	    private ItemInfo GetItemInfoByRoute(bool check, CCallRoute cr)
	    {
            var item = new ItemInfo();
            item.Checked = check;
            item.ID = cr.Id;
            item.Selected = false;
            item.Gray = false;
            item.Text = cr.Name;
            item.SubText = "";
            string enabledS = Lang.Get(m_LangPref + "enabledshortcut", "Вкл.");
            string disabledS = Lang.Get(m_LangPref + "disabledshortcut", "Выкл.");
            item.SubText += (cr.Enabled ? enabledS : disabledS);
            item.SubText += ", " + TextRuler.GetLangNumber(cr.Lines.Count, false, ENumberText.Lines);
	        if (cr.CallCommand != string.Empty)
                item.SubText += ", " + cr.CallCommand;
	        return item;
	    }
	    /// <summary>
	    /// The title is SystemNumStr, followed by ": «code»" when LineCode is not empty. For
	    /// example, number "5" with code "A" gives "5: «A»".
	    /// </summary>
	    private ItemInfo GetItemInfoByExtLine(bool check, CExtLine el)
	    {
            var citem = new ItemInfo();
            citem.Checked = check;
            citem.ID = el.ID;
            citem.Selected = false;
            citem.Gray = false;
            //Text info
            string rTitle = el.SystemNumStr;
            if (el.LineCode != "")
            {
                rTitle += ": «" + el.LineCode + "»";
            }
            citem.Text = rTitle;
            //////////////////////////////////////////
            //SUB Text info
            //////////////////////////////////////////
            string sAccessoryInfo = TextRuler.GetLineTypeNameLower(el.LineType);
            if (el.Caption != "")
            {
                sAccessoryInfo += ", " + el.Caption;
            }
            // The parent stream name takes priority; the server name is used only when the stream
            // name is empty.
            if (el.ParentStream.Name.Length > 0)
            {
                sAccessoryInfo += ", " + el.ParentStream.Name;
            }
            else if (el.ServerName != "")
            {
                sAccessoryInfo += ", " + el.ServerName;
            }
            if (el.ExtNumber != "")
            {
                sAccessoryInfo += el.ExtNumber;
            }
            string enabledS = Lang.Get(m_LangPref + "enabledShortcut", "Вкл.");
            string disabledS = Lang.Get(m_LangPref + "disabledShortcut", "Выкл.");
            sAccessoryInfo += ", " + (el.Enabled ? enabledS : disabledS);
            citem.SubText = sAccessoryInfo;
            return citem;
	    }
		#endregion
		//----------------------------------------
		#region Работа с аргументом
		/// <summary>
		/// Флаг пропуска установки значения
		/// </summary>
		private Boolean m_SkipSet = false;
		/// <summary>
		/// Выбор аргумента
		/// </summary>
		private void ArgEdit_Properties_ButtonPressed(object sender, Controls.ButtonPressedEventArgs e)
		{
			// The shared ArgumentForm is set up again on each press: caption, allowed argument and
			// variable types, script handle and current value. PrepareShowing comes after these
			// settings, then the dialog opens modally.
			m_ArgForm.Caption = Lang.Get(m_LangPref + "valuechoice","Выбор значения");
			//Устанавливаем параметры доступа
			m_ArgForm.allowarg = lanvaria.Service.ScriptLogicSpace.EArgumentType.AllArgTypeSys;
			m_ArgForm.allowvar = lanvaria.Service.ScriptLogicSpace.EVarType.Var;
			//переключение формы аргумента
			m_ArgForm.ScriptH = m_ScriptH;
			//Устанавливаем текущие значения
			m_ArgForm.SelectedArgument = m_ArgValue;
			m_ArgForm.PrepareShowing();
			//Показывем форму
			m_ArgForm.ShowDialog(this);
			
			// When the dialog is cancelled, m_ArgValue and the editor stay as they were.
			if(m_ArgForm.IsSelected)
			{
				try
				{
					m_ArgValue = m_ArgForm.SelectedArgument;
					// The editor receives a CArgument, so ArgEdit_ParseEditValue passes it through
					// unchanged.
					if(sender is galriTra.Controls.lanvariaButtonEdit2)
					{
						(sender as galriTra.Controls.lanvariaButtonEdit2).EditValue = m_ArgValue;
					}
				}
				catch(Exception exp)
				{
					// Any exception while taking the selection is logged and does not leave the
					// handler.
					ClientStatic.Log("RoutesForm sel arg", exp);
				}
			}
		}
		
		/// <summary>
		/// Установка значения поля редактирования аргумента со значения CArgument
		/// </summary>
		private void ArgEdit_ParseEditValue(object sender, Controls.ConvertEditValueEventArgs e)
		{
			// Turns typed text into a constant argument. It is skipped while UpdateSelection
			// resets the editor.
			if(m_SkipSet)
			{
				return;
			}
			//Если пришло аргумент
			if(e.Value is lanvaria.Service.ScriptLogicSpace.CArgument)
			{
				// A CArgument value, from the dialog or from UpdateSelection, is kept as is.
				return;
			}
			
			// The existing argument object is reused, so a variable argument picked earlier
			// becomes a Const holding the typed text.
			if(m_ArgValue == null)
			{
				m_ArgValue = new lanvaria.Service.ScriptLogicSpace.CArgument();
			}
			//Указываем что это строка
			m_ArgValue.ArgType = lanvaria.Service.ScriptLogicSpace.EArgumentType.Const;
			m_ArgValue.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.Var;
			// Null input becomes an empty string; any other value is stored through ToString.
			m_ArgValue.Value = ((e.Value != null) ? e.Value.ToString() : "");
			// Hands the argument back as the edit value and marks the conversion as handled.
			e.Value = m_ArgValue;
			e.Handled = true;
		}
		#endregion //Работа с аргументом
	}
}
