/*
 * Provides a server-maintenance settings panel with four button rows: restart the server, close
 * every client application, update from a chosen archive file, and run a web update. Each action
 * first asks a yes/no question and then passes the ClientStatic.BlockAdmin_Check gate before
 * calling the server. The file update runs on a background STA thread. UpdateThreadFunc copies the
 * archive into a fresh temp folder, and CheckVersion then unpacks it beside the copy, obeys
 * directives in its .info files, installs any .NET Framework prerequisites, and compares license
 * and version data before the archive is uploaded. m_UpdateThread is shared by the click handler
 * and the worker, and doubles as a busy flag. Resizing switches the buttons between three width
 * and caption levels.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using lanvaria.Service;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// The web-update row is built by the designer but hidden by InitProductView. All four buttons
	/// share the left edge x = 408, and the resize handler relies on that value.
	/// </summary>
	public class ServerRebootControl : System.Windows.Forms.UserControl, ISettingItem
	{
		/// <summary>
		/// Restart button. Its Click is wired to btnObtain_Click, which sends System_RestartServer.
		/// </summary>
		private lanvariaButton btnObtain;
		private lanvariaButton btnUpdate;
		private lanvariaLabel LabelReboot;
		private lanvariaLabel lUpdate;
		private lanvariaButton btnUpdateWeb;
		private lanvariaLabel lUpdateWeb;
		private lanvariaBevel Bevel;
		private lanvariaButton btnCloseClients;
		private lanvariaLabel LabelCloseClients;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public event MethodInvoker OnModified;

		protected EColorGroup m_ColorGroup;

		/// <summary>
		/// Prefix for every Lang.Get key in this class. For example, the key for the generic error
		/// text is this prefix followed by "error".
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.settings.server.";

		/// <summary>
		/// Non-null while a file update is running. btnUpdate_Click refuses to start a second
		/// update in that state, and the worker's finally block sets it back to null.
		/// </summary>
		private Thread m_UpdateThread = null;
		/// <summary>
		/// Written on the UI thread before the worker starts, and read only by UpdateThreadFunc.
		/// </summary>
		private string m_UpdateFilePath = "";

		public ServerRebootControl(EColorGroup cg)
		{
			// InitializeComponent must run first because SetLanguage and InitProductView both
			// write to the controls it creates.
			InitializeComponent();
			
			SetLanguage();
			// Shrinking the height from 151 to 119 raises SizeChanged. The width stays 504, so 504
			// - 408 = 96 selects level 0, whose captions come from the same "...1" keys
			// SetLanguage just used.
			InitProductView();

			m_ColorGroup = cg;

			// The designer left UseColorGroup false with the green group. Here each of the four
			// buttons switches to the group passed in.
			btnObtain.UseColorGroup = true;
			btnObtain.ColorGroup = cg;

			btnCloseClients.UseColorGroup = true;
			btnCloseClients.ColorGroup = cg;

			btnUpdate.UseColorGroup = true;
			btnUpdate.ColorGroup = cg;

			btnUpdateWeb.UseColorGroup = true;
			btnUpdateWeb.ColorGroup = cg;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout. The "#" texts are overwritten by SetLanguage in the constructor. Rows
		/// sit at y = 12, 53, 95 and 127. The full height of 151 ends exactly under the last row
		/// (127 + 24).
		/// </summary>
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
			this.btnObtain.BackColor = System.Drawing.Color.FromArgb(221, 231, 197);
			this.btnObtain.BackColor2 = System.Drawing.Color.FromArgb(235, 240, 220);
			this.btnObtain.BackColor3 = System.Drawing.Color.White;
			this.btnObtain.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnObtain.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnObtain.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnObtain.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.btnObtain.ColorGroup = galriTra.Controls.EColorGroup.egGreen;
			this.btnObtain.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnObtain.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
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
			this.LabelReboot.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
			this.LabelReboot.ForeColor = System.Drawing.Color.Black;
			this.LabelReboot.Location = new System.Drawing.Point(7, 12);
			this.LabelReboot.Name = "LabelReboot";
			this.LabelReboot.Size = new System.Drawing.Size(400, 40);
			this.LabelReboot.TabIndex = 3;
			this.LabelReboot.Text = "#Принудительный перезапуск сервера...";
			// 
			// btnUpdate
			// 
			this.btnUpdate.BackColor = System.Drawing.Color.FromArgb(221, 231, 197);
			this.btnUpdate.BackColor2 = System.Drawing.Color.FromArgb(235, 240, 220);
			this.btnUpdate.BackColor3 = System.Drawing.Color.White;
			this.btnUpdate.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnUpdate.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnUpdate.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnUpdate.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.btnUpdate.ColorGroup = galriTra.Controls.EColorGroup.egGreen;
			this.btnUpdate.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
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
			this.lUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
			this.lUpdate.ForeColor = System.Drawing.Color.Black;
			this.lUpdate.Location = new System.Drawing.Point(7, 100);
			this.lUpdate.Name = "lUpdate";
			this.lUpdate.Size = new System.Drawing.Size(392, 23);
			this.lUpdate.TabIndex = 4;
			this.lUpdate.Text = "#Обновление комплекса в полуавтоматическом режиме из файла";
			// 
			// btnUpdateWeb
			// 
			this.btnUpdateWeb.BackColor = System.Drawing.Color.FromArgb(221, 231, 197);
			this.btnUpdateWeb.BackColor2 = System.Drawing.Color.FromArgb(235, 240, 220);
			this.btnUpdateWeb.BackColor3 = System.Drawing.Color.White;
			this.btnUpdateWeb.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnUpdateWeb.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnUpdateWeb.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnUpdateWeb.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.btnUpdateWeb.ColorGroup = galriTra.Controls.EColorGroup.egGreen;
			this.btnUpdateWeb.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnUpdateWeb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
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
			this.lUpdateWeb.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
			this.lUpdateWeb.ForeColor = System.Drawing.Color.Black;
			this.lUpdateWeb.Location = new System.Drawing.Point(7, 132);
			this.lUpdateWeb.Name = "lUpdateWeb";
			this.lUpdateWeb.Size = new System.Drawing.Size(392, 19);
			this.lUpdateWeb.TabIndex = 4;
			this.lUpdateWeb.Text = "#Автоматическое обновление комплекса с сайта производителя";
			// 
			// Bevel
			// 
			this.Bevel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left 
				| System.Windows.Forms.AnchorStyles.Right;
			this.Bevel.BevelType = galriTra.Controls.EBevelType.bvlLowered;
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
			this.btnCloseClients.BackColor = System.Drawing.Color.FromArgb(221, 231, 197);
			this.btnCloseClients.BackColor2 = System.Drawing.Color.FromArgb(235, 240, 220);
			this.btnCloseClients.BackColor3 = System.Drawing.Color.White;
			this.btnCloseClients.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnCloseClients.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnCloseClients.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnCloseClients.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.btnCloseClients.ColorGroup = galriTra.Controls.EColorGroup.egGreen;
			this.btnCloseClients.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnCloseClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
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
			this.LabelCloseClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular);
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

		/// <summary>
		/// Each Lang.Get takes a prefixed key and the Russian text used when no translation exists.
		/// Button captions use the "...1" keys, matching level 0 of UpdateButtonSize.
		/// </summary>
		private void SetLanguage()
		{
			LabelReboot.Text = Lang.Get(m_LangPref + "lblreboot", "Принудительный перезапуск сервера. Все службы будут остановлены, коммутации прерваны. Все клиентские приложения будут закрыты и открыты вновь. При наличии обновлений они будут применены.");
			btnObtain.Text = Lang.Get(m_LangPref + "btnreboot1", "Перезагрузить");

			lUpdate.Text = Lang.Get(m_LangPref + "lblupdatemanual", "Обновление комплекса в полуавтоматическом режиме из файла");
			btnUpdate.Text = Lang.Get(m_LangPref + "btnupdatemanual1", "Обзор");

			lUpdateWeb.Text = Lang.Get(m_LangPref + "lblautoupdate", "Автоматическое обновление комплекса с сайта производителя");
			btnUpdateWeb.Text = Lang.Get(m_LangPref + "btnautoupdate1", "Запустить");
			
			LabelCloseClients.Text = Lang.Get(m_LangPref + "lblcloseclients", "Выгрузка и закрытие всех клиентских приложений");
			btnCloseClients.Text = Lang.Get(m_LangPref + "btncloseclients1", "Закрыть");
		}

		/// <summary>
		/// 119 is below the hidden row's top at y = 127, so no empty gap is left where the
		/// web-update row would be.
		/// </summary>
		private void InitProductView()
		{
			Height = 119;
			lUpdateWeb.Visible = false;
			btnUpdateWeb.Visible = false;
		}

		/// <summary>
		/// Asks for confirmation, checks the admin block, then sends the restart. A blocked check
		/// returns without any message from this method. Any exception is logged and replaced by a
		/// generic error notice.
		/// </summary>
		private void btnObtain_Click(object sender, System.EventArgs e)
		{
			string text = "Отправить сервер на перезапуск?\nВсе клиентские приложения будут закрыты и автоматически открыты вновь";
			text = Lang.Get(m_LangPref + "restartquery", text);
			if(lanvariaMB.ShowQuestion(text) == DialogResult.Yes)
			{
				// Проверяем не активирована ли блокировка администратором
				if(!ClientStatic.BlockAdmin_Check()){ return; }
				try
				{
					ClientStatic.CP.System_RestartServer();
					text = "Задание на перезапуск отправлено";
					text = Lang.Get(m_LangPref + "restartsent", text);
					ClientStatic.Notify.ShowInfo(text);
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex);
					text = "При выполнении операции возникла ошибка";
					text = Lang.Get(m_LangPref + "error", text);
					ClientStatic.Notify.ShowError(text);
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as the restart handler but calls System_CloseClients. The
		/// question warns that clients must then be started by hand.
		/// </summary>
		private void btnCloseClients_Click(object sender, System.EventArgs e)
		{
			string text = "Отправить запрос на закрытие всех клиентских приложений?\nНа всех клиентах потребуется запуск вручную.";
			text = Lang.Get(m_LangPref + "closeclientsquery", text);
			if(lanvariaMB.ShowQuestion(text) == DialogResult.Yes)
			{
				// Проверяем не активирована ли блокировка администратором
				if(!ClientStatic.BlockAdmin_Check()){ return; }
				try
				{
					ClientStatic.CP.System_CloseClients();
					text = "Задание отправлено";
					text = Lang.Get(m_LangPref + "closeclientssent", text);
					ClientStatic.Notify.ShowInfo(text);
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex);
					text = "При выполнении операции возникла ошибка";
					text = Lang.Get(m_LangPref + "error", text);
					ClientStatic.Notify.ShowError(text);
				}
			}
		}

		/// <summary>
		/// Проверяет переданный файл и возвращает, можно ли продолжать его упаковку
		/// </summary>
		/// <param name="file">Путь к архиву</param>
		/// <param name="skipver">Возвращает, следует ли отключать проверку версии</param>
		private bool CheckVersion(string file, ref bool skipver)
		{
			// Returns whether the archive should still be uploaded. skipver comes back true only
			// when a skipversioncheck directive sets it. skipusual is the early-exit flag: once it
			// is set, the method returns proceed immediately. skipnext lets all .info files be
			// read but skips the framework, license and version checks. usualcheck stops reading
			// the current .info file. skipver2 suppresses only the license-key check. The finally
			// block deletes the unpacked folder on every path, including early returns.
			string text = "";
			bool proceed = true;
			bool skipusual = false;
			bool skipver2 = false;
			bool usualcheck = false;
			bool skipnext = false;
			// The unpack target is an "updfiles" folder beside the archive. When called from
			// UpdateThreadFunc this is inside that call's own srvup_ folder.
			string path = System.IO.Path.GetDirectoryName(file);
			path += "\\updfiles";
			
			try
			{
				// Распаковываем CAB или UPD во временную папку
				// Если возникает ошибка, значит архив не подходит для запуска вручную
				// Следует предупредить и спросить, хочет ли он всё равно продолжить
				string exttmp = System.IO.Path.GetExtension(file).ToLower();
				// Only the zip branch below passes this mask list to its extractor.
				string[] excl = {"*.info","lanvaria.srvlib.dll","frameworkinstaller"};
				try
				{
					// The extension is lower-cased, so ".CAB" matches. An extension outside cab,
					// upd, zip and rar extracts nothing, so the Directory.Exists check below fails
					// and the user is asked whether to continue.
					if(exttmp.EndsWith("cab"))
					{
						lanvaria.Objects.CabCompressor.Extract(file, path);
					}
					else if(exttmp.EndsWith("upd"))
					{
						lanvaria.Objects.FolderCompressor.Decode(file, path, 57);
					}
					else if(exttmp.EndsWith("zip"))
					{
						lanvaria.Objects.ZipLib.UnZipFilesByMask(file, path, excl);
					}
					else if(exttmp.EndsWith("rar"))
					{
						// A false result from the RAR extractor is handled like an unpack
						// exception: the user decides, and no further checks run.
						if(!lanvaria.Objects.RarCompressor.Extract(file, path))
						{
							text = "Архиватор RAR не найден или вернул ошибку.\nНе удается проверить обновление перед загрузкой.\nПродолжить установку?";
							text = Lang.Get(m_LangPref + "rarerror", text);
							skipusual = true;
							// Показываем вопрос
							if(lanvariaMB.ShowQuestion(text) == DialogResult.Yes)
							{
								proceed = true;
							}
							else
							{
								proceed = false;
							}
						}
					}
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex);
					text = "Не удается распаковать и проверить обновление перед загрузкой.\nПродолжить установку?";
					text = Lang.Get(m_LangPref + "compressorerror", text);
					skipusual = true;
					// Показываем вопрос
					if(lanvariaMB.ShowQuestion(text) == DialogResult.Yes)
					{
						proceed = true;
					}
					else
					{
						proceed = false;
					}
				}
				// Any unpack failure returns the user's answer straight away, skipping every other
				// check.
				if(skipusual)
				{
					return proceed;
				}
				if(!System.IO.Directory.Exists(path))
				{
					text = "Не удается распаковать и проверить обновление перед загрузкой.\nПродолжить установку?";
					text = Lang.Get(m_LangPref + "compressorerror", text);
					skipusual = true;
					// Показываем вопрос
					if(lanvariaMB.ShowQuestion(text) == DialogResult.Yes)
					{
						proceed = true;
					}
					else
					{
						proceed = false;
					}
				}
				if(skipusual)
				{
					return proceed;
				}
				// Проверяем, не пустой ли это каталог
				string[] dirs = System.IO.Directory.GetDirectories(path);
				string[] files = System.IO.Directory.GetFiles(path);
				// A folder that exists but has no entries is treated as a failed unpack.
				if(dirs.Length + files.Length == 0)
				{
					text = "Не удается распаковать и проверить обновление перед загрузкой.\nПродолжить установку?";
					text = Lang.Get(m_LangPref + "compressorerror", text);
					skipusual = true;
					// Показываем вопрос
					if(lanvariaMB.ShowQuestion(text) == DialogResult.Yes)
					{
						proceed = true;
					}
					else
					{
						proceed = false;
					}
				}
				if(skipusual)
				{
					return proceed;
				}

				// Ищем файл-описатель вида *.info
				string langCode = Lang.CurrentLanguageCode;

				// Only the first successful lookup is used, in this order: current language code,
				// eng, en, ru, rus, then any *.info. For example, with language "de" and both
				// eng.info and ru.info present, only eng.info is read.
				string[] inffiles = System.IO.Directory.GetFiles(path, langCode+".info");
				if(inffiles.Length == 0)
				{
					inffiles = System.IO.Directory.GetFiles(path, "eng.info");
				}
				if(inffiles.Length == 0)
				{
					inffiles = System.IO.Directory.GetFiles(path, "en.info");
				}
				if(inffiles.Length == 0)
				{
					inffiles = System.IO.Directory.GetFiles(path, "ru.info");
				}
				if(inffiles.Length == 0)
				{
					inffiles = System.IO.Directory.GetFiles(path, "rus.info");
				}
				if(inffiles.Length == 0)
				{
					inffiles = System.IO.Directory.GetFiles(path, "*.info");
				}
				// Files are processed in order. A directive that sets skipusual in one file ends
				// the method before the next file is opened.
				for(int curfile=0; curfile<inffiles.Length; curfile++)
				{
					if(skipusual)
					{
						return proceed;
					}
					string fname = inffiles[curfile];

					// Открываем xml-файл для считывания текста
					string textFile = "";
					System.IO.StreamReader sr = null;
					try
					{
						// The text is decoded here, honouring a byte-order mark if present. It is
						// then re-encoded as UTF-16 so the XML reader parses it from memory.
						sr = new System.IO.StreamReader(fname, System.Text.Encoding.Default, true);
						textFile = sr.ReadToEnd();
					}
					finally
					{
						if(sr != null)
						{
							sr.Close();
						}
					}
					
					System.IO.MemoryStream ms = null;
					System.Xml.XmlTextReader xml = null;
					try
					{
						ms = new System.IO.MemoryStream(System.Text.Encoding.Unicode.GetBytes(textFile));
						xml = new System.Xml.XmlTextReader(ms);
						// With no resolver, external resources named by the file are not fetched.
						xml.XmlResolver = null;
						xml.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
						while(!xml.EOF)
						{
							xml.Read();
							if(xml.NodeType == System.Xml.XmlNodeType.Element)
							{
								string key = xml.Name.ToLower();
								// Only the listed element names are handled. Any other element
								// hits continue and moves on to the next Read of the while loop.
								switch(key)
								{
									case "skipcheck":
										break;
									case "skipusualcheck":
										break;
									case "skipversioncheck":
										break;
									case "skipframeworkcheck":
										break;
									case "question":
										break;
									case "check":
										break;
									case "allowedversionfrom":
										break;
									case "info":
										break;
									case "infodialog":
										break;
									case "alert":
										break;
									case "alertdialog":
										break;
									case "infonotify":
										break;
									case "alertnotify":
										break;
									case "notify":
										break;
									default:
										continue;
								}
								// Defaults apply when attributes are missing: Yes continues
								// ("next"), No cancels ("abort"), and notifications use autohide
								// "1".
								string showtext = "";
								string check = "";
								string yes = "next";
								string no = "abort";
								string autohide = "1";
								string skipverhigher = "";
								// Attribute precedence for the shown text is text over value over
								// key. Only value also feeds check. For example, key="a" text="b"
								// shows "b" with an empty check.
								if(xml.AttributeCount > 0)
								{
									string key2 = xml.GetAttribute("key");
									string value2 = xml.GetAttribute("value");
									string text2 = xml.GetAttribute("text");
									string yes2 = xml.GetAttribute("yes");
									string no2 = xml.GetAttribute("no");
									string autohide2 = xml.GetAttribute("autohide");
									skipverhigher = xml.GetAttribute("skipverhigher");
									if(key2 != null && key2 != "")
									{
										showtext = key2;
									}
									if(value2 != null && value2 != "")
									{
										showtext = value2;
										check = value2;
									}
									if(text2 != null && text2 != "")
									{
										showtext = text2;
									}
									if(yes2 != null && yes2 != "")
									{
										yes = yes2;
									}
									if(no2 != null && no2 != "")
									{
										no = no2;
									}
									if(autohide2 != null && autohide2 != "")
									{
										autohide = autohide2;
									}
								}
								// У этого тэга есть внутренности - текст
								if(!xml.IsEmptyElement)
								{
									System.Xml.XmlNodeType xtn = xml.MoveToContent();
									if(xtn == System.Xml.XmlNodeType.Text || xtn == System.Xml.XmlNodeType.CDATA)
									{
										showtext = xml.Value;
									}
									else if(xtn == System.Xml.XmlNodeType.Element)
									{
										// Ищем текст в тэгах
										while(xml.NodeType != System.Xml.XmlNodeType.Text 
											&& xml.NodeType != System.Xml.XmlNodeType.CDATA
											&& xml.NodeType != System.Xml.XmlNodeType.EndElement
											)
										{
											xml.Read();
										}
										xtn = xml.NodeType;
										if(xtn == System.Xml.XmlNodeType.Text || xtn == System.Xml.XmlNodeType.CDATA)
										{
											showtext = xml.Value;
										}
									}
								}
								// Non-skip directives without text are ignored. The skip*
								// directives act even when empty.
								if(!key.StartsWith("skip") && showtext == "")
								{
									continue;
								}
								// Any check value except exactly "0" counts as true, including no
								// value at all. So an empty skipversioncheck element turns version
								// checking off.
								bool boolcheck = check != "0";
								// Проверяем, слетела ли проверка по  версии
								if(skipverhigher != null && skipverhigher != "")
								{
									int thisVer = ClientStatic.CP.System_GetVersionSrvRevision();
									int checkSkipVer = Int32.Parse(skipverhigher);
									if(checkSkipVer <= thisVer)
									{
										continue;
									}
								}
								
								string addtag = "";
								// Перевод строки
								addtag = "#\r\n#";
								if(showtext.IndexOf(addtag) >= 0)
								{
									showtext = showtext.Replace(addtag, "\r\n");
								}
								
								// Информация о лицензии 
								addtag = "%licinfotext";
								// If the license query returns null, the marker stays in the text
								// unchanged.
								if(showtext.IndexOf(addtag) >= 0)
								{
									LXmlFile lic = ClientStatic.CP.License_GetInfoFull();
									if(lic != null)
									{
										showtext = showtext.Replace(addtag, lic.GetLicenseTextDescription(true));
									}
								}
								// Версия ПО
								addtag = "%srvversiontext";
								if(showtext.IndexOf(addtag) >= 0)
								{
									showtext = showtext.Replace(addtag, ClientStatic.CP.System_GetVersion());
								}
								// Версия ПО (целочисленное значение)
								addtag = "%srvversionint";
								if(showtext.IndexOf(addtag) >= 0)
								{
									showtext = showtext.Replace(addtag, ClientStatic.CP.System_GetVersionSrvInternal().ToString());
								}
								// Версия ПО (номер ревизии)
								addtag = "%srvversion";
								if(showtext.IndexOf(addtag) >= 0)
								{
									showtext = showtext.Replace(addtag, ClientStatic.CP.System_GetVersionSrvRevision().ToString());
								}
								switch(key)
								{
									// With value "0", skipusual stays false and checking simply
									// continues. Otherwise the method returns true at the end of
									// this element.
									case "skipcheck":
										skipusual = boolcheck;
										proceed = true;
										break;
									case "skipusualcheck":
										skipnext = boolcheck;
										proceed = true;
										break;
									// Sets both the caller's flag, which is passed to
									// System_UpdateFromArhiveFile, and the local one guarding the
									// license-key test. The revision comparison further down still
									// runs.
									case "skipversioncheck":
										skipver2 = boolcheck;
										skipver = boolcheck;
										proceed = true;
										break;
									case "skipframeworkcheck":
										proceed = true;
										break;
									case "question":
										DialogResult res = lanvariaMB.ShowQuestion(showtext);
										if(res == DialogResult.Yes)
										{
											// On Yes: "load" stops checking and uploads, "abort"
											// stops and cancels, "usual" stops reading this file
											// but keeps the normal checks, and any other word,
											// including the default "next", carries on.
											switch(yes.ToLower())
											{
												case "load":
													skipusual = true;
													proceed = true;
													break;
												case "abort":
													skipusual = true;
													proceed = false;
													break;
												case "usual":
													usualcheck = true;
													skipusual = false;
													proceed = true;
													break;
												default:
													skipusual = false;
													proceed = true;
													break;
											}
										}
										else if(res == DialogResult.No)
										{
											// On No: "load", "next" and "usual" behave as they do
											// for Yes. Any other word, including the default
											// "abort", cancels the update.
											switch(no.ToLower())
											{
												case "load":
													skipusual = true;
													proceed = true;
													break;
												case "next":
													skipusual = false;
													proceed = true;
													break;
												case "usual":
													usualcheck = true;
													skipusual = false;
													proceed = true;
													break;
												default:
													skipusual = true;
													proceed = false;
													break;
											}
										}
										break;
									// check holds the lowest installed revision allowed to take
									// this patch. For example, value "300" against installed 250
									// shows the alert and cancels. A non-numeric value or a failed
									// revision query also cancels.
									case "allowedversionfrom":
										{
											bool notallowed = false;
											try
											{
												// Получаем ревизию установленного сервера
												int installRevision = ClientStatic.CP.System_GetVersionSrvRevision();
												// Получаем ревизию, начиная с которой разрешено обновление
												int patchRevision = Int32.Parse(check);
												// Сравниваем ревизии
												if(patchRevision > installRevision)
												{
													notallowed = true;
												}
											}
											catch(Exception exver)
											{
												ClientStatic.Log(exver);
												notallowed = true;
											}
											if(notallowed)
											{
												lanvariaMB.ShowAlert(showtext);
												proceed = false;
												skipusual = true;
											}
										}
										break;
									case "info":
									case "infodialog":
										lanvariaMB.ShowInfo(showtext);
										break;
									case "alert":
									case "alertdialog":
										lanvariaMB.ShowAlert(showtext);
										break;
									case "notify":
									case "infonotify":
										// Any autohide value other than "1" passes false.
										ClientStatic.Notify.ShowInfo(showtext, autohide == "1" ? true : false);
										break;
									case "alertnotify":
										ClientStatic.Notify.ShowWarning(showtext, autohide == "1" ? true : false);
										break;
									default:
										break;
								}
							}
							// "usual" leaves this file's element loop. The for loop then moves on
							// to any remaining .info file.
							if(usualcheck)
							{
								break;
							}
							if(skipusual)
							{
								return proceed;
							}
						}
					}
					catch(Exception ex)
					{
						ClientStatic.Log("updatefile", ex);
						continue;
					}
					finally
					{
						if(xml != null)
						{
							xml.Close();
						}
					}
				}
				// Reached after all .info files. A skipusualcheck or terminating directive returns
				// here, before the framework and version checks.
				if(skipnext || skipusual)
				{
					return proceed;
				}
				// Проверяем наличие установщиков Framework
				for(int c=0; c<dirs.Length; c++)
				{
					string curname = System.IO.Path.GetFileName(dirs[c]);
					
					if(curname.ToLower() == "frameworkinstaller")
					{
						string[] verdirs = System.IO.Directory.GetDirectories(dirs[c]);
						for(int i=0; i<verdirs.Length; i++)
						{
							string curverName = System.IO.Path.GetFileName(verdirs[i]);
							string curversionStr = curverName.Trim(new char[]{'v',' '});
							string[] files1 = System.IO.Directory.GetFiles(verdirs[i]);
							string[] exes = System.IO.Directory.GetFiles(verdirs[i], "*.exe");
							string[] msis = System.IO.Directory.GetFiles(verdirs[i], "*.msi");
							bool havefile = exes.Length + msis.Length > 0;
							// Проверяем, какая версия Framework
							string[] vers = curversionStr.Split(new char[]{'.'});
							int mainver = 0;
							int minorver = 0;
							if(vers.Length > 0 && vers[0] != "")
							{
								mainver = Int32.Parse(vers[0]);
							}
							if(vers.Length > 1 && vers[1] != "")
							{
								minorver = Int32.Parse(vers[1]);
							}
							
							bool installed = false;
							bool haveinstaller = false;
							ClientStatic.CP.System_CheckFW(mainver, minorver, out installed, out haveinstaller);
							// Если ещё не установлен, либо нет ни установщика на сервере, ни файлов установщика в архиве
							if(installed == false || (haveinstaller == false && havefile == false))
							{
								if(haveinstaller == false)
								{
									// Загружаем файлы установщика на удалённый сервер
									if(havefile)
									{
										// Every file in the version folder is uploaded, not only
										// the exe and msi. Each goes to the server's temp
										// directory under its own name. Any upload or registration
										// failure cancels the whole update.
										for(int f=0; f<files1.Length; f++)
										{
											string fpath = files1[f];
											string fname = System.IO.Path.GetFileName(fpath);
											string fsvruf = ClientStatic.CP.Files_GetTempFilePath();
											fsvruf = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fsvruf), fname);
											// Закачка одного файла без ожидания результата
											ClientStatic.Files_UploadToServer(fpath, fsvruf, false);
											// Проверяем, был ли закачен файл
											bool uploadfailed = !ClientStatic.CP.Files_Exists(fsvruf, false);
											if(!uploadfailed)
											{
												uploadfailed = !ClientStatic.CP.System_RegisterFrameworkInstaller(mainver, minorver, fsvruf);
											}
											if(uploadfailed)
											{
												text = "Не удалось закачать файлы установщика .NET Framework на сервер.\r\n\r\nПопробуйте еще раз, или обратитесь за помощью к администратору.";
												text = Lang.Get(m_LangPref + "fwuploaderror", text);
												text = String.Format(text, mainver, minorver);
												lanvariaMB.ShowAlert(text);
												proceed = false;
												return proceed;
											}
										}
									}
									else
									{
										// Предлагаем установщик
										text = "Для проведения обновления требуется установщик .NET Framework v{0}.{1}.\r\n\r\nВы можете скачать установщик самостоятельно и выбрать файлы, или отменить и скачать архив обновления Lanvaria, содержащий версии установщиков для используемых версий операционных систем.\r\n\r\nВыбрать файл установщика?";
										text = Lang.Get(m_LangPref + "fwinstallercheck", text);
										text = String.Format(text, mainver, minorver);
										// Only Yes opens the file picker. Every other answer shows
										// the alert and cancels.
										DialogResult alresult = lanvariaMB.ShowQuestion(text, StyleType.QuestionCancel);
										switch(alresult)
										{
											case DialogResult.Yes:
												// Ждём, пока пользователь выберет файлы
												string caption = "Выберите файлы установщика .NET Framework v{0}.{1}";
												caption = Lang.Get(m_LangPref + "selectfwinstaller", caption);
												caption = String.Format(caption, mainver, minorver);
												OpenFileDialog ofd = new OpenFileDialog();
												ofd.Title = caption;
												ofd.Multiselect = true;
												ofd.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyComputer);
												DialogResult ofdResult = DialogResult.None;
												// This code runs on the update thread, so the dialog
												// is shown through Invoke on the UI thread. Invoke
												// waits until the dialog closes, so ofdResult is set
												// before it is read.
												this.Invoke((MethodInvoker)delegate { ofdResult = ofd.ShowDialog(FindForm()); });
												if(ofdResult == DialogResult.OK)
												{
													// Проверяем, корректны ли файлы
													bool testSuccess = false;
													// One matching file is enough. Version 4.0 needs an
													// exe starting with dotnetfx40_full, 4.5 needs
													// dotnetfx45_full, and any other version accepts any
													// exe or msi. All picked files are uploaded
													// afterwards, matching or not.
													for(int t=0; t < ofd.FileNames.Length; t++)
													{
														string fpath = ofd.FileNames[t];
														string fname = System.IO.Path.GetFileName(fpath).ToLower();
														string fext = System.IO.Path.GetExtension(fpath).Trim(new char[]{'.',' '}).ToLower();
														if(mainver == 4 && minorver == 0)
														{
															testSuccess = fext.Equals("exe") && fname.StartsWith("dotnetfx40_full");
														}
														else if(mainver == 4 && minorver == 5)
														{
															testSuccess = fext.Equals("exe") && fname.StartsWith("dotnetfx45_full");
														}
														else
														{
															testSuccess = fext.Equals("exe") || fext.Equals("msi");
														}
														if(testSuccess)
														{
															break;
														}
													}
													if(!testSuccess)
													{
														text = "Среди выбранных файлов не обнаружен корректный установщик.\r\nСкачайте установщик с сайта www.microsoft.com и сохраните, не изменяя названия файлов.";
														text = Lang.Get(m_LangPref + "fwwronginstaller", text);
														text = String.Format(text, mainver, minorver);
														lanvariaMB.ShowAlert(text);
														proceed = false;
														return proceed;
													}
													// Загружаем выбранные файлы
													for(int f=0; f < ofd.FileNames.Length; f++)
													{
														string fpath = ofd.FileNames[f];
														string fname = System.IO.Path.GetFileName(fpath);
														string fsvruf = ClientStatic.CP.Files_GetTempFilePath();
														fsvruf = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fsvruf), fname);
														// Закачка одного файла без ожидания результата
														ClientStatic.Files_UploadToServer(fpath, fsvruf, false);
														// Проверяем, был ли закачен файл
														bool uploadfailed = !ClientStatic.CP.Files_Exists(fsvruf, false);
														if(!uploadfailed)
														{
															uploadfailed = !ClientStatic.CP.System_RegisterFrameworkInstaller(mainver, minorver, fsvruf);
														}
														if(uploadfailed)
														{
															text = "Не удалось закачать файлы установщика .NET Framework на сервер.\r\n\r\nПопробуйте еще раз, или обратитесь за помощью к администратору.";
															text = Lang.Get(m_LangPref + "fwuploaderror", text);
															text = String.Format(text, mainver, minorver);
															lanvariaMB.ShowAlert(text);
															proceed = false;
															return proceed;
														}
													}
												}
												else
												{
													// Показываем предупреждение и отменяем обновление
													text = "Для проведения обновления требуется установщик .NET Framework v{0}.{1} Full.\r\nСкачайте архив обновления Lanvaria, содержащий версии установщиков для используемых версий операционных систем.";
													text = Lang.Get(m_LangPref + "fwinstalleralert", text);
													text = String.Format(text, mainver, minorver);
													lanvariaMB.ShowAlert(text);
													proceed = false;
													return proceed;
												}
												break;
											default:
												// Показываем предупреждение и отменяем обновление
												text = "Для проведения обновления требуется установщик .NET Framework v{0}.{1} Full.\r\nСкачайте архив обновления Lanvaria, содержащий версии установщиков для используемых версий операционных систем.";
												text = Lang.Get(m_LangPref + "fwinstalleralert", text);
												text = String.Format(text, mainver, minorver);
												lanvariaMB.ShowAlert(text);
												proceed = false;
												return proceed;
										}
									}
								}
								// Дальше запускаем установщик
								if(installed == false)
								{
									bool instresult = ClientStatic.CP.System_InstallFW(mainver, minorver);
									if(instresult == false)
									{
										text = "Не удалось установить .NET Framework v{0}.{1} на сервере\r\n\r\nПопробуйте снова или проведите операцию обновления вручную.\r\n\r\nЕсли сервер работает под OC Windows Server 2008 Server Core R2, убедитесь что установлен SP1 и используйте обновление Lanvaria c индексом 'r2', или предварительно установите на сервер .NET Framework 4.0 Full вручную.";
										text = Lang.Get(m_LangPref + "fwinstallerror", text);
										text = String.Format(text, mainver, minorver);
										lanvariaMB.ShowAlert(text);
										proceed = false;
										return proceed;
									}
								}
							}
						}
					}
				}
				// Бывает так, что в файле обновлений отсутствуют нужные каталоги
				// в таком случае не следует прерывать обновление
				string srvpath = path + @"\Srv";
				string clipath = path + @"\Cli";
				string bothpath = path + @"\Both";
				if(!System.IO.Directory.Exists(srvpath) 
					&& !System.IO.Directory.Exists(clipath) 
					&& !System.IO.Directory.Exists(bothpath))
				{
					skipusual = false;
					proceed = true;
				}
				// Теперь, если не указано принудительное обновление - проверяем
				// ключи обновлений.
				if(!skipver2)
				{
					ClientStatic.MergeSettings();
					// Проверяем, установлена ли этот режим в системных настройках
					if(ServiceSettings.b_CheckUpdateKeyVersions)
					{
						// Проверяем SrvLib.dll
						// Путь к файлу
						string bothsrvlib = System.IO.Path.Combine(bothpath, "lanvaria.SrvLib.dll");
						string srvsrvlib = System.IO.Path.Combine(srvpath, "lanvaria.SrvLib.dll");
						string resultfile = "";
						// Предпочитаем Both и не заморачиваемся, оба ли кластера будут обновляться
						if(System.IO.File.Exists(bothsrvlib))
						{
							resultfile = bothsrvlib;
						}
						else if(System.IO.File.Exists(srvsrvlib))
						{
							resultfile = srvsrvlib;
						}
						if(resultfile != "")
						{
							// Получаем дату сборки SrvLib.dll
							int filedate = FileOperator.GetAssemblyBuildDate(resultfile);
							// The build date integer is split as year = value / 10000 and month =
							// the two digits above the last two. year * 100 + month is then
							// compared with the license limit formatted as yyMM, so an update
							// built after that month is refused.
							int year = filedate / 10000;
							int month = (filedate % 10000) / 100;
							// Проверяем ключ лицензии
							LXmlFile License = ClientStatic.CP.License_GetInfoFull();
							if(License != null)
							{
								int key = Int32.Parse(License.CurrentParams.UpdateLimit.ToString("yyMM"));
								if(year * 100 + month > key)
								{
									text = "Архив обновления содержит версию ПО, не поддерживаемую лицензионным сертификатом (прошивкой).\nВерсия ПО: {0}, ограничение: {1}.\nОбновление прервано.";
									text = Lang.Get(m_LangPref + "versionkey", text);
									text = String.Format(text, year.ToString("00") + "." + month.ToString("00"), License.CurrentParams.UpdateLimit.ToString("yy.MM"));
									lanvariaMB.ShowInfo(text);
									proceed = false;
									skipusual = true;
								}
							}
						}
					}
				}
				if(skipusual)
				{
					return proceed;
				}
				// Получаем номер текущей версии сервера
				string bld = ClientStatic.CP.System_GetVersionSrvBuild();
				int rev = ClientStatic.CP.System_GetVersionSrvRevision();
				string tverc = ClientStatic.CP.System_GetVersion();
				// The comparison runs only when the server reports a revision above zero. Srv, Cli
				// and Both are checked in that order, and the first library that compares as older
				// (-1) or equal (0) cancels the update. Any other result lets it continue.
				if(rev > 0)
				{
					// Проверяем все каталоги
					for(int i=0; i<3; i++)
					{
						string testdir = "";
						switch(i)
						{
							case 0:
								testdir = srvpath;
								break;
							case 1:
								testdir = clipath;
								break;
							case 2:
								testdir = bothpath;
								break;
						}
						if(System.IO.Directory.Exists(testdir))
						{
							string fname = "lanvaria.SrvLib.dll";
							string fpath = testdir + "\\" + fname;
							if(System.IO.File.Exists(fpath))
							{
								int filedate = FileOperator.GetAssemblyBuildDate(fpath);
								string verfile = FileOperator.GetFileVersion(fpath);
								// Второй параметр при сравнении - всегда версия установленного сервера
								int checkver = lanvaria.Objects.FileOperator.CheckAssemblyVersions(verfile, bld);
								switch(checkver)
								{
									case -1:
										text = "Закачиваемое обновление представляет собой более старую версию {0}.\n{1}\n\nОбновление прервано.";
										text = Lang.Get(m_LangPref + "olderversion", text);
										text = String.Format(text, filedate.ToString(), tverc);
										lanvariaMB.ShowAlert(text);
										proceed = false;
										skipusual = true;
										break;
									case 0:
										text = "Закачиваемое обновление имеет ту же версию, что и текущая.\n{0}\n\nОбновление прервано.";
										text = Lang.Get(m_LangPref + "similarversion", text);
										text = String.Format(text, tverc);
										lanvariaMB.ShowAlert(text);
										proceed = false;
										skipusual = true;
										break;
								}
							}
							if(skipusual)
							{
								return proceed;
							}
						}
						
					}
				}
				if(skipusual)
				{
					return proceed;
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
				text = "Ошибка при проведении обновления.\r\nПопробуйте повторить попытку.";
				text = Lang.Get(m_LangPref + "updateerror", text);
				lanvariaMB.ShowError(text);
				proceed = false;
			}
			finally
			{
				// Deletion failures are only logged, so they never change the returned answer.
				try
				{
					if(System.IO.Directory.Exists(path))
					{
						System.IO.Directory.Delete(path, true);
					}
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex);
				}
			}
			return proceed;
		}

		/// <summary>
		/// The busy check comes first, so a second click during an update only shows a warning. The
		/// picker starts in the folder remembered under "SrvUpdateDir", falling back to
		/// LanvariaApp.Root.
		/// </summary>
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			if(m_UpdateThread != null)
			{
				string text = "Дождитесь окончания процесса обновления";
				text = Lang.Get(m_LangPref + "waitforupdatefinish", text);
				ClientStatic.Notify.ShowWarning(text);
				return;
			}
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = Lang.Get(m_LangPref + "selectupdatefiles", "Выберите файлы обновлений");
			ofd.DefaultExt = "upd";
			// *.upd,*.cab,*.rar,*.zip
			// Файлы обновлений
			string filter = Lang.Get(m_LangPref + "updatefiles", "Файлы обновлений");
			// Filter entries alternate description|patterns. Here that gives two entries: update
			// archives, and all files.
			filter += " (*.upd,*.cab,*.rar,*.zip)|*.upd;*.cab;*.rar;*.zip|";
			filter += Lang.Get(m_LangPref + "allfiles", "Все файлы");
			filter += " (*.*)|*.*";
			ofd.Filter = filter;
			ofd.InitialDirectory = ClientStatic.Registry_GetString("SrvUpdateDir", LanvariaApp.Root);
			if(ofd.ShowDialog() == DialogResult.OK)
			{
				m_UpdateFilePath = ofd.FileName;
				// Проверяем не активирована ли блокировка администратором
				if(!ClientStatic.BlockAdmin_Check()){ return; }
				ClientStatic.Registry_Set("SrvUpdateDir", System.IO.Path.GetDirectoryName(m_UpdateFilePath));
				m_UpdateThread = new Thread(new ThreadStart(UpdateThreadFunc));
				// A background thread does not keep the process alive. STA is needed because
				// CheckVersion may open an OpenFileDialog.
				m_UpdateThread.IsBackground = true;
				m_UpdateThread.SetApartmentState(ApartmentState.STA);
				m_UpdateThread.Name = "SrvUpdateThread";
				m_UpdateThread.Start();
			}
		}

		private void UpdateThreadFunc()
		{
			// Отображаем сообщение о начале обновления
			string text = "Идет предварительная проверка обновления...";
			text = Lang.Get(m_LangPref + "priorcheckupdate", text);
			// false is passed so the progress notice stays up. The finally block hides it by the
			// returned id.
			Guid gidMessage = ClientStatic.Notify.ShowMild(text, false);

			// Создаём временную папку
			string path = LanvariaApp.TempDirectory;
			// Each run gets its own srvup_ folder named with a new GUID. The archive is copied in
			// as "suparch" plus the original extension, so CheckVersion unpacks into that folder's
			// updfiles and deletion removes both.
			string svrpath = path + @"\srvup_" + Guid.NewGuid().ToString();

			try
			{
				System.IO.Directory.CreateDirectory(svrpath);
				string svrupd = svrpath + @"\suparch" + System.IO.Path.GetExtension(m_UpdateFilePath);
				System.IO.File.Copy(m_UpdateFilePath, svrupd, true);

				bool skipver = false;
				// When System_CheckIsIxtanix is true, the checks are skipped completely and the
				// archive is uploaded with skipver false.
				if(!ClientStatic.CP.System_CheckIsIxtanix() && !CheckVersion(svrupd, ref skipver))
				{
					text = "Операция обновления остановлена";
					text = Lang.Get(m_LangPref + "updatestopped", text);
					ClientStatic.Notify.ShowInfo(text);
					return;
				}
				try
				{
					CFileData fo = ClientStatic.GetFileFromPath_PartialTemp_ClientToServer(svrupd, true, 10 * 60000);
					// An empty string means the server accepted the update. Any other string is
					// shown as a warning.
					string res = ClientStatic.CP.System_UpdateFromArhiveFile(fo, skipver);
					if(res == String.Empty)
					{
						text = "Задание на обновление отправлено";
						text = Lang.Get(m_LangPref + "updatesent", text);
						ClientStatic.Notify.ShowInfo(text);
					}
					else
					{
						ClientStatic.Notify.ShowWarning(res);
					}
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex);
					text = "Во время подготовительных работ возникла ошибка";
					text = Lang.Get(m_LangPref + "errorprepare", text);
					ClientStatic.Notify.ShowError(text);
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
				text = "Во время подготовительных работ возникла ошибка";
				text = Lang.Get(m_LangPref + "errorprepare", text);
				ClientStatic.Notify.ShowError(text);
			}
			finally
			{
				// Удаляем временную папку
				try
				{
					System.IO.Directory.Delete(svrpath, true);
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex);
				}
				// Убираем сообщения
				ClientStatic.Notify.Hide(gidMessage);
				// Cleared last, so a new update can start only after the temp folder and notice
				// are removed.
				m_UpdateThread = null;
			}
		}

		/// <summary>
		/// Same confirm, block-check and send pattern as the other actions. An empty reply from
		/// System_UpdateFromWebManual means success; anything else is shown as a warning.
		/// </summary>
		private void btnUpdateWeb_Click(object sender, System.EventArgs e)
		{
			// Выводим вопрос о запуске операции
			string query = "Запустить обновление через интернет?";
			query = Lang.Get(m_LangPref + "updatewebquery", query);
			if(lanvariaMB.ShowQuestion(query) != DialogResult.Yes)
			{
				return;
			}
			// Проверяем не активирована ли блокировка администратором
			if(!ClientStatic.BlockAdmin_Check()){ return; }
			try
			{
				string res = ClientStatic.CP.System_UpdateFromWebManual();
				if(res == String.Empty)
				{
					query = "Задание на обновление отправлено";
					query = Lang.Get(m_LangPref + "updatewebsent", query);
					ClientStatic.Notify.ShowInfo(query);
				}
				else
				{
					ClientStatic.Notify.ShowWarning(res);
				}
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
				query = "При отправке задания возникла ошибка";
				query = Lang.Get(m_LangPref + "errorsending", query);
				ClientStatic.Notify.ShowError(query);
			}
		}

		// Пороговые варианты
		private int m_BtnSize0 = 96;
		/// <summary>
		/// Width thresholds for the three caption levels, compared against the space right of x =
		/// 408.
		/// </summary>
		private int m_BtnSize1 = 172;
		private int m_BtnSize2 = 232;

		/// <summary>
		/// Level 0, 1 and 2 read the keys ending in 1, 2 and 3. Any other level falls into level 2.
		/// Array order must match the four assignments at the end.
		/// </summary>
		private void UpdateButtonSize(int level)
		{
			int btnWidth = 96;
			string[] texts = null;
			switch(level)
			{
				case 0:
					btnWidth = m_BtnSize0;
					texts = new string[]
					{
						Lang.Get(m_LangPref + "btnreboot1", "Перезагрузить"),
						Lang.Get(m_LangPref + "btncloseclients1", "Закрыть"),
						Lang.Get(m_LangPref + "btnupdatemanual1", "Обзор"),
						Lang.Get(m_LangPref + "btnautoupdate1", "Запустить")
						};
					break;
				case 1:
					btnWidth = m_BtnSize1;
					texts = new string[]
					{
						Lang.Get(m_LangPref + "btnreboot2", "Перезагрузить сервер"),
						Lang.Get(m_LangPref + "btncloseclients2", "Закрыть клиентов"),
						Lang.Get(m_LangPref + "btnupdatemanual2", "Обзор"),
						Lang.Get(m_LangPref + "btnautoupdate2", "Запустить web-обновление")
						};
					break;
				case 2:
				default:
					btnWidth = m_BtnSize2;
					texts = new string[]
					{
						Lang.Get(m_LangPref + "btnreboot3", "Перезагрузить службу сервера"),
						Lang.Get(m_LangPref + "btncloseclients3", "Закрыть клиентские приложения"),
						Lang.Get(m_LangPref + "btnupdatemanual3", "Произвести обновление из файла"),
						Lang.Get(m_LangPref + "btnautoupdate3", "Запустить web-обновление с сайта")
						};
					break;
			}
			btnObtain.Width = btnCloseClients.Width = btnUpdate.Width = btnUpdateWeb.Width = btnWidth;
			btnObtain.Text = texts[0];
			btnCloseClients.Text = texts[1];
			btnUpdate.Text = texts[2];
			btnUpdateWeb.Text = texts[3];
		}

		private void ServerRebootControl_SizeChanged(object sender, System.EventArgs e)
		{
			// For example: width 504 gives rem 96, so level 0; 600 gives 192, so level 1 (at least
			// 172); 650 gives 242, so level 2. A width below 408 gives a negative rem and level 0.
			int rem = Width - 408;
			if(rem >= m_BtnSize2)
			{
				UpdateButtonSize(2);
			}
			else if(rem >= m_BtnSize1)
			{
				UpdateButtonSize(1);
			}
			else
			{
				UpdateButtonSize(0);
			}
		}

		#region ISettingItem Members

		/// <summary>
		/// Of the color setters, only this one and ColorBack apply their value; the others ignore
		/// it.
		/// </summary>
		public System.Drawing.Color ColorLabelText
		{
			set
			{
				LabelReboot.ForeColor = value;
				LabelCloseClients.ForeColor = value;
				lUpdate.ForeColor = value;
				lUpdateWeb.ForeColor = value;
			}
		}

		public System.Drawing.Color ColorElementDisabledBack
		{
			set
			{
			}
		}

		public System.Drawing.Color ColorBack
		{
			set
			{
				BackColor = value;
			}
		}

		public Color ColorElementBorder
		{
			set
			{
			}
		}

		public Color ColorElementText
		{
			set
			{
			}
		}

		public Color ColorElementBack
		{
			set
			{
			}
		}

		/// <summary>
		/// The control exposes no main control, no value, and is never checked: the getters return
		/// constants and the setters discard input.
		/// </summary>
		public Control MainControl
		{
			get
			{
				return null;
			}
		}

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

		#endregion
	}
}
