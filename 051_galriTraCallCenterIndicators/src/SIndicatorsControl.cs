/*
 * Runs the call-center indicator module as a tab strip above a panel that swaps child pages in and
 * out. In view mode the tabs are values, graphs and settings. Choosing an indicator to modify
 * turns the same strip into an edit mode with properties and data tabs, and cancel or a successful
 * save returns to settings. The selected-indicator list is the shared state: the constructor
 * restores it from a user setting, the graph pages receive it, leaving the settings page refreshes
 * it, and ClientHide writes it back with per-indicator details. Show, hide, key and mouse-wheel
 * calls from the main form go to whichever page is active.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;

namespace galriTra.CallCenter.Indicators
{
	/// <summary>
	/// Owns one lazily created instance of each page, parents them all into pnlContainer, and keeps
	/// only m_ActiveControl visible.
	/// </summary>
	public class SIndicatorsControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		public static galriTra.Controls.EColorGroup ColorGroup = galriTra.Controls.EColorGroup.Red;
		// Список "набранных" индикаторов
		public static System.Collections.ArrayList SelectedIndicatorSettings = new System.Collections.ArrayList();

		private System.Windows.Forms.Panel pnlContainer;
		private galriTra.Controls.lanvariaTabPanel tabPanel;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Index into ClientColors.c_MainColor that gives the tab strip its background in the
		/// constructor.
		/// </summary>
		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Red;
		/// <summary>
		/// Prefix joined to each Lang key, as in "tab.header" becoming the full key looked up in
		/// SetLanguage.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.indicators.";
		private lanvaria.Objects.CCubeIndicator m_CubeIndicator = null;
		/// <summary>
		/// True while the strip shows the three view tabs, false while it shows the two edit tabs;
		/// tabPanel_TabChange reads it to map a tab index to a page.
		/// </summary>
		private bool m_ViewMode = true;
		private SIndicatorsTimeGraph IndicatorsTimeGraph = null;
		private SIndicatorsIconGraph IndicatorsIconGraph = null;
		private SIndicatorsSettings IndicatorsSettings = null;
		private IndicatorsSettingsEdit IndicatorsSettingsEdit = null;
		private IndicatorSettingsMain IndicatorSettingsMain = null;
		/// <summary>
		/// The page currently shown, or null when the chosen tab has no page; every forwarded call
		/// and the tab-leaving checks go through it.
		/// </summary>
		private System.Windows.Forms.UserControl m_ActiveControl = null;
		// Список выбранных индикаторов
		private System.Collections.ArrayList m_SelectedIndicators = new System.Collections.ArrayList();
		/// <summary>
		/// True only while a cancel handler is switching tabs, so tabPanel_ValidateTabChanging
		/// skips committing the properties page.
		/// </summary>
		private bool m_Cancelling = false;


		public SIndicatorsControl()
		{
			// Важная строка, запускающая прорисовку элементов.
			InitializeComponent();
			// Установка языка для интерфейса.
			SetLanguage();

			// With no saved setting the module opens on the settings tab, so a first-time user
			// starts by choosing indicators.
			int tabNum = 2;                                         // значит откроется <настройка>
			MemoryStream msEle = ClientStatic.UserSetting_Get("IndicatorModule_ActiveElements");
			if (msEle != null)
			{
				IndicatorSettings currSettings = IndicatorSettings.ReadFromXmlMemoryStream(msEle);
				// Сохраним список выбранных индикаторов SelectedIndicators
				m_SelectedIndicators.Clear();
				SelectedIndicatorSettings.Clear();
				ArrayList all = ClientStatic.CP.CallCenter_Indicator_GetAll();
				// Localizes every indicator once before matching, so the selected entries carry
				// localized data.
				for (int i = 0; i < all.Count; i++)
				{
					lanvaria.Objects.CCubeIndicator ind = all[i] as lanvaria.Objects.CCubeIndicator;
					ind.Localize();
				}

				// Walks the saved settings in their stored order, which keeps that order in the
				// selection. A saved Id with no matching indicator is dropped, and the break stops
				// after the first match.
				foreach (IndicatorSetting s in currSettings.Collection)
				{
					foreach (lanvaria.Objects.CCubeIndicator indicator in all)
					{
						if (indicator.Id == s.Id)
						{
							m_SelectedIndicators.Add(indicator);
							SelectedIndicatorSettings.Add(s);
							break;
						}
					}
				}

				// Only Graphics opens the graphs tab. Any other stored mode opens values, because
				// ClientHide stores Values for every tab except 1.
				if (currSettings.ViewMode == EIndicatorPage.Graphics)
				{
					tabNum = 1;                                     // значит откроется <графики>
				}
				else
				{
					tabNum = 0;                                     // значит откроется <показатели>
				}
			}

			tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			// Called last so the selection is in place when opening the tab builds its page and
			// hands it m_SelectedIndicators.
			HeaderChange(true, tabNum);                             // откроет вкладку tabNum
		}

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

		#region Designer
		private void InitializeComponent()
		{
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.tabPanel = new galriTra.Controls.lanvariaTabPanel();
			this.SuspendLayout();
			// 
			// pnlContainer
			// 
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 84);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(640, 396);
			this.pnlContainer.TabIndex = 5;
			// 
			// tabPanel
			// 
			this.tabPanel.ActiveTabIndex = -1;
			this.tabPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
			this.tabPanel.Caption = "#Индикаторы";
			this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabPanel.Location = new System.Drawing.Point(0, 0);
			this.tabPanel.Name = "tabPanel";
			this.tabPanel.Size = new System.Drawing.Size(640, 84);
			this.tabPanel.TabIndex = 4;
			this.tabPanel.ValidateTabChanging += new CancelEventHandler(this.tabPanel_ValidateTabChanging);
			this.tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
			// 
			// SIndicatorsControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlContainer);
			this.Controls.Add(this.tabPanel);
			this.Name = "SIndicatorsControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Установка языка для интерфейса.
		/// </summary>
		private void SetLanguage()
		{
			tabPanel.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.header", "Индикаторы");
		}

		#region IClientControl Members
		public void ClientShow()
		{
			IClientControl sc = m_ActiveControl as IClientControl;
			if (sc != null)
			{
				sc.ClientShow();
			}
			sc = null;
		}

		public void ClientHide()
		{
			// Запишем в БД текущее состояние таба.
			IndicatorSettings currSettings = new IndicatorSettings();
			// Only tab 1 counts as graphs, so a module hidden on the settings tab reopens on the
			// values tab.
			if (tabPanel.ActiveTabIndex == 1)
			{
				currSettings.ViewMode = EIndicatorPage.Graphics;
			}
			else
			{
				currSettings.ViewMode = EIndicatorPage.Values;
			}

			// Reads the selection fresh from the settings page, since changes made there reach
			// m_SelectedIndicators only when that page is left.
			if (m_ActiveControl is SIndicatorsSettings)
			{
				m_SelectedIndicators = IndicatorsSettings.GetSelectedIndicators();
			}
			// Список индийкаторов выбранных
			foreach (lanvaria.Objects.CCubeIndicator indicator in m_SelectedIndicators)
			{
				// Defaults kept when the indicator has no graph info or no matching page control:
				// interval 10 and a collapsed folder.
				int interval = 10;
				bool opened = false;
				VirtualGraphsCollectionItemInfo vgci = IndicatorGraphs.VGC.GetByRule(indicator.Id);
				if (vgci != null)
				{
					// Takes interval and folder state from the icon control or the time control,
					// whichever matches the mode being saved.
					if (currSettings.ViewMode == EIndicatorPage.Values)
					{
						IndicatorsIconGraphControl ctrl = IndicatorsIconGraphControl.GetByVGI(vgci);
						if (ctrl != null)
						{
							interval = ctrl.Interval;
							opened = !ctrl.ParentFolder.Collapsed;
						}
					}
					else
					{
						IndicatorsTimeGraphControl ctrl = IndicatorsTimeGraphControl.GetByVGI(vgci);
						if (ctrl != null)
						{
							interval = ctrl.Interval;
							opened = !ctrl.ParentFolder.Collapsed;
						}
					}
				}
				IndicatorSetting s = new IndicatorSetting();
				s.Active = true;
				s.Id = indicator.Id;            // id CCubeIndicator
				s.Opened = opened;
				s.Interval = interval;
				s.SelectedObjects.Clear();
				if (vgci != null)
				{
					// 1,2,3 - сотрудники, 4,5 - отделы
					int type = 0;
					switch (indicator.Filter)
					{
						case lanvaria.Objects.EIndicatorFilter.Employees:
						case lanvaria.Objects.EIndicatorFilter.EmployeeGroups:
						case lanvaria.Objects.EIndicatorFilter.EmployeeGroupsWithoutSubgroups:
							type = 1;
							break;
						case lanvaria.Objects.EIndicatorFilter.Departments:
						case lanvaria.Objects.EIndicatorFilter.DepartmentsWithoutSubgroups:
							type = 2;
							break;
					}

					// Filters other than employee or department kinds leave type at 0, so those
					// indicators are saved with an empty object list.
					if (type > 0)
					{
						// тут проставляет тумблера
						foreach (GraphsItemInfo gi in vgci.Graphs)
						{
							if (gi.Value == true)       // тумблер выбран
							{
								// Employee kinds store the item's GuidParam and department kinds
								// its IntParam; only graph items whose toggle is on are saved.
								if (type == 1)
								{
									s.SelectedObjects.Add((gi.Item as lanvaria.Objects.CDateTimeGuidStringIntFloat).GuidParam);
								}
								else
								{
									s.SelectedObjects.Add((gi.Item as lanvaria.Objects.CDateTimeGuidStringIntFloat).IntParam);
								}
							}
						}
					}
				}
				currSettings.Collection.Add(s);
			}

			// Сериализуем в строку
			MemoryStream msEleWrite = IndicatorSettings.WriteToXmlMemoryStream(currSettings);
			// Saved under the same key the constructor reads, so the next instance restores this
			// state.
			ClientStatic.UserSetting_Save("IndicatorModule_ActiveElements", msEleWrite);

			// The active page is hidden only after the state has been read from the page controls
			// and saved.
			IClientControl sc = m_ActiveControl as IClientControl;
			if (sc != null)
			{
				sc.ClientHide();
			}
			sc = null;
		}

		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			IClientKeyDown sc = m_ActiveControl as IClientKeyDown;
			if (sc != null)
			{
				sc.KeyDownFromMainForm(e);
			}
			sc = null;
		}
		#endregion

		#region События элементов управления
		private void HeaderChange(bool viewMode, int tab)
		{
			string xCaption = "";

			// m_ViewMode is set before ActiveTabIndex, so tabPanel_TabChange maps the index to the
			// right mode's page if that assignment raises the event.
			tabPanel.ClearTabs();
			m_ViewMode = viewMode;
			// Если мы на вкладке индикаторы
			if (viewMode == true)
			{
				xCaption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.indicators", "Показатели");
				tabPanel.AddTab(xCaption);
				xCaption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.graphics", "Графики");
				tabPanel.AddTab(xCaption);
				xCaption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.settings", "Настройка");
				tabPanel.AddTab(xCaption);
			}
			// Если для редактирования индикатора
			else
			{
				xCaption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.properties", "Свойства");
				tabPanel.AddTab(xCaption);
				xCaption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.data", "Данные");
				tabPanel.AddTab(xCaption);
			}

			tabPanel.ActiveTabIndex = tab;
		}

		/// <summary>
		/// Переход на первую вкладку.
		/// </summary>
		/// <param name="viewMode">Просмотр или для редактирования</param>
		private void HeaderChange(bool viewMode)
		{
			HeaderChange(viewMode, 0);
		}

		private void tabPanel_TabChange(object sender, System.EventArgs e)
		{
			// Keeps the outgoing page so it can be hidden once the new one is chosen; if no case
			// matches, m_ActiveControl stays null.
			UserControl prev = m_ActiveControl;
			m_ActiveControl = null;

			if (m_ViewMode == true)
			{
				switch (tabPanel.ActiveTabIndex)
				{
					// Если показатели
					case 0:
						if (IndicatorsIconGraph == null)
						{
							IndicatorsIconGraph = new SIndicatorsIconGraph();
							IndicatorsIconGraph.Dock = DockStyle.Fill;
							IndicatorsIconGraph.Parent = pnlContainer;
						}
						// The graph pages get the current list on every visit, so a selection
						// changed on the settings page appears on the next switch.
						IndicatorsIconGraph.Indicators = m_SelectedIndicators;
						m_ActiveControl = IndicatorsIconGraph;
						break;
					// Если графики
					case 1:
						if (IndicatorsTimeGraph == null)
						{
							IndicatorsTimeGraph = new SIndicatorsTimeGraph();
							IndicatorsTimeGraph.Dock = DockStyle.Fill;
							IndicatorsTimeGraph.Parent = pnlContainer;
						}
						IndicatorsTimeGraph.Indicators = m_SelectedIndicators;
						m_ActiveControl = IndicatorsTimeGraph;
						break;
					// Если настройки
					case 2:
						if (IndicatorsSettings == null)
						{
							IndicatorsSettings = new SIndicatorsSettings();
							IndicatorsSettings.ModifyIndicator += new EventHandler(IndicatorsSettings_ModifyIndicator);
							IndicatorsSettings.Dock = DockStyle.Fill;
							IndicatorsSettings.Parent = pnlContainer;
							// The settings page gets the selection only when created. Afterwards
							// it keeps its own state, and the selection flows back through
							// GetSelectedIndicators.
							IndicatorsSettings.SetSelectedIndicators(m_SelectedIndicators);
						}
						m_ActiveControl = IndicatorsSettings;
						break;
				}
			}
			else
			{
				// Если свойства
				if (tabPanel.ActiveTabIndex == 0)
				{
					if (IndicatorSettingsMain == null)
					{
						IndicatorSettingsMain = new IndicatorSettingsMain();
						IndicatorSettingsMain.CancelClick += new EventHandler(IndicatorsSettingsEdit_CancelClick);
						IndicatorSettingsMain.NextClick += new EventHandler(IndicatorSettingsMain_NextClick);
						IndicatorSettingsMain.Dock = DockStyle.Fill;
						IndicatorSettingsMain.Parent = pnlContainer;
					}
					IndicatorSettingsMain.CubeIndicator = m_CubeIndicator;
					m_ActiveControl = IndicatorSettingsMain;
				}
				else if (tabPanel.ActiveTabIndex == 1 && m_CubeIndicator.Type == lanvaria.Objects.ECubeIndicatorType.SQL)
				{
					if (IndicatorsSettingsEdit == null)
					{
						IndicatorsSettingsEdit = new IndicatorsSettingsEdit();
						IndicatorsSettingsEdit.CancelClick += new EventHandler(IndicatorsSettingsEdit_CancelClick);
						IndicatorsSettingsEdit.SaveClick += new EventHandler(IndicatorsSettingsEdit_SaveClick);
						IndicatorsSettingsEdit.Dock = DockStyle.Fill;
						IndicatorsSettingsEdit.Parent = pnlContainer;
					}
					IndicatorsSettingsEdit.CubeIndicator = m_CubeIndicator;
					m_ActiveControl = IndicatorsSettingsEdit;
				}
			}

			// Nothing happens when the same page is chosen again. Otherwise the old page gets
			// ClientHide, the new page is shown and gets ClientShow, and only then is the old page
			// hidden.
			if (m_ActiveControl != prev)
			{
				IClientControl sc = prev as IClientControl;
				if (sc != null)
				{
					sc.ClientHide();
				}
				sc = null;

				if (m_ActiveControl != null)
				{
					m_ActiveControl.Show();

					sc = m_ActiveControl as IClientControl;
					if (sc != null)
					{
						sc.ClientShow();
					}
					sc = null;
				}

				if (prev != null)
				{
					prev.Hide();
				}
			}
		}

		/// <summary>
		/// Проверка перехода с вкладки на вкладку.
		/// </summary>
		private void tabPanel_ValidateTabChanging(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Leaving a page commits its edits before the switch, unless leaving by Cancel. The event is never cancelled.
			if (m_ActiveControl is IndicatorSettingsMain && !m_Cancelling)
			{
				this.IndicatorSettingsMain.ApplyUpdates();

				// - ok, can change!
			}
			else if (m_ActiveControl is SIndicatorsSettings)
			{
				// Captured before the switch so tabPanel_TabChange passes the new selection to the
				// graph page being opened.
				m_SelectedIndicators = IndicatorsSettings.GetSelectedIndicators();
				// - ok, can change!
			}
		}
		#endregion

		/// <summary>
		/// Обработчик изменения индикатора
		/// </summary>		
		private void IndicatorsSettings_ModifyIndicator(object sender, System.EventArgs e)
		{
			m_CubeIndicator = IndicatorsSettings.CubeIndicator;

			// Switches the strip to edit mode on the properties tab, with m_CubeIndicator set
			// before that page is built.
			HeaderChange(false);
		}

		private void IndicatorsSettingsEdit_CancelClick(object sender, System.EventArgs e)
		{
			// Both edit pages use this handler. The flag keeps the properties page's edits from
			// being applied as the strip returns to view mode, and finally clears it even if the
			// switch throws.
			m_Cancelling = true;
			try
			{
				// Returns to the settings tab, where the selection page kept its state.
				HeaderChange(true, 2);
			}
			finally
			{
				m_Cancelling = false;
			}
		}

		private void IndicatorsSettingsEdit_SaveClick(object sender, System.EventArgs e)
		{
			// Changes are applied to the editor's indicator before it is taken and saved.
			this.IndicatorsSettingsEdit.ApplyChanges();

			m_CubeIndicator = this.IndicatorsSettingsEdit.CubeIndicator;

			// A failed save is logged and shown; the edit mode stays open, and the edited object
			// stays in m_CubeIndicator.
			try
			{
				ClientStatic.CP.CallCenter_Indicator_Save(m_CubeIndicator);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
				ClientStatic.Notify.ShowError(ex.Message);
				return;
			}

			// Only a successful save leaves edit mode, going back to the settings tab.
			HeaderChange(true, 2);
		}

		private void IndicatorSettingsMain_NextClick(object sender, EventArgs e)
		{
			// Applies the properties explicitly before moving to the data tab;
			// tabPanel_ValidateTabChanging also applies them if the tab panel raises that check.
			this.IndicatorSettingsMain.ApplyUpdates();
			tabPanel.ActiveTabIndex = 1;
		}

		#region IoktellMouseWheel Members
		public void MouseWheelFromMainForm(System.Windows.Forms.MouseEventArgs e)
		{
			// Only pages that implement the wheel interface receive the event; otherwise it is
			// ignored.
			if (m_ActiveControl is IoktellMouseWheel)
			{
				(m_ActiveControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
			}
		}
		#endregion
	}
}
