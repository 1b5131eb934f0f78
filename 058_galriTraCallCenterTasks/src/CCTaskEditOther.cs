/*
 * Edits the advanced parameters of a call-center task in a WinForms user control. Assigning
 * TaskInfo rebuilds a SettingsList of folders and copies the task's values into them. Which items
 * appear depends on the task's outgoing, progressive, predictive, IVR and operator-query flags.
 * Reading TaskInfo copies the edited values back into the same task object. RefreshSL, SetTaskInfo
 * and UpdateTask walk the folders in the same order and find each item by folder index plus
 * localized label, so their conditions and label keys must stay in step. A button bar raises
 * SaveClick or CancelClick and then leaves edit mode, which disables the controls built by the
 * next rebuild.
 */
#region Using директивы
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.ScriptLogicSpace;

using galriTra.Controls;
#endregion


namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// Summary description for CCTaskEditOther.
	/// </summary>
	public class CCTaskEditOther : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>
		/// The settings tree. It is cleared and refilled on each TaskInfo assignment and read back
		/// item by item when TaskInfo is read.
		/// </summary>
		private SettingsList SL;
		private lanvariaButtonBar buttonBar;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Picks the palette entries from the ClientColors arrays in the constructor, replacing the
		/// designer's Gray on the button bar.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.Blue;
		/// <summary>
		/// Prefix of localization keys: the combo texts append "sets.voice." and the item labels
		/// append "taskprops.voice.".
		/// </summary>
		private string m_LangPref = "cli.modules.cc.tasks.";
		/// <summary>
		/// Passed to the script-library query and to the file-folder pickers in RefreshSL, so it
		/// must be set before TaskInfo is assigned.
		/// </summary>
		private Guid m_projectID = Guid.Empty;
		/// <summary>
		/// The task being edited. UpdateTask writes into this same object that was assigned through
		/// TaskInfo.
		/// </summary>
		private Task m_Task = null;
		/// <summary>
		/// Raised with a null sender and null args by the button bar handler, for Cancel and for
		/// Save outside edit mode.
		/// </summary>
		public event System.EventHandler CancelClick = null;
		/// <summary>
		/// Raised with a null sender and null args when Save is pressed in edit mode.
		/// </summary>
		public event System.EventHandler SaveClick = null;
		/// <summary>
		/// RefreshSL enables each control only while this is true, so set it before assigning
		/// TaskInfo; any button press resets it to false.
		/// </summary>
		bool m_EditMode = true;

		/// <summary>
		/// Choice lists for the combo items, filled once by CreateItemArrays. Each ItemInfo pairs
		/// the number stored in the task with its display text, and SetTaskInfo selects entries
		/// from these same lists.
		/// </summary>
		private ArrayList iRecordType = new ArrayList(), iBehaviour = new ArrayList(), iStopClicked = new ArrayList(),
			iStartDialog = new ArrayList(), iReserveLine = new ArrayList(), iScriptCall = new ArrayList(),
			iIvrSwitch = new ArrayList(), iQueueOutput = new ArrayList();

		/// <summary>
		/// Builds the designer controls, adds Save only for users holding the "CCTasks_Save" right,
		/// always adds Cancel, restyles the list and fills the combo lists.
		/// </summary>
		public CCTaskEditOther()
		{
			InitializeComponent();
			SetLanguage();

			string buttonText = "";

			// Without the right no button carries tag 1, so only Cancel (Esc) is offered.
			if (ClientStatic.User.RightIsSet("CCTasks_Save"))
			{
				buttonText = Lang.Get("cli.buttons.save", "Сохранить");
				// Tag 1 and F2 route to the Save branch of buttonBar_OnButtonPressed.
				buttonBar.RightButtons.Add(new ButtonProperty(buttonText, "F2", Keys.F2, 1));
			}
			buttonText = Lang.Get("cli.buttons.cancel", "Отмена");
			// Tag 2 and Esc route to the Cancel branch.
			buttonBar.RightButtons.Add(new ButtonProperty(buttonText, "Esc", Keys.Escape, 2));
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);


			// These values override the designer settings in InitializeComponent (offsets 0,
			// AlwaysOpened false, Gray bar), so they must come after that call.
			SL.StartOffsetX = 16;
			SL.StartOffsetY = 16;
			SL.AlwaysOpened = true;
			SL.ColorBack = Color.White;
			SL.ColorTextFolder = Color.Black;
			SL.ColorTextItem = Color.Black;
			SL.ColorTriangle = Color.White;
			// The palette arrays are indexed by the integer value of the color group.
			SL.ColorElementBorder = ClientColors.c_MainColor[(int)m_ColorGroup];
			SL.ColorElementDisabledBack = ClientColors.c_DisabledColor[(int)m_ColorGroup];
			SL.ColorElementText = Color.Black;
			SL.ColorScrollArrow = ClientColors.c_MainColor[(int)m_ColorGroup];
			SL.ColorScrollBar = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
			SL.ColorScrollEmpty = ClientColors.c_GridMainColumnBackColor[(int)m_ColorGroup];
			buttonBar.ColorGroup = m_ColorGroup;

			// Must run before any TaskInfo assignment, because RefreshSL hands these lists to the
			// combo items and SetTaskInfo indexes into them.
			CreateItemArrays();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Standard dispose pattern; the settings list and button bar sit in Controls and are
			// disposed along with this control by the base class.
			if( disposing )
			{
				if (components != null) 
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
			this.SL.ColorElementBorder = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.SL.ColorElementDisabledBack = System.Drawing.Color.Gainsboro;
			this.SL.ColorElementText = System.Drawing.Color.Gray;
			this.SL.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.SL.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.SL.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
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

		/// <summary>
		/// Empty; every label is fetched through Lang.Get at the point where its item is built.
		/// </summary>
		private void SetLanguage()
		{

		}

		/// <summary>
		/// Nothing happens on show or hide; the content changes only through TaskInfo.
		/// </summary>
		public void ClientShow()
		{
		}
		public void ClientHide()
		{
		}
		/// <summary>
		/// Passes keys from the host form on, so the F2 and Esc bindings registered on the button
		/// bar can fire.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}
		/// <summary>
		/// The project whose script library and IVR files are offered; RefreshSL reads it.
		/// </summary>
		public Guid projectID
		{
			set { m_projectID = value; }
			get { return m_projectID; }
		}
		/// <summary>
		/// The setter rebuilds the items and then fills them. The getter first copies the edited
		/// values back into the task.
		/// </summary>
		public Task TaskInfo
		{
			set
			{
				// A null assignment is ignored and leaves the previous task and items in place.
				if (value == null) return;
				m_Task = value;
				// Order matters: SetTaskInfo looks items up by folder and label, so they must
				// exist first.
				RefreshSL();
				SetTaskInfo();
			}
			get
			{
				// A task must have been assigned earlier, since UpdateTask reads
				// m_Task.Parameters. Each read copies the current control values again.
				UpdateTask();
				return m_Task;
			}
		}

		public bool EditMode
		{
			set
			{
				// Affects only controls built afterwards; existing items keep their Enabled state
				// until the next TaskInfo assignment.
				m_EditMode = value;
			}
			get
			{
				return m_EditMode;
			}
		}
		/// <summary>
		/// Tag is the integer given to ButtonProperty in the constructor: 1 is Save and 2 is
		/// Cancel.
		/// </summary>
		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case 1:
					// Outside edit mode the Save button acts as Cancel.
					if (m_EditMode)
					{
						SaveClick?.Invoke(null, null);
					}
					else
					{
						CancelClick?.Invoke(null, null);
					}
					// Either button leaves edit mode. A later TaskInfo assignment therefore builds
					// disabled controls unless EditMode is set back to true.
					m_EditMode = false;
					break;

				case 2:
					// Cancel always raises CancelClick, whatever the mode.
					CancelClick?.Invoke(null, null);
					m_EditMode = false;
					break;
			}
		}

		/// <summary>
		/// Builds the combo lists shown by RefreshSL; the numbers are what UpdateTask stores in the
		/// task. In most lists -1 marks the "according to general settings" choice, while
		/// iRecordType uses 0 for it and iIvrSwitch has no such choice.
		/// </summary>
		private void CreateItemArrays()
		{
			string langValue = "";
			string langPref = this.m_LangPref + "sets.voice.";

			langValue = Lang.Get(langPref + "recordtype.common", "Согласно общим настройкам");
			iRecordType.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "recordtype.rec", "Записывать");
			iRecordType.Add(new ItemInfo(1, langValue));
			langValue = Lang.Get(langPref + "recordtype.dontrec", "Не записывать");
			iRecordType.Add(new ItemInfo(2, langValue));

			langValue = Lang.Get(langPref + "dlgscriptondisconnect.common", "Согласно общим настройкам");
			// The behaviour list runs from -1 for general settings, then 0 to 2.
			iBehaviour.Add(new ItemInfo(-1, langValue));
			langValue = Lang.Get(langPref + "dlgscriptondisconnect.abort", "Сразу прервать ввод");
			iBehaviour.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "dlgscriptondisconnect.lastcard", "Прервать после ввода текущей карточки");
			iBehaviour.Add(new ItemInfo(1, langValue));
			langValue = Lang.Get(langPref + "dlgscriptondisconnect.continue", "Довести сценарий до конца");
			iBehaviour.Add(new ItemInfo(2, langValue));

			langValue = Lang.Get(langPref + "stopclicked.common", "Согласно общим настройкам");
			iStopClicked.Add(new ItemInfo(-1, langValue));
			langValue = Lang.Get(langPref + "stopclicked.continue", "Продолжать разговор");
			iStopClicked.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "stopclicked.disconnect", "Разрывать коммутацию");
			iStopClicked.Add(new ItemInfo(1, langValue));

			langValue = Lang.Get(langPref + "startdlgscript.common", "Согласно общим настройкам");
			iStartDialog.Add(new ItemInfo(-1, langValue));
			langValue = Lang.Get(langPref + "startdlgscript.commutation", "Только после коммутации");
			iStartDialog.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "startdlgscript.callback", "Сразу после поступления вызова");
			iStartDialog.Add(new ItemInfo(1, langValue));

			langValue = Lang.Get(langPref + "reserveline.common", "Согласно общим настройкам");
			iReserveLine.Add(new ItemInfo(-1, langValue));
			langValue = Lang.Get(langPref + "reserveline.afterquery", "После подтверждения оператора");
			iReserveLine.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "reserveline.beforequery", "Перед отправкой запроса оператору");
			iReserveLine.Add(new ItemInfo(1, langValue));

			langValue = Lang.Get(langPref + "callscript.common", "Согласно общим настройкам");
			iScriptCall.Add(new ItemInfo(-1, langValue));
			langValue = Lang.Get(langPref + "callscript.direct", "Прямой набор без сценария");
			iScriptCall.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "callscript.usescript", "Использовать сценарий набора задачи");
			iScriptCall.Add(new ItemInfo(1, langValue));

			// No general-settings choice here; the values 0 to 2 are stored directly in
			// IvrStopsTask.
			langValue = Lang.Get(langPref + "ivrswitch.freeoperator", "Продолжать выполнение в рамках задачи с освобождением оператора");
			iIvrSwitch.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "ivrswitch.exittask", "Осуществлять выход из задачи (с возможностью входа в другую задачу)");
			iIvrSwitch.Add(new ItemInfo(1, langValue));
			langValue = Lang.Get(langPref + "ivrswitch.waitcallback", "Оставлять оператора ожидающим обратного переключения");
			iIvrSwitch.Add(new ItemInfo(2, langValue));

			// iQueueOutput holds only the values 0 and 2. SetTaskInfo looks it up through GetItem,
			// so a stored 1 or any other number falls back to the first entry, 0.
			langValue = Lang.Get(langPref + "queueoutput.competition", "Конкурентный (первый абонент на всех операторов)");
			iQueueOutput.Add(new ItemInfo(0, langValue));
			langValue = Lang.Get(langPref + "queueoutput.distribution1times", "Однократно распределяемый, затем конкурентный");
			iQueueOutput.Add(new ItemInfo(2, langValue));
		}  

		/// <summary>
		/// Disposes each item's control before dropping the items, since RefreshSL creates fresh
		/// controls on every rebuild.
		/// </summary>
		private void ClearSL()
		{
			for (int i = 0; i < SL.Folders.Count; i++)
			{
				for (int k = 0; k < SL.Folders[i].Items.Count; k++)
				{
					((Control)SL.Folders[i].Items[k].Ctrl).Dispose();
				}
				SL.Folders[i].Items.Clear();
			}
			SL.Folders.Clear();
		}

		/// <summary>
		/// Rebuilds the whole tree for m_Task. Folders come in a fixed order: outgoing (output
		/// tasks), incoming (non-output IVR tasks), queue (IVR tasks), then common (always). An
		/// outgoing IVR task gets 0 outgoing, 1 queue, 2 common; a non-IVR incoming task has only
		/// the common folder, at 0.
		/// </summary>
		private void RefreshSL()
		{
			string langString = "", unit = "";
			string langPref = this.m_LangPref + "taskprops.voice.";

			// Width and height passed to each spin, text, combo and file-folder item.
			int w = 350, h = 100;
			// pickerHeight limits the file folder pickers to half the height of the screen's working area
			// less 20, with a ceiling of 400. For example, an 1040 px working area gives min(400,
			// 500) = 400, and a 600 px area gives 280.
			Rectangle scr = Screen.GetWorkingArea(RectangleToScreen(ClientRectangle));
			int pickerHeight = Math.Min(400, scr.Height / 2 - 20);

			// Placeholders; each is replaced by a new object before use.
			SettingsItem ss = new SettingsItem();
			SettingsFolder sf = new SettingsFolder();
			// Must come before any folder is added, because lookups go by folder position.
			ClearSL();

			// Both script lists begin with an empty string, so each script combo offers an empty
			// entry.
			ArrayList scriptDialScripts = new ArrayList();
			scriptDialScripts.Add("");
			ArrayList scriptQuery = new ArrayList();
			scriptQuery.Add("");

			// запрашиваем список сценариев в библиотеке
			ArrayList scriptInfos = ClientStatic.CP.CallCenter_Scripts_GetInfo(projectID);
			// SVCModule scripts feed both the dial-script and the result-script combos,
			// MainTalkModule scripts feed the query-script combo, and other types are dropped.
			foreach (CScriptInfo item in scriptInfos)
			{
				switch (item.Type)
				{
					case EScriptType.SVCModule:
						scriptDialScripts.Add(item);
						break;
					case EScriptType.MainTalkModule:
						scriptQuery.Add(item);
						break;
				}
			}

			// The outgoing folder is always first when present.
			if (m_Task.Parameters.IsOutputTask)
			{
				langString = Lang.Get(langPref + "outcomingheader", "Параметры исходящей задачи:");
				SL.Folders.Add(new SettingsFolder(langString, SL));
				// The folder just added is the last one, so the items that follow go into it.
				sf = SL.Folders[SL.Folders.Count - 1];

				// Items built only under a flag must be read and written under the same flag in
				// UpdateTask and SetTaskInfo.
				if (m_Task.Parameters.ProgressCall)
				{
					langString = Lang.Get(langPref + "maxprogresscalls", "Макс. число звонков при прогрессивном обзвоне:");
					unit = Lang.Get(langPref + "maxprogresscalls2", "на каждого оператора");
					ss = new SettingsItem();
					// The label is also the item's lookup name. Labels within a folder must be
					// unique and match the texts used in UpdateTask and SetTaskInfo.
					ss.InitSpin(SL, langString, unit, "", false, false, 5, 1, 100, 1, false, false, w, h, true, true, false);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);
				}

				// Predictive settings appear only for predictive tasks; the same flag guards their
				// reads in UpdateTask.
				if (m_Task.Parameters.PredictCall)
				{
					langString = Lang.Get(langPref + "predictprobability", "Ограничение на вероятность преждевременного звонка:");
					unit = Lang.Get(langPref + "percent", "%");
					ss = new SettingsItem();
					ss.InitSpin(SL, langString, unit, "", false, false, 0, 0, 300, 5, false, false, w, h, true, true, false);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);

					langString = Lang.Get(langPref + "predictlatevalue", "Величина запаздывания предиктивного набора:");
					unit = Lang.Get(langPref + "sec", "сек.");
					ss = new SettingsItem();
					ss.InitSpin(SL, langString, unit, "", false, false, 0, 0, 300, 5, false, false, w, h, true, true, false);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);
				}

				langString = Lang.Get(langPref + "busypause", "Пауза при сигнале «Занято»:");
				unit = Lang.Get(langPref + "sec", "сек.");
				ss = new SettingsItem();
				ss.InitSpin(SL, langString, unit, "", false, false, 60, 0, 3600, 10, false, false, w, h, true, true, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "busyattemptcount", "Число попыток при «Занято»:");
				ss = new SettingsItem();
				ss.InitSpin(SL, langString, "", "", false, false, 10, 1, 100, 1, false, false, w, h, true, true, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "notrespondpause", "Пауза при сигнале «Не отвечает»:");
				unit = Lang.Get(langPref + "min", "мин.");
				ss = new SettingsItem();
				// Shown in minutes: SetTaskInfo divides the stored value by 60 and UpdateTask
				// multiplies it by 60. A stored 600 therefore appears as 10 and is saved back as
				// 600.
				ss.InitSpin(SL, langString, unit, "", false, false, 10, 0, 600, 5, false, false, w, h, true, true, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "notrespondattemptcount", "Число попыток при «Не отвечает»:");
				ss = new SettingsItem();
				ss.InitSpin(SL, langString, "", "", false, false, 5, 1, 100, 1, false, false, w, h, true, true, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "waitconnecttime", "Время попытки установления соединения:");
				unit = Lang.Get(langPref + "sec", "сек.");
				ss = new SettingsItem();
				ss.InitSpin(SL, langString, unit, "", false, false, 40, 10, 300, 5, false, false, w, h, true, true, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "callerid", "Подставляемый номер телефона (CallerId):");
				ss = new SettingsItem();
				ss.InitText(SL, langString, "", "", false, false, "", false, w, h);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "skipfax", "Пропускать обработку вызова при ответе факс-автомата");
				ss = new SettingsItem();
				// InitCheck items carry only a checkbox and are read with RetChk.
				ss.InitCheck(SL, langString, langString, "", false, false, 8);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				// Only IVR tasks get this combo; for other outgoing tasks UpdateTask stores 0.
				if (m_Task.Parameters.TaskType == ETaskType.Ivr)
				{
					langString = Lang.Get(langPref + "ivrswitch", "Поведение при переключении абонента на сценарий IVR:");
					ss = new SettingsItem();
					ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iIvrSwitch, false);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);
				}

				// Always present in the outgoing folder, unlike the IVR switch above it.
				langString = Lang.Get(langPref + "dialmode", "Режим набора номеров:");
				ss = new SettingsItem();
				// Choosing value 1 here makes UpdateTask keep the dial script below; any other
				// value stores an empty script.
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iScriptCall, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "dialscript", "Служебный сценарий набора номера абонента:");
				ss = new SettingsItem();
				// Uses the script list that starts with the empty entry.
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, -1, scriptDialScripts, true);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);
			}


			// Incoming IVR tasks get this folder; outgoing IVR tasks carry the IVR switch combo in
			// the outgoing folder instead.
			if (!m_Task.Parameters.IsOutputTask && m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				langString = Lang.Get(langPref + "incomingheader", "Параметры входящей задачи:");
				SL.Folders.Add(new SettingsFolder(langString, SL));
				sf = SL.Folders[SL.Folders.Count - 1];

				langString = Lang.Get(langPref + "ivrswitch", "Поведение при переключении абонента на сценарий IVR:");
				ss = new SettingsItem();
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iIvrSwitch, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				// Filled from iQueueOutput, whose values are 0 and 2.
				langString = Lang.Get(langPref + "queueoutputmode", "Режим вывода абонентов из очереди при освобождении операторов:");
				ss = new SettingsItem();
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iQueueOutput, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);
			}


			// Every IVR task gets the queue folder, placed after any outgoing or incoming folder.
			if (m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				langString = Lang.Get(langPref + "queueheader", "Параметры очереди:");
				SL.Folders.Add(new SettingsFolder(langString, SL));
				sf = SL.Folders[SL.Folders.Count - 1];

				langString = Lang.Get(langPref + "usequeue", "Использовать очередь");
				ss = new SettingsItem();
				ss.InitCheck(SL, langString, langString, "", true, false, 8);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				// Only for outgoing IVR tasks with progressive calling.
				if (m_Task.Parameters.ProgressCall && m_Task.Parameters.IsOutputTask)
				{
					langString = Lang.Get(langPref + "usequeueinprogress", "Помещать в очередь при прогрессивном обзвоне");
					ss = new SettingsItem();
					ss.InitCheck(SL, langString, langString, "", true, false, 8);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);
				}

				// The count limit applies to outgoing IVR tasks with progressive or predictive
				// calling, and the time limit below to incoming IVR tasks. A task gets at most one
				// of the two.
				if (m_Task.Parameters.IsOutputTask)
				{
					if (m_Task.Parameters.ProgressCall || m_Task.Parameters.PredictCall)
					{
						langString = Lang.Get(langPref + "limitqueuecount", "Ограничивать максимальное число абонентов в очереди:");
						ss = new SettingsItem();
						// Unlike the plain spins this one is created with the fifth argument true
						// and is also read with RetChk. An unchecked box is stored as 0.
						ss.InitSpin(SL, langString, "", "", true, true, 5, 1, 100, 1, false, false, w, h, true, true, false);
						((Control)ss.Ctrl).Enabled = m_EditMode;
						sf.Items.Add(ss);
					}
				}

				if (!m_Task.Parameters.IsOutputTask)
				{
					langString = Lang.Get(langPref + "limitqueuetime", "Ограничивать время в очереди:");
					unit = Lang.Get(langPref + "min", "мин.");
					ss = new SettingsItem();
					// Same pattern: unchecked stores 0, and SetTaskInfo shows 10 when the stored
					// limit is 0.
					ss.InitSpin(SL, langString, unit, "", true, false, 10, 1, 90, 1, false, false, w, h, true, true, false);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);
				}

				langString = Lang.Get(langPref + "melodyqueue", "Воспроизведение в очереди:");
				ss = new SettingsItem();
				// Its height is capped by pickerHeight and it receives m_projectID; the checkbox
				// state decides whether a file name is stored.
				ss.InitIvrFileFolder(SL, langString, "", "", true, false, "", false, w, -1, true, true, true, false, "", pickerHeight, m_projectID);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);
			}


			// The common folder always exists and is always last.
			langString = Lang.Get(langPref + "commonpropsheader", "Общие параметры:");
			SL.Folders.Add(new SettingsFolder(langString, SL));
			sf = SL.Folders[SL.Folders.Count - 1];

			// First item of the common folder, present for every task type.
			langString = Lang.Get(langPref + "successtime", "Задача не выполнена при времени коммутации менее:");
			unit = Lang.Get(langPref + "sec", "сек.");
			ss = new SettingsItem();
			ss.InitSpin(SL, langString, unit, "", false, false, 0, 0, 600, 5, false, false, w, h, true, true, false);
			((Control)ss.Ctrl).Enabled = m_EditMode;
			sf.Items.Add(ss);

			if (m_Task.Parameters.IsOutputTask)
			{
				langString = Lang.Get(langPref + "timenotsufficientasbusy", "Учитывать результат о недостаточном времени коммутации по аналогии с результатом «Занято»");
				ss = new SettingsItem();
				ss.InitCheck(SL, langString, langString, "", false, false, 8);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);
			}

			langString = Lang.Get(langPref + "maxhandletime", "Максимальная продолжительность разговора:");
			unit = Lang.Get(langPref + "sec", "сек.");
			ss = new SettingsItem();
			// The checkbox turns the limit on; unchecked stores 0.
			ss.InitSpin(SL, langString, unit, "", true, false, 0, 0, 600, 5, false, false, w, h, true, true, false);
			((Control)ss.Ctrl).Enabled = m_EditMode;
			sf.Items.Add(ss);

			langString = Lang.Get(langPref + "melodyflash", "Воспроизведение во FLASH-буфере:");
			ss = new SettingsItem();
			ss.InitIvrFileFolder(SL, langString, "", "", true, false, "", false, w, -1, true, true, true, false, "", pickerHeight, m_projectID);
			((Control)ss.Ctrl).Enabled = m_EditMode;
			sf.Items.Add(ss);

			langString = Lang.Get(langPref + "effortresultscript", "Служебный сценарий обработки результата звонка/попытки:");
			ss = new SettingsItem();
			// The checkbox sets UseScriptResult and the combo's value becomes ScriptResult.
			ss.InitCombo(SL, langString, "", "", true, false, "", false, w, -1, scriptDialScripts, true);
			((Control)ss.Ctrl).Enabled = m_EditMode;
			sf.Items.Add(ss);

			langString = Lang.Get(langPref + "dlgscriptonlyoperators", "Переводить диалоговый сценарий только на операторов задачи");
			ss = new SettingsItem();
			ss.InitCheck(SL, langString, langString, "", false, false, 8);
			((Control)ss.Ctrl).Enabled = m_EditMode;
			sf.Items.Add(ss);


			// The remaining combos exist only for IVR tasks and sit in the common folder.
			if (m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				// Built with InitLine and given no label, so it is never looked up.
				ss = new SettingsItem();
				ss.InitLine(SL);
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "recordtype", "Режим записи разговоров:");
				ss = new SettingsItem();
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iRecordType, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "dlgscriptafterdisconnect", "Поведение сценария диалога после разрыва коммутации:");
				ss = new SettingsItem();
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iBehaviour, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "commutationafterstopclicked", "При нажатии на СТОП в диалоговой форме:");
				ss = new SettingsItem();
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iStopClicked, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				langString = Lang.Get(langPref + "dlgscriptstart", "Момент запуска сценария диалога:");
				ss = new SettingsItem();
				ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iStartDialog, false);
				((Control)ss.Ctrl).Enabled = m_EditMode;
				sf.Items.Add(ss);

				// Operator-query items exist only when OperatorShowQuery is set. Otherwise
				// UpdateTask leaves ReserveLineBeforeQuery, ScriptQuery and UseScriptQuery
				// unchanged.
				if (m_Task.Parameters.OperatorShowQuery)
				{
					langString = Lang.Get(langPref + "linereserve", "Резервирование внешней линии:");
					ss = new SettingsItem();
					ss.InitCombo(SL, langString, "", "", false, false, "", false, w, 250, iReserveLine, false);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);

					langString = Lang.Get(langPref + "querydlgscript", "Сценарий запроса на дозвон:");
					ss = new SettingsItem();
					// Created with the fifth argument true and read back with RetChk as well as
					// RetVal.
					ss.InitCombo(SL, langString, "", "", true, false, "", false, w, 250, scriptQuery, true);
					((Control)ss.Ctrl).Enabled = m_EditMode;
					sf.Items.Add(ss);
				}
			}

			// Called once, after all folders and items are in place.
			SL.UpdatePositions();
		}

		/// <summary>
		/// Copies the control values back into m_Task folder by folder, advancing the folder index
		/// by the same conditions as RefreshSL. Missing items read as null or false through RetVal
		/// and RetChk, and Convert.ToInt32 turns null into 0.
		/// </summary>
		private void UpdateTask()
		{
			string langString = "";
			string langPref = this.m_LangPref + "taskprops.voice.";

			// Index of the folder being read. It is incremented after each optional folder, so the
			// common folder is found wherever it ended up.
			int folder = 0;
			if (m_Task.Parameters.IsOutputTask)
			{
				if (m_Task.Parameters.ProgressCall)
				{
					langString = Lang.Get(langPref + "maxprogresscalls", "Макс. число звонков при прогрессивном обзвоне:");
					m_Task.Parameters.ProgressCallMaxCount = Convert.ToInt32(RetVal(folder, langString));
				}

				// Guarded by the same flag as in RefreshSL, so only items that exist are read.
				if (m_Task.Parameters.PredictCall)
				{
					langString = Lang.Get(langPref + "predictprobability", "Ограничение на вероятность преждевременного звонка:");
					m_Task.Parameters.PredictCallErrProbability = Convert.ToInt32(RetVal(folder, langString));

					langString = Lang.Get(langPref + "predictlatevalue", "Величина запаздывания предиктивного набора:");
					m_Task.Parameters.PredictCallOffsetSec = Convert.ToInt32(RetVal(folder, langString));
				}

				langString = Lang.Get(langPref + "busypause", "Пауза при сигнале «Занято»:");
				m_Task.Parameters.PauseWhenBusy = Convert.ToInt32(RetVal(folder, langString));

				langString = Lang.Get(langPref + "busyattemptcount", "Число попыток при «Занято»:");
				m_Task.Parameters.MaxEffortCountBusy = Convert.ToInt32(RetVal(folder, langString));

				langString = Lang.Get(langPref + "notrespondpause", "Пауза при сигнале «Не отвечает»:");
				// Minutes in the spin become seconds: 10 becomes 600.
				m_Task.Parameters.PauseWhenNotRespond = Convert.ToInt32(RetVal(folder, langString)) * 60;

				langString = Lang.Get(langPref + "notrespondattemptcount", "Число попыток при «Не отвечает»:");
				m_Task.Parameters.MaxEffortCountNotRespond = Convert.ToInt32(RetVal(folder, langString));

				langString = Lang.Get(langPref + "waitconnecttime", "Время попытки установления соединения:");
				m_Task.Parameters.TryConnectTime = Convert.ToInt32(RetVal(folder, langString));

				langString = Lang.Get(langPref + "callerid", "Подставляемый номер телефона (CallerId):");
				m_Task.Parameters.DialCallerId = RetVal(folder, langString).ToString();

				langString = Lang.Get(langPref + "skipfax", "Пропускать обработку вызова при ответе факс-автомата");
				m_Task.ExtraParameters.SkipFax = RetChk(folder, langString);

				langString = Lang.Get(langPref + "ivrswitch", "Поведение при переключении абонента на сценарий IVR:");
				if (m_Task.Parameters.TaskType == ETaskType.Ivr)
				{
					// Combo values are ItemInfo entries from the lists, so the stored number is
					// the entry's Value.
					m_Task.ExtraParameters.IvrStopsTask = (int)((ItemInfo)RetVal(folder, langString)).Value;
				}
				else
				{
					// Non-IVR outgoing tasks have no such combo, so the setting is reset to 0.
					m_Task.ExtraParameters.IvrStopsTask = 0;
				}

				langString = Lang.Get(langPref + "dialmode", "Режим набора номеров:");
				// Read for every outgoing task, because RefreshSL always builds this combo.
				m_Task.ExtraParameters.ScriptCallType = (int)((ItemInfo)RetVal(folder, langString)).Value;

				langString = Lang.Get(langPref + "dialscript", "Служебный сценарий набора номера абонента:");
				// 1 is the "use the task's dial script" entry of iScriptCall. With direct dial (0)
				// or general settings (-1) the script name is cleared.
				if (m_Task.ExtraParameters.ScriptCallType == 1)
				{
					m_Task.ExtraParameters.ScriptCall = RetVal(folder, langString).ToString();
				}
				else
				{
					m_Task.ExtraParameters.ScriptCall = "";
				}

				// Moves past the outgoing folder.
				folder++;
			}


			if (!m_Task.Parameters.IsOutputTask)
			{
				if (m_Task.Parameters.TaskType == ETaskType.Ivr)
				{
					langString = Lang.Get(langPref + "ivrswitch", "Поведение при переключении абонента на сценарий IVR:");
					m_Task.ExtraParameters.IvrStopsTask = (int)((ItemInfo)RetVal(folder, langString)).Value;

					langString = Lang.Get(langPref + "queueoutputmode", "Режим вывода абонентов из очереди при освобождении операторов:");// модификация переменной langString
					m_Task.ExtraParameters.QueueOutputMode = (int)((ItemInfo)RetVal(folder, langString)).Value;

					folder++;
				}
				else
				{
					// Incoming non-IVR tasks have no incoming folder, so the index does not move
					// and both values are reset.
					m_Task.ExtraParameters.IvrStopsTask = 0;
					m_Task.ExtraParameters.QueueOutputMode = 0;
				}
			}


			// folder now points at the queue folder, whatever came before it.
			if (m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				langString = Lang.Get(langPref + "usequeue", "Использовать очередь");
				m_Task.Parameters.QueueUse = RetChk(folder, langString);

				if (m_Task.Parameters.ProgressCall && m_Task.Parameters.IsOutputTask)
				{
					langString = Lang.Get(langPref + "usequeueinprogress", "Помещать в очередь при прогрессивном обзвоне");
					// When this item is absent (not progressive or not outgoing),
					// ProgressCallKeepQueue keeps its old value.
					m_Task.Parameters.ProgressCallKeepQueue = RetChk(folder, langString);
				}

				if (m_Task.Parameters.IsOutputTask)
				{
					if (m_Task.Parameters.ProgressCall || m_Task.Parameters.PredictCall)
					{
						langString = Lang.Get(langPref + "limitqueuecount", "Ограничивать максимальное число абонентов в очереди:");
						// The checkbox decides. Unchecked stores 0, which SetTaskInfo shows as
						// unchecked; checked stores the spin value, for example 7.
						if (!RetChk(folder, langString))
						{
							m_Task.Parameters.QueueMaxCount = 0;
						}
						else
						{
							m_Task.Parameters.QueueMaxCount = Convert.ToInt32(RetVal(folder, langString));
						}
					}
				}

				if (!m_Task.Parameters.IsOutputTask)
				{
					langString = Lang.Get(langPref + "limitqueuetime", "Ограничивать время в очереди:");
					if (!RetChk(folder, langString))
					{
						m_Task.Parameters.QueueMaxTimeMinutes = 0;
					}
					else
					{
						m_Task.Parameters.QueueMaxTimeMinutes = Convert.ToInt32(RetVal(folder, langString));
					}
				}

				langString = Lang.Get(langPref + "melodyqueue", "Воспроизведение в очереди:");
				// Unchecked stores an empty file name, which SetTaskInfo again shows as unchecked.
				if (!RetChk(folder, langString))
				{
					m_Task.ExtraParameters.MelodyQueue = "";
				}
				else
				{
					m_Task.ExtraParameters.MelodyQueue = RetVal(folder, langString).ToString();
				}

				// Cleared for every IVR task, whatever the queue settings.
				m_Task.Parameters.QueueRandomFromPath = "";
				m_Task.Parameters.QueueMusic = "";

				// Moves past the queue folder to the common folder.
				folder++;
			}

			langString = Lang.Get(langPref + "successtime", "Задача не выполнена при времени коммутации менее:");
			// The common folder, reached through the increments above.
			m_Task.Parameters.MinTimeToCheckDone = Convert.ToInt32(RetVal(folder, langString));

			if (m_Task.Parameters.IsOutputTask)
			{
				langString = Lang.Get(langPref + "timenotsufficientasbusy", "Учитывать результат о недостаточном времени коммутации по аналогии с результатом «Занято»");
				m_Task.ExtraParameters.TimeNotSufficientAsBusy = RetChk(folder, langString);
			}

			langString = Lang.Get(langPref + "maxhandletime", "Максимальная продолжительность разговора:");
			// ControlMaxTime 0 stands for the unchecked state; SetTaskInfo checks the box only
			// when the value is above 0.
			if (RetChk(folder, langString))
			{
				m_Task.ExtraParameters.ControlMaxTime = Convert.ToInt32(RetVal(folder, langString));
			}
			else
			{
				m_Task.ExtraParameters.ControlMaxTime = 0;
			}

			langString = Lang.Get(langPref + "melodyflash", "Воспроизведение во FLASH-буфере:");
			if (!RetChk(folder, langString))
			{
				m_Task.ExtraParameters.MelodyFlash = "";
			}
			else
			{
				m_Task.ExtraParameters.MelodyFlash = RetVal(folder, langString).ToString();
			}

			langString = Lang.Get(langPref + "effortresultscript", "Служебный сценарий обработки результата звонка/попытки:");
			m_Task.ExtraParameters.UseScriptResult = RetChk(folder, langString);
			// Convert.ToString returns an empty string for null, so a missing item yields "".
			m_Task.ExtraParameters.ScriptResult = Convert.ToString(RetVal(folder, langString));

			langString = Lang.Get(langPref + "dlgscriptonlyoperators", "Переводить диалоговый сценарий только на операторов задачи");
			m_Task.ExtraParameters.ProceedTALKOnlyOperators = RetChk(folder, langString);

			// Forced to false on every read of TaskInfo.
			m_Task.Parameters.DeleteAfterSuccess = false;


			if (m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				langString = Lang.Get(langPref + "recordtype", "Режим записи разговоров:");
				// Each cast expects the combo to return an ItemInfo entry from its list.
				m_Task.ExtraParameters.RecordType = (int)((ItemInfo)RetVal(folder, langString)).Value;

				langString = Lang.Get(langPref + "dlgscriptafterdisconnect", "Поведение сценария диалога после разрыва коммутации:");
				m_Task.ExtraParameters.TalkScriptBehaviour = (int)((ItemInfo)RetVal(folder, langString)).Value;

				langString = Lang.Get(langPref + "commutationafterstopclicked", "При нажатии на СТОП в диалоговой форме:");
				m_Task.ExtraParameters.AbortWhenStopClicked = (int)((ItemInfo)RetVal(folder, langString)).Value;

				langString = Lang.Get(langPref + "dlgscriptstart", "Момент запуска сценария диалога:");
				m_Task.ExtraParameters.StartDialogOnIncomingCall = (int)((ItemInfo)RetVal(folder, langString)).Value;

				if (m_Task.Parameters.OperatorShowQuery)
				{
					langString = Lang.Get(langPref + "linereserve", "Резервирование внешней линии:");
					m_Task.ExtraParameters.ReserveLineBeforeQuery =(int)((ItemInfo)RetVal(folder, langString)).Value;

					langString = Lang.Get(langPref + "querydlgscript", "Сценарий запроса на дозвон:");
					m_Task.ExtraParameters.ScriptQuery = RetVal(folder, langString).ToString();
					// ScriptQuery is stored even when the box is unchecked; UseScriptQuery records
					// the box.
					m_Task.ExtraParameters.UseScriptQuery = RetChk(folder, langString);
				}
			}
		}

		/// <summary>
		/// Returns the Value of the item named Name in folder number Folder. It returns null when
		/// the folder index is out of range, the name is not found, or the access throws for any
		/// other reason.
		/// </summary>
		private object RetVal(int Folder, string Name)
		{
			try
			{
				return SL.Folders[Folder].Items.GetByName(Name).Ctrl.Value;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Same lookup for the checkbox state; any failure reads as false.
		/// </summary>
		private bool RetChk(int Folder, string Name)
		{
			try
			{
				return SL.Folders[Folder].Items.GetByName(Name).Ctrl.Checked;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Fills the items built by RefreshSL from m_Task, advancing the folder index by the same
		/// rules as UpdateTask. SetVal and SetChk ignore missing items, but the list lookups run
		/// before those calls and need the stored number to be in the list.
		/// </summary>
		private void SetTaskInfo()
		{
			string langString = "";
			string langPref = this.m_LangPref + "taskprops.voice.";

			int folder = 0;
			// Outgoing folder first, as in RefreshSL.
			if (m_Task.Parameters.IsOutputTask)
			{

				if (m_Task.Parameters.ProgressCall)
				{
					langString = Lang.Get(langPref + "maxprogresscalls", "Макс. число звонков при прогрессивном обзвоне:");
					SetVal(folder, langString, m_Task.Parameters.ProgressCallMaxCount);
				}

				if (m_Task.Parameters.PredictCall)
				{
					langString = Lang.Get(langPref + "predictprobability", "Ограничение на вероятность преждевременного звонка:");
					SetVal(folder, langString, m_Task.Parameters.PredictCallErrProbability);

					langString = Lang.Get(langPref + "predictlatevalue", "Величина запаздывания предиктивного набора:");
					SetVal(folder, langString, m_Task.Parameters.PredictCallOffsetSec);
				}

				langString = Lang.Get(langPref + "busypause", "Пауза при сигнале «Занято»:");
				SetVal(folder, langString, m_Task.Parameters.PauseWhenBusy);

				langString = Lang.Get(langPref + "busyattemptcount", "Число попыток при «Занято»:");
				SetVal(folder, langString, m_Task.Parameters.MaxEffortCountBusy);

				langString = Lang.Get(langPref + "notrespondpause", "Пауза при сигнале «Не отвечает»:");
				// Seconds are shown as whole minutes: 600 becomes 10.
				SetVal(folder, langString, m_Task.Parameters.PauseWhenNotRespond / 60);
				langString = Lang.Get(langPref + "notrespondattemptcount", "Число попыток при «Не отвечает»:");
				SetVal(folder, langString, m_Task.Parameters.MaxEffortCountNotRespond);

				langString = Lang.Get(langPref + "waitconnecttime", "Время попытки установления соединения:");
				SetVal(folder, langString, m_Task.Parameters.TryConnectTime);

				langString = Lang.Get(langPref + "callerid", "Подставляемый номер телефона (CallerId):");
				SetVal(folder, langString, m_Task.Parameters.DialCallerId);

				langString = Lang.Get(langPref + "skipfax", "Пропускать обработку вызова при ответе факс-автомата");
				SetChk(folder, langString, m_Task.ExtraParameters.SkipFax);

				langString = Lang.Get(langPref + "ivrswitch", "Поведение при переключении абонента на сценарий IVR:");
				if (m_Task.Parameters.TaskType == ETaskType.Ivr)
				{
					// ArrayList.IndexOf uses Equals, so this finds an entry only if ItemInfo
					// equality matches the probe built from the stored number. The entry from the
					// list is then passed, so the combo gets its own object.
					SetVal(folder, langString, iIvrSwitch[iIvrSwitch.IndexOf(new ItemInfo(m_Task.ExtraParameters.IvrStopsTask))]);
				}

				langString = Lang.Get(langPref + "dialmode", "Режим набора номеров:");
				SetVal(folder, langString, iScriptCall[iScriptCall.IndexOf(new ItemInfo(m_Task.ExtraParameters.ScriptCallType))]);

				langString = Lang.Get(langPref + "dialscript", "Служебный сценарий набора номера абонента:");
				// The script name is set even when the dial mode is not 1.
				SetVal(folder, langString, m_Task.ExtraParameters.ScriptCall);

				folder++;
			}


			if (!m_Task.Parameters.IsOutputTask && m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				langString = Lang.Get(langPref + "ivrswitch", "Поведение при переключении абонента на сценарий IVR:");
				SetVal(folder, langString, iIvrSwitch[iIvrSwitch.IndexOf(new ItemInfo(m_Task.ExtraParameters.IvrStopsTask))]);

				langString = Lang.Get(langPref + "queueoutputmode", "Режим вывода абонентов из очереди при освобождении операторов:");
				// GetItem is used here instead of IndexOf, so a value not in iQueueOutput selects
				// its first entry, value 0.
				SetVal(folder, langString, GetItem(iQueueOutput, m_Task.ExtraParameters.QueueOutputMode));

				folder++;
			}


			if (m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				langString = Lang.Get(langPref + "usequeue", "Использовать очередь");
				SetChk(folder, langString, m_Task.Parameters.QueueUse);

				if (m_Task.Parameters.ProgressCall && m_Task.Parameters.IsOutputTask)
				{
					langString = Lang.Get(langPref + "usequeueinprogress", "Помещать в очередь при прогрессивном обзвоне");
					// With the queue off, the progressive-queue box is shown unchecked whatever
					// the stored value.
					if (m_Task.Parameters.QueueUse)
					{
						SetChk(folder, langString, m_Task.Parameters.ProgressCallKeepQueue);
					}
					else
					{
						SetChk(folder, langString, false);
					}
				}

				if (m_Task.Parameters.IsOutputTask)
				{
					if (m_Task.Parameters.ProgressCall || m_Task.Parameters.PredictCall)
					{
						langString = Lang.Get(langPref + "limitqueuecount", "Ограничивать максимальное число абонентов в очереди:");
						// 0 means no limit: the box is cleared and the spin is preset to 5, so
						// turning the limit on starts from there.
						if (m_Task.Parameters.QueueMaxCount == 0)
						{
							SetChk(folder, langString, false);
							SetVal(folder, langString, 5);
						}
						else
						{
							SetChk(folder, langString, true);
							SetVal(folder, langString, m_Task.Parameters.QueueMaxCount);
						}
					}
				}

				if (!m_Task.Parameters.IsOutputTask)
				{
					langString = Lang.Get(langPref + "limitqueuetime", "Ограничивать время в очереди:");
					// Same for time in the queue, with 10 minutes preset.
					if (m_Task.Parameters.QueueMaxTimeMinutes == 0)
					{
						SetChk(folder, langString, false);
						SetVal(folder, langString, 10);
					}
					else
					{
						SetChk(folder, langString, true);
						SetVal(folder, langString, m_Task.Parameters.QueueMaxTimeMinutes);
					}
				}

				langString = Lang.Get(langPref + "melodyqueue", "Воспроизведение в очереди:");
				// An empty file name shows as unchecked; the name is written into the picker
				// either way.
				if (m_Task.ExtraParameters.MelodyQueue == "")
				{
					SetChk(folder, langString, false);
				}
				else
				{
					SetChk(folder, langString, true);
				}
				SetVal(folder, langString, m_Task.ExtraParameters.MelodyQueue);

				folder++;
			}

			langString = Lang.Get(langPref + "successtime", "Задача не выполнена при времени коммутации менее:");
			SetVal(folder, langString, m_Task.Parameters.MinTimeToCheckDone);

			if (m_Task.Parameters.IsOutputTask)
			{
				langString = Lang.Get(langPref + "timenotsufficientasbusy", "Учитывать результат о недостаточном времени коммутации по аналогии с результатом «Занято»");
				SetChk(folder, langString, m_Task.ExtraParameters.TimeNotSufficientAsBusy);
			}

			langString = Lang.Get(langPref + "maxhandletime", "Максимальная продолжительность разговора:");
			// Checked only for a positive limit; the spin gets the value even when it is 0.
			SetChk(folder, langString, (m_Task.ExtraParameters.ControlMaxTime > 0));
			SetVal(folder, langString, m_Task.ExtraParameters.ControlMaxTime);

			langString = Lang.Get(langPref + "melodyflash", "Воспроизведение во FLASH-буфере:");
			if (m_Task.ExtraParameters.MelodyFlash == "")
			{
				SetChk(folder, langString, false);
			}
			else
			{
				SetChk(folder, langString, true);
			}
			SetVal(folder, langString, m_Task.ExtraParameters.MelodyFlash);

			langString = Lang.Get(langPref + "effortresultscript", "Служебный сценарий обработки результата звонка/попытки:");
			SetChk(folder, langString, m_Task.ExtraParameters.UseScriptResult);
			SetVal(folder, langString, m_Task.ExtraParameters.ScriptResult);

			langString = Lang.Get(langPref + "dlgscriptonlyoperators", "Переводить диалоговый сценарий только на операторов задачи");
			SetChk(folder, langString, m_Task.ExtraParameters.ProceedTALKOnlyOperators);


			if (m_Task.Parameters.TaskType == ETaskType.Ivr)
			{
				langString = Lang.Get(langPref + "recordtype", "Режим записи разговоров:");
				// Same IndexOf lookup as for iIvrSwitch; the stored RecordType must be 0, 1 or 2
				// for an entry to be found.
				SetVal(folder, langString, iRecordType[iRecordType.IndexOf(new ItemInfo(m_Task.ExtraParameters.RecordType))]);

				langString = Lang.Get(langPref + "dlgscriptafterdisconnect", "Поведение сценария диалога после разрыва коммутации:");
				// TalkScriptBehaviour must be one of -1 to 2 for an entry to be found.
				SetVal(folder, langString, iBehaviour[iBehaviour.IndexOf(new ItemInfo(m_Task.ExtraParameters.TalkScriptBehaviour))]);

				langString = Lang.Get(langPref + "commutationafterstopclicked", "При нажатии на СТОП в диалоговой форме:");
				// AbortWhenStopClicked must be one of -1 to 1 for an entry to be found.
				SetVal(folder, langString, iStopClicked[iStopClicked.IndexOf(new ItemInfo(m_Task.ExtraParameters.AbortWhenStopClicked))]);

				langString = Lang.Get(langPref + "dlgscriptstart", "Момент запуска сценария диалога:");
				SetVal(folder, langString, iStartDialog[iStartDialog.IndexOf(new ItemInfo(m_Task.ExtraParameters.StartDialogOnIncomingCall))]);

				if (m_Task.Parameters.OperatorShowQuery)
				{
					langString = Lang.Get(langPref + "linereserve", "Резервирование внешней линии:");
					SetVal(folder, langString, iReserveLine[iReserveLine.IndexOf(new ItemInfo(m_Task.ExtraParameters.ReserveLineBeforeQuery))]);

					langString = Lang.Get(langPref + "querydlgscript", "Сценарий запроса на дозвон:");
					SetVal(folder, langString, m_Task.ExtraParameters.ScriptQuery);
					SetChk(folder, langString, m_Task.ExtraParameters.UseScriptQuery);
				}
			}
		}

		/// <summary>
		/// Sets an item's Value. A failed lookup or assignment is silently ignored.
		/// </summary>
		private void SetVal(int Folder, string Name, object Value)
		{
			try
			{
				SL.Folders[Folder].Items.GetByName(Name).Ctrl.Value = Value;
			}
			catch { }
		}

		/// <summary>
		/// Returns the first ItemInfo whose Value equals Value, otherwise the first entry of Array,
		/// or null when Array is empty. With iQueueOutput holding 0 and 2, a Value of 2 returns the
		/// second entry and a Value of 1 returns the first.
		/// </summary>
		private object GetItem(ArrayList Array, object Value)
		{
			foreach (ItemInfo item in Array)
			{
				if (item.Value.Equals(Value))
				{
					return item;
				}
			}

			try
			{
				// Indexing an empty ArrayList throws, and the catch turns that into null.
				return Array[0];
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Sets an item's checkbox; any failure is ignored.
		/// </summary>
		private void SetChk(int Folder, string Name, bool Value)
		{
			try
			{
				SL.Folders[Folder].Items.GetByName(Name).Ctrl.Checked = Value;
			}
			catch { }
		}
	}
}
