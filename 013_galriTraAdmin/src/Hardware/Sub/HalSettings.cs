using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using static galriTra.Controls.OGrid2;

namespace galriTra.Admin.Hardware.Sub
{
	/// <summary>
	/// The "HAL settings" page of the hardware screen: the parameters of the server's hardware
	/// layer, a name and a value each, as the server gives them; values are edited in the table
	/// and saved together (behind the admin lock).
	/// </summary>
	public class HalSettings : UserControl, IClientControl
	{
		/// <summary>One parameter as the table shows it.</summary>
		public class CHalSetting
		{
			public string Name { get; set; }
			public string Value { get; set; }
		}

		private static string m_LangPref = "cli.modules.admin.hardware.hal.";
		private EColorGroup m_ColorGroup = EColorGroup.Administrator;
		private lanvariaGridUI gridItems;
		private lanvariaButtonBar ButtonBar;
		private CDataColumn colName;
		private CDataColumn colValue;
		private List<CHalSetting> m_Settings = new List<CHalSetting>();

		public HalSettings()
		{
			gridItems = new lanvariaGridUI();
			ButtonBar = new lanvariaButtonBar();
			colName = new CDataColumn(Lang.Get(m_LangPref + "table.name", "Параметр"), "Name");
			colName.Width = 280;
			colName.HighLighted = true;
			colValue = new CDataColumn(Lang.Get(m_LangPref + "table.value", "Значение"), "Value");
			colValue.Width = 300;
			colValue.ColumnEdit = new ORepositoryItemTextBox();
			gridItems.Columns = new CDataColumn[] { colName, colValue };
			gridItems.SortColumn(colName, true);
			gridItems.Bounds = new Rectangle(16, 16, 664, 320);
			gridItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gridItems.ColorGroup = m_ColorGroup;

			ButtonBar.Dock = DockStyle.Bottom;
			ButtonBar.Height = 59;
			ButtonBar.ColorGroup = m_ColorGroup;
			ButtonBar.LeftButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.refresh", "Обновить"), "F6", Keys.F6, 4));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "F2", Keys.F2, 1));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);

			BackColor = Color.White;
			Size = new Size(696, 420);
			Controls.Add(gridItems);
			Controls.Add(ButtonBar);
		}

		/// <summary>Reads the parameters from the server.</summary>
		private void RefreshData()
		{
			try
			{
				m_Settings = new List<CHalSetting>();
				Hashtable ht = ClientStatic.CP.Admin_HAL_GetSettings();
				foreach (DictionaryEntry e in ht)
					m_Settings.Add(new CHalSetting() { Name = e.Key.ToString(), Value = Convert.ToString(e.Value) });
				gridItems.DataSource = m_Settings;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>Sends every parameter with its value as edited.</summary>
		private void SaveData()
		{
			if (!ClientStatic.BlockAdmin_Check()) return;
			gridItems.CloseEditor();
			Hashtable ht = new Hashtable();
			foreach (CHalSetting s in m_Settings) ht[s.Name] = s.Value ?? "";
			ClientStatic.CP.Admin_HAL_SetSettings(ht);
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			try
			{
				ButtonBar.ChangeButtonEnable(Tag, false);
				switch ((int)Tag)
				{
					case 1:
						SaveData();
						break;
					case 4:
						RefreshData();
						break;
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
			finally
			{
				ButtonBar.ChangeButtonEnable(Tag, true);
			}
		}

		#region IClientControl members
		public void ClientShow()
		{
			RefreshData();
		}

		public void ClientHide()
		{
		}
		#endregion
	}
}
