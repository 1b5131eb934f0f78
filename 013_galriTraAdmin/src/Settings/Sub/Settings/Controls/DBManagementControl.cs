/*
 * Database maintenance panel for the admin settings: each button sits beside a label describing
 * its operation, and the handlers shown call server methods through ClientStatic.CP and report
 * through ClientStatic.Notify. The constructor builds the controls, writes localized texts, then
 * applies the caller's color group. Resizing switches every button between three width and caption
 * levels, chosen by the space right of the labels. Database backup is started asynchronously, and
 * a callback reads the server's result. Most ISettingItem members do nothing, because the panel
 * holds no value.
 */
using System;
using galriTra.Controls;
using lanvaria.Objects;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public partial class DBManagementControl : System.Windows.Forms.UserControl, ISettingItem
	{
		#region Fields
		/// <summary>
		/// Container disposed in Dispose; the designer code does not assign it, so it stays null
		/// here.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaBevel Bevel;

		/// <summary>
		/// Prefix for every localization key; each Lang.Get call appends a key suffix and passes a
		/// Russian default text alongside.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.settings.db.";
		
		/// <summary>
		/// Button widths for caption levels 0, 1 and 2; the SizeChanged handler checks the free
		/// width against m_BtnSize2 first, then m_BtnSize1, so the three values must rise in that
		/// order.
		/// </summary>
		private int m_BtnSize0 = 96;
		private int m_BtnSize1 = 172;
		private int m_BtnSize2 = 232;
		
		private galriTra.Controls.lanvariaButton btnOptimizeDb;
		private galriTra.Controls.lanvariaLabel lOptimizeDb;
		private galriTra.Controls.lanvariaLabel lOptimizeRemove;
		private galriTra.Controls.lanvariaButton btnOptimizeRemoveDb;
		private galriTra.Controls.lanvariaSpinEdit2 spDays;
		private galriTra.Controls.lanvariaButton btnClearTask;
		private galriTra.Controls.lanvariaLabel lClearTask;
		private galriTra.Controls.lanvariaButton btnSeedResources;
		private galriTra.Controls.lanvariaLabel lSeedResources;
		private galriTra.Controls.lanvariaButton btnSeedStatistics;
		private galriTra.Controls.lanvariaLabel lSeedStatistics;
		private galriTra.Controls.lanvariaButton btnBackup;
		private galriTra.Controls.lanvariaLabel lBackup;
		private galriTra.Controls.lanvariaButton btnBackupScripts;
		private galriTra.Controls.lanvariaLabel lBackupScripts;
		protected EColorGroup m_ColorGroup;
		

		#endregion
		#region Constructor
		/// <summary>
		/// InitializeComponent must run first, since SetLanguage writes into the controls it
		/// creates; the color group then replaces the Green group the designer sets and turns
		/// UseColorGroup on.
		/// </summary>
		public DBManagementControl(EColorGroup cg)
		{
			this.InitializeComponent();
			this.SetLanguage();
			this.m_ColorGroup = cg;
			this.btnSeedResources.UseColorGroup = true;
			this.btnSeedResources.ColorGroup = cg;
			this.btnSeedStatistics.UseColorGroup = true;
			this.btnSeedStatistics.ColorGroup = cg;
			this.btnClearTask.UseColorGroup = true;
			this.btnClearTask.ColorGroup = cg;
			this.btnOptimizeDb.UseColorGroup = true;
			this.btnOptimizeDb.ColorGroup = cg;
			this.btnOptimizeRemoveDb.UseColorGroup = true;
			this.btnOptimizeRemoveDb.ColorGroup = cg;
			this.btnBackup.UseColorGroup = true;
			this.btnBackup.ColorGroup = cg;
			this.btnBackupScripts.UseColorGroup = true;
			this.btnBackupScripts.ColorGroup = cg;
			this.spDays.UseColorGroup = true;
			this.spDays.ColorGroup = cg;
		}
		#endregion
		#region Logic
		/// <summary>
		/// Writes the long label texts and the level-0 button captions (keys ending in 1);
		/// UpdateButtonSize rewrites the captions whenever the control is resized.
		/// </summary>
		private void SetLanguage()
		{
			this.lSeedResources.Text = Lang.Get(m_LangPref + "lbldbseed", "Удалить несуществующие связи (проекты, задачи, операторы) из пространственной БД с сохранением статистики");
			this.btnSeedResources.Text = Lang.Get(m_LangPref + "btndbseed1", "Очистить");
			this.lSeedStatistics.Text = Lang.Get(m_LangPref + "lbldbseedstat", "Удалить статистику call-центра из пространственной БД, связанную с уже несуществующими ресурсами");
			this.btnSeedStatistics.Text = Lang.Get(m_LangPref + "btndbseedstat1", "Очистить");
			this.lOptimizeDb.Text = Lang.Get(m_LangPref + "lbldbreindex", "Автоматическая профилактика базы данных (переиндексация, сокращение размеров файлов, очистка лога транзакций)");
			this.btnOptimizeDb.Text = Lang.Get(m_LangPref + "btndbreindex1", "Запустить");
			this.lOptimizeRemove.Text = Lang.Get(m_LangPref + "lbldbclear", "Профилактика БД и удаление данных. Оставить последних дней:");
			this.btnOptimizeRemoveDb.Text = Lang.Get(m_LangPref + "btndbclear1", "Запустить");
			this.lClearTask.Text = Lang.Get(m_LangPref + "lblstatfree", "Очистка оперативной статистики по всем задачам");
			this.btnClearTask.Text = Lang.Get(m_LangPref + "btnstatfree1", "Очистить");
			this.lBackup.Text = Lang.Get(m_LangPref + "lbldbbackup", "Резервное копирование основной базы данных");
			this.btnBackup.Text = Lang.Get(m_LangPref + "btndbbackup1", "Запустить");
			this.lBackupScripts.Text = Lang.Get(m_LangPref + "lblscrbackup", "Резервное копирование сценариев (без вложений)");
			this.btnBackupScripts.Text = Lang.Get(m_LangPref + "btnscrbackup1", "Запустить");
		}
		#endregion
		#region Events
		private void btnSeedOperators_Click(object sender, System.EventArgs e)
		{			
			// Stops here when BlockAdmin_Check returns false, before any server call is made.
			if (!ClientStatic.BlockAdmin_Check())
				return;

			// Runs synchronously on the UI thread, so the completion message appears only after
			// the server call returns.
			ClientStatic.CP.System_OptimizeDb_SeedResources();
			string sMessage = "Операция завершена";
			sMessage = Lang.Get(m_LangPref + "txtoperationfinished", sMessage);
			ClientStatic.Notify.ShowInfo(sMessage);
		}

		/// <summary>
		/// Completion callback for BackupDB_All; it ignores ar and asks the server for the result,
		/// showing sResult as info when the call returns true and as a warning otherwise.
		/// </summary>
		private void OptimizeReturned(IAsyncResult ar)
		{
			string sResult = "";
			bool bResult = ClientStatic.CP.System_OptimizeDb_GetResult(ref sResult);
			if (bResult)
				ClientStatic.Notify.ShowInfo(sResult, false);
			else
				ClientStatic.Notify.ShowWarning(sResult, false);
		}

		private void btnBackup_Click(object sender, System.EventArgs e)
		{
			string sMessage = "Операция резервного копирования базы данных может занять продолжительное время и приостановить выполнение других заданий.\nСледует запустить процедуру именно сейчас?";
			sMessage = Lang.Get(m_LangPref + "backupdbquery", sMessage);
			// The confirmation comes before the admin check, so the user answers the question even
			// if the check then stops the backup.
			if (lanvariaMB.ShowQuestion(sMessage) == System.Windows.Forms.DialogResult.Yes)
			{
				if (!ClientStatic.BlockAdmin_Check())
					return;

				// BeginInvoke runs BackupDB_All off the UI thread and calls OptimizeReturned when
				// it ends; the "request sent" message below shows at once, before the backup has
				// finished.
				var d = new MethodInvoker(this.BackupDB_All);
				var callBack = new AsyncCallback(OptimizeReturned);
				d.BeginInvoke(callBack, null);
				sMessage = "Запрос к серверу на резервное копирование базы данных отправлен";
				sMessage = Lang.Get(m_LangPref + "backupdbsent", sMessage);
				ClientStatic.Notify.ShowInfo(sMessage);
			}
		}

		private void BackupDB_All()
		{
			ClientStatic.CP.System_BackupDB_All();
		}

		/// <summary>
		/// Shows a fixed completion text without reading ar or asking the server for a result.
		/// </summary>
		private void BackupScrReturned(IAsyncResult ar)
		{
			string sMessage = "Резервное копирование сценариев произведено.";
			sMessage = Lang.Get(m_LangPref + "txtbackupscrfinished", sMessage);
			ClientStatic.Notify.ShowInfo(sMessage, false);
		}

		/// <summary>
		/// Level 0 and 1 pick their own width and captions, and any other value falls to the widest
		/// level. The caption array order must match the button assignments below: seed resources,
		/// seed statistics, clear task, optimize, optimize-and-remove, backup, script backup.
		/// </summary>
		private void UpdateButtonSize(int level)
		{
			// Placeholder only; every switch branch overwrites it.
			int width = 96;
			string[] s = null;
			switch (level)
			{
				case 0:
					width = this.m_BtnSize0;
					s = new string[] {
						Lang.Get(m_LangPref + "btndbseed1", "Очистить"),
						Lang.Get(m_LangPref + "btndbseedstat1", "Очистить"),
						Lang.Get(m_LangPref + "btnstatfree1", "Очистить"),
						Lang.Get(m_LangPref + "btndbreindex1", "Профилактика"),
						Lang.Get(m_LangPref + "btndbclear1", "Удалить"),
						Lang.Get(m_LangPref + "btndbbackup1", "Запустить"),
						Lang.Get(m_LangPref + "btnscrbackup1", "Запустить"),
					};
					break;
				case 1:
					width = this.m_BtnSize1;
					s = new string[] {
						Lang.Get(m_LangPref + "btndbseed2", "Очистить ресурсы"),
						Lang.Get(m_LangPref + "btndbseedstat2", "Очистить статистику"),
						Lang.Get(m_LangPref + "btnstatfree2", "Очистить статистику задач"),
						Lang.Get(m_LangPref + "btndbreindex2", "Запустить оптимизатор БД"),
						Lang.Get(m_LangPref + "btndbclear2", "Произвести очистку БД"),
						Lang.Get(m_LangPref + "btndbbackup2", "Произвести backup БД"),
						Lang.Get(m_LangPref + "btnscrbackup2", "Копировать сценарии") };
					break;
				default:
					width = m_BtnSize2;
					s = new string[] {
						Lang.Get(m_LangPref + "btndbseed3", "Очистить удаленные ресурсы"),
						Lang.Get(m_LangPref + "btndbseedstat3", "Очистить статистику call-центра"),
						Lang.Get(m_LangPref + "btnstatfree3", "Произвести очистку статистики задач"),
						Lang.Get(m_LangPref + "btndbreindex3", "Произвести общую профилактику БД"),
						Lang.Get(m_LangPref + "btndbclear3", "Удалить данные и перестроить индексы"),
						Lang.Get(m_LangPref + "btndbbackup3", "Произвести резервное копирование БД"),
						Lang.Get(m_LangPref + "btnscrbackup3", "Произвести копирование сценариев") };
					break;
			}
			// All seven buttons always share one width.
			this.btnSeedResources.Width = this.btnSeedStatistics.Width = this.btnClearTask.Width = this.btnOptimizeDb.Width = this.btnOptimizeRemoveDb.Width = this.btnBackup.Width = this.btnBackupScripts.Width = width;
			this.btnSeedResources.Text = s[0];
			this.btnSeedStatistics.Text = s[1];
			this.btnClearTask.Text = s[2];
			this.btnOptimizeDb.Text = s[3];
			this.btnOptimizeRemoveDb.Text = s[4];
			this.btnBackup.Text = s[5];
			this.btnBackupScripts.Text = s[6];
		}

		private void DBManagermentControl_SizeChanged(object sender, System.EventArgs e)
		{
			// 408 is the designer x position of the button column, so w is the space left for the
			// buttons. For example, Width 700 gives w = 292 ≥ 232, level 2; Width 600 gives 192 ≥
			// 172, level 1; the designer width 504 gives 96, level 0.
			int w = this.Width - 408;
			if (w >= this.m_BtnSize2)
				this.UpdateButtonSize(2);
			else if (w >= this.m_BtnSize1)
				this.UpdateButtonSize(1);
			else
				this.UpdateButtonSize(0);
		}
		#endregion
		#region Settings
		/// <summary>
		/// Declared to satisfy ISettingItem.
		/// </summary>
		public event System.Windows.Forms.MethodInvoker OnModified;

		/// <summary>
		/// Sets one color on all seven description labels; the bevel and the spin edit keep their
		/// own colors.
		/// </summary>
		public System.Drawing.Color ColorLabelText
		{
			set
			{
				this.lSeedResources.ForeColor = value;
				this.lSeedStatistics.ForeColor = value;
				this.lClearTask.ForeColor = value;
				this.lOptimizeDb.ForeColor = value;
				this.lOptimizeRemove.ForeColor = value;
				this.lBackup.ForeColor = value;
				this.lBackupScripts.ForeColor = value;
			}
		}

		/// <summary>
		/// Has no effect; the panel holds no editable element whose colors it could change.
		/// </summary>
		public System.Drawing.Color ColorElementDisabledBack
		{
			set
			{
			}
		}

		/// <summary>
		/// Returns null, as there is no single main input control to expose.
		/// </summary>
		public System.Windows.Forms.Control MainControl
		{
			get { return null; }
		}

		/// <summary>
		/// The panel stores no setting: the getter always returns null and the setter discards its
		/// input.
		/// </summary>
		public object Value
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public System.Drawing.Color ColorBack
		{
			set
			{
				this.BackColor = value;
			}
		}

		/// <summary>
		/// Always false; the setter ignores its value.
		/// </summary>
		public bool Checked
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public System.Drawing.Color ColorElementBorder
		{
			set
			{
			}
		}

		public System.Drawing.Color ColorElementText
		{
			set
			{
			}
		}

		public System.Drawing.Color ColorElementBack
		{
			set
			{
			}
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		/// <summary>
		/// Lays out a label column at x = 7, 392 px wide, and a button column at x = 408, 96 px
		/// wide, with rows about 32 px apart. spDays (1 to 365 days, default 2) sits just left of
		/// btnOptimizeRemoveDb in its row. The layout is bracketed by SuspendLayout and
		/// ResumeLayout.
		/// </summary>
		private void InitializeComponent()
		{
			this.Bevel = new galriTra.Controls.lanvariaBevel();
			this.btnOptimizeDb = new galriTra.Controls.lanvariaButton();
			this.lOptimizeDb = new galriTra.Controls.lanvariaLabel();
			this.lOptimizeRemove = new galriTra.Controls.lanvariaLabel();
			this.btnOptimizeRemoveDb = new galriTra.Controls.lanvariaButton();
			this.spDays = new galriTra.Controls.lanvariaSpinEdit2();
			this.btnClearTask = new galriTra.Controls.lanvariaButton();
			this.lClearTask = new galriTra.Controls.lanvariaLabel();
			this.btnSeedResources = new galriTra.Controls.lanvariaButton();
			this.lSeedResources = new galriTra.Controls.lanvariaLabel();
			this.btnSeedStatistics = new galriTra.Controls.lanvariaButton();
			this.lSeedStatistics = new galriTra.Controls.lanvariaLabel();
			this.btnBackup = new galriTra.Controls.lanvariaButton();
			this.lBackup = new galriTra.Controls.lanvariaLabel();
			this.btnBackupScripts = new galriTra.Controls.lanvariaButton();
			this.lBackupScripts = new galriTra.Controls.lanvariaLabel();
			this.SuspendLayout();
			// 
			// Bevel
			// 
			this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.Bevel.BevelType = galriTra.Controls.EBevelType.TopLine;
			this.Bevel.LineColor = System.Drawing.Color.Gray;
			this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel.LineMargin = 0;
			this.Bevel.Location = new System.Drawing.Point(7, 0);
			this.Bevel.Name = "Bevel";
			this.Bevel.Size = new System.Drawing.Size(490, 4);
			this.Bevel.TabIndex = 5;
			this.Bevel.Text = "lanvariaBevel1";
			// 
			// btnOptimizeDb
			// 
			this.btnOptimizeDb.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnOptimizeDb.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnOptimizeDb.BackColor3 = System.Drawing.Color.White;
			this.btnOptimizeDb.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnOptimizeDb.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnOptimizeDb.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnOptimizeDb.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnOptimizeDb.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnOptimizeDb.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnOptimizeDb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnOptimizeDb.Image = null;
			this.btnOptimizeDb.Location = new System.Drawing.Point(408, 108);
			this.btnOptimizeDb.Name = "btnOptimizeDb";
			this.btnOptimizeDb.ShowFocusRect = true;
			this.btnOptimizeDb.Size = new System.Drawing.Size(96, 24);
			this.btnOptimizeDb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnOptimizeDb.TabIndex = 2;
			this.btnOptimizeDb.Text = "#Запустить";
			this.btnOptimizeDb.UseColorGroup = false;
			this.btnOptimizeDb.Click += new System.EventHandler(this.btnOptimizeDb_Click);
			// 
			// lOptimizeDb
			// 
			this.lOptimizeDb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lOptimizeDb.ForeColor = System.Drawing.Color.Black;
			this.lOptimizeDb.Location = new System.Drawing.Point(7, 107);
			this.lOptimizeDb.Name = "lOptimizeDb";
			this.lOptimizeDb.Size = new System.Drawing.Size(392, 26);
			this.lOptimizeDb.TabIndex = 4;
			this.lOptimizeDb.Text = "#Автоматическая профилактика базы данных...";
			// 
			// lOptimizeRemove
			// 
			this.lOptimizeRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lOptimizeRemove.ForeColor = System.Drawing.Color.Black;
			this.lOptimizeRemove.Location = new System.Drawing.Point(7, 145);
			this.lOptimizeRemove.Name = "lOptimizeRemove";
			this.lOptimizeRemove.Size = new System.Drawing.Size(392, 16);
			this.lOptimizeRemove.TabIndex = 4;
			this.lOptimizeRemove.Text = "#Профилактика БД и удаление данных. Оставить последних дней:";
			// 
			// btnOptimizeRemoveDb
			// 
			this.btnOptimizeRemoveDb.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnOptimizeRemoveDb.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnOptimizeRemoveDb.BackColor3 = System.Drawing.Color.White;
			this.btnOptimizeRemoveDb.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnOptimizeRemoveDb.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnOptimizeRemoveDb.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnOptimizeRemoveDb.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnOptimizeRemoveDb.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnOptimizeRemoveDb.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnOptimizeRemoveDb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnOptimizeRemoveDb.Image = null;
			this.btnOptimizeRemoveDb.Location = new System.Drawing.Point(408, 140);
			this.btnOptimizeRemoveDb.Name = "btnOptimizeRemoveDb";
			this.btnOptimizeRemoveDb.ShowFocusRect = true;
			this.btnOptimizeRemoveDb.Size = new System.Drawing.Size(96, 24);
			this.btnOptimizeRemoveDb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnOptimizeRemoveDb.TabIndex = 2;
			this.btnOptimizeRemoveDb.Text = "#Запустить";
			this.btnOptimizeRemoveDb.UseColorGroup = false;
			this.btnOptimizeRemoveDb.Click += new System.EventHandler(this.btnOptimizeRemoveDb_Click);
			// 
			// spDays
			// 
			this.spDays.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.spDays.EditValue = 2;
			this.spDays.Location = new System.Drawing.Point(360, 142);
			this.spDays.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.spDays.Name = "spDays";
			this.spDays.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.spDays.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.spDays.Properties.Appearance.Options.UseBorderColor = true;
			this.spDays.Properties.Appearance.Options.UseFont = true;
			this.spDays.Properties.AutoHeight = false;
			this.spDays.Properties.Mask.EditMask = "N00";
			this.spDays.MaxValue = 365;
			this.spDays.MinValue = 1;
			this.spDays.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.spDays.Size = new System.Drawing.Size(42, 19);
			this.spDays.TabIndex = 6;
			this.spDays.UseColorGroup = false;
			// 
			// btnClearTask
			// 
			this.btnClearTask.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnClearTask.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnClearTask.BackColor3 = System.Drawing.Color.White;
			this.btnClearTask.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnClearTask.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnClearTask.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnClearTask.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnClearTask.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnClearTask.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnClearTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnClearTask.Image = null;
			this.btnClearTask.Location = new System.Drawing.Point(408, 76);
			this.btnClearTask.Name = "btnClearTask";
			this.btnClearTask.ShowFocusRect = true;
			this.btnClearTask.Size = new System.Drawing.Size(96, 24);
			this.btnClearTask.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnClearTask.TabIndex = 2;
			this.btnClearTask.Text = "#Очистить";
			this.btnClearTask.UseColorGroup = false;
			this.btnClearTask.Click += new System.EventHandler(this.btnClearTask_Click);
			// 
			// lClearTask
			// 
			this.lClearTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lClearTask.ForeColor = System.Drawing.Color.Black;
			this.lClearTask.Location = new System.Drawing.Point(7, 81);
			this.lClearTask.Name = "lClearTask";
			this.lClearTask.Size = new System.Drawing.Size(392, 18);
			this.lClearTask.TabIndex = 4;
			this.lClearTask.Text = "#Очистка оперативной статистики по всем задачам";
			// 
			// btnSeedResources
			// 
			this.btnSeedResources.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnSeedResources.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnSeedResources.BackColor3 = System.Drawing.Color.White;
			this.btnSeedResources.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnSeedResources.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnSeedResources.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnSeedResources.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnSeedResources.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnSeedResources.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnSeedResources.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnSeedResources.Image = null;
			this.btnSeedResources.Location = new System.Drawing.Point(408, 12);
			this.btnSeedResources.Name = "btnSeedResources";
			this.btnSeedResources.ShowFocusRect = true;
			this.btnSeedResources.Size = new System.Drawing.Size(96, 24);
			this.btnSeedResources.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnSeedResources.TabIndex = 2;
			this.btnSeedResources.Text = "#Очистить";
			this.btnSeedResources.UseColorGroup = false;
			this.btnSeedResources.Click += new System.EventHandler(this.btnSeedOperators_Click);
			// 
			// lSeedResources
			// 
			this.lSeedResources.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lSeedResources.ForeColor = System.Drawing.Color.Black;
			this.lSeedResources.Location = new System.Drawing.Point(7, 11);
			this.lSeedResources.Name = "lSeedResources";
			this.lSeedResources.Size = new System.Drawing.Size(392, 26);
			this.lSeedResources.TabIndex = 4;
			this.lSeedResources.Text = "#Очистить удаленных операторов из списка пространственной БД...";
			// 
			// btnSeedStatistics
			// 
			this.btnSeedStatistics.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnSeedStatistics.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnSeedStatistics.BackColor3 = System.Drawing.Color.White;
			this.btnSeedStatistics.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnSeedStatistics.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnSeedStatistics.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnSeedStatistics.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnSeedStatistics.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnSeedStatistics.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnSeedStatistics.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnSeedStatistics.Image = null;
			this.btnSeedStatistics.Location = new System.Drawing.Point(408, 44);
			this.btnSeedStatistics.Name = "btnSeedStatistics";
			this.btnSeedStatistics.ShowFocusRect = true;
			this.btnSeedStatistics.Size = new System.Drawing.Size(96, 24);
			this.btnSeedStatistics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnSeedStatistics.TabIndex = 2;
			this.btnSeedStatistics.Text = "#Очистить";
			this.btnSeedStatistics.UseColorGroup = false;
			this.btnSeedStatistics.Click += new System.EventHandler(this.btnSeedStatistics_Click);
			// 
			// lSeedStatistics
			// 
			this.lSeedStatistics.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lSeedStatistics.ForeColor = System.Drawing.Color.Black;
			this.lSeedStatistics.Location = new System.Drawing.Point(7, 43);
			this.lSeedStatistics.Name = "lSeedStatistics";
			this.lSeedStatistics.Size = new System.Drawing.Size(392, 26);
			this.lSeedStatistics.TabIndex = 4;
			this.lSeedStatistics.Text = "#Удалить статистику call-центра по несуществующим ресурсам...";
			// 
			// btnBackup
			// 
			this.btnBackup.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnBackup.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnBackup.BackColor3 = System.Drawing.Color.White;
			this.btnBackup.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnBackup.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnBackup.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnBackup.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnBackup.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnBackup.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnBackup.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnBackup.Image = null;
			this.btnBackup.Location = new System.Drawing.Point(408, 172);
			this.btnBackup.Name = "btnBackup";
			this.btnBackup.ShowFocusRect = true;
			this.btnBackup.Size = new System.Drawing.Size(96, 24);
			this.btnBackup.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnBackup.TabIndex = 2;
			this.btnBackup.Text = "#Запустить";
			this.btnBackup.UseColorGroup = false;
			this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
			// 
			// lBackup
			// 
			this.lBackup.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lBackup.ForeColor = System.Drawing.Color.Black;
			this.lBackup.Location = new System.Drawing.Point(7, 177);
			this.lBackup.Name = "lBackup";
			this.lBackup.Size = new System.Drawing.Size(392, 18);
			this.lBackup.TabIndex = 4;
			this.lBackup.Text = "#Резервное копирование основной базы данных";
			// 
			// btnBackupScripts
			// 
			this.btnBackupScripts.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(221)))), ((int)(((byte)(231)))), ((int)(((byte)(197)))));
			this.btnBackupScripts.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnBackupScripts.BackColor3 = System.Drawing.Color.White;
			this.btnBackupScripts.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnBackupScripts.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnBackupScripts.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnBackupScripts.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnBackupScripts.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnBackupScripts.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnBackupScripts.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnBackupScripts.Image = null;
			this.btnBackupScripts.Location = new System.Drawing.Point(408, 204);
			this.btnBackupScripts.Name = "btnBackupScripts";
			this.btnBackupScripts.ShowFocusRect = true;
			this.btnBackupScripts.Size = new System.Drawing.Size(96, 24);
			this.btnBackupScripts.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnBackupScripts.TabIndex = 2;
			this.btnBackupScripts.Text = "#Запустить";
			this.btnBackupScripts.UseColorGroup = false;
			this.btnBackupScripts.Click += new System.EventHandler(this.btnBackupScripts_Click);
			// 
			// lBackupScripts
			// 
			this.lBackupScripts.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lBackupScripts.ForeColor = System.Drawing.Color.Black;
			this.lBackupScripts.Location = new System.Drawing.Point(7, 209);
			this.lBackupScripts.Name = "lBackupScripts";
			this.lBackupScripts.Size = new System.Drawing.Size(392, 18);
			this.lBackupScripts.TabIndex = 4;
			this.lBackupScripts.Text = "#Резервное копирование сценариев (без вложений)";
			// 
			// DBManagementControl
			// 
			this.Controls.Add(this.spDays);
			this.Controls.Add(this.Bevel);
			this.Controls.Add(this.btnOptimizeDb);
			this.Controls.Add(this.lOptimizeDb);
			this.Controls.Add(this.lOptimizeRemove);
			this.Controls.Add(this.btnOptimizeRemoveDb);
			this.Controls.Add(this.btnClearTask);
			this.Controls.Add(this.lClearTask);
			this.Controls.Add(this.lSeedResources);
			this.Controls.Add(this.btnSeedStatistics);
			this.Controls.Add(this.lSeedStatistics);
			this.Controls.Add(this.btnSeedResources);
			this.Controls.Add(this.btnBackup);
			this.Controls.Add(this.lBackup);
			this.Controls.Add(this.btnBackupScripts);
			this.Controls.Add(this.lBackupScripts);
			this.Name = "DBManagementControl";
			this.Size = new System.Drawing.Size(504, 228);
			this.SizeChanged += new System.EventHandler(this.DBManagermentControl_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.spDays.Properties)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
