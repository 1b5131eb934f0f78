/*
 * Shows, for a chosen time interval, what share of each line's potential each active task uses, as
 * a task-by-line grid. A host calls RefreshData with the resource lists. RefreshData asks
 * ClientStatic.CP for per-task line figures over SelectedInterval, turns them into percentages of
 * each line's Val, and hands lines, percentages and tasks to the grid. Changing the interval combo
 * only raises OnIntervalChanged, so the new interval takes effect on the next RefreshData call.
 * The combo's item order in SetLanguage and the index tables in SelectedInterval must stay in
 * step.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;


using lanvaria.Service.TaskManagerSpace;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Resources
{
	/// <summary>
	/// Summary description for ResourceLinesControl.
	/// </summary>
	public partial class ResourceLinesControl : System.Windows.Forms.UserControl,
										IClientControl, IClientKeyDown,
										IResourceModulePage, IoktellMouseWheel
	{
		#region Свойства

		/// <summary>
		/// Combo items and returned values line up with an offset of one: item 0 ("5 min") gives 5,
		/// item 4 ("1 h") gives 60, and item 7 ("5 h") gives 300.
		/// </summary>
		public int SelectedInterval
		{
			get
			{
				// With nothing selected, SelectedIndex is -1, so index is 0 and the getter returns
				// 1. An index past 8 falls to the default of 10.
				int index = comboInterval.SelectedIndex + 1;
				switch (index)
				{
					case 0: return 1;
					case 1: return 5;
					case 2: return 10;
					case 3: return 20;
					case 4: return 30;
					case 5: return 60;
					case 6: return 120;
					case 7: return 180;
					case 8: return 300;
					default: return 10;											
				}
			}
			set
			{
				// A value of 1 maps to index 0 and so clears the selection (SelectedIndex -1),
				// matching the getter's 1. Any value not in the table selects the 10 entry; for
				// example, 15 becomes SelectedIndex 1.
				int index = 2;
				switch (value)
				{
					case 1: index = 0; break;
					case 5: index = 1; break;
					case 10: index = 2; break;
					case 20: index = 3; break;
					case 30: index = 4; break;
					case 60: index = 5; break;
					case 120: index = 6; break;
					case 180: index = 7; break;
					case 300: index = 8; break;
					default: index = 2; break;
				}
				comboInterval.SelectedIndex = index - 1;
			}
		}
		#endregion

		#region Событие OnIntervalChanged
		/// <summary>
		/// Raised with a null sender and null args whenever the combo selection changes, so
		/// handlers must not read either.
		/// </summary>
		public event System.EventHandler OnIntervalChanged;
		#endregion

		#region Конструктор

		public ResourceLinesControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, because it writes to the labels and combo created
			// there and refills the combo's items.
			SetLanguage();

			// Replaces the designer's empty caption and fixed colors. The blue base color tells
			// this grid apart from the operators page.
			this.Grid.Caption = lanvaria.Objects.Lang.Get( this.m_LangPref + "table.lines", "Линии" );
			this.comboInterval.MainColor = ClientColors.c_MainColor[1];
			this.bevel1.LineColor = ClientColors.c_MainColor[1];
			this.Grid.BaseColor = CResourceDrawing.c_Blue;

		}

		#endregion

		#region Чистка ресурсов

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Аттрибуты
		/// <summary>
		/// Interface member that this page needs no work for.
		/// </summary>
		public void ClientShow()
		{

		}

		public void ClientHide()
		{
			
		}

		public void KeyDownFromMainForm (System.Windows.Forms.KeyEventArgs e)
		{
		}

		public void RefreshData(ArrayList opers, ArrayList lines, ArrayList tasks)
		{
			// Expected shape is task Guid -> Hashtable of line Guid -> double. The values are cast
			// directly, so other key or value types throw.
			Hashtable CrossInfo =
				ClientStatic.CP.CallCenter_Resource_GetTaskLineCrossInfo( this.SelectedInterval );

			Hashtable linesPotential = new Hashtable();

			// Maps each line's Id to its Val as a double, the capacity that each task figure is
			// divided by.
			for (int i = 0; i < lines.Count; i++)
			{
				CTaskResourceInfo line = lines[i] as CTaskResourceInfo;
				double resource_potential = (double)line.Val;
				linesPotential[line.Id] = resource_potential;
			}

			Hashtable crosses = new Hashtable();
			Hashtable tempCross = null;
			foreach(DictionaryEntry regEntry in CrossInfo)
			{
				Guid taskId = (Guid)regEntry.Key;
				Hashtable taskInfo = regEntry.Value as Hashtable;

				// A fresh table is made for each task, so tasks never share line entries.
				tempCross = new Hashtable();

				foreach (DictionaryEntry linesEntry in taskInfo)
				{
					Guid lineId = (Guid)linesEntry.Key;
					double val = (double)linesEntry.Value;
					// Расчет потенциала линии
					double endVal = val;
					double lineResource = 0;
					// Lines absent from the list, or with zero potential, keep the raw figure,
					// which avoids dividing by zero.
					object resObj = linesPotential[lineId];
					if (resObj != null)
					{
						lineResource = (double)resObj;
					}

					if (lineResource != 0)
					{
						// Percent of line potential: 3 against a potential of 12 gives 25.
						endVal = val * 100 / lineResource;
					}
					// Capped at 100, so 15 against 12 (125) shows as 100. Values below zero are
					// left as they are.
					tempCross[lineId] = Math.Min(endVal, 100);
				}

				crosses[taskId] = tempCross;
			}

			
			// заполняем и ресрешим матрицу
			this.Grid.Items = lines;
			// The grid gets new items, percentages and tasks on each refresh; nothing is kept
			// between calls.
			this.Grid.CrossValues = crosses;
			this.Grid.Tasks = tasks;
		}
		#endregion

		#region IClientForm Members

		public void RefreshRights()
		{
		}

		#endregion

		/// <summary>
		/// Key prefix for Lang.Get. Each lookup also passes a Russian fallback text.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.resources.";
		private void SetLanguage()
		{
			this.lblInterval.Text = lanvaria.Objects.Lang.Get( this.m_LangPref + "label.interval", "Интервал:" );
			this.lblLines.Text = lanvaria.Objects.Lang.Get( this.m_LangPref + "label.linesdistributed", "Линии, распределенные по активным задачам:" );

			// Cleared first so repeated calls don't duplicate items. The eight items match
			// SelectedInterval's indexes 1 to 8.
			this.comboInterval.Properties.Items.Clear();
			this.comboInterval.Properties.Items.AddRange
				(
					new object[]
						{
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.5min", "5 минут" ),
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.10min", "10 минут" ),
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.20min", "20 минут" ),
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.30min", "30 минут" ),
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.1h", "1 час" ),
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.2h", "2 часа" ),
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.3h", "3 часа" ),
							lanvaria.Objects.Lang.Get( this.m_LangPref + "intervals.5h", "5 часов" )
						}
				);

		}

		private void comboInterval_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.OnIntervalChanged != null)
			{
				// Only notifies; the control does not reload its data here.
				this.OnIntervalChanged(null, null);
			}
		}

		public void MouseWheelFromMainForm (System.Windows.Forms.MouseEventArgs e)
		{
			// Wheel input from the main form is passed on to the grid to handle.
			this.Grid.MouseWheelFromMainForm (e);
		}
	}
}
