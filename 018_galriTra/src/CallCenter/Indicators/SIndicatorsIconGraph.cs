/*
 * Keeps a settings list of per-indicator folders in step with the Indicators collection, and shows
 * a larger graph in a bottom panel for whichever icon graph the user clicks. RefreshSL matches
 * each indicator to the previous snapshot by Id, then reuses or creates its folder, its virtual
 * graph entry in IndicatorGraphs.VGC and its icon-graph control. Indicators that have disappeared
 * lose their folder and graph entry. ClientHide stores each control's visibility in its Checked
 * flag and hides it, and ClientShow refreshes, restores those controls and restarts graph updates.
 * Click, deselect and value-change events from the icon controls drive the bottom graph.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using System.Data;
using galriTra;
using galriTra.CallCenter.Indicators;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Indicators
{
	public class SIndicatorsIconGraph : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>
		/// One folder per indicator, each holding a single item that wraps an
		/// IndicatorsIconGraphControl.
		/// </summary>
		private galriTra.Controls.SettingsList SL;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Supplied from outside; RefreshSL returns at once while this is null.
		/// </summary>
		private System.Collections.ArrayList m_Indicators;
		
		private EColorGroup m_ColorGroup = EColorGroup.Blue;
		private string m_LangPref = "cli.modules.cc.indicators.";
		/// <summary>
		/// Hidden until an icon graph is clicked, then it shows that graph's series with the
		/// clicked control's scale and alarm settings.
		/// </summary>
		private IndicatorsTimeGraphItemControl SelectedIndicator;
		private System.Windows.Forms.Panel pnlGraph;
		/// <summary>
		/// Indicators seen on the previous RefreshSL, used to spot renamed, refiltered and removed
		/// indicators.
		/// </summary>
		private ArrayList m_OldIndicators = new ArrayList();
		/// <summary>
		/// Makes RefreshSL call IndicatorGraphs.RefreshGraphs(true) once, on the first refresh that
		/// has indicators.
		/// </summary>
		bool firstLoad = true;
		/// <summary>
		/// While true, indicators not in the snapshot take their interval, opened state and
		/// selected objects from ParentCallcenterIndicators.SelectedIndicatorSettings.
		/// </summary>
		bool loadSettings = true;

		public SIndicatorsIconGraph()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			this.SetLanguage();

			SL.UseColorGroup = true;
			SL.ColorGroup = m_ColorGroup;

			// These override the zero offsets the designer code sets.
			SL.StartOffsetX = 16;
			SL.StartOffsetY = 16;

			SL.AlwaysOpened = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
            this.SL = new galriTra.Controls.SettingsList();
            this.pnlGraph = new System.Windows.Forms.Panel();
            this.SelectedIndicator = new IndicatorsTimeGraphItemControl();
            this.pnlGraph.SuspendLayout();
            this.SuspendLayout();
            // 
            // SL
            // 
            this.SL.AlwaysOpened = false;
            this.SL.AutoScroll = true;
            this.SL.BackColor = System.Drawing.Color.White;
            this.SL.ColorBack = System.Drawing.Color.Empty;
            this.SL.ColorElementBorder = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.SL.ColorElementDisabledBack = System.Drawing.Color.Gainsboro;
            this.SL.ColorElementText = System.Drawing.Color.Gray;
            this.SL.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.SL.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.SL.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.SL.ColorTextFolder = System.Drawing.Color.Empty;
            this.SL.ColorTextItem = System.Drawing.Color.Empty;
            this.SL.ColorTriangle = System.Drawing.Color.Empty;
            this.SL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SL.Location = new System.Drawing.Point(0, 0);
            this.SL.Name = "SL";
            this.SL.Size = new System.Drawing.Size(640, 480);
            this.SL.StartOffsetX = 0;
            this.SL.StartOffsetY = 0;
            this.SL.TabIndex = 4;
            // 
            // pnlGraph
            // 
            this.pnlGraph.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(238)))));
            this.pnlGraph.Controls.Add(this.SelectedIndicator);
            this.pnlGraph.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlGraph.Location = new System.Drawing.Point(0, 392);
            this.pnlGraph.Name = "pnlGraph";
            this.pnlGraph.Size = new System.Drawing.Size(640, 88);
            this.pnlGraph.TabIndex = 6;
            // 
            // SelectedIndicator
            // 
            this.SelectedIndicator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SelectedIndicator.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(238)))));
            this.SelectedIndicator.BoxSubText = null;
            this.SelectedIndicator.HighAlarmValue = 80F;
            this.SelectedIndicator.Interval = 10;
            this.SelectedIndicator.ItemMargin = 0F;
            this.SelectedIndicator.ItemWidth = 10F;
            this.SelectedIndicator.Location = new System.Drawing.Point(0, 8);
            this.SelectedIndicator.LowAlarmValue = 20F;
            this.SelectedIndicator.MaxValue = 100F;
            this.SelectedIndicator.MinValue = 0F;
            this.SelectedIndicator.Name = "SelectedIndicator";
            this.SelectedIndicator.ReactionCount = 1;
            this.SelectedIndicator.Size = new System.Drawing.Size(632, 80);
            this.SelectedIndicator.SubText = "";
            this.SelectedIndicator.TabIndex = 0;
            this.SelectedIndicator.Value = 0F;
            this.SelectedIndicator.Visible = false;
            // 
            // SIndicatorsIconGraph
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlGraph);
            this.Controls.Add(this.SL);
            this.Name = "SIndicatorsIconGraph";
            this.Size = new System.Drawing.Size(640, 480);
            this.pnlGraph.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion		

		private void SetLanguage()
		{
		}

		public ArrayList Indicators
		{
			get
			{
				return this.m_Indicators;
			}
			set
			{
				this.m_Indicators = value;
			}
		}

		public void ClientShow()
		{
			// Folders and controls must exist before positions are updated and visibility is
			// restored.
			this.RefreshSL();
			this.SL.UpdatePositions();
			foreach (SettingsFolder sFolder in SL.Folders)
			{
				foreach (SettingsItem sItem in sFolder.Items)
				{
					// Checked holds the visibility saved by ClientHide, so only controls that were
					// visible at hide time reappear.
					if (sItem.Ctrl.Checked)
					{
						(sItem.Ctrl as Control).Visible = true;
					}
				}
			}
			//refresh graphs flag
			IndicatorGraphs.Start();
		}

		public void ClientHide()
		{
			foreach (SettingsFolder sFolder in SL.Folders)
			{
				foreach (SettingsItem sItem in sFolder.Items)
				{
					// The visibility is saved before hiding; without it ClientShow could not tell
					// which controls to restore.
					sItem.Ctrl.Checked = (sItem.Ctrl as Control).Visible;
					(sItem.Ctrl as Control).Visible = false;
				}
			}
			//refresh graphs flag
			IndicatorGraphs.Stop();
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
		}

		/// <summary>
		/// Rebuilds folders and graphs from Indicators against m_OldIndicators, then replaces the
		/// snapshot.
		/// </summary>
		private void RefreshSL()
		{
			SettingsFolder folder = null;
			if (this.Indicators == null)
			{
				return;
			}

			//obnovliaem foldeea so starimi indikatorami
			for (int i = 0; i < this.Indicators.Count; i++)
			{
				lanvaria.Objects.CCubeIndicator ind = this.Indicators[i] as lanvaria.Objects.CCubeIndicator;

				int fI = -1;

				for (int ii = 0; ii < m_OldIndicators.Count; ii++)
				{
					if ((m_OldIndicators[ii] as lanvaria.Objects.CCubeIndicator).Id == ind.Id)
					{
						fI = ii;
						break;
					}
				}

				CCubeIndicator oldIndicator = null;
				int oldIndicatorInterval = 10;
				bool oldIndicatorOpened = false;
				ArrayList SelectedObjects = new ArrayList();
				bool iU = true;
				if (fI >= 0)
				{
					oldIndicator = m_OldIndicators[fI] as lanvaria.Objects.CCubeIndicator;
					// Removing the match leaves only deleted indicators in m_OldIndicators for the
					// cleanup loop after this one.
					m_OldIndicators.RemoveAt(fI);

					foreach (SettingsFolder sFolder in SL.Folders)
					{
						// Folders are matched by the previous caption, so indicator names must be unique;
						// a renamed indicator's folder takes the new name. If no folder has the name, iU
						// stays true and a new folder is inserted.
						if (sFolder.Caption == oldIndicator.Name)
						{
							folder = sFolder;
							folder.Caption = ind.Name;
							iU = false;
							break;
						}
					}
				}
				else if (loadSettings)
				{
					// With no saved setting for this Id, the defaults stay: interval 10, not
					// opened, no selected objects.
					foreach (IndicatorSetting iSetting in ParentCallcenterIndicators.SelectedIndicatorSettings)
					{
						if (iSetting.Id == ind.Id)
						{
							oldIndicatorInterval = iSetting.Interval;
							oldIndicatorOpened = iSetting.Opened;
							if (iSetting.SelectedObjects == null)
								break;
							SelectedObjects = iSetting.SelectedObjects;
							break;
						}
					}
				}

				if (iU)
				{
					// Inserting at index i keeps folder order in step with Indicators. The second
					// argument is the negated saved Opened flag.
					SL.Folders.Insert(i, new SettingsFolder(ind.Name, !oldIndicatorOpened, 25));
					folder = SL.Folders[i];
					folder.ParentControl = SL;
				}
				
				bool addVirtualGraph = false;
				bool addControl = false;

				// The graph entry is keyed by indicator Id, so an existing one and its collected
				// data survive a refresh.
				VirtualGraphsCollectionItemInfo itemGraph = IndicatorGraphs.VGC.GetByRule(ind.Id);
				if (itemGraph == null)
				{
					itemGraph = new VirtualGraphsCollectionItemInfo(ind.Id);
					itemGraph.Interval = oldIndicatorInterval;
					addVirtualGraph = true;
				}
				IndicatorsIconGraphControl control = IndicatorsIconGraphControl.GetByVGI(itemGraph);
				if (control == null)
				{
					control = new IndicatorsIconGraphControl();
					control.IconGraphClick += new IconGraphClickDelegate(this.IndCtrl_IconGraphClick);
					control.GraphValueChanged += new GraphValueChangedDelegate(IndCtrl_GraphValueChanged);
					control.IconGraphDeselect += new IconGraphDeselectDelegate(IndCtrl_IconGraphDeselect);
					control.Visible = false;
					control.MaxValue = 100;
					control.MinValue = 0;
					control.HighAlarmValue = (float)ind.HighValue;
					control.LowAlarmValue = (float)ind.LowValue;
					control.Interval = oldIndicatorInterval;
					control.BoxSubText = "%";
					control.ParentFolder = folder;

					addControl = true;
				}
				else
				{
					control.HighAlarmValue = (float)ind.HighValue;
					control.LowAlarmValue = (float)ind.LowValue;
					// For an existing control, its interval wins over any saved interval and is
					// copied into the graph entry.
					itemGraph.Interval = control.Interval;
				}

				string graphsFillString = "";
				bool graphsFill = false;
				// A filter change can only be seen when the indicator was in the snapshot.
				if ((oldIndicator != null) && (oldIndicator.Filter != ind.Filter))
				{
					graphsFill = true;
				}

				// Filters outside the switch keep this single placeholder item with filterParamIdx
				// 0, which yields one graph that is always active.
				ArrayList filter = new ArrayList();
				filter.Add(new CDateTimeGuidStringIntFloat());
				int filterParamIdx = 0;
				switch (ind.Filter)
				{
					case EIndicatorFilter.Tasks:
						filter = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Tasks);
						graphsFillString = Lang.Get(this.m_LangPref + "filtertypeslabel.tasks", "Задачи:");
						filterParamIdx = 1;
						break;
					case EIndicatorFilter.Projects:
						filter = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Projects);
						graphsFillString = Lang.Get(this.m_LangPref + "filtertypeslabel.projects", "Проекты:");
						filterParamIdx = 1;
						break;
					case EIndicatorFilter.Operators:
						filter = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operators);
						graphsFillString = Lang.Get(this.m_LangPref + "filtertypeslabel.operators", "Операторы:");
						filterParamIdx = 1;
						break;
					case EIndicatorFilter.OperatorStates:
						filter = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.OperatorStates);
						graphsFillString = Lang.Get(this.m_LangPref + "filtertypeslabel.operatorstates", "Статусы операторов:");
						filterParamIdx = 2;
                        break;
                    case EIndicatorFilter.TaskResults:
						filter = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.TaskResults);
						graphsFillString = Lang.Get(this.m_LangPref + "filtertypeslabel.taskresults", "Результаты задач:");
						filterParamIdx = 2;
                        break;
					case EIndicatorFilter.CallCenter:
						(filter[0] as CDateTimeGuidStringIntFloat).StringParam = Lang.Get(this.m_LangPref + "filtertypeslabel.callcenter", "Call-центр");
						break;
				}

				if (graphsFill || (oldIndicator == null))
				{
					// Graphs are rebuilt when the filter changed or the set holds none; otherwise an
					// existing set keeps its graphs.
					if (graphsFill || (itemGraph.Graphs.Count == 0))
					{
						itemGraph.Graphs.Clear();
						foreach (CDateTimeGuidStringIntFloat item in filter)
						{
							bool active = true;
							// Selection matches GuidParam for index 1 and IntParam for index 2.
							// For example, with the Operators filter and one saved operator Guid,
							// only that operator's graph starts active. With no saved selection,
							// every graph is active.
							if ((SelectedObjects.Count > 0) && (filterParamIdx > 0))
							{
								if (filterParamIdx == 1)
									active = SelectedObjects.Contains(item.GuidParam);
								else
									active = SelectedObjects.Contains(item.IntParam);
							}

							GraphsItemInfo nG = new GraphsItemInfo(item, active, item.StringParam);
							nG.Interval = oldIndicatorInterval;
							itemGraph.Graphs.Add(nG);
						}
					}
				}
				if (addVirtualGraph)
				{
					// The new entry is added only after its graphs are built.
					IndicatorGraphs.VGC.Add(itemGraph);
				}

				// Refreshes the control from the graph entry on every pass, for reused controls as
				// well as new ones.
				control.FillData(itemGraph, graphsFillString);

                if (addControl)
				{
					galriTra.Controls.SettingsItem item = new galriTra.Controls.SettingsItem();
					item.InitArbitrary(SL, control);
					// A new control replaces any items already in the folder, so each folder holds
					// one item.
					folder.Items.Clear();
					folder.Items.Add(item);
				}
			}

			// Only indicators missing from the current list remain here. Their folder is found by
			// name and their graph entry by the Rule that equals the Id.
			foreach (lanvaria.Objects.CCubeIndicator ind in m_OldIndicators)
			{
				for (int i = 0; i < SL.Folders.Count; i++)
				{
					if (SL.Folders[i].Caption == ind.Name)
					{
						SL.Folders.RemoveAt(i);
						break;
					}
				}
				for (int i = 0; i < IndicatorGraphs.VGC.Count; i++)
				{
					if (IndicatorGraphs.VGC[i].Rule.Equals(ind.Id))
					{
						IndicatorGraphs.VGC.RemoveAt(i);
						break;
					}
				}
			}
			// The snapshot holds the same objects as Indicators, not copies.
			m_OldIndicators.Clear();
			for (int i = 0; i < this.Indicators.Count; i++)
			{
				m_OldIndicators.Add(this.Indicators[i]);
			}

			if (this.firstLoad && (this.Indicators.Count > 0))
			{
				IndicatorGraphs.RefreshGraphs(true);
				firstLoad = false;
			}

			if (loadSettings && (this.Indicators.Count > 0))
			{
				loadSettings = false;
				// Clearing here means saved settings apply only to the first refresh that has
				// indicators.
				ParentCallcenterIndicators.SelectedIndicatorSettings.Clear();
			}
		}

		/// <summary>
		/// Deselects every other icon control so only one selection shows, then copies the clicked
		/// control's scale, alarms and bar layout into SelectedIndicator.
		/// </summary>
		void IndCtrl_IconGraphClick(GraphsItemInfo item, IndicatorsIconGraphControl parent)
		{
			foreach (SettingsFolder sFolder in SL.Folders)
			{
				foreach (SettingsItem sItem in sFolder.Items)
				{
					if ((sItem.Ctrl as IndicatorsIconGraphControl) != parent)
					{
						(sItem.Ctrl as IndicatorsIconGraphControl).SelectNone();
					}
				}
			}

			this.SelectedIndicator.MaxValue = parent.MaxValue;
			this.SelectedIndicator.MinValue = parent.MinValue;
			this.SelectedIndicator.HighAlarmValue = parent.HighAlarmValue;
			this.SelectedIndicator.LowAlarmValue = parent.LowAlarmValue;
			this.SelectedIndicator.ItemWidth = parent.ItemWidth;
			this.SelectedIndicator.ItemMargin = parent.ItemMargin;
			this.SelectedIndicator.ReactionCount = parent.ReactionCount;
			this.SelectedIndicator.BoxSubText = parent.BoxSubText;

			this.SelectedIndicator.GII = item;

			// The detail value is the last bar in the series, or 0 when the series is empty.
			if (item.Graph.Count > 0)
			{
				this.SelectedIndicator.Value = (item.Graph[item.Graph.Count - 1] as galriTra.Controls.BarItem).Value;
			}
			else
			{
				this.SelectedIndicator.Value = 0;
			}
			
			if (!this.SelectedIndicator.Visible)
			{
				this.SelectedIndicator.Visible = true;
			}
		}

		/// <summary>
		/// Raised by an icon control when its selection is cleared.
		/// </summary>
		void IndCtrl_IconGraphDeselect()
		{
			if (this.SelectedIndicator.Visible)
			{
				this.SelectedIndicator.Visible = false;
			}
		}

		void IndCtrl_GraphValueChanged()
		{
			// Repaints the detail graph so it tracks new values in the shared GraphsItemInfo.
			this.SelectedIndicator.Refresh();
		}
	}
}
