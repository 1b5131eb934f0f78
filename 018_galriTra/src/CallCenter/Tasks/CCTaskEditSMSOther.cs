/*
 * Edits the settings of an incoming text task in a WinForms control. Assigning TaskInfo sets
 * whether the save button is enabled, rebuilds the settings list in RefreshSL, and then fills it
 * from the task in SetTaskInfo. Reading TaskInfo first runs UpdateTask, which copies the control
 * values back into the same task object. Every item is found by folder index and by the localized
 * caption used to build it, so the captions in RefreshSL, SetTaskInfo and UpdateTask must stay
 * identical. Output tasks get no items at all.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace.Text;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// Текстовые задачи
	/// </summary>
	public class CCTaskEditSMSOther : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		#region Переменные

		/// <summary>
		/// Holds one folder of items for incoming tasks. RefreshSL disposes all of its items and
		/// creates them again each time.
		/// </summary>
		private SettingsList SL;
		private galriTra.Controls.lanvariaButtonBar buttonBar;
		/// <summary>
		/// Set only through the TaskInfo setter. RefreshSL, SetTaskInfo and UpdateTask all read
		/// m_Task.Parameters, so a task must be assigned before TaskInfo is read.
		/// </summary>
		private lanvaria.Service.TaskManagerSpace.Text.TextTask m_Task;

		private System.ComponentModel.Container components;
        /// <summary>
        /// Cast to int to index the ClientColors arrays in the constructor, and also given to
        /// buttonBar.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Blue;
        private string m_LangPref = "cli.modules.cc.tasks.";
        private System.Guid m_projectID = System.Guid.Empty;
		/// <summary>
		/// Starts true. It decides whether the save button is enabled and whether items are enabled
		/// when RefreshSL builds them. Either button press sets it to false.
		/// </summary>
		private bool m_EditMode = true;
		/// <summary>
		/// Data source for the subscriber-table combo: an ItemInfo with value true (modify
		/// existing) followed by one with value false (create new). GetItem maps the task's bool to
		/// one of these.
		/// </summary>
		private ArrayList iUpdate = new ArrayList();
		#endregion

		#region Конструктор и деструктор

		public CCTaskEditSMSOther()
		{
			// Must come first, because it creates SL and buttonBar. The SL settings below then
			// override the designer values, such as AlwaysOpened false and offsets of 0.
			InitializeComponent();
			SetLanguage();
			
			string Tooltip = "";

			Tooltip = Lang.Get("cli.buttons.save", "Сохранить");
			// Tag 1 is the save button (F2) and tag 2 is cancel (Esc). buttonBar_OnButtonPressed
			// switches on these tags, and ChangeButtonEnable(1, ...) targets the save button.
			buttonBar.RightButtons.Add(new ButtonProperty(Tooltip, "F2", Keys.F2, 1));
			Tooltip = Lang.Get("cli.buttons.cancel", "Отмена");
			buttonBar.RightButtons.Add(new ButtonProperty(Tooltip, "Esc", Keys.Escape, 2));
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);

			SL.StartOffsetX = 16;
			SL.StartOffsetY = 16;
			SL.AlwaysOpened = true;
			SL.ColorBack = Color.White;
			SL.ColorTextFolder = Color.Black;
			SL.ColorTextItem = Color.Black;
			SL.ColorTriangle = Color.White;
			SL.ColorElementBorder = ClientColors.c_MainColor[(int)m_ColorGroup];
			SL.ColorElementDisabledBack = ClientColors.c_DisabledColor[(int)m_ColorGroup];
			SL.ColorElementText = Color.Black;
			SL.ColorScrollArrow = ClientColors.c_MainColor[(int)m_ColorGroup];
			SL.ColorScrollBar = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
			SL.ColorScrollEmpty = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];
			buttonBar.ColorGroup = m_ColorGroup;
			// Fills iUpdate once. Calling it again would append duplicate options.
			CreateItemArrays();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support -  modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SL = new galriTra.Controls.SettingsList();
            this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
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
            this.SL.Size = new System.Drawing.Size(640, 421);
            this.SL.StartOffsetX = 0;
            this.SL.StartOffsetY = 0;
            this.SL.TabIndex = 6;
            // 
            // buttonBar
            // 
            this.buttonBar.BackColor = System.Drawing.Color.White;
            this.buttonBar.ButtonHeight = 24;
            this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Gray;
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Location = new System.Drawing.Point(0, 421);
            this.buttonBar.MaxWidth = 110;
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.Size = new System.Drawing.Size(640, 59);
            this.buttonBar.TabIndex = 5;
            // 
            // CCTaskEditOther
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.SL);
            this.Controls.Add(this.buttonBar);
            this.Name = "CCTaskEditOther";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

		}

        #endregion

        #region Интерфейс IClientControl

        private void SetLanguage()
        {
        }

        public void ClientShow()
        {
        }
        public void ClientHide()
        {
        }
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            // Passes main-form key presses to the button bar so it can act on its F2 and Esc
            // shortcuts.
            this.buttonBar.KeyDownFromMainForm(e);
        }
        #endregion

        #region Свойства

        /// <summary>
        /// RefreshSL reads this to fetch the project's scripts, so it must be set before TaskInfo
        /// is assigned.
        /// </summary>
        public System.Guid projectID
        {
            get { return m_projectID; }
            set { m_projectID = value; }
        }

        public lanvaria.Service.TaskManagerSpace.Text.TextTask TaskInfo
        {
			// Copies the current control values into m_Task before returning it. The caller gets
			// the same object, with its edits applied.
			get {UpdateTask();return m_Task;}
			set
			{
				// A null value is ignored and the previous task and items stay as they are.
				if (value == null) return;
				m_Task = value;
				bool bEnabled = m_EditMode;
				// The save button is enabled only in edit mode, and only if the task is newly
				// created or the user has the TaskEdit privilege. For example, edit mode with an
				// existing task and no such privilege gives false.
				bEnabled = bEnabled && m_Task != null && (m_Task.IsJustCreated || m_Task.UserPrivileges.Contains(PolicyConstants.PrivilegeId_TaskEdit));
				buttonBar.ChangeButtonEnable(1, bEnabled);
				// Must run before SetTaskInfo, because SetTaskInfo writes into the items created
				// here. Its write errors are swallowed, so the wrong order would fail silently.
				RefreshSL();
				SetTaskInfo();
			}
		}
		#endregion

		public event EventHandler CancelClick;
		public event EventHandler SaveClick;
		public bool EditMode
		{
			get {return m_EditMode;}
			set
			{
				m_EditMode = value;
				// Only the save button follows this value. Items take m_EditMode only when
				// RefreshSL builds them, so set it before assigning TaskInfo.
				buttonBar.ChangeButtonEnable(1, value);
			}
		}
		#region Методы

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1: //Сохранить
					// In edit mode, save raises SaveClick. Otherwise the save button behaves like
					// cancel. Both events are raised with null sender and args.
					if (m_EditMode)
					{
						if (SaveClick != null) 
						{
							SaveClick(null, null);
						}
					}
					else if (CancelClick != null)
					{
						CancelClick(null, null);
					}
					// Edit mode is cleared after either button, but the save button's enabled
					// state is not changed here.
					m_EditMode = false;
					break;
				case 2: //Отмена
					if (CancelClick != null)
					{
						CancelClick(null, null);
					}
					m_EditMode = false;
					break;
			}
		}
		/// <summary>
		/// Создает массивы для подключения к выпадающему списку состояний абонентов
		/// </summary>
		private void CreateItemArrays()
		{
			string LangTextForList = "";
            string LP = m_LangPref + "sets.text.";
            // The true (modify) option is added first, so GetItem falls back to it when no value
            // matches.
            LangTextForList = Lang.Get(LP + "incomingabonentchoice.modify", "Каждое задание модифицирует информацию");
            iUpdate.Add(new ItemInfo(true, LangTextForList));
            LangTextForList = Lang.Get(LP + "incomingabonentchoice.create", "Каждое задание создаёт новую запись");
            iUpdate.Add(new ItemInfo(false, LangTextForList));
		}
		/// <summary>
		/// Очистка группы элементов 
		/// </summary>
		private void ClearSL()
		{
			// Disposes each item's control, then empties each folder and finally the folder list,
			// so a rebuild does not stack old controls on top of new ones.
			for (int i = 0; i < SL.Folders.Count; i++)
			{
				for (int j = 0; j < SL.Folders[i].Items.Count; j++)
				{
					(SL.Folders[i].Items[j].Ctrl as Control).Dispose();
				}
				SL.Folders[i].Items.Clear();
			}
			SL.Folders.Clear();
		}
		/// <summary>
		/// Обновляет список свойств
		/// </summary>
		private void RefreshSL()
		{
			string LangText = "";
			string Tooltip = "";
            string LP = m_LangPref + "taskprops.text.";
            int WidthOfItems = 350;
			int WidthOfSpins = 100;

			SettingsItem sItem = new SettingsItem();
			SettingsFolder sFolder = new SettingsFolder();

			ClearSL();
			ArrayList scripts = new ArrayList();
			// The empty string comes first in the script combo, standing for no script.
			scripts.Add("");
            ArrayList si = ClientStatic.CP.CallCenter_Scripts_GetInfo(projectID);
			// Only SVCModule scripts from the project are offered.
			foreach (CScriptInfo csi in si)
			{
				switch (csi.Type)
				{
					case EScriptType.SVCModule:
						scripts.Add(csi);
						break;
				}
			}

			// For output tasks no folder is added, and SetTaskInfo and UpdateTask skip the same
			// block, so the list stays empty.
			if (!m_Task.Parameters.IsOutputTask)
			{
				// Modes
				LangText = Lang.Get(LP + "incomingheader", "Параметры входящей задачи:");
				Tooltip = "";
				SL.Folders.Add(new SettingsFolder(LangText, SL));
				sFolder = SL.Folders[SL.Folders.Count - 1];

                LangText = Lang.Get(LP + "abonentsearch", "Заполнение таблицы абонентов:");
				sItem = new SettingsItem();
				// Uses iUpdate as the combo's source. Its value comes back as an ItemInfo, which
				// UpdateTask unwraps.
				sItem.InitCombo(SL, LangText, "", Tooltip, false, false, 
					"", false, WidthOfItems, WidthOfSpins*2, iUpdate, false);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);

				LangText = Lang.Get(LP + "showconfirm", "Отправлять оператору запрос подтверждения готовности к обработке задания");
				sItem = new SettingsItem();
				sItem.InitCheck(SL, LangText, LangText, "", false, false, 8);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);

				LangText = Lang.Get(LP + "useskilltags", "Использовать skill-тэги");
				sItem = new SettingsItem();
				sItem.InitCheck(SL, LangText, LangText, "", false, false, 8);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);

				LangText = Lang.Get(LP + "usequeue", "Использовать очередь");
				sItem = new SettingsItem();
				sItem.InitCheck(SL, LangText, LangText, "", true, false, 8);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);

				LangText = Lang.Get(LP + "limitqueuecount", "Ограничивать максимальное число абонентов в очереди:");
				Tooltip = "";
				sItem = new SettingsItem();
				// The first number, 5, matches the value SetTaskInfo shows when the task's queue
				// limit is 0.
				sItem.InitSpin(SL, LangText, "", Tooltip, true, true, 5, 1, 100, 1, 
					false, false, WidthOfItems, WidthOfSpins, true, true, false);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);

				LangText = Lang.Get(LP + "limitqueuetime", "Ограничивать время в очереди:");
				// Unit label shown next to the queue-time spin.
				string Sec = Lang.Get(LP + "sec", "сек.");
				sItem = new SettingsItem();
				sItem.InitSpin(SL, LangText, Sec, "", true, false, 600, 1, 1800, 1,
					false, false, WidthOfItems, WidthOfSpins, true, true, false);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);

				LangText = Lang.Get(LP + "maxhandletime", "Максимальная продолжительность обработки:");
				string Second = Lang.Get(LP + "sec", "сек.");
				sItem = new SettingsItem();
				sItem.InitSpin(SL, LangText, Second, "", true, false, 0, 0, 3600, 5,
					false, false, WidthOfItems, WidthOfSpins, true, true, false);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);

				LangText = Lang.Get(LP + "effortresultscript", "Служебный сценарий обработки результата звонка/попытки:");
				sItem = new SettingsItem();
				// Lists the scripts gathered above. UpdateTask reads this item's check state and
				// value separately.
				sItem.InitCombo(SL, LangText, "", "", true, false, "", false, 
					WidthOfItems, -1, scripts, true);
				(sItem.Ctrl as Control).Enabled = m_EditMode;
				sFolder.Items.Add(sItem);
			}
			// Lays the new items out again after the list has been rebuilt.
			SL.UpdatePositions();
		}
		/// <summary>
		/// Обновляет задание
		/// </summary>
		private void UpdateTask()
		{
			// Строки
			string LangText = "";
			// Настройки
			string LP = m_LangPref + "taskprops.text.";
			// Incoming settings live in folder 0, which is the only folder RefreshSL creates.
			int Folder = 0;
			if (!m_Task.Parameters.IsOutputTask)
			{
				// Folder 0 Incoming settings
                LangText = Lang.Get(LP + "abonentsearch", "Заполнение таблицы абонентов:");
				// If the combo's value is not an ItemInfo (for example null because RetVal
				// failed), the task falls back to false, that is, create a new record. RetVal is
				// called a second time to read the value.
				if (RetVal(Folder, LangText) is ItemInfo)
				{
					m_Task.Parameters.IncomingUpdateExisting = (bool)((ItemInfo)RetVal(Folder, LangText)).Value;
				}
				else
				{
					m_Task.Parameters.IncomingUpdateExisting = false;
				}

                LangText = Lang.Get(LP + "showconfirm", "Отправлять оператору запрос подтверждения готовности к обработке задания");
				m_Task.ExtraParameters.ShowConfirm = RetChk(Folder, LangText);

				LangText = Lang.Get(LP + "useskilltags", "Использовать skill-тэги");
				m_Task.ExtraParameters.UseSkillTags = RetChk(Folder, LangText);

				LangText = Lang.Get(LP + "usequeue", "Использовать очередь");
				m_Task.ExtraParameters.QueueUse = RetChk(Folder, LangText);

				LangText = Lang.Get(LP + "limitqueuecount", "Ограничивать максимальное число абонентов в очереди:");
				// An unchecked limit is stored as 0, meaning no limit. For example, checked with
				// 20 stores 20, and unchecked stores 0 whatever the spin shows.
				if (!RetChk(Folder, LangText))
				{
					m_Task.ExtraParameters.QueueMaxCount = 0;
				}
				else
				{
					m_Task.ExtraParameters.QueueMaxCount = Convert.ToInt32(RetVal(Folder, LangText));
				}

				LangText = Lang.Get(LP + "limitqueuetime", "Ограничивать время в очереди:");
				if (!RetChk(Folder, LangText))
				{
					m_Task.ExtraParameters.QueueMaxTimeSeconds = 0;
				}
				else
				{
					m_Task.ExtraParameters.QueueMaxTimeSeconds = Convert.ToInt32(RetVal(Folder, LangText));
				}

				LangText = Lang.Get(LP + "maxhandletime", "Максимальная продолжительность обработки:");
				// Same encoding as the queue limits, with the branches in the opposite order.
				if (RetChk(Folder, LangText))
				{
					m_Task.ExtraParameters.ControlMaxTime = Convert.ToInt32(RetVal(Folder, LangText));
				}
				else
				{
					m_Task.ExtraParameters.ControlMaxTime = 0;
				}

				LangText = Lang.Get(LP + "effortresultscript", "Служебный сценарий обработки результата звонка/попытки:");
				// The flag and the script name are stored separately, so a name is saved even when
				// the check is off. Convert.ToString turns a null from RetVal into an empty
				// string.
				m_Task.ExtraParameters.UseScriptResult = RetChk(Folder, LangText);
				m_Task.ExtraParameters.ScriptResult = Convert.ToString(RetVal(Folder, LangText));

				Folder++;
			}
			if (!m_Task.Parameters.IsOutputTask)
			{
				Folder++;
			}
			if (!m_Task.Parameters.IsOutputTask)
			{
				Folder++;
			}
		}
		/// <summary>
		/// Возвращает значение элемента в SL
		/// </summary>
		/// <param name="Folder"></param>
		/// <param name="Name"></param>
		/// <returns></returns>
		private object RetVal(int Folder, string Name)
		{
			try
			{
				// Any failure, such as a missing folder or no item with that caption, is caught
				// and returns null. Convert.ToInt32 treats that null as 0.
				return SL.Folders[Folder].Items.GetByName(Name).Ctrl.Value;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Выдает признак включения из SL
		/// </summary>
		/// <param name="Folder"></param>
		/// <param name="Name"></param>
		/// <returns></returns>
		private bool RetChk(int Folder, string Name)
		{
			try
			{
				// Any lookup failure is reported as unchecked.
				return SL.Folders[Folder].Items.GetByName(Name).Ctrl.Checked;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Устанавливает значения элементов в списке
		/// </summary>
		private void SetTaskInfo()
		{
			// Строки
			string LangText = "";
			// Настройки
            string LP = m_LangPref + "taskprops.text.";
            // Mirrors UpdateTask: folder 0, the same captions, and the reverse encoding.
            int Folder = 0;
			if (!m_Task.Parameters.IsOutputTask)
			{
				// Folder 0
                LangText = Lang.Get(LP + "abonentsearch", "Заполнение таблицы абонентов:");
				// Turns the task's bool into the matching iUpdate option so the combo can select
				// it.
				SetVal(Folder, LangText, GetItem(iUpdate, m_Task.Parameters.IncomingUpdateExisting));

				LangText = Lang.Get(LP + "showconfirm", "Отправлять оператору запрос подтверждения готовности к обработке задания");
				SetChk(Folder, LangText, m_Task.ExtraParameters.ShowConfirm);

				LangText = Lang.Get(LP + "useskilltags", "Использовать skill-тэги");
				SetChk(Folder, LangText, m_Task.ExtraParameters.UseSkillTags);

				LangText = Lang.Get(LP + "usequeue", "Использовать очередь");
				SetChk(Folder, LangText, m_Task.ExtraParameters.QueueUse);

				LangText = Lang.Get(LP + "limitqueuecount", "Ограничивать максимальное число абонентов в очереди:");
				// A limit of 0 shows as unchecked, with the spin preset to 5. If the user then
				// enables the limit, it starts at 5.
				if (m_Task.ExtraParameters.QueueMaxCount == 0)
				{
					SetChk(Folder, LangText, false);
					SetVal(Folder, LangText, 5);
				}
				else
				{
					SetChk(Folder, LangText, true);
					SetVal(Folder, LangText, m_Task.ExtraParameters.QueueMaxCount);
				}

				LangText = Lang.Get(LP + "limitqueuetime", "Ограничивать время в очереди:");
				// The check is on only when the value is greater than 0. The value itself is
				// written even when it is 0.
				SetChk(Folder, LangText, m_Task.ExtraParameters.QueueMaxTimeSeconds > 0);
				SetVal(Folder, LangText, m_Task.ExtraParameters.QueueMaxTimeSeconds);

				LangText = Lang.Get(LP + "maxhandletime", "Максимальная продолжительность обработки:");
				SetChk(Folder, LangText, m_Task.ExtraParameters.ControlMaxTime > 0);
				SetVal(Folder, LangText, m_Task.ExtraParameters.ControlMaxTime);

				LangText = Lang.Get(LP + "effortresultscript", "Служебный сценарий обработки результата звонка/попытки:");
				SetChk(Folder, LangText, m_Task.ExtraParameters.UseScriptResult);
				SetVal(Folder, LangText, m_Task.ExtraParameters.ScriptResult);

				Folder++;
			}
			if (!m_Task.Parameters.IsOutputTask)
			{
				Folder++;
			}
			if (!m_Task.Parameters.IsOutputTask)
			{
				Folder++;
			}
		}
		/// <summary>
		/// Устанавливает значение в SL
		/// </summary>
		/// <param name="Folder"></param>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		private void SetVal(int Folder, string Name, object Value)
		{
			try
			{
				// Errors are swallowed, so a caption mismatch silently leaves the item at its
				// default.
				SL.Folders[Folder].Items.GetByName(Name).Ctrl.Value = Value;
			}
			catch {}
		}
		/// <summary>
		/// Возвращает нужный объект из ArrayList
		/// </summary>
		/// <param name="Array">Список элементов</param>
		/// <param name="Value">Значение которое нужно найти</param>
		/// <returns></returns>
		private object GetItem(ArrayList Array, object Value)
		{
			// A linear search that matches with Equals against each item's Value.
			foreach(ItemInfo item in Array)
			{
				if (item.Value.Equals(Value))
				{
					return item;
				}
			}
			try
			{
				// If nothing matched, returns the first option. If the list is empty, the index
				// error is caught and null is returned.
				return Array[0];
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Устанавливает значение Checked в SL
		/// </summary>
		/// <param name="Folder"></param>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		private void SetChk(int Folder, string Name, bool Value)
		{
			try
			{
				// Errors are swallowed, as in SetVal.
				SL.Folders[Folder].Items.GetByName(Name).Ctrl.Checked = Value;
			}
			catch {}
		}
		#endregion
	}
}
