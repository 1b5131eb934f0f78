/*
 * Provides a settings panel of server maintenance actions: restarting the server, closing every
 * client application, uploading an update archive chosen from disk, and a web update whose row is
 * hidden at startup. Each action asks for confirmation, passes ClientStatic.BlockAdmin_Check,
 * calls a ClientStatic.CP method and reports through ClientStatic.Notify. A file update goes from
 * btnUpdate_Click to a background thread, UpdateThreadFunc. That thread copies the archive into a
 * private temp folder and, unless the server reports System_CheckIsIxtanix, runs CheckVersion
 * before uploading. CheckVersion unpacks the archive, follows its .info instructions, installs
 * .NET Framework prerequisites, checks the licence limit and compares versions. m_UpdateThread
 * allows one update at a time, and resizing swaps button widths and captions between three levels.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using galriTra;
using galriTra.Controls;
using galriTra.Admin.Settings.Sub.Settings;
using System.Text;
using System.IO;
using lanvaria.Objects;
using System.Drawing.Drawing2D;
using System.Threading;


namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// Implements ISettingItem, so it can be hosted among other setting rows; most of the interface
	/// members are inert here because the panel holds no editable value.
	/// </summary>
	public class ServerRebootControl : System.Windows.Forms.UserControl, galriTra.Controls.ISettingItem
	{
		/// <summary>
		/// Disposed in Dispose when not null; the designer code shown never assigns it.
		/// </summary>
		private System.ComponentModel.Container components;
		private galriTra.Controls.lanvariaButton btnObtain;
		private galriTra.Controls.lanvariaButton btnUpdate;
		private galriTra.Controls.lanvariaLabel LabelReboot;
		private galriTra.Controls.lanvariaLabel lUpdate;
		private galriTra.Controls.lanvariaButton btnUpdateWeb;
		private galriTra.Controls.lanvariaLabel lUpdateWeb;
		private galriTra.Controls.lanvariaBevel Bevel;
		private galriTra.Controls.lanvariaButton btnCloseClients;
		private galriTra.Controls.lanvariaLabel LabelCloseClients;

		/// <summary>
		/// Prefix of every localisation key used here; each Lang.Get call appends a suffix such as
		/// "lblreboot" or "btnreboot1".
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.settings.server.";

		/// <summary>
		/// Color group passed to the constructor; it is applied to all four buttons there.
		/// </summary>
		protected galriTra.Controls.EColorGroup m_ColorGroup;
		/// <summary>
		/// Full path of the archive picked in btnUpdate_Click; UpdateThreadFunc reads it later on
		/// the worker thread.
		/// </summary>
		private string m_UpdateFilePath = "";

		/// <summary>
		/// Button width for the narrow layout; it matches the designer width of 96.
		/// </summary>
		private int m_BtnSize0 = 96;
		/// <summary>
		/// Button width for the middle layout; SizeChanged picks it when at least this many pixels
		/// remain right of x = 408.
		/// </summary>
		private int m_BtnSize1 = 172;
		/// <summary>
		/// Button width for the wide layout and the threshold for choosing it in
		/// ServerRebootControl_SizeChanged.
		/// </summary>
		private int m_BtnSize2 = 232;

		//---------------------------------------------------------------------//
		public ServerRebootControl(galriTra.Controls.EColorGroup cg)
		{
			// Must run first, because SetLanguage and InitProductView write to controls that are
			// only created here.
			InitializeComponent();

			SetLanguage();
			// Shrinks the panel and hides the web-update row, so only three actions are shown
			// after construction.
			InitProductView();

			m_ColorGroup = cg;

			// The designer sets UseColorGroup to false with a fixed Office2007 group; these lines
			// switch each button to the group supplied by the caller.
			this.btnObtain.UseColorGroup = true;
			this.btnObtain.ColorGroup = cg;

			this.btnCloseClients.UseColorGroup = true;
			this.btnCloseClients.ColorGroup = cg;

			this.btnUpdate.UseColorGroup = true;
			this.btnUpdate.ColorGroup = cg;

			this.btnUpdateWeb.UseColorGroup = true;
			this.btnUpdateWeb.ColorGroup = cg;

		}
		//---------------------------------------------------------------------//
		protected override void Dispose( bool disposing )
		{
			// Standard dispose pattern: managed components are released only on an explicit
			// Dispose, then the base class releases the control itself.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region	Component Designer generated code		
		//---------------------------------------------------------------------//
		private void InitializeComponent()
		{
			this.btnObtain = new galriTra.Controls.lanvariaButton();
			this.LabelReboot = new galriTra.Controls.lanvariaLabel();
			this.btnUpdate = new galriTra.Controls.lanvariaButton();
			this.lUpdate = new galriTra.Controls.lanvariaLabel();
			this.btnUpdateWeb = new galriTra.Controls.lanvariaButton();
			this.lUpdateWeb = new galriTra.Controls.lanvariaLabel();
			this.Bevel = new galriTra.Controls.lanvariaBevel();
			this.btnCloseClients = new galriTra.Controls.lanvariaButton();
			this.LabelCloseClients = new galriTra.Controls.lanvariaLabel();
			this.SuspendLayout();
			// 
			// btnObtain
			// 
			this.btnObtain.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnObtain.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnObtain.BackColor3 = System.Drawing.Color.White;
			this.btnObtain.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnObtain.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnObtain.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnObtain.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnObtain.ColorGroup = galriTra.Controls.EColorGroup.Office2007;
			this.btnObtain.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnObtain.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnObtain.Image = null;
			this.btnObtain.Location = new System.Drawing.Point(408, 12);
			this.btnObtain.Name = "btnObtain";
			this.btnObtain.ShowFocusRect = true;
			this.btnObtain.Size = new System.Drawing.Size(96, 24);
			this.btnObtain.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnObtain.TabIndex = 2;
			this.btnObtain.Text = "#Перезагрузить";
			this.btnObtain.UseColorGroup = false;
			this.btnObtain.Click += new System.EventHandler(this.btnObtain_Click);
			// 
			// LabelReboot
			// 
			this.LabelReboot.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LabelReboot.ForeColor = System.Drawing.Color.Black;
			this.LabelReboot.Location = new System.Drawing.Point(7, 12);
			this.LabelReboot.Name = "LabelReboot";
			this.LabelReboot.Size = new System.Drawing.Size(400, 40);
			this.LabelReboot.TabIndex = 3;
			this.LabelReboot.Text = "#Принудительный перезапуск сервера...";
			// 
			// btnUpdate
			// 
			this.btnUpdate.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnUpdate.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnUpdate.BackColor3 = System.Drawing.Color.White;
			this.btnUpdate.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnUpdate.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnUpdate.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnUpdate.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnUpdate.ColorGroup = galriTra.Controls.EColorGroup.Office2007;
			this.btnUpdate.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnUpdate.Image = null;
			this.btnUpdate.Location = new System.Drawing.Point(408, 95);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.ShowFocusRect = true;
			this.btnUpdate.Size = new System.Drawing.Size(96, 24);
			this.btnUpdate.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnUpdate.TabIndex = 2;
			this.btnUpdate.Text = "#Обзор";
			this.btnUpdate.UseColorGroup = false;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// lUpdate
			// 
			this.lUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lUpdate.ForeColor = System.Drawing.Color.Black;
			this.lUpdate.Location = new System.Drawing.Point(7, 100);
			this.lUpdate.Name = "lUpdate";
			this.lUpdate.Size = new System.Drawing.Size(392, 23);
			this.lUpdate.TabIndex = 4;
			this.lUpdate.Text = "#Обновление комплекса в полуавтоматическом режиме из файла";
			// 
			// btnUpdateWeb
			// 
			this.btnUpdateWeb.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnUpdateWeb.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnUpdateWeb.BackColor3 = System.Drawing.Color.White;
			this.btnUpdateWeb.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnUpdateWeb.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnUpdateWeb.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnUpdateWeb.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnUpdateWeb.ColorGroup = galriTra.Controls.EColorGroup.Office2007;
			this.btnUpdateWeb.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnUpdateWeb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnUpdateWeb.Image = null;
			this.btnUpdateWeb.Location = new System.Drawing.Point(408, 127);
			this.btnUpdateWeb.Name = "btnUpdateWeb";
			this.btnUpdateWeb.ShowFocusRect = true;
			this.btnUpdateWeb.Size = new System.Drawing.Size(96, 24);
			this.btnUpdateWeb.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnUpdateWeb.TabIndex = 2;
			this.btnUpdateWeb.Text = "#Запустить";
			this.btnUpdateWeb.UseColorGroup = false;
			this.btnUpdateWeb.Click += new System.EventHandler(this.btnUpdateWeb_Click);
			// 
			// lUpdateWeb
			// 
			this.lUpdateWeb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lUpdateWeb.ForeColor = System.Drawing.Color.Black;
			this.lUpdateWeb.Location = new System.Drawing.Point(7, 132);
			this.lUpdateWeb.Name = "lUpdateWeb";
			this.lUpdateWeb.Size = new System.Drawing.Size(392, 19);
			this.lUpdateWeb.TabIndex = 4;
			this.lUpdateWeb.Text = "#Автоматическое обновление комплекса с сайта производителя";
			// 
			// Bevel
			// 
			this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Bevel.BevelType = galriTra.Controls.EBevelType.Raised;
			this.Bevel.LineColor = System.Drawing.Color.Gray;
			this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel.LineMargin = 0;
			this.Bevel.Location = new System.Drawing.Point(7, 0);
			this.Bevel.Name = "Bevel";
			this.Bevel.Size = new System.Drawing.Size(490, 4);
			this.Bevel.TabIndex = 5;
			this.Bevel.Text = "lanvariaBevel1";
			// 
			// btnCloseClients
			// 
			this.btnCloseClients.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnCloseClients.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnCloseClients.BackColor3 = System.Drawing.Color.White;
			this.btnCloseClients.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnCloseClients.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnCloseClients.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnCloseClients.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnCloseClients.ColorGroup = galriTra.Controls.EColorGroup.Office2007;
			this.btnCloseClients.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnCloseClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnCloseClients.Image = null;
			this.btnCloseClients.Location = new System.Drawing.Point(408, 53);
			this.btnCloseClients.Name = "btnCloseClients";
			this.btnCloseClients.ShowFocusRect = true;
			this.btnCloseClients.Size = new System.Drawing.Size(96, 24);
			this.btnCloseClients.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnCloseClients.TabIndex = 2;
			this.btnCloseClients.Text = "#Закрыть";
			this.btnCloseClients.UseColorGroup = false;
			this.btnCloseClients.Click += new System.EventHandler(this.btnCloseClients_Click);
			// 
			// LabelCloseClients
			// 
			this.LabelCloseClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LabelCloseClients.ForeColor = System.Drawing.Color.Black;
			this.LabelCloseClients.Location = new System.Drawing.Point(7, 58);
			this.LabelCloseClients.Name = "LabelCloseClients";
			this.LabelCloseClients.Size = new System.Drawing.Size(392, 23);
			this.LabelCloseClients.TabIndex = 4;
			this.LabelCloseClients.Text = "#Выгрузка и закрытие всех клиентских приложений";
			// 
			// ServerRebootControl
			// 
			this.Controls.Add(this.Bevel);
			this.Controls.Add(this.LabelReboot);
			this.Controls.Add(this.btnObtain);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.lUpdate);
			this.Controls.Add(this.btnUpdateWeb);
			this.Controls.Add(this.lUpdateWeb);
			this.Controls.Add(this.btnCloseClients);
			this.Controls.Add(this.LabelCloseClients);
			this.Name = "ServerRebootControl";
			this.Size = new System.Drawing.Size(504, 151);
			this.SizeChanged += new System.EventHandler(this.ServerRebootControl_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion


		//---------------------------------------------------------------------//
		private void SetLanguage()
		{
			// Replaces the '#'-marked designer placeholders with localised texts; the button keys
			// ending in "1" are the same ones UpdateButtonSize uses for its narrow level.
			this.LabelReboot.Text =	lanvaria.Objects.Lang.Get(m_LangPref+"lblreboot", "Принудительный перезапуск сервера. Все службы будут остановлены, коммутации прерваны. Все клиентские приложения будут закрыты и открыты вновь. При наличии обновлений они будут применены.");
			this.btnObtain.Text =	Lang.Get(m_LangPref+"btnreboot1", "Перезагрузить");

			this.lUpdate.Text =	Lang.Get(m_LangPref+"lblupdatemanual", "Обновление комплекса в полуавтоматическом режиме из файла");
			this.btnUpdate.Text =	Lang.Get(m_LangPref+"btnupdatemanual1", "Обзор");

			this.lUpdateWeb.Text =	Lang.Get(m_LangPref+"lblautoupdate", "Автоматическое обновление комплекса с сайта производителя");
			this.btnUpdateWeb.Text =	Lang.Get(m_LangPref+"btnautoupdate1", "Запустить");

			this.LabelCloseClients.Text =	lanvaria.Objects.Lang.Get(m_LangPref+"lblcloseclients", "Выгрузка и закрытие всех клиентских приложений");
			this.btnCloseClients.Text =	Lang.Get(m_LangPref+"btncloseclients1", "Закрыть");
		}

		//---------------------------------------------------------------------//
		private void InitProductView()
		{
			// A height of 119 ends at the bottom of btnUpdate (95 + 24), which cuts off the
			// web-update row at y = 127 that is hidden below.
			this.Height = 119;

			this.lUpdateWeb.Visible = false;
			this.btnUpdateWeb.Visible = false;
		}


		/// <summary>
		/// Отправка на перезагрузку
		/// </summary>
		//---------------------------------------------------------------------//
		private void btnObtain_Click(object sender, System.EventArgs e)
		{
			// Confirmation comes before the admin-block check, so a blocked user is asked first
			// and then the action ends silently.
			string str =Lang.Get(m_LangPref+"restartquery", "Отправить сервер на перезапуск?\nВсе клиентские приложения будут закрыты и автоматически открыты вновь");
			if(lanvariaMB.ShowQuestion(str)== System.Windows.Forms.DialogResult.Yes)
			{

				// When BlockAdmin_Check returns false the handler returns without any further
				// message from this method.
				if(!ClientStatic.BlockAdmin_Check()) return;

				try
				{
					string msg="";
					// A false result is turned into an exception carrying the server's message, so
					// every failure path ends in the same catch: log, then a generic error notice.
					if(!ClientStatic.CP.System_RestartServer(ref msg))
						throw new Exception(msg);

					str = Lang.Get(m_LangPref+"restartsent", "Задание на перезапуск отправлено");
					ClientStatic.Notify.ShowInfo(str);
				}
				catch(System.Exception ex)
				{
					// The detailed cause goes only to the log; the user sees the generic localised
					// error text.
					ClientStatic.Log(ex);
					str = Lang.Get(m_LangPref+"error", "При выполнении операции возникла ошибка");
					ClientStatic.Notify.ShowError(str);	
				}
			}
		}


		/// <summary>
		/// Отправка на закрытие клиентских приложений
		/// </summary>
		//---------------------------------------------------------------------//
		private void btnCloseClients_Click(object sender, System.EventArgs e)
		{
			// Same confirm, check, call and notify sequence as the restart handler.
			string str =Lang.Get(m_LangPref+"closeclientsquery", "Отправить запрос на закрытие всех клиентских приложений?\nНа всех клиентах потребуется запуск вручную.");
			if(lanvariaMB.ShowQuestion(str)== System.Windows.Forms.DialogResult.Yes)
			{
				if(!ClientStatic.BlockAdmin_Check()) return;
				
				try
				{
					// This call returns nothing, so only an exception from it reaches the error
					// branch; otherwise success is reported.
					ClientStatic.CP.System_CloseClients();

					str = Lang.Get(m_LangPref+"closeclientssent", "Задание отправлено");
					ClientStatic.Notify.ShowInfo(str);
				}
				catch(System.Exception ex)
				{
					ClientStatic.Log(ex);
					str = Lang.Get(m_LangPref+"error", "При выполнении операции возникла ошибка");
					ClientStatic.Notify.ShowError(str);
				}
			}
		}


		/// <summary>
		/// Проверка обновления на совместимость перед закачкой на сервер
		/// </summary>
		//---------------------------------------------------------------------//
		private bool CheckVersion(string file, ref bool skipver)
		{
			// Checks an update archive before upload and returns true to go on uploading or false
			// to stop. skipver is set when the archive's skipversioncheck element asks for it. ret
			// is the pending answer and stop ends processing early with that answer. usualcheck
			// leaves the current .info file and continues with the normal checks. skipcheck skips
			// everything after the .info stage.
			string msg="";
			bool ret = true;
			bool stop = false;
			bool usualcheck = false;
			bool skipcheck = false;
			bool skipversioncheck = false;
			
			// ext first holds the archive's directory only to build tempfolder; it is reused for
			// the extension below. With the archive copied by UpdateThreadFunc, this gives a
			// "updfiles" folder inside that thread's private temp folder.
			string ext = Path.GetDirectoryName(file);
			string tempfolder = ext+@"\updfiles";

            try
            {
                // The extension is lower-cased and matched with EndsWith, so ".CAB" and ".cab"
                // take the same branch.
                ext = Path.GetExtension(file).ToLower();
                // Mask list used only by the zip branch, which extracts just the .info files, the
                // server library and the framework-installer folder instead of the whole archive.
                string[] s = { "*.info", "lanvaria.srvlib.dll", "frameworkinstaller" };
                try
                {
                    // Any extension other than cab, upd, zip or rar extracts nothing; tempfolder
                    // then does not exist and the check below asks the user whether to continue
                    // without checking.
                    if (ext.EndsWith("cab"))
                        CabCompressor.Extract(file, tempfolder);
                    else if (ext.EndsWith("upd"))
                        FolderCompressor.Decode(file, tempfolder, 57);
                    else if (ext.EndsWith("zip"))
                        ZipLib.UnZipFilesByMask(file, tempfolder, s);
                    else if (ext.EndsWith("rar"))
                    {
                        // Only the RAR extractor reports failure through a return value; the
                        // others signal it by throwing into the catch below.
                        if (!RarCompressor.Extract(file, tempfolder))
                        {
                            msg = "Архиватор RAR не найден или вернул ошибку.\nНе удается проверить обновление перед загрузкой.\nПродолжить установку?";
                            msg = lanvaria.Objects.Lang.Get(m_LangPref + "rarerror", msg);
                            stop = true;
                            // Yes means upload without any check (true), No means abort (false);
                            // stop makes the method return that answer right away.
                            if (lanvariaMB.ShowQuestion(msg) == DialogResult.Yes) ret = true;
                            else ret = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any extractor exception is logged and turned into the same
                    // continue-without-check question.
                    ClientStatic.Log(ex);
                    msg = "Не удается распаковать и проверить обновление перед загрузкой.\nПродолжить установку?";
                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "compressorerror", msg);
                    stop = true;
                    if (lanvariaMB.ShowQuestion(msg) == DialogResult.Yes) ret = true;
                    else ret = false;
                }

                // Returns inside the try still pass through finally, so the extraction folder is
                // removed on these early exits too.
                if (stop) return ret;

                // Catches the case where extraction ran without error but produced no folder, for
                // example for an unknown extension.
                if (!Directory.Exists(tempfolder))
                {
                    msg = "Не удается распаковать и проверить обновление перед загрузкой.\nПродолжить установку?";
                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "compressorerror", msg);
                    stop = true;
                    if (lanvariaMB.ShowQuestion(msg) == DialogResult.Yes) ret = true;
                    else ret = false;
                }

                if (stop) return ret;

                // dirs is kept for the framework-installer scan further down; together with files
                // it detects an empty extraction.
                string[] dirs = Directory.GetDirectories(tempfolder);
                string[] files = Directory.GetFiles(tempfolder);
                // An empty folder after extraction gets the same continue-without-check question
                // as a failed extraction.
                if ((dirs.Length + files.Length) == 0)
                {
                    msg = "Не удается распаковать и проверить обновление перед загрузкой.\nПродолжить установку?";
                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "compressorerror", msg);
                    stop = true;
                    if (lanvariaMB.ShowQuestion(msg) == DialogResult.Yes) ret = true;
                    else ret = false;
                }

                if (stop) return ret;

                //подготовка
                string curlang = lanvaria.Objects.Lang.CurrentLanguageCode;
                // Picks the instruction file in this order: the current UI language code, then
                // eng, en, ru, rus, and finally every .info file. Only the first name that matches
                // anything is used, except in the last step, which can return several files.
                string[] langs = Directory.GetFiles(tempfolder, curlang + ".info");
                if (langs.Length == 0) langs = Directory.GetFiles(tempfolder, "eng.info");
                if (langs.Length == 0) langs = Directory.GetFiles(tempfolder, "en.info");
                if (langs.Length == 0) langs = Directory.GetFiles(tempfolder, "ru.info");
                if (langs.Length == 0) langs = Directory.GetFiles(tempfolder, "rus.info");
                if (langs.Length == 0) langs = Directory.GetFiles(tempfolder, "*.info");

                // Each chosen .info file is read in turn; a stop set by an earlier file ends the
                // method before the next file is read.
                for (int i = 0; i < langs.Length; i++)
                {
                    if (stop) return ret;
                    string file1 = langs[i];
                    string filedata = "";
                    // The file is decoded with the system default encoding unless a byte-order
                    // mark says otherwise, so the XML is parsed from the resulting string and not
                    // from the raw bytes.
                    using (StreamReader rd = new StreamReader(file1, Encoding.Default, true))
                        filedata = rd.ReadToEnd();
                    string full = filedata;
                    // Any exception while reading this file, including a bad number in
                    // skipverhigher, is logged under "updatefile" and abandons the rest of this
                    // file only; processing moves on to the next file.
                    try
                    {
                    // The decoded text is turned back into UTF-16 bytes for XmlTextReader.
                    using (MemoryStream mst = new MemoryStream(Encoding.Unicode.GetBytes(full)))
                    using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(mst))
                    {
                        // With no resolver, external entities and DTDs referenced by the file are
                        // not fetched.
                        reader.XmlResolver = null;
                        reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
                        // Reads node by node to the end of the document; each element of interest
                        // is handled on the spot rather than building a DOM.
                        while (!reader.EOF)
                        {
                            reader.Read();
                            // Only start elements are acted on; text, end tags and other nodes
                            // fall straight through to the usualcheck and stop checks at the
                            // bottom of the loop.
                            if (reader.NodeType == System.Xml.XmlNodeType.Element) //узлы: question, check, info, allowedversionfrom, allowedversiondbfrom, skipcheck, skipversioncheck
                            {
                                string name = reader.Name.ToLower();
                                // This first switch is only a filter: a known name breaks out to
                                // be processed, anything else hits continue, which skips to the
                                // next node of the while loop.
                                switch (name)
                                {
                                    case "skipcheck":
                                    case "skipusualcheck":
                                    case "skipversioncheck":
                                    case "skipframeworkcheck":
                                    case "question":
                                    case "check":
                                    case "allowedversionfrom":
                                    case "allowedversiondbserverfrom":
                                    case "info":
                                    case "infodialog":
                                    case "alert":
                                    case "alertdialog":
                                    case "notify":
                                    case "infonotify":
                                    case "alertnotify":
                                        break;
                                    default: continue;
                                }
                                // Defaults when an attribute is missing: the Yes button means
                                // "next", the No button means "abort", and notifications hide
                                // themselves ("1").
                                string text = "";
                                string value = "";
                                string textyes = "next";
                                string textno = "abort";
                                string autohide = "1";
                                string textverhigher = "";
                                // Attribute precedence for the message text is key, then value,
                                // then text, with later non-empty ones overwriting. Only the value
                                // attribute fills value as well. For example, key="a" value="5"
                                // text="b" gives text "b" and value "5".
                                if (reader.AttributeCount > 0)
                                {
                                    string att1 = reader.GetAttribute("key");
                                    string att2 = reader.GetAttribute("value");
                                    string att3 = reader.GetAttribute("text");
                                    string att4 = reader.GetAttribute("yes");
                                    string att5 = reader.GetAttribute("no");
                                    string att6 = reader.GetAttribute("autohide");
                                    textverhigher = reader.GetAttribute("skipverhigher");
                                    if (att1 != null && att1 != "") text = att1;
                                    if (att2 != null && att2 != "") { text = att2; value = att2; }
                                    if (att3 != null && att3 != "") text = att3;
                                    if (att4 != null && att4 != "") textyes = att4;
                                    if (att5 != null && att5 != "") textno = att5;
                                    if (att6 != null && att6 != "") autohide = att6;
                                }
                                // For a non-empty element, inner text or CDATA overrides any text
                                // taken from the attributes. When the first content is a child
                                // element, the reader skips ahead to the first text, CDATA or end
                                // tag.
                                if (!reader.IsEmptyElement)
                                {
                                    // MoveToContent leaves the reader on the content, so the next
                                    // Read in the loop continues from there rather than re-reading
                                    // the element.
                                    System.Xml.XmlNodeType nType = reader.MoveToContent();
                                    if (nType == System.Xml.XmlNodeType.CDATA || nType == System.Xml.XmlNodeType.Text)
                                    {
                                        text = reader.Value;
                                    }
                                    else if (nType == System.Xml.XmlNodeType.Element)
                                    {
                                        while (reader.NodeType != System.Xml.XmlNodeType.CDATA && reader.NodeType != System.Xml.XmlNodeType.Text && reader.NodeType != System.Xml.XmlNodeType.EndElement) reader.Read();
                                        nType = reader.NodeType;
                                        if (nType == System.Xml.XmlNodeType.CDATA || nType == System.Xml.XmlNodeType.Text)
                                        {
                                            text = reader.Value;
                                        }
                                    }
                                }

                                // Elements other than the skip* flags are ignored when they end up
                                // with no text, so an empty question or alert shows nothing.
                                if (!name.StartsWith("skip") && text == "") continue;

                                // Only an explicit value "0" clears a skip flag; a missing or
                                // empty value counts as set. So <skipcheck/> enables the skip and
                                // <skipcheck value="0"/> does not.
                                bool skipit = value != "0";
                                // skipverhigher makes an element apply only to older servers. With
                                // skipverhigher="20140101" and a server build date of 20150301,
                                // 20140101 <= 20150301, so the element is skipped. A non-numeric
                                // value throws and ends this file's processing.
                                if (textverhigher != null && textverhigher != "")
                                {
                                    int inter = ClientStatic.CP.System_GetVersionBuildDate();
                                    int textresult = int.Parse(textverhigher);
                                    if (textresult <= inter) continue;
                                }

                                //прочие флаги и значения

                                string rep = "";
                                // Expands placeholders in the message: the "#\r\n#" sequence
                                // becomes a plain line break, and the %srv... tokens are filled
                                // with version data from the server.
                                rep = "#\r\n#";
                                if (text.IndexOf(rep) >= 0) text = text.Replace(rep, "\r\n");

                                rep = "%srvversiontext";
                                if (text.IndexOf(rep) >= 0) text = text.Replace(rep, ClientStatic.CP.System_GetVersionText());

                                rep = "%srvversion";
                                if (text.IndexOf(rep) >= 0) text = text.Replace(rep, ClientStatic.CP.System_GetVersionBuildDate().ToString());

                                rep = "%srvversionint";
                                if (text.IndexOf(rep) >= 0) text = text.Replace(rep, ClientStatic.CP.System_GetVersionInternal().ToString());

                                // Second switch: the actual action for the element kinds that
                                // passed the filter above.
                                switch (name)
                                {
                                    case "skipcheck":
                                        // skipcheck with a set flag makes the method return true
                                        // right away, so the archive is uploaded with no further
                                        // checks.
                                        stop = skipit;
                                        ret = true;
                                        break;
                                    case "skipusualcheck":
                                        skipcheck = skipit;
                                        ret = true;
                                        break;
                                    case "skipversioncheck":
                                        // Besides disabling the licence-limit check below, the
                                        // flag is passed back through skipver to
                                        // System_UpdateFromArhiveFile in UpdateThreadFunc.
                                        skipversioncheck = skipit;
                                        skipver = skipit;
                                        ret = true;
                                        break;
                                    // Accepted but has no effect beyond keeping ret true; the
                                    // framework stage below does not look at it.
                                    case "skipframeworkcheck":
                                        ret = true;
                                        break;

                                    case "question":
                                        {
                                            // The button pressed is mapped to one of four actions:
                                            // next continues, load returns true at once (upload
                                            // without further checks), abort returns false, and
                                            // usual leaves this file and goes on to the normal
                                            // checks. An unknown word on Yes acts as next and on
                                            // No acts as abort. Results other than Yes or No leave
                                            // stop and ret unchanged.
                                            DialogResult res = lanvariaMB.ShowQuestion(text);
                                            if (res == DialogResult.Yes)
                                            {
                                                switch (textyes.ToLower())
                                                {
                                                    case "next": stop = false; ret = true; break;
                                                    case "load": stop = true; ret = true; break;
                                                    case "abort": stop = true; ret = false; break;
                                                    case "usual": usualcheck = true; stop = false; ret = true; break;
                                                    default: stop = false; ret = true; break;
                                                }
                                            }
                                            else if (res == DialogResult.No)
                                            {
                                                switch (textno.ToLower())
                                                {
                                                    case "abort": stop = true; ret = false; break;
                                                    case "load": stop = true; ret = true; break;
                                                    case "next": stop = false; ret = true; break;
                                                    case "usual": usualcheck = true; stop = false; ret = true; break;
                                                    default: stop = true; ret = false; break;
                                                }
                                            }
                                        }
                                        break;

                                    case "allowedversionfrom":
                                        {
                                            bool fine = false;
                                            try
                                            {
                                                // The archive is rejected with the element's text
                                                // when its value is greater than the server's build
                                                // date. With value 20130101 and a server build date
                                                // of 20120601, 20130101 > 20120601, so the alert is
                                                // shown and the method returns false.
                                                int intver = ClientStatic.CP.System_GetVersionBuildDate();
                                                int textver = int.Parse(value);
                                                if (textver > intver) fine = true;
                                            }
                                            catch (System.Exception ex) { ClientStatic.Log(ex); fine = true; }

                                            // When the server build date is at least the value,
                                            // the element is passed over and reading goes on with
                                            // the next node.
                                            if (!fine) continue;
                                            lanvariaMB.ShowAlert(text);
                                            ret = false;
                                            stop = true;
                                        }
                                        break;

                                    case "allowedversiondbserverfrom":
                                        {
                                            bool fine = false;
                                            try
                                            {
                                                int intdbver = 0;
                                                // Only the integer part of the database server
                                                // version before the first '.' or ',' is compared.
                                                // For "10.50.1600" intdbver is 10, so value "11"
                                                // gives 11 > 10 and the archive is rejected with the
                                                // element's text.
                                                string textdbver = ClientStatic.CP.System_GetVersionDbServer();
                                                int ipoint = textdbver.IndexOfAny(".,".ToCharArray());
                                                if (ipoint >= 0)
                                                    intdbver = int.Parse(textdbver.Substring(0, ipoint));
                                                else intdbver = int.Parse(textdbver);
                                                int textver = int.Parse(value);
                                                if (textver > intdbver) fine = true;
                                            }
                                            catch (System.Exception ex) { ClientStatic.Log(ex); fine = true; }

                                            if (!fine) continue;
                                            lanvariaMB.ShowAlert(text);
                                            ret = false;
                                            stop = true;
                                        }
                                        break;

                                    // Plain informational elements only show their text; they
                                    // change neither stop nor ret.
                                    case "info":
                                    case "infodialog":
                                        lanvariaMB.ShowInfo(text);
                                        break;
                                    case "alert":
                                    case "alertdialog":
                                        lanvariaMB.ShowAlert(text);
                                        break;
                                    case "notify":
                                    case "infonotify":
                                        // For notifications, only autohide "1" (the default) lets
                                        // the notice close by itself; any other value keeps it on
                                        // screen.
                                        ClientStatic.Notify.ShowInfo(text, autohide == "1");
                                        break;
                                    case "alertnotify":
                                        ClientStatic.Notify.ShowWarning(text, autohide == "1");
                                        break;
                                }

                            }

                            // usual ends reading of the current file only; the following files are
                            // still read by the outer loop.
                            if (usualcheck) break;
                            // stop set by any handler above ends the whole method with the current
                            // ret.
                            if (stop) return ret;

                        } //while

                    } //using
                    }
                    catch (Exception ex)
                    {
                        ClientStatic.Log("updatefile", ex);
                    }

                } //for

                // Past this point the .info files have allowed the normal checks, unless
                // skipusualcheck asked to skip them.
                if (skipcheck || stop) return ret;

                //проверка версий фреймворка и всякие скачивания
                for (int i = 0; i < dirs.Length; i++)
                {
                    string fold = Path.GetFileName(dirs[i]);
                    // Only a top-level folder named frameworkinstaller, in any letter case, is
                    // treated as a set of .NET Framework prerequisites.
                    if (fold.ToLower() != "frameworkinstaller") continue;

                    string[] folders = Directory.GetDirectories(dirs[i]);
                    for (int j = 0; j < folders.Length; j++)
                    {

                        string folder = Path.GetFileName(folders[j]);
                        // The version comes from the subfolder name: spaces and 'v' are trimmed
                        // from both ends, then it is split at '.'. For example, "v4.5" gives major
                        // 4 and minor 5, and "4" gives 4.0.
                        string fwver = folder.Trim(" v".ToCharArray()); //версия FW указана в названии папки

                        string[] fwfiles = Directory.GetFiles(folders[j]);
                        string[] fwexe = Directory.GetFiles(folders[j], "*.exe");
                        string[] fwmsi = Directory.GetFiles(folders[j], "*.msi");
                        // True when the subfolder holds at least one .exe or .msi; any files in it
                        // are uploaded below, not only installers.
                        bool fwthere = (fwexe.Length + fwmsi.Length) > 0; //есть ли установщики FW
                        
                        string[] fwver2 = fwver.Split('.');
                        int fwmajor = 0, fwminor = 0;
                        if (fwver2.Length > 0 && fwver2[0] != "") fwmajor = int.Parse(fwver2[0]);
                        if (fwver2.Length > 1 && fwver2[1] != "") fwminor = int.Parse(fwver2[1]);

                        bool fwinstalled = false;
                        bool fwfull = false;
                        // The server reports through the ref flags whether this framework version
                        // is installed and whether it is the full profile.
                        ClientStatic.CP.System_CheckFW(fwmajor, fwminor, ref fwinstalled, ref fwfull);
                        // && binds tighter than ||, so this runs when the framework is missing, or
                        // when it is present but not full and the archive carries no installer. An
                        // installed full framework skips the whole block.
                        if (!fwinstalled || !fwfull && !fwthere)
                        {
                            // Installers are obtained only when the full profile is missing; a
                            // framework that is full but not installed goes straight to
                            // installation below.
                            if (!fwfull)
                            {
                                if (fwthere)
                                {
                                    for (int k = 0; k < fwfiles.Length; k++)
                                    {
                                        string name = fwfiles[k];
                                        string shortname = Path.GetFileName(name);
                                        // Each file is placed in the server's temp directory under
                                        // its own short name. The directory is taken from a fresh
                                        // temp file path because the installer may depend on the
                                        // original file name.
                                        string fincheck = ClientStatic.CP.Files_GetTempFilePath();
                                        fincheck = Path.Combine(Path.GetDirectoryName(fincheck), shortname);
                                        ClientStatic.Files_UploadToServer(name, fincheck, false);

                                        // Upload success is judged by the file existing on the
                                        // server afterwards; only then is it registered as the
                                        // installer for this major and minor version.
                                        bool fail = !ClientStatic.CP.Files_Exists(fincheck, false);
                                        if (!fail) fail = !ClientStatic.CP.System_RegisterFrameworkInstaller(fwmajor, fwminor, fincheck);
                                        if (fail)
                                        {
                                            msg = "Не удалось закачать файлы установщика .NET Framework на сервер.\r\n\r\nПопробуйте еще раз, или обратитесь за помощью к администратору.";
                                            msg = lanvaria.Objects.Lang.Get(m_LangPref + "fwuploaderror", msg);
                                            msg = string.Format(msg, fwmajor, fwminor);
                                            lanvariaMB.ShowAlert(msg);
                                            // Any failed upload or registration aborts the update
                                            // at once; the files already sent are not removed
                                            // here.
                                            ret = false;
                                            return ret;
                                        }
                                    }
                                }
                                else
                                {
                                    msg = "Для проведения обновления требуется установщик .NET Framework v{0}.{1}.\r\n\r\nВы можете скачать установщик самостоятельно и выбрать файлы, или отменить и скачать архив обновления Lanvaria, содержащий версии установщиков для используемых версий операционных систем.\r\n\r\nВыбрать файл установщика?";
                                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "fwinstallercheck", msg);
                                    msg = string.Format(msg, fwmajor, fwminor);
                                    // The user can pick installer files manually; choosing No,
                                    // Cancel or closing the dialog ends with an alert and false.
                                    DialogResult res = lanvariaMB.ShowQuestion(msg, StyleType.Warning);
                                    switch (res)
                                    {
                                        case DialogResult.Yes:
                                            string title = "Выберите файлы установщика .NET Framework v{0}.{1}";
                                            title = Lang.Get(m_LangPref + "selectfwinstaller", title);
                                            title = string.Format(title, fwmajor, fwminor);

                                            OpenFileDialog dlg2 = new OpenFileDialog();
                                            dlg2.Title = title;
                                            dlg2.Multiselect = true;
                                            dlg2.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                                            DialogResult res2 = DialogResult.None;
                                            // CheckVersion runs on the update worker thread, so
                                            // the file dialog is shown through Invoke on the
                                            // control's UI thread; res2 is read after Invoke
                                            // returns.
                                            this.Invoke((MethodInvoker)delegate { res2 = dlg2.ShowDialog(this.FindForm()); });
                                            if (res2 == DialogResult.OK)
                                            {
                                                bool correct = false;
                                                for (int k = 0; k < dlg2.FileNames.Length; k++)
                                                {
                                                    string name = dlg2.FileNames[k];
                                                    string shortname = Path.GetFileName(name).ToLower();
                                                    string ext1 = Path.GetExtension(name).Trim(" .".ToCharArray()).ToLower();

                                                    // Accepted installer names: for 4.0 an .exe starting
                                                    // with dotnetfx40_full, for 4.5 an .exe starting
                                                    // with dotnetfx45_full, and for other versions any
                                                    // .exe or .msi. One matching file is enough for the
                                                    // whole selection to pass.
                                                    if (fwmajor == 4 && fwminor == 0) correct = ext1.Equals("exe") && shortname.StartsWith("dotnetfx40_full"); //для 4.0
                                                    else if (fwmajor == 4 && fwminor == 5) correct = ext1.Equals("exe") && shortname.StartsWith("dotnetfx45_full"); //для 4.5
                                                    else correct = ext1.Equals("exe") || ext1.Equals("msi"); //для остальных версий
                                                    if (correct) break;
                                                }
                                                if (!correct)
                                                {
                                                    msg = "Среди выбранных файлов не обнаружен корректный установщик.\r\nСкачайте установщик с сайта www.microsoft.com и сохраните, не изменяя названия файлов.";
                                                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "fwwronginstaller", msg);
                                                    msg = string.Format(msg, fwmajor, fwminor);
                                                    lanvariaMB.ShowAlert(msg);
                                                    ret = false;
                                                    return ret;
                                                }
                                                // Every selected file is uploaded and registered,
                                                // not just the one that passed the name check, using
                                                // the same exists-then-register test as above.
                                                for (int k = 0; k < dlg2.FileNames.Length; k++)
                                                {
                                                    string name = dlg2.FileNames[k];
                                                    string shortname = Path.GetFileName(name);
                                                    string fincheck = ClientStatic.CP.Files_GetTempFilePath();
                                                    fincheck = Path.Combine(Path.GetDirectoryName(fincheck), shortname);
                                                    ClientStatic.Files_UploadToServer(name, fincheck, false);

                                                    bool fail = !ClientStatic.CP.Files_Exists(fincheck, false);
                                                    if (!fail) fail = !ClientStatic.CP.System_RegisterFrameworkInstaller(fwmajor, fwminor, fincheck);
                                                    if (fail)
                                                    {
                                                        msg = "Не удалось закачать файлы установщика .NET Framework на сервер.\r\n\r\nПопробуйте еще раз, или обратитесь за помощью к администратору.";
                                                        msg = lanvaria.Objects.Lang.Get(m_LangPref + "fwuploaderror", msg);
                                                        msg = string.Format(msg, fwmajor, fwminor);
                                                        lanvariaMB.ShowAlert(msg);
                                                        ret = false;
                                                        return ret;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Closing the file dialog without choosing files is
                                                // handled the same way as declining the question.
                                                msg = "Для проведения обновления требуется установщик .NET Framework v{0}.{1} Full.\r\nСкачайте архив обновления Lanvaria, содержащий версии установщиков для используемых версий операционных систем.";
                                                msg = lanvaria.Objects.Lang.Get(m_LangPref + "fwinstalleralert", msg);
                                                msg = string.Format(msg, fwmajor, fwminor);
                                                lanvariaMB.ShowAlert(msg);
                                                ret = false;
                                                return ret;
                                            }
                                            break;

                                        case DialogResult.No:
                                        case DialogResult.Cancel:
                                        default:
                                            msg = "Для проведения обновления требуется установщик .NET Framework v{0}.{1} Full.\r\nСкачайте архив обновления Lanvaria, содержащий версии установщиков для используемых версий операционных систем.";
                                            msg = lanvaria.Objects.Lang.Get(m_LangPref + "fwinstalleralert", msg);
                                            msg = string.Format(msg, fwmajor, fwminor);
                                            lanvariaMB.ShowAlert(msg);
                                            ret = false;
                                            return ret;
                                    }
                                }
                            }

                            //установка запрошенной версии, если запрошенная версия не установлена
                            if (!fwinstalled)
                            {
                                // The server installs the framework only when it was reported as
                                // not installed; installers obtained above are expected to be
                                // registered on the server by then.
                                bool fwresult = ClientStatic.CP.System_InstallFW(fwmajor, fwminor);
                                if (!fwresult)
                                {
                                    msg = "Не удалось установить .NET Framework v{0}.{1} на сервере\r\n\r\nПопробуйте снова или проведите операцию обновления вручную.\r\n\r\nЕсли сервер работает под OC Windows Server 2008 Server Core R2, убедитесь что установлен SP1 и используйте обновление Lanvaria c индексом 'r2', или предварительно установите на сервер .NET Framework 4.0 Full вручную.";
                                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "fwinstallerror", msg);
                                    msg = string.Format(msg, fwmajor, fwminor);
                                    lanvariaMB.ShowAlert(msg);
                                    ret = false;
                                    return ret;
                                }
                            }
                        }
                    }
                } //for

                // An archive with server files goes in Srv, one with client files in Cli, and one
                // with files for both in Both. The licence and version checks below look for the
                // server library in these folders.
                string reflang = tempfolder + "\\Srv";
                string refcli = tempfolder + "\\Cli";
                string refboth = tempfolder + "\\Both";

                // An archive without any of the three folders is let through by the checks below,
                // which find nothing to compare.
                bool hasfiles = Directory.Exists(reflang) || Directory.Exists(refcli) || Directory.Exists(refboth);
                if (!hasfiles)
                {
                    stop = false;
                    ret = true;
                }

                //# 29.04.2014 - отсележивание ограничений на установку версий ПО по лицензионному ограничению
                if (!skipversioncheck)
                {
                    // MergeSettings runs first so that the setting checked on the next line is
                    // current.
                    ClientStatic.MergeSettings();
                    if (lanvaria.Service.ServiceSettings.b_CheckUpdateKeyVersions)
                    {
                        // The server library is searched for in Both first, then Srv; without it
                        // the licence check is silently passed.
                        string fname = Path.Combine(refboth, "lanvaria.SrvLib.dll");
                        string fname2 = Path.Combine(reflang, "lanvaria.SrvLib.dll");
                        string goodname = "";
                        if (File.Exists(fname)) goodname = fname;
                        else if (File.Exists(fname2)) goodname = fname2;
                        if (goodname != "")
                        {
                            int asmver = FileOperator.GetAssemblyBuildDate(goodname);
                            // The build date is split as year = value / 10000 and month = (value %
                            // 10000) / 100, and year * 100 + month is compared with the licence
                            // limit written as yyMM. So a value like 140315 gives 1403, which
                            // exceeds a limit formatted as 1312 and stops the update.
                            int year = asmver / 10000;
                            int month = (asmver % 10000) / 100;

                            LXmlFile regs = ClientStatic.CP.License_GetInfoFull();
                            // A licence query that returns null passes the check.
                            if (regs != null)
                            {

                                int num1 = int.Parse(regs.CurrentParams.UpdateLimit.ToString("yyMM"));
                                if ((year * 100 + month) > num1)
                                {
                                    msg = "Архив обновления содержит версию ПО, не поддерживаемую лицензионным сертификатом (прошивкой).\nВерсия ПО: {0}, ограничение: {1}.\nОбновление прервано.";
                                    msg = lanvaria.Objects.Lang.Get(m_LangPref + "versionkey", msg);
                                    msg = String.Format(msg, year.ToString("00") + "." + month.ToString("00"), regs.CurrentParams.UpdateLimit.ToString("yy.MM"));
                                    lanvariaMB.ShowInfo(msg);
                                    // The message is shown as information, but the update is
                                    // refused just as with an alert.
                                    ret = false;
                                    stop = true;
                                }
                            }
                        }

                    }
                }

                if (stop) return ret;

                // The running server's build, build date, product version and version text are
                // fetched once for the comparisons below.
                string cursrv = ClientStatic.CP.System_GetVersionBuild();
                int curdate = ClientStatic.CP.System_GetVersionBuildDate();
                string curname = ClientStatic.CP.System_GetVersionProduct();
                string curtext = ClientStatic.CP.System_GetVersionText();

                //сравнение версий больших и малых
                if (curdate > 0)
                {
                    // Looks at Srv, Cli and Both in that order; a folder without the server
                    // library is not compared, and a curdate of 0 or less skips the whole
                    // comparison.
                    for (int i = 0; i < 3; i++)
                    {
                        string refv = "";
                        switch (i)
                        {
                            case 0: refv = reflang; break;
                            case 1: refv = refcli; break;
                            case 2: refv = refboth; break;
                        }
                        if (!Directory.Exists(refv)) continue;


                        string name15 = "lanvaria.SrvLib.dll";
                        string checkfile = refv + @"\" + name15;
                        if (File.Exists(checkfile))
                        {
                            int newdate = FileOperator.GetAssemblyBuildDate(checkfile);
                            string newvers = FileOperator.GetFileVersion(checkfile);
                            string newprod = FileOperator.GetProductVersion(checkfile);

                            // The product version is compared first: -1 rejects the archive as
                            // older, and any other non-zero result skips the build comparison for
                            // this folder.
                            int privcheck = FileOperator.CheckAssemblyVersions(newprod, curname);
                            if(privcheck == -1)
                            {
                                msg = "Закачиваемое обновление представляет собой более старую версию {0}.\n{1}\n\nОбновление прервано.";
                                msg = Lang.Get(m_LangPref + "olderversion", msg);
                                msg = String.Format(msg, newprod, curname);
                                lanvariaMB.ShowAlert(msg);
                                ret = false;
                                stop = true;
                                break;
                            }
                            if(privcheck != 0) continue;

                            // When the product versions compare equal, the file version decides. 0
                            // means the same build and is refused, 1 or 2 lets the update through,
                            // and -1 is refused as older.
                            int asmcheck = FileOperator.CheckAssemblyVersions(newvers, cursrv);
                            switch (asmcheck)
                            {
                                case 0:
                                    {
                                        msg = "Закачиваемое обновление имеет ту же версию, что и текущая.\r\n{0}\r\n\r\nОбновление прервано.";
                                        msg = Lang.Get(m_LangPref + "similarversion", msg);
                                        msg = String.Format(msg, curtext);
                                        lanvariaMB.ShowAlert(msg);
                                        ret = false;
                                        stop = true;
                                    }
                                    break;

                                case 1:
                                case 2:
                                    break;
                                case -1:
                                    {
                                        msg = "Закачиваемое обновление представляет собой более старую версию {0}.\n{1}\n\nОбновление прервано.";
                                        msg = lanvaria.Objects.Lang.Get(m_LangPref + "olderversion", msg);
                                        msg = String.Format(msg, newprod, curname);
                                        lanvariaMB.ShowAlert(msg);
                                        ret = false;
                                        stop = true;
                                    }
                                    break;
                            }

                        }

                        // The first refusal ends the folder loop; the method then returns false.
                        if (stop) break;
                    }
                }

                if (stop) return ret;

            }
            catch (Exception ex)
            {
                // Any unexpected exception in the check is logged, reported as an update error,
                // and stops the update.
                ClientStatic.Log(ex);
                msg = "Ошибка при проведении обновления.\r\nПопробуйте повторить попытку.";
                msg = lanvaria.Objects.Lang.Get(m_LangPref + "updateerror", msg);
                lanvariaMB.ShowError(msg);
                ret = false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, and removes the extraction
                // folder; a failed delete is only logged.
                try
                {
                    if (Directory.Exists(tempfolder))
                        Directory.Delete(tempfolder, true);
                }
                catch (System.Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }

            // Reached when no check stopped the process; ret is then normally true.
            return ret;
        }


		/// <summary>
		/// Non-null while a file update is running; btnUpdate_Click uses it to refuse a second run,
		/// and UpdateThreadFunc clears it in its finally block.
		/// </summary>
		private Thread m_UpdateThread;

		/// <summary>
		/// Отправка на обновление SRV
		/// </summary>
		//---------------------------------------------------------------------//
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			// Only one file update can run at a time; a second click while it runs only shows a
			// warning.
			if(m_UpdateThread!=null)
			{
				string str = Lang.Get(m_LangPref + "waitforupdatefinish", "Дождитесь окончания процесса обновления");
				ClientStatic.Notify.ShowWarning(str);
				return;
			}

			System.Windows.Forms.OpenFileDialog OpenDlg = new System.Windows.Forms.OpenFileDialog();
			OpenDlg.Title = lanvaria.Objects.Lang.Get(m_LangPref+"selectupdatefiles", "Выберите файлы обновлений");
			OpenDlg.DefaultExt = "upd";

			string fltstr = lanvaria.Objects.Lang.Get(m_LangPref+"updatefiles", "Файлы обновлений");
			// Offers the four archive types that CheckVersion can unpack, plus an all-files
			// option. An archive with another extension is still uploaded if the user agrees to
			// skip the check.
			fltstr += " (*.upd,*.cab,*.rar,*.zip)|*.upd;*.cab;*.rar;*.zip|";
			fltstr += lanvaria.Objects.Lang.Get(m_LangPref+"allfiles", "Все файлы");
			fltstr += " (*.*)|*.*";
			OpenDlg.Filter = fltstr;
			// Starts in the folder last used for updates, kept in the registry under SrvUpdateDir,
			// or in the application root the first time.
			OpenDlg.InitialDirectory = ClientStatic.Registry_GetString("SrvUpdateDir", LanvariaApp.Root);

			if(OpenDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
                // The path is stored before the admin-block check; if the check fails nothing else
                // happens and the stored path is simply overwritten on the next pick.
                m_UpdateFilePath = OpenDlg.FileName;

				if(!ClientStatic.BlockAdmin_Check()) return;

				ClientStatic.Registry_Set("SrvUpdateDir", Path.GetDirectoryName(m_UpdateFilePath));
				
				// The long work of unpacking, uploading and installing runs off the UI thread so
				// the form stays responsive. IsBackground keeps the thread from holding the
				// process open on exit.
				m_UpdateThread = new Thread(new ThreadStart(UpdateThreadFunc));
				m_UpdateThread.IsBackground = true;
				m_UpdateThread.Name = "SrvUpdateThread";
				m_UpdateThread.Start();
			}
		}



		private void UpdateThreadFunc()
		{

			// A non-hiding progress notice stays up for the whole check; its id is kept so the
			// finally block can remove it.
			string str = Lang.Get(m_LangPref+"priorcheckupdate", "Идет предварительная проверка обновления...");
			System.Guid notid = ClientStatic.Notify.ShowMild(str,false);

			string dir = LanvariaApp.TempDirectory;
			// Each run gets its own GUID-named folder, so files of earlier or parallel runs are
			// not reused.
			string tempfolder = dir + "\\srvup_" + System.Guid.NewGuid().ToString();


			try
			{
				Directory.CreateDirectory(tempfolder);

				// The archive is copied into the private folder under a fixed name with its
				// extension kept. The extension decides the unpacking method in CheckVersion, and
				// the folder receives the "updfiles" extraction folder.
				string newfile = tempfolder + "\\suparch" + Path.GetExtension(m_UpdateFilePath);
				File.Copy(m_UpdateFilePath, newfile, true);

				bool skipver = false;
				// When the server reports System_CheckIsIxtanix, the || short-circuits and
				// CheckVersion is skipped entirely; skipver then stays false.
				if(ClientStatic.CP.System_CheckIsIxtanix() || CheckVersion(newfile,ref skipver))
				{
					CFileData file;
					string result;
					try
					{
						// The copied archive, not the user's original, is sent to the server;
						// 600000 is passed through to this helper as given.
						file = ClientStatic.GetFileFromPath_PartialTemp_ClientToServer(newfile, true, 600000);
						result = ClientStatic.CP.System_UpdateFromArhiveFile(file, skipver);

						// An empty string from the server means the update task was accepted; any
						// other text is shown to the user as a warning.
						if(result==string.Empty)
						{
							str = Lang.Get(m_LangPref+"updatesent", "Задание на обновление отправлено");
							ClientStatic.Notify.ShowInfo(str);
						}
						else ClientStatic.Notify.ShowWarning(result);
					}
					catch(System.Exception ex)
					{
						ClientStatic.Log(ex);
						str = Lang.Get(m_LangPref+"errorprepare", "Во время подготовительных работ возникла ошибка");
						ClientStatic.Notify.ShowError(str);
					}

				}
				else
				{
					// Reached when CheckVersion returned false; the user has already seen the
					// reason in its dialogs, so only a short notice follows.
					str = Lang.Get(m_LangPref+"updatestopped", "Операция обновления остановлена");
					ClientStatic.Notify.ShowInfo(str);
				}

			}
			catch(System.Exception ex)
			{
				ClientStatic.Log(ex);
				str = Lang.Get(m_LangPref+"errorprepare", "Во время подготовительных работ возникла ошибка");
				ClientStatic.Notify.ShowError(str);
			}
			finally
			{
				// Cleanup runs on every path: the private folder, including the copy and any
				// leftover extraction, is deleted, and a failure is only logged.
				try
				{
					Directory.Delete(tempfolder, true);
				}
				catch(System.Exception ex)
				{
					ClientStatic.Log(ex);
				}

				// The progress notice is hidden and the thread reference cleared last, which lets
				// btnUpdate_Click start another update.
				ClientStatic.Notify.Hide(notid);
				m_UpdateThread = null;
			}

		}

		/// <summary>
		/// Отправка на обновление SRV
		/// </summary>
		//---------------------------------------------------------------------//
		private void btnUpdateWeb_Click(object sender, System.EventArgs e)
		{
			string str = Lang.Get(m_LangPref+"updatewebquery", "Запустить обновление через интернет?");
			if(lanvariaMB.ShowQuestion(str)== System.Windows.Forms.DialogResult.Yes)
			{
                if (!ClientStatic.BlockAdmin_Check()) return;

				try
				{
					// As with the file update, an empty result means the web update task was
					// accepted, and any other text is the server's reason, shown as a warning.
					string upresult = ClientStatic.CP.System_UpdateFromWebManual();
					if(upresult==string.Empty)
					{
						str = Lang.Get(m_LangPref+"updatewebsent", "Задание на обновление отправлено");
						ClientStatic.Notify.ShowInfo(str);
					}
					else ClientStatic.Notify.ShowWarning(upresult);
				}
				catch(System.Exception ex)
				{
					// Here the error notice speaks of sending the task, unlike the generic text
					// used by the other handlers.
					ClientStatic.Log(ex);
					str = Lang.Get(m_LangPref+"errorsending", "При отправке задания возникла ошибка");
					ClientStatic.Notify.ShowError(str);
				}
			}
		}


		#region	Методы IGuiElement

		//---------------------------------------------------------------------//
		private void UpdateButtonSize(int level)
		{
			// Level 0, 1 or 2 picks a button width and the matching set of short, medium or long
			// captions; any other level is treated as 2. The array order matches the buttons:
			// reboot, close clients, file update, web update.
			int btnSize = 96;
			string[] btnTexts = null;
			switch(level)
			{
				case 0:
					btnSize = m_BtnSize0;
					btnTexts = new string[]
					{
						lanvaria.Objects.Lang.Get(m_LangPref+"btnreboot1", "Перезагрузить"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btncloseclients1", "Закрыть"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btnupdatemanual1", "Обзор"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btnautoupdate1", "Запустить")
					};
					break;

				case 1:
					btnSize = m_BtnSize1;
					btnTexts = new string[]
					{
						lanvaria.Objects.Lang.Get(m_LangPref+"btnreboot2", "Перезагрузить сервер"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btncloseclients2", "Закрыть клиентов"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btnupdatemanual2", "Обзор"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btnautoupdate2", "Запустить web-обновление")
					};
					break;

				case 2:
				default:
					btnSize = m_BtnSize2;
					btnTexts = new string[]
					{
						lanvaria.Objects.Lang.Get(m_LangPref+"btnreboot3", "Перезагрузить службу сервера"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btncloseclients3", "Закрыть клиентские приложения"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btnupdatemanual3", "Произвести обновление из файла"),
						lanvaria.Objects.Lang.Get(m_LangPref+"btnautoupdate3", "Запустить web-обновление с сайта")
					};
					break;
			}

			// All four buttons share one width, which keeps their right-aligned column even.
			this.btnObtain.Width = this.btnCloseClients.Width = this.btnUpdate.Width = this.btnUpdateWeb.Width = btnSize;
			this.btnObtain.Text = btnTexts[0];
			this.btnCloseClients.Text = btnTexts[1];
			this.btnUpdate.Text = btnTexts[2];
			this.btnUpdateWeb.Text = btnTexts[3];
		}


		//---------------------------------------------------------------------//
		private void ServerRebootControl_SizeChanged(object sender, System.EventArgs e)
        {
			// The buttons start at x = 408, so this is the room left for them. At a width of 504
			// it is 96, giving level 0; at 600 it is 192, which is at least 172, giving level 1;
			// at 640 it is 232, giving level 2.
			int cont = this.Width - 408;
			if(cont >= this.m_BtnSize2) this.UpdateButtonSize(2);
			else if(cont >= this.m_BtnSize1) this.UpdateButtonSize(1);
			else this.UpdateButtonSize(0);
		}

		//---------------------------------------------------------------------//
		public event MethodInvoker OnModified = null;
		
		//---------------------------------------------------------------------//
		public Color ColorLabelText
		{
			set
			{
				// Applies the given color to the four description labels; the buttons keep their
				// color group.
				this.LabelReboot.ForeColor = value;
				this.LabelCloseClients.ForeColor = value;
				this.lUpdate.ForeColor = value;
				this.lUpdateWeb.ForeColor = value;
			}
		}

		//---------------------------------------------------------------------//
		public Color ColorElementDisabledBack
		{
			set
			{
			}
		}

		//---------------------------------------------------------------------//
		public Control MainControl
		{
			get
			{
				return null;
			}
		}

		//---------------------------------------------------------------------//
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

		//---------------------------------------------------------------------//
		public Color ColorBack
		{
			set
			{
				// Sets the panel background; the child buttons keep their own gradient colors.
				this.BackColor = value;
			}
		}

		//---------------------------------------------------------------------//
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

		//---------------------------------------------------------------------//
		public Color ColorElementBorder
		{
			set
			{
			}
		}

		//---------------------------------------------------------------------//
		public Color ColorElementText
		{
			set
			{
			}
		}

		//---------------------------------------------------------------------//
		public Color ColorElementBack
		{
			set
			{
			}
		}


		#endregion

	}

}
