/*
 * Hosts the call-center indicator pages under a tab header, with one page at a time filling the
 * container panel. It has two modes. View mode has value, graph and settings tabs. Edit mode has
 * properties, data and access tabs for a single indicator. A page is created the first time its
 * tab is chosen and then reused, and the show, hide, key and mouse-wheel calls go to whichever
 * page is active. The selected indicators and the view tab are restored from a user setting when
 * the control is constructed and written back in ClientHide. Edit mode starts from the settings
 * page's ModifyIndicator event and ends on cancel or a successful save, both of which return to
 * the settings tab.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace galriTra.CallCenter.Indicators
{
	public class ParentCallcenterIndicators : UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		private Panel pnlContainer;
		private galriTra.Controls.lanvariaTabPanel tabPanel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The indicator being edited in edit mode. It is taken from the settings page in
		/// IndicatorsSettings_ModifyIndicator and may be replaced by the edit page's copy on save.
		/// </summary>
		private lanvaria.Objects.CCubeIndicator m_CubeIndicator;
		private SIndicatorsTimeGraph m_IndicatorsTimeGraph;
		private SIndicatorsIconGraph m_IndicatorsIconGraph;

		private SIndicatorsSettings m_IndicatorsSettings;
		private IndicatorsSettingsEdit m_IndicatorsSettingsEdit;
		private IndicatorSettingsMain m_IndicatorSettingsMain;
		private AccessPage m_Access;

		public static galriTra.Controls.EColorGroup ColorGroup = galriTra.Controls.EColorGroup.Yellow;
		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Yellow;

		/// <summary>
		/// The page currently docked in pnlContainer. It is null when the chosen tab has no page,
		/// such as the data tab for a non-static indicator.
		/// </summary>
		private UserControl m_ActiveControl;
		private string m_LangPref = "cli.modules.cc.indicators.";

		/// <summary>
		/// True while the view tabs are shown and false for the edit tabs. It decides how
		/// tabPanel_TabChange maps a tab index to a page.
		/// </summary>
		private bool m_ViewMode = true;
		//Список выбранных индикаторов
		private ArrayList m_SelectedIndicators = new ArrayList();
		/// <summary>
		/// Set only while Properties_CancelClick rebuilds the tabs, so that
		/// tabPanel_ValidateTabChanging does not apply the properties page's pending updates on the
		/// way out of edit mode.
		/// </summary>
		private bool m_Cancelling = false;
		/// <summary>
		/// Static list, so it is shared by all instances. Each construction that finds a stored
		/// setting clears and refills it. ClientHide does not update it.
		/// </summary>
		public static ArrayList SelectedIndicatorSettings = new ArrayList();
		public ParentCallcenterIndicators()
		{
			InitializeComponent();

			SetLanguage();


			// With no stored setting the control opens on the settings tab (2).
			int tab = 2;
			MemoryStream activeElements = ClientStatic.UserSetting_Get("IndicatorModule_ActiveElements");
			if(activeElements != null)
			{
				IndicatorSettings settings = IndicatorSettings.ReadFromXmlMemoryStream(activeElements);
				m_SelectedIndicators.Clear();
				SelectedIndicatorSettings.Clear();

				// Each stored setting is matched to a server indicator by Id, keeping the stored
				// order. A stored Id the server no longer returns is dropped. For example, stored
				// ids 5 and 9 with only 9 on the server leave one selected indicator.
				ArrayList indicators = ClientStatic.CP.CallCenter_Indicator_GetAll();

				// Локализуем индикаторы
				for(int i = 0; i < indicators.Count; i++)
				{
					lanvaria.Objects.CCubeIndicator indicator = indicators[i] as lanvaria.Objects.CCubeIndicator;
					indicator.Localize();
				}

				foreach(IndicatorSetting setting in settings.Collection)
				{
					foreach(lanvaria.Objects.CCubeIndicator indicator in indicators)
					{
						if(indicator.Id == setting.Id)
						{
							m_SelectedIndicators.Add(indicator);
							SelectedIndicatorSettings.Add(setting);
							break;
						}
					}
				}

				// A restored view never opens on the settings tab: Graphics maps to tab 1 and any
				// other mode to tab 0.
				if(settings.ViewMode == EIndicatorPage.Graphics)
					tab = 1;
				else
					tab = 0;
			}

			tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			HeaderChange(true, tab);
            
		}
		/// <summary>
		/// Освободить все используемые ресурсы.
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
            this.tabPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.tabPanel.Caption = "#Индикаторы";
            this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabPanel.Location = new System.Drawing.Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new System.Drawing.Size(640, 84);
            this.tabPanel.TabIndex = 4;
            this.tabPanel.ValidateTabChanging += new System.ComponentModel.CancelEventHandler(this.tabPanel_ValidateTabChanging);
            this.tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
            // 
            // ParentCallcenterIndicators
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.tabPanel);
            this.Name = "ParentCallcenterIndicators";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

		}
		#region Локализация
		private void SetLanguage()
		{
			//Контролка оформления заголовка модуля
			tabPanel.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.header","Индикаторы");
		}
		#endregion

		#region IClientControl Members

		public void ClientShow()
		{
			if(m_ActiveControl is IClientControl) 
				(m_ActiveControl as IClientControl).ClientShow();

		}

		public void ClientHide()
		{
			// Tab index 1 is saved as Graphics, and every other index, including the settings tab,
			// is saved as Values.
			IndicatorSettings settings = new IndicatorSettings();
			if(tabPanel.ActiveTabIndex == 1)
				settings.ViewMode = EIndicatorPage.Graphics;
			else
				settings.ViewMode = EIndicatorPage.Values;

			// When the settings page is active its selection is read here. Otherwise it is only
			// captured in tabPanel_ValidateTabChanging on a tab change.
			if(m_ActiveControl is SIndicatorsSettings)
				m_SelectedIndicators = m_IndicatorsSettings.GetSelectedIndicators();
			foreach(lanvaria.Objects.CCubeIndicator cc in m_SelectedIndicators)
			{
				// These defaults (10, collapsed) are stored when the indicator has no graph info
				// or no matching graph control.
				int interval = 10;
				bool open = false;
				VirtualGraphsCollectionItemInfo itemInfo = IndicatorGraphs.VGC.GetByRule(cc.Id);
				if(itemInfo != null)
				{
					// The interval and open state come from the icon control for Values and from
					// the time control for Graphics.
					if(settings.ViewMode == EIndicatorPage.Values)
					{
						IndicatorsIconGraphControl indicator = IndicatorsIconGraphControl.GetByVGI(itemInfo);
						if(indicator != null)
						{
							interval = indicator.Interval;
							open = !indicator.ParentFolder.Collapsed;
						}
					}
					else
					{
						IndicatorsTimeGraphControl indicator = IndicatorsTimeGraphControl.GetByVGI(itemInfo);
						if(indicator != null)
						{
							interval = indicator.Interval;
							open = !indicator.ParentFolder.Collapsed;
						}
					}
				}

				IndicatorSetting ISetting = new IndicatorSetting();
				ISetting.Active = true;
				ISetting.Id = cc.Id;
				ISetting.Opened = open;
				ISetting.Interval = interval;
				ISetting.SelectedObjects.Clear();
				if(itemInfo != null)
				{
					// Timetable-based filters store the GuidParam of each checked graph item, and
					// operator and slave-number filters store its IntParam. Any other filter
					// leaves SelectedObjects empty.
					int filterType = 0;//tt - 1, np - 2
                    switch (cc.Filter)
                    {
                        case lanvaria.Objects.EIndicatorFilter.TimeTable:
                        case lanvaria.Objects.EIndicatorFilter.TimeTableOutboundNumber:
                        case lanvaria.Objects.EIndicatorFilter.TimeTableCampaign:
                            filterType = 1;
                            break;
                        case lanvaria.Objects.EIndicatorFilter.Operators:
                        case lanvaria.Objects.EIndicatorFilter.SlaveNumbers:
                            filterType = 2;
                            break;
                    }
					if(filterType > 0)
					{
						foreach(GraphsItemInfo GSInfo in itemInfo.Graphs)
						{
							if(GSInfo.Value)
							{
								if(filterType == 1)
									ISetting.SelectedObjects.Add((GSInfo.Item as lanvaria.Objects.CDateTimeGuidStringIntFloat).GuidParam);
								else
									ISetting.SelectedObjects.Add((GSInfo.Item as lanvaria.Objects.CDateTimeGuidStringIntFloat).IntParam);
							}
						}
					}

				}

				settings.Collection.Add(ISetting);
			}

			MemoryStream ms = IndicatorSettings.WriteToXmlMemoryStream(settings);
			// Saved under the same key the constructor reads, so the next construction restores
			// this selection and view.
			ClientStatic.UserSetting_Save("IndicatorModule_ActiveElements", ms);

			if(m_ActiveControl is IClientControl) 
				(m_ActiveControl as IClientControl).ClientHide();
		}

		#endregion
		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if(m_ActiveControl is IClientKeyDown) 
				(m_ActiveControl as IClientKeyDown).KeyDownFromMainForm(e);
		}

		#endregion

		/// <summary>
		/// Clears the tabs and adds three new ones. Index 0–2 means values/graphs/settings when
		/// viewMode is true and properties/data/access otherwise. tab selects which one is active.
		/// </summary>
		private void HeaderChange(bool viewMode, int tab)
		{
			string name = "";
			tabPanel.ClearTabs();

			m_ViewMode = viewMode;

			if(viewMode)
			{
				name = lanvaria.Objects.Lang.Get(m_LangPref + "tab.indicators","Показатели");
				tabPanel.AddTab(name);
				name = lanvaria.Objects.Lang.Get(m_LangPref + "tab.graphics","Графики");
				tabPanel.AddTab(name);
				name = lanvaria.Objects.Lang.Get(m_LangPref + "tab.settings","Настройка");
				tabPanel.AddTab(name);
			}
			else
			{
				name = lanvaria.Objects.Lang.Get(m_LangPref + "tab.properties","Свойства");
				tabPanel.AddTab(name);
				name = lanvaria.Objects.Lang.Get(m_LangPref + "tab.data","Данные");
				tabPanel.AddTab(name);
				name = lanvaria.Objects.Lang.Get(m_LangPref + "tab.access", "Доступ");
				tabPanel.AddTab(name);
			}
			tabPanel.ActiveTabIndex = tab;
		}

		/// <summary>
		/// Shorthand that opens the first tab of the chosen mode.
		/// </summary>
		private void HeaderChange(bool viewMode)
		{
			HeaderChange(viewMode, 0);
		}

		private void tabPanel_TabChange(object sender, EventArgs e)
		{
			UserControl oldControl = m_ActiveControl;

			// Cleared first so that a tab with no page, such as the data tab for a non-static
			// indicator, leaves no active page.
			m_ActiveControl = null;
			if(m_ViewMode)
			{
				switch(tabPanel.ActiveTabIndex)
				{
					case 0:
						if(m_IndicatorsIconGraph == null)
						{
							m_IndicatorsIconGraph = new SIndicatorsIconGraph();
							m_IndicatorsIconGraph.Dock = DockStyle.Fill;
							m_IndicatorsIconGraph.Parent = pnlContainer;
						}
						// The graph pages are given the shared selection on every switch, so a
						// selection changed on the settings page shows up when the user returns to
						// them.
						m_IndicatorsIconGraph.Indicators = m_SelectedIndicators;
						m_ActiveControl = m_IndicatorsIconGraph;
						break;
					case 1:
						if(m_IndicatorsTimeGraph == null)
						{
							m_IndicatorsTimeGraph = new SIndicatorsTimeGraph();
							m_IndicatorsTimeGraph.Dock = DockStyle.Fill;
							m_IndicatorsTimeGraph.Parent = pnlContainer;
						}
						m_IndicatorsTimeGraph.Indicators = m_SelectedIndicators;
						m_ActiveControl = m_IndicatorsTimeGraph;
						break;
					case 2:
						if(m_IndicatorsSettings == null)
						{
							m_IndicatorsSettings = new SIndicatorsSettings();
							m_IndicatorsSettings.ModifyIndicator += new EventHandler(IndicatorsSettings_ModifyIndicator); 
							m_IndicatorsSettings.Dock = DockStyle.Fill;
							m_IndicatorsSettings.Parent = pnlContainer;
							// The settings page receives the selection only when it is created.
							// After that it keeps its own selection, which is read back through
							// GetSelectedIndicators.
							m_IndicatorsSettings.SetSelectedIndicators(m_SelectedIndicators);
						}
						m_ActiveControl = m_IndicatorsSettings;
						break;
				}
			}
			else
			{
				switch(tabPanel.ActiveTabIndex)
				{
					case 0:
						if(m_IndicatorSettingsMain == null)
						{
							m_IndicatorSettingsMain = new IndicatorSettingsMain();
							m_IndicatorSettingsMain.CancelClick += new EventHandler(Properties_CancelClick);
							m_IndicatorSettingsMain.NextClick += new EventHandler(IndicatorSettingsMain_NextClick);
							m_IndicatorSettingsMain.Dock = DockStyle.Fill;
							m_IndicatorSettingsMain.Parent = pnlContainer;
						}
						m_IndicatorSettingsMain.CubeIndicator = m_CubeIndicator;
						m_ActiveControl = m_IndicatorSettingsMain;
						break;
					case 1:
						// The data tab shows a page only for Static indicators. Otherwise
						// m_ActiveControl stays null.
						if(m_CubeIndicator.Type == lanvaria.Objects.ECubeIndicatorType.Static)
						{
							if(m_IndicatorsSettingsEdit == null)
							{
								m_IndicatorsSettingsEdit = new IndicatorsSettingsEdit();
								m_IndicatorsSettingsEdit.CancelClick += new EventHandler(Properties_CancelClick);
								m_IndicatorsSettingsEdit.SaveClick += new EventHandler(Properties_SaveClick);
								m_IndicatorsSettingsEdit.Dock = DockStyle.Fill;
								m_IndicatorsSettingsEdit.Parent = pnlContainer;
							}
							m_IndicatorsSettingsEdit.CubeIndicator = m_CubeIndicator;
							m_ActiveControl = m_IndicatorsSettingsEdit;
						}
						break;
					case 2:
						CheckCreateAccessControl();
						m_Access.Indicator = m_CubeIndicator;
						// SetupObject is called again on every visit to the access tab, using the
						// current indicator's Id and IsJustCreated flag.
						m_Access.SetupObject(m_CubeIndicator.Id, (int)lanvaria.Objects.EObjectClassType.CCubeIndicator, m_CubeIndicator.IsJustCreated);
						m_ActiveControl = m_Access;
						break;
				}
			}
			
			// Nothing is done when the same page is chosen again. On a real switch the old page
			// gets ClientHide, the new one is shown and gets ClientShow, and only then is the old
			// control hidden.
			if(m_ActiveControl != oldControl)
			{
				IClientControl oldCtrl = oldControl as IClientControl;
				if(oldCtrl != null)
					oldCtrl.ClientHide();
				oldCtrl = null;

				if(m_ActiveControl != null)
				{
					m_ActiveControl.Show();
					IClientControl newCtrl = m_ActiveControl as IClientControl;
					if(newCtrl != null)
						newCtrl.ClientShow();
					newCtrl = null;
				}
				if(oldControl != null)
					oldControl.Hide();
			}
		}

		/// <summary>
		/// Creates the access page once, hidden until its tab is selected, and wires it to the same
		/// cancel and save handlers as the edit page.
		/// </summary>
		private void CheckCreateAccessControl()
		{
			if (m_Access == null)
			{
				m_Access = new AccessPage(m_ColorGroup);
				m_Access.Visible = false;
				m_Access.Dock = DockStyle.Fill;
				m_Access.Parent = this.pnlContainer;
				m_Access.CancelClick += new EventHandler(Properties_CancelClick);
				m_Access.SaveClick += new EventHandler(Properties_SaveClick);
				m_Access.SetUpdate();
			}
		}

		/// <summary>
		/// For an existing indicator, only an access page that was already created is refreshed. A
		/// just-created indicator always gets an access page, which is then prepared. A null
		/// indicator does nothing.
		/// </summary>
		private void SetupAccess()
		{
			if (m_CubeIndicator == null)
				return;
			if (!m_CubeIndicator.IsJustCreated)
			{
				if (m_Access != null)
				{
					m_Access.Indicator = m_CubeIndicator;
					m_Access.SetUpdate();
					m_Access.SetupObject(m_CubeIndicator.Id, (int)lanvaria.Objects.EObjectClassType.CCubeIndicator, m_CubeIndicator.IsJustCreated);
				}
			}
			else
			{
				CheckCreateAccessControl();
				m_Access.Indicator = m_CubeIndicator;
				m_Access.SetupObject(m_CubeIndicator.Id, (int)lanvaria.Objects.EObjectClassType.CCubeIndicator, m_CubeIndicator.IsJustCreated);
				m_Access.Prepare();
			}
		}

		//сохранить настройки доступа
		public void SaveAccess()
		{
			if (m_Access != null)
			{
				m_Access.SaveSettings();
			}
		}

		/// <summary>
		/// Runs before each tab change. It applies pending edits on the properties page unless a
		/// cancel is in progress, and it captures the settings page's current selection into the
		/// shared list.
		/// </summary>
		private void tabPanel_ValidateTabChanging(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(m_ActiveControl is IndicatorSettingsMain && !m_Cancelling)
			{
				m_IndicatorSettingsMain.ApplyUpdates();
			}
			else if(m_ActiveControl is SIndicatorsSettings)
			{
				m_SelectedIndicators = m_IndicatorsSettings.GetSelectedIndicators();
			}
		}

		/// <summary>
		/// Switches to edit mode on the properties tab for the indicator chosen on the settings
		/// page, after its access page has been set up.
		/// </summary>
		private void IndicatorsSettings_ModifyIndicator(object sender, EventArgs e)
		{
			m_CubeIndicator = m_IndicatorsSettings.CubeIndicator;
			SetupAccess();
			HeaderChange(false);
		}

		private void Properties_CancelClick(object sender, EventArgs e)
		{
			m_Cancelling = true;
			// The finally block clears m_Cancelling even if rebuilding the tabs throws, so later
			// tab changes still apply properties updates.
			try
			{
				HeaderChange(true, 2);
			}
			finally
			{
				m_Cancelling = false;
			}
		}

		private void Properties_SaveClick(object sender, EventArgs e)
		{
			// Edits from the data page are applied only when that page still holds the current
			// indicator, meaning the data tab was opened for it.
			if(m_IndicatorsSettingsEdit != null && m_IndicatorsSettingsEdit.CubeIndicator == m_CubeIndicator)
			{
				m_IndicatorsSettingsEdit.ApplyChanges();
				m_CubeIndicator = m_IndicatorsSettingsEdit.CubeIndicator;
			}

			// A failed save is logged and shown, and the edit tabs stay open; access settings are
			// not saved after a failed indicator save.
			try
			{
				ClientStatic.CP.CallCenter_Indicator_Save(m_CubeIndicator);
				if(m_Access != null)
				{
					m_Access.SaveSettings();
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
				ClientStatic.Notify.ShowError(ex.Message);
				return;
			}
			// Reached only after both saves succeed, and it returns to the view tabs with the
			// settings tab selected.
			HeaderChange(true, 2);
		}

		private void IndicatorSettingsMain_NextClick(object sender, EventArgs e)
		{
			// Applies the properties edits, then moves to the data tab, which shows a page only
			// for static indicators.
			m_IndicatorSettingsMain.ApplyUpdates();
			tabPanel.ActiveTabIndex = 1;
		}

		#region IoktellMouseWheel Members
		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			// Mouse-wheel input from the main form goes only to an active page that accepts it.
			if(m_ActiveControl is IoktellMouseWheel)
				((IoktellMouseWheel)m_ActiveControl).MouseWheelFromMainForm(e);
		}
		#endregion
	}
}
