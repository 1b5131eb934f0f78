/*
 * A dialog for composing a database connection string by hand. It keeps a catalog of known
 * connection-string keywords, each with help text. It shows the entries for the chosen connection
 * kind in a one-column grid, and it adds a keyword to the editable text when a row is
 * double-clicked. The constructor builds and themes the controls and fills the catalog through
 * CreateSQLParams. The grid stays empty until the SqlDir setter filters the catalog through
 * FillList. A single click shows a row's help text, and ConnStr reads or replaces whatever text
 * the user has built.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Management.ScriptRedactors
{
	public class DBConnectionForm : galriTra.Controls.PropertyForm
	{
		/// <summary>
		/// Prefix for every localization key in this form; each Lang.Get call appends a suffix, so
		/// "headerado" is looked up as this prefix followed by "headerado", with the second
		/// argument as the fallback text.
		/// </summary>
		private string					m_LangPref				=	"cli.modules.admin.scripts.forms.db.";
		/// <summary>
		/// Catalog of ConnPar entries for all connection kinds, filled once by CreateSQLParams in
		/// the constructor; FillList only reads and filters it, so the order of the Add calls is
		/// the order rows appear in the grid.
		/// </summary>
		private System.Collections.ArrayList m_ConnParams			=	new System.Collections.ArrayList();
		/// <summary>
		/// Current connection kind used by FillList; until the SqlDir setter runs it holds the
		/// enum's default value.
		/// </summary>
		private lanvaria.Objects.ESQLDirection m_SqlDir;
		private galriTra.Controls.lanvariaLabel lblConnectString;
		private galriTra.Controls.lanvariaLabel lblAccessible;
		private galriTra.Controls.lanvariaLabel LblHelp;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox ConnEdit;
		/// <summary>
		/// Index into the ClientColors arrays for theming; it is also read on every repaint of
		/// panel1.
		/// </summary>
		protected galriTra.Controls.EColorGroup		m_ColorGroup;
		private galriTra.Controls.lanvariaGridUI gridTable;
		private System.ComponentModel.Container components;
		private galriTra.Controls.OGrid2.CDataColumn colMain;

		/// <summary>
		/// Passes straight through to the text box with no parsing, so the caller gets exactly what
		/// the user typed or what double-clicks appended.
		/// </summary>
		public string	ConnStr		{		get { return ConnEdit.Text; } set { ConnEdit.Text = value; }	}
		/// <summary>
		/// Write-only; setting it both retitles the tab and rebuilds the grid, so it must be set
		/// after construction for the grid to show anything.
		/// </summary>
		public lanvaria.Objects.ESQLDirection SqlDir
		{
			set
			{
				m_SqlDir		= value;
				// A value outside these four cases leaves the caption unchanged, but FillList
				// still runs and filters by that value.
				switch(m_SqlDir)
				{
					case lanvaria.Objects.ESQLDirection.ADO:
						Tab.Caption			=	Lang.Get(m_LangPref+"headerado", "ADO подключение");
						break;
					case lanvaria.Objects.ESQLDirection.OLE:
						Tab.Caption			=	Lang.Get(m_LangPref+"headerole", "OLE подключение");
						break;
					case lanvaria.Objects.ESQLDirection.ORACLE:
						Tab.Caption			=	Lang.Get(m_LangPref+"headeroracle", "Oracle подключение");
						break;
					case lanvaria.Objects.ESQLDirection.ODBC:
						Tab.Caption			=	Lang.Get(m_LangPref+"headerodbc", "ODBC подключение");
						break;
					}
				FillList();
			}
		}
		
		/// <summary>
		/// InitializeComponent must run first because it creates gridTable, which
		/// InitializeGridControl and the theming lines use. CreateSQLParams runs last, which is
		/// still before any caller can set SqlDir, so the catalog is ready when FillList first
		/// reads it.
		/// </summary>
		public DBConnectionForm(galriTra.Controls.EColorGroup cg)
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();
			m_ColorGroup					=	cg;
			// The color group is cast to int and used as an index, so every EColorGroup value used
			// here must be a valid index in each of these ClientColors arrays.
			Tab.BackColor					= ClientColors.c_MainColor[(int)m_ColorGroup];
			BtnOk.BorderColor				= ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnOk.BackColor					= ClientColors.c_ButtonBackColor[(int)m_ColorGroup]; ;
			BtnOk.BackColor2				= ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup]; ;
			BtnOk.BackColor3				= ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup]; ;
			BtnCancel.BorderColor			= ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnCancel.BackColor				= ClientColors.c_ButtonBackColor[(int)m_ColorGroup]; ;
			BtnCancel.BackColor2			= ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup]; ;
			BtnCancel.BackColor3			= ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup]; ;
			gridTable.ColorGroup			=	m_ColorGroup;
			UpdateSizes();
			CreateSQLParams();
		}

		/// <summary>
		/// Replaces the designer's empty column set with one column bound by name to each row's
		/// "Caption" field. Zero header height hides the header. Sorting is turned off, overriding
		/// the designer's AllowSort = true, so rows stay in catalog order. The click handlers are
		/// attached here rather than in the designer code.
		/// </summary>
		private void InitializeGridControl()
		{
			colMain				=	new galriTra.Controls.OGrid2.CDataColumn();
			colMain.Caption		=	"";
			colMain.FieldName	=	"Caption";
			
			gridTable.AllowSort	=	false;
			gridTable.Columns					= new galriTra.Controls.OGrid2.CDataColumn[]	{ colMain };
			gridTable.ResetSort();
			gridTable.HeaderHeight				= 0;
			gridTable.TabIndex					= 6;
			this.gridTable.Click				+=new System.EventHandler(this.ConnParamsList_Click);
			this.gridTable.DoubleClick			+=new System.EventHandler(this.ConnParamsList_DoubleClick);
		}
	
		
		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblConnectString = new galriTra.Controls.lanvariaLabel();
			this.lblAccessible = new galriTra.Controls.lanvariaLabel();
			this.LblHelp = new galriTra.Controls.lanvariaLabel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.ConnEdit = new System.Windows.Forms.TextBox();
			this.gridTable = new galriTra.Controls.lanvariaGridUI();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(510, 48);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(262, 343);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.Location = new System.Drawing.Point(375, 343);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(24, 319);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(457, 2);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.gridTable);
			this.MainPanel.Controls.Add(this.panel1);
			this.MainPanel.Controls.Add(this.lblAccessible);
			this.MainPanel.Controls.Add(this.lblConnectString);
			this.MainPanel.Controls.Add(this.LblHelp);
			this.MainPanel.Location = new System.Drawing.Point(0, 48);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(506, 275);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(510, 393);
			// 
			// lblConnectString
			// 
			this.lblConnectString.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblConnectString.Location = new System.Drawing.Point(24, 16);
			this.lblConnectString.Name = "lblConnectString";
			this.lblConnectString.Size = new System.Drawing.Size(456, 16);
			this.lblConnectString.TabIndex = 4;
			this.lblConnectString.Text = "#Формирование строки подключения:";
			// 
			// lblAccessible
			// 
			this.lblAccessible.BackColor = System.Drawing.Color.White;
			this.lblAccessible.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblAccessible.Location = new System.Drawing.Point(24, 96);
			this.lblAccessible.Name = "lblAccessible";
			this.lblAccessible.Size = new System.Drawing.Size(184, 16);
			this.lblAccessible.TabIndex = 5;
			this.lblAccessible.Text = "#Доступные параметры:";
			// 
			// LblHelp
			// 
			this.LblHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right));
			this.LblHelp.BackColor = System.Drawing.Color.White;
			this.LblHelp.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LblHelp.ForeColor = System.Drawing.Color.Gray;
			this.LblHelp.Location = new System.Drawing.Point(224, 96);
			this.LblHelp.Name = "LblHelp";
			this.LblHelp.Size = new System.Drawing.Size(256, 171);
			this.LblHelp.TabIndex = 5;
			this.LblHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.ConnEdit);
			this.panel1.Location = new System.Drawing.Point(24, 32);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(456, 56);
			this.panel1.TabIndex = 7;
			this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
			// 
			// ConnEdit
			// 
			this.ConnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ConnEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ConnEdit.Location = new System.Drawing.Point(2, 1);
			this.ConnEdit.Multiline = true;
			this.ConnEdit.Name = "ConnEdit";
			this.ConnEdit.Size = new System.Drawing.Size(453, 54);
			this.ConnEdit.TabIndex = 0;
			this.ConnEdit.Text = "";
			// 
			// gridTable
			// 
			this.gridTable.AllowColumnResize = true;
			this.gridTable.AllowSort = true;
			this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.gridTable.BackColor = System.Drawing.Color.White;
			this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.BorderWidth = 1;
			this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridTable.DataSource = null;
			this.gridTable.DrawLines = false;
			this.gridTable.FocusedColumn = null;
			this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.HeaderHeight = 22;
			this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.gridTable.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.gridTable.LoadColumnWidthFromRegistry = true;
			this.gridTable.Location = new System.Drawing.Point(24, 112);
			this.gridTable.MultiSelect = false;
			this.gridTable.Name = "gridTable";
			this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.gridTable.Size = new System.Drawing.Size(184, 147);
			this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridTable.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.gridTable.TabIndex = 23;
			this.gridTable.TopPixel = 0;
			this.gridTable.TopRowIndex = 0;
			// 
			// DBConnectionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(510, 393);
			this.Name = "DBConnectionForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Overwrites the designer's placeholder label texts (those starting with "#") with
		/// localized text, falling back to the Russian defaults.
		/// </summary>
		private void SetLanguage()
		{
			lblConnectString.Text		=	Lang.Get(m_LangPref + "connectstring", "Формирование строки подключения:");
			lblAccessible.Text			=	Lang.Get(m_LangPref + "accessibleparams", "Доступные параметры:");
		}
		#region Параметры подключений
		/// <summary>
		/// Each entry is built from a connection kind, one or more keyword spellings and a help
		/// text last. The first spelling is the one a double-click inserts (Variants[0]); any
		/// further spellings are stored with it.
		/// </summary>
		private void CreateSQLParams()
		{
			// Reused for each entry; each Lang.Get result is passed to the ConnPar constructor
			// before the next assignment.
			string	help	=	"";
			
			//ADO-подключение
			help	=	Lang.Get(m_LangPref + "params.ado.appname", "Имя приложения, или, если оно отсутствует, '.Net SqlClient Data Provider'.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Application Name", help));
			
			help	=	Lang.Get(m_LangPref + "params.ado.attachdbfilename", "Имя основного файла, включая полный путь к подключаемой базе данных. Имя базы данных должно быть указано с использованием зарезервированного слова 'database'.");
			// This entry and several below pass alternative keyword names after the first, for
			// example "Server" followed by "Data Source", "Address", "Addr" and "Network Address".
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "AttachDBFilename", "Extended Properties", "Initial File Name", help));

			help	=	Lang.Get(m_LangPref + "params.ado.connecttimeout", "Продолжительность времени ожидания подключения к серверу(в секундах) перед прекращением попытки подключения и созданием ошибки. По умолчанию 15");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Connect Timeout", "Connection Timeout", help));

			help	=	Lang.Get(m_LangPref + "params.ado.currentlanguage", "Имя записи языка SQL-сервера.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Current Language", help));

			help	=	Lang.Get(m_LangPref + "params.ado.server", "Имя или сетевой адрес экземпляра SQL Server, к которому осуществляется подключение.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Server", "Data Source", "Address", "Addr", "Network Address", help));

			help	=	Lang.Get(m_LangPref + "params.ado.encrypt", "В случае true SQL Server использует шифрование SSL для всех переданных между клиентом и сервером данных, если сервер имеет установленный сертификат. Распознаваемые значения: true, false, yes и no. По умолчанию false");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Encrypt", help));

			help	=	Lang.Get(m_LangPref + "params.ado.database", "Имя базы данных.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Database", "Initial Catalog", help));

			help	=	Lang.Get(m_LangPref + "params.ado.integratedsecurity", "Если имеет значение false, в подключении определяются идентификатор и пароль пользователя. Если имеет значение true, для аутентификации используются текущие учетные данные Windows. Распознаваемые значения: true, false, yes, no и sspi (настоятельно рекомендуется), что эквивалентно true. По умолчанию false");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Integrated Security", "Trusted_Connection", help));

			help	=	Lang.Get(m_LangPref + "params.ado.net", "Сетевая библиотека используется для организации подключения к экземпляру SQL Server. Поддерживаемые значения «dbnmpntw» (Named Pipes), «dbmsrpcn» (Multiprotocol), «dbmsadsn» (Apple Talk), «dbmsgnet» (VIA), «dbmslpcn» (Shared Memory), «dbmsspxn» (IPX/SPX) и «dbmssocn» (TCP/IP). В системе, к которой осуществляется подключение, должна быть установлена соответствующая сетевая DLL. Общая память используется, если не указана сеть и используется локальный сервер (например, \".\" или \"(local)\"). По умолчанию dbmssocn");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Net", "Network Library", help));

			help	=	Lang.Get(m_LangPref + "params.ado.packetsize", "Размер сетевых пакетов (в байтах), используемых при взаимодействии с экземпляром SQL Server. По умолчанию 8192");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Packet Size", help));

			help	=	Lang.Get(m_LangPref + "params.ado.pwd", "Пароль для подключения к SQL Server (не рекомендуется). Для поддержки наивысшего уровня безопасности настоятельно рекомендуется использовать вместо этого зарезервированные слова «Integrated Security» или «Trusted_Connection»).");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Pwd", "Password", help));

			help	=	Lang.Get(m_LangPref + "params.ado.persistsecurityinfo", "Если задано значение false или no (настоятельно рекомендуется) сведения о безопасности (например, пароль) не возвращаются как часть подключения, если оно открыто или когда-либо находилось в открытом состоянии. При сбросе строки подключения сбрасываются также все ее значения, включая пароль. Распознаваемые значения: true, false, yes и no. По умолчанию false");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Persist Security Info", help));

			help	=	Lang.Get(m_LangPref + "params.ado.uid", "Имя для подключения к SQL Server (не рекомендуется). Для поддержки наивысшего уровня безопасности настоятельно рекомендуется использовать вместо этого зарезервированные слова «Integrated Security» или «Trusted_Connection»).");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Uid", "User ID", help));

			help	=	Lang.Get(m_LangPref + "params.ado.workstationid", "Имя рабочей станции, подключающейся к SQL Server. По умолчанию localhost");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Workstation ID", help));

			//Пул подключений
			help	=	Lang.Get(m_LangPref + "params.ado.connectionlifetime", "При возврате подключения в пул время его создания сравнивается с текущим и подключение уничтожается, если его время жизни (в секундах) превышает значение, указанное в Connection Lifetime. Данный подход применяется в кластерных конфигурациях для принудительного выравнивания нагрузки между работающим и только что запущенным сервером. В случае нулевого значения подключения из пула будут иметь максимальный таймаут. По умолчанию 0");
			// Pool-related ADO entries; with these the ADO section holds 20 entries in all.
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Connection Lifetime", help));

			help	=	Lang.Get(m_LangPref + "params.ado.connectionreset", "Определяет, будет ли подключение к БД сбрасываться при удалении его из пула. В Microsoft SQL Server 7.0 значение false позволяет избежать дополнительного цикла запроса к серверу при получении подключения, однако следует помнить, что состояние подключения (например, контекст базы данных) не сбрасывается. По умолчанию true");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Connection Reset", help));

			help	=	Lang.Get(m_LangPref + "params.ado.enlist", "В случае значения true процесс, обслуживающий пул, автоматически добавляет подключение в контекст текущей транзакции создающего ее потока. Распознаваемые значения: true, false, yes и no. По умолчанию true");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Enlist", help));

			help	=	Lang.Get(m_LangPref + "params.ado.maxpoolsize", "Наибольшее разрешенное в пуле число подключений. По умолчанию 100");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Max Pool Size", help));

			help	=	Lang.Get(m_LangPref + "params.ado.minpoolsize", "Минимальное разрешенное в пуле число подключений. По умолчанию 0");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Min Pool Size", help));

			help	=	Lang.Get(m_LangPref + "params.ado.pooling", "В случае true объект SQLConnection удаляется из соответствующего пула или при необходимости создается и добавляется в соответствующий пул. Распознаваемые значения: true, false, yes и no. По умолчанию true");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ADO, "Pooling", help));

			
			//
			//OLE-подключение
			//
			
			help	=	Lang.Get(m_LangPref + "params.ole.provider", "Обязательный параметр OLE-подключения. Тем не менее не допускается использовать выражение Provider = MSDASQL. , пос. Для доступа к источникам данных ODBC используйте ODBC-подключение.");
			// OLE has only this one entry of its own; FillList appends the 20 ADO entries after
			// it, giving 21 rows.
			m_ConnParams.Add(new ConnPar(ESQLDirection.OLE, "Provider", help));




			//
			//Oracle-подключение
			//

			//Параметры источника
			help	=	Lang.Get(m_LangPref + "params.ora.datasource", "Имя или сетевой адрес экземпляра Oracle, к которому осуществляется подключение.");
			// Here "Data Source" is listed first, so a double-click inserts "Data Source", whereas
			// the ADO entry of the same meaning inserts "Server". The Oracle section holds 11
			// entries and gets no ADO entries appended.
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Data Source", "Server", help));

			help	=	Lang.Get(m_LangPref + "params.ora.integratedsecurity", "Должно ли данное подключение быть безопасным подключением. Распознаваемые значения: true (настоятельно рекомендуется), false, yes и no.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Integrated Security", help));

			help	=	Lang.Get(m_LangPref + "params.ora.password", "Пароль для входа в учетную запись Oracle (не рекомендуется. Для поддержки наивысшего уровня безопасности настоятельно рекомендуется использовать вместо этого зарезервированные слова «Integrated Security»).");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Password", help));

			help	=	Lang.Get(m_LangPref + "params.ora.persistsecurityinfo", "При наличии значений false или no (настоятельно рекомендуется) сведения о безопасности (такие, как пароль) не возвращаются как часть подключения, если оно открыто или когда-либо находилось в открытом State. При сбросе строки подключения сбрасываются также все ее значения, включая пароль. Распознаваемые значения: true, false, yes и no.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Persist Security Info", help));

			help	=	Lang.Get(m_LangPref + "params.ora.unicode", "Определяет, использует ли провайдер данных .NET Framework для Oracle вызов API в режиме UTF16. Данное зарезервированное слово не обрабатывается, за исключением случаев, когда распределенные транзакции не используются с клиентским программным обеспечением Oracle 9i. Если Unicode имеет значение true, а клиентское программное обеспечение Oracle 9i не используется для связи с сервером Oracle 9i, могут возникнуть непредсказуемые результаты.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Unicode", help));

			help	=	Lang.Get(m_LangPref + "params.ora.userid", "Учетная запись Oracle (не рекомендуется. Для поддержки наивысшего уровня безопасности настоятельно рекомендуется использовать вместо этого зарезервированные слова «Integrated Security»).");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "User ID", help));

			//Пул
			help	=	Lang.Get(m_LangPref + "params.ora.connectionlifetime", "При возврате подключения в пул его время сравнивается с текущим, и подключение уничтожается, если его временной интервал (в секундах) превышает указанное в Connection Lifetime значение. Данный подход применяется в кластерных конфигурациях для принудительного выравнивания нагрузки между работающим и только что запущенным сервером. В случае нулевого значения подключения из пула будут иметь максимальный таймаут.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Connection Lifetime", help));
			help	=	Lang.Get(m_LangPref + "params.ora.enlist", "Если значение равно true или yes процесс, обслуживающий пул, автоматически добавляет подключение в контекст текущей транзакции создающего ее потока. Распознаваемые значения: true, false, yes и no.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Enlist", help));

			help	=	Lang.Get(m_LangPref + "params.ora.maxpoolsize", "Максимальное разрешенное в пуле число подключений. Задание значения Max Pool Size для ConnectionString может повлиять на производительность. Если планируется создать и активно использовать более 100 подключений, следует увеличить Max Pool Size до значения, примерно равному использованию подключения в установившимся состоянии для данного приложения.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Max Pool Size", help));
			help	=	Lang.Get(m_LangPref + "params.ora.minpoolsize", "Минимальное разрешенное в пуле число подключений.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Min Pool Size", help));
			help	=	Lang.Get(m_LangPref + "params.ora.pooling", "Если значение равно true или yes, объект OracleConnection удаляется из соответствующего пула или при необходимости создается и добавляется в соответствующий пул. Распознаваемые значения: true, false, yes и no.");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ORACLE, "Pooling", help));




			//
			//ODBC-подключение
			//
			help	=	Lang.Get(m_LangPref + "params.odbc.driver", "Драйвер источника ODBC");
			// The ODBC section holds these 3 entries; FillList adds the 20 ADO entries after them,
			// giving 23 rows.
			m_ConnParams.Add(new ConnPar(ESQLDirection.ODBC, "DRIVER", help));
			help	=	Lang.Get(m_LangPref + "params.odbc.dsn", "Имя источника данных");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ODBC, "DSN", help));
			help	=	Lang.Get(m_LangPref + "params.odbc.dbq", "Путь к файлу/каталогу с данными");
			m_ConnParams.Add(new ConnPar(ESQLDirection.ODBC, "DBQ", help));
		}
		#endregion

		/// <summary>
		/// Builds a fresh list on every call and binds it, replacing the previous rows rather than
		/// editing them.
		/// </summary>
		private void FillList()
		{
			// BeginUpdate is paired with EndUpdate in the finally block, so the grid leaves update
			// mode even if building the list throws.
			gridTable.BeginUpdate();
			try
			{
				System.Collections.ArrayList	list	=	new System.Collections.ArrayList();
				for(int i=0; i<m_ConnParams.Count; i++)
				{
					// Only CreateSQLParams adds to the catalog, and it adds only ConnPar objects,
					// so each element casts to ConnPar.
					ConnPar	p	= m_ConnParams[i] as ConnPar;
					if (p.SqlDir == m_SqlDir)
						list.Add(p);
				}
				// Second pass for OLE and ODBC only: ADO entries are appended after the kind's own
				// entries, keeping their catalog order. For ODBC, for example, the list is DRIVER,
				// DSN, DBQ, then Application Name and the rest of the ADO entries.
				if (m_SqlDir == ESQLDirection.OLE || m_SqlDir == ESQLDirection.ODBC)
				{
					for(int i=0; i<m_ConnParams.Count; i++)
					{
						ConnPar	p	= m_ConnParams[i] as ConnPar;
						if (p.SqlDir == ESQLDirection.ADO)
							list.Add(p);
					}

				}

				// Rows are ConnPar objects, shown through the "Caption" column set up in
				// InitializeGridControl.
				gridTable.DataSource		=	list;
			}
			finally
			{
				gridTable.EndUpdate();
			}
		}
		/// <summary>
		/// Clicks that leave no valid focused row, such as on empty grid space, do nothing;
		/// otherwise the help panel shows that entry's help text.
		/// </summary>
		private void ConnParamsList_Click(object sender, System.EventArgs e)
		{
			int	row	= gridTable.FocusedRowHandle;
			if (!gridTable.IsValidRowHandle(row)) return;

			ConnPar	p	= gridTable.GetRow(row) as ConnPar;
			LblHelp.Text	= p.Help;
		}

		private void ConnParamsList_DoubleClick(object sender, System.EventArgs e)
		{
			// The same guard as the single-click handler, so double-clicking where no valid row is
			// focused leaves the text unchanged.
			int	row	= gridTable.FocusedRowHandle;
			if (!gridTable.IsValidRowHandle(row)) return;

			ConnPar	p	= gridTable.GetRow(row) as ConnPar;
			// Clears the grid's focused row after the entry has been read.
			gridTable.FocusedRowHandle	= -1;
			// Appends the first keyword spelling with an empty value and a terminating semicolon,
			// without checking what the text already ends with. For example, "Server=x;" followed
			// by a double-click on Database becomes "Server=x;Database=;", and the user then types
			// the value between "=" and ";".
			ConnEdit.Text		= ConnEdit.Text + (string)(p.Variants)[0] + "=;";
		}

		/// <summary>
		/// Draws a one-pixel border in the theme's main color around the panel that holds the
		/// borderless multiline text box.
		/// </summary>
		private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Pen				pen			=	new Pen(ClientColors.c_MainColor[(int)m_ColorGroup], 1);
			Panel			panel		=	sender as Panel;
			// Width and height are reduced by 1 because DrawRectangle puts the right and bottom
			// edges at x + width and y + height; without the reduction those edges would fall
			// outside the client area and not be seen.
			e.Graphics.DrawRectangle(pen, 0, 0, panel.ClientSize.Width-1, panel.ClientSize.Height-1);
			// A new pen is created on each repaint and disposed here once drawing is done.
			pen.Dispose();
		}
	}
}
