/*
 * Provides a dialog for editing an XML request text, or the expected response structure, for a
 * script, with the script's variables listed beside the editor. Setting ScriptH binds the variable
 * grid to that script's variables, and double-clicking a variable inserts it into the text as
 * "[Name]". The check button replaces every known "[Name]" with a placeholder and then parses the
 * result as XML, so the variables don't break the markup. IsRequest decides whether the tab and
 * caption describe a request or a response, and XML reads and writes the editor text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.UI;
using lanvaria.Objects;
using galriTra.Controls;

using System.Xml;


namespace galriTra.Management.ScriptRedactors.Common
{
	public class XMLQueryRequestForm : PropertyForm
	{

        private lanvariaLabel lblVars;
        private lanvariaSqlTextEditor mmeXMLRequest;
		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Kept protected and moved at run time into the base form's button row beside BtnOk.
        /// </summary>
        protected lanvariaButton btnCheck;

        /// <summary>
        /// Working copy of the editor text; every reader refreshes it from mmeXMLRequest first, so
        /// it is never the source of truth.
        /// </summary>
        private string m_XML = "";
        private EColorGroup m_ColorGroup;
        private lanvaria.Service.ScriptLogicSpace.CScriptHandle m_Script;
        private bool m_IsRequest = true;
        private lanvariaLabel lblCaption;
        private lanvariaGridUI gridTable;
        private galriTra.Controls.OGrid2.CDataColumn colMain;
        
        private string m_LangPref = "cli.modules.admin.scripts.forms.xml.";

		public XMLQueryRequestForm(EColorGroup colorGroup)
		{
            m_ColorGroup = colorGroup;
            // Index into the ClientColors palettes for the chosen colour group.
            int cg = (int)m_ColorGroup;
			//
			// Требуется для поддержки конструктора форм Windows
			//
			InitializeComponent();
            InitializeGridControl();
            SetLanguage();

            UpdateSizes();

            // The check button is reparented into BtnOk's container and pinned at the left edge
            // with the same top and size, so it lines up with the OK and Cancel buttons.
            btnCheck.Parent = BtnOk.Parent;
            btnCheck.Left = 16;
            btnCheck.Top = BtnOk.Top;
            btnCheck.Width = BtnOk.Width;
            btnCheck.Height = BtnOk.Height;

            // Turns highlighting off after the designer turned it on, because the text is XML
            // rather than SQL.
            mmeXMLRequest.UseHighlighting = false;

            Tab.BackColor = ClientColors.c_MainColor[cg];
            mmeXMLRequest.BackColor = Color.White;
            mmeXMLRequest.BorderColor = ClientColors.c_MainColor[cg];
            mmeXMLRequest.DisabledBackColor = ClientColors.c_DisabledColor[cg];
            mmeXMLRequest.DisabledBorderColor = ClientColors.c_MainColor[cg];

            gridTable.ColorGroup = m_ColorGroup;

            BtnOk.UseColorGroup = true;
            BtnOk.ColorGroup = m_ColorGroup;
            BtnCancel.UseColorGroup = true;
            BtnCancel.ColorGroup = m_ColorGroup;
            btnCheck.UseColorGroup = true;
            btnCheck.ColorGroup = m_ColorGroup;

		}
        /// <summary>
        /// Builds the variable list as one headerless column bound to each row's Name property, and
        /// wires the double-click that inserts a variable.
        /// </summary>
        private void InitializeGridControl()
        {
            colMain = new galriTra.Controls.OGrid2.CDataColumn();
            colMain.Caption = "";
            colMain.FieldName = "Name";
            gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { colMain };
            gridTable.SortColumn(colMain, true);
            // Height 0 hides the header that the designer set to 22.
            gridTable.HeaderHeight = 0;
            gridTable.TabIndex = 3;
            gridTable.DoubleClick += new System.EventHandler(gridTable_DoubleClick);
           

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

		#region Код, автоматически созданный конструктором форм Windows
		/// <summary>
		/// Требуемый метод для поддержки конструктора - не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblCaption = new galriTra.Controls.lanvariaLabel();
            this.lblVars = new galriTra.Controls.lanvariaLabel();
            this.mmeXMLRequest = new galriTra.Controls.lanvariaSqlTextEditor();
            this.btnCheck = new galriTra.Controls.lanvariaButton();
            this.gridTable = new galriTra.Controls.lanvariaGridUI();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Caption = "XML";
            this.Tab.Name = "Tab";
            // 
            // BtnOk
            // 
            this.BtnOk.Name = "BtnOk";
            // 
            // BtnCancel
            // 
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Name = "BVL";
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.gridTable);
            this.MainPanel.Controls.Add(this.mmeXMLRequest);
            this.MainPanel.Controls.Add(this.lblVars);
            this.MainPanel.Controls.Add(this.lblCaption);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(522, 288);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Name = "FormPanelMain";
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblCaption.Location = new System.Drawing.Point(24, 16);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(89, 16);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "#Текст запроса:";
            // 
            // lblVars
            // 
            this.lblVars.AutoSize = true;
            this.lblVars.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblVars.Location = new System.Drawing.Point(360, 16);
            this.lblVars.Name = "lblVars";
            this.lblVars.Size = new System.Drawing.Size(82, 16);
            this.lblVars.TabIndex = 1;
            this.lblVars.Text = "#Переменные:";
            // 
            // mmeXMLRequest
            // 
            this.mmeXMLRequest.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mmeXMLRequest.BackColor = System.Drawing.Color.White;
            this.mmeXMLRequest.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.mmeXMLRequest.DisabledBackColor = System.Drawing.Color.White;
            this.mmeXMLRequest.DisabledBorderColor = System.Drawing.Color.Black;
            this.mmeXMLRequest.Font = new System.Drawing.Font("Courier New", 13.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.mmeXMLRequest.HideScrolls = true;
            this.mmeXMLRequest.LargeFormCaption = "#Редактор XML";
            this.mmeXMLRequest.LineHeight = 16;
            this.mmeXMLRequest.Location = new System.Drawing.Point(24, 32);
            this.mmeXMLRequest.MultilineText = "";
            this.mmeXMLRequest.Name = "mmeXMLRequest";
            this.mmeXMLRequest.SelectionLength = 0;
            this.mmeXMLRequest.SelectionStart = 0;
            this.mmeXMLRequest.ShowLargeByDblClick = true;
            this.mmeXMLRequest.Size = new System.Drawing.Size(328, 240);
            this.mmeXMLRequest.SqlVisibleType = true;
            this.mmeXMLRequest.TabIndex = 2;
            this.mmeXMLRequest.Tag = "oktellsqltexteditor";
            this.mmeXMLRequest.UseHighlighting = true;
            // 
            // btnCheck
            // 
            this.btnCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCheck.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(231)))), ((int)(((byte)(210)))));
            this.btnCheck.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnCheck.BackColor3 = System.Drawing.Color.White;
            this.btnCheck.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnCheck.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnCheck.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnCheck.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.btnCheck.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnCheck.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.btnCheck.Image = null;
            this.btnCheck.Location = new System.Drawing.Point(16, 352);
            this.btnCheck.Name = "btnCheck";
            this.btnCheck.ShowFocusRect = true;
            this.btnCheck.Size = new System.Drawing.Size(96, 24);
            this.btnCheck.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnCheck.TabIndex = 5;
            this.btnCheck.Text = "#Проверить";
            this.btnCheck.UseColorGroup = true;
            this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
            // 
            // gridTable
            // 
            this.gridTable.AllowColumnResize = true;
            this.gridTable.AllowSort = true;
            this.gridTable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridTable.BackColor = System.Drawing.Color.White;
            this.gridTable.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridTable.BorderWidth = 1;
            this.gridTable.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.gridTable.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.gridTable.DataSource = null;
            this.gridTable.DrawLines = false;
            this.gridTable.FocusedColumn = null;
            this.gridTable.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridTable.HeaderHeight = 22;
            this.gridTable.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.gridTable.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.gridTable.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.gridTable.LoadColumnWidthFromRegistry = true;
            this.gridTable.Location = new System.Drawing.Point(360, 32);
            this.gridTable.MultiSelect = false;
            this.gridTable.Name = "gridTable";
            this.gridTable.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.gridTable.Size = new System.Drawing.Size(136, 240);
            this.gridTable.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridTable.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.gridTable.TabIndex = 24;
            this.gridTable.TopPixel = 0;
            this.gridTable.TopRowIndex = 0;
            // 
            // XMLQueryRequestForm
            // 
            this.AcceptButton = this.BtnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(518, 398);
            this.Controls.Add(this.btnCheck);
            this.KeyPreview = false;
            this.Name = "XMLQueryRequestForm";
            this.Controls.SetChildIndex(this.btnCheck, 0);
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #region SetLanguage
        private void SetLanguage()
        {
            lblCaption.Text = Lang.Get(m_LangPref + "query", "Текст запроса:");
            lblVars.Text = Lang.Get(m_LangPref + "variables", "Переменные:");
            mmeXMLRequest.LargeFormCaption = Lang.Get(m_LangPref + "redactorcaption", "Редактор XML");
            btnCheck.Text = Lang.Get(m_LangPref + "check", "Проверить");
        }
        #endregion

        #region XML
        public string XML
        {
            get
            {
                // Reads the editor on every get, so edits made since the last set are returned.
                m_XML = mmeXMLRequest.MultilineText;
                return m_XML;
            }
            set
            {
                m_XML = value;
                mmeXMLRequest.MultilineText = m_XML;
            }
        }
        #endregion

        #region ScriptH
        public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH
        {
            set{
                m_Script = value;
                // Binding happens straight away, so the handle must be non-null when it is
                // assigned.
                Prepare();
            }
        }
        #endregion
        #region IsRequest
        public bool IsRequest
        {
            get
            {
                return m_IsRequest;
            }
            set
            {
                m_IsRequest = value;
                // The single tab is rebuilt on every assignment, so setting the same value twice
                // still leaves exactly one tab.
                Tab.ClearTabs();
                if (m_IsRequest)
                {
                    string caption = Lang.Get(m_LangPref + "tabquery", "Формирование запроса");
                    Tab.AddTab(caption);
                    lblCaption.Text = Lang.Get(m_LangPref + "query", "Текст запроса:");
                }else{
                    string caption = Lang.Get(m_LangPref + "tabresponse", "Разбор ответа");
                    Tab.AddTab(caption);
                    lblCaption.Text = Lang.Get(m_LangPref + "response", "Структура ответа:");
                }
            }
        }
        #endregion
        

        #region Prepare()
        public void Prepare()
        {
            
            gridTable.BeginUpdate();
          
            gridTable.DataSource = m_Script.Variables;
            

            gridTable.EndUpdate();
        }
        #endregion
        #region Checking
        private void btnCheck_Click(object sender, System.EventArgs e)
        {
            string message = "";
            m_XML = mmeXMLRequest.MultilineText;
            if (m_XML == "")
                return;
            
            int i = 0;
            string tmp = m_XML;
            if (m_Script != null)
            {
                foreach (lanvaria.Service.ScriptLogicSpace.CVariable var in m_Script.Variables)
                {
                    // Each known "[Name]" becomes "var" plus the variable's position in the list.
                    // For example, with variables A and B, "<x>[B]</x>" becomes "<x>var1</x>",
                    // which parses as plain text.
                    tmp = tmp.Replace("[" + var.Name +"]", "var" + i.ToString());
                    i++;
                }
            }
            // Any "[" left after substitution counts as an unknown variable, including a bracket
            // that is simply part of the text, and the XML is not parsed.
            if (tmp.IndexOf("[") > -1)
            {
                message = "Использование несуществующей переменной";
                message = Lang.Get(m_LangPref + "notify.varnotexists", message);
                lanvariaMB.ShowAlert(message);
                return;
            }
            XmlDocument xml = new XmlDocument();
            try
            {
                // Only well-formedness is checked; XmlException details are shown to the user, and
                // any other exception type is not caught here.
                xml.LoadXml(tmp);
            }catch (XmlException xe)
            {
                message = "Ошибка в тексте XML\nДополнителная информация:\n{0}";
                message = Lang.Get(m_LangPref + "notify.xmlexception", message);
                message = String.Format(message, xe.ToString());
                lanvariaMB.ShowAlert(message);
                return;
            }
            message = "Текст корректен";
            message = Lang.Get(m_LangPref + "notify.textcorrect", message);
            lanvariaMB.ShowInfo(message);
            return;
        }
        #endregion
        #region gridTable_DoubleClick
        /// <summary>
        /// Inserts the double-clicked variable as "[Name]" at the cursor, replacing any selection.
        /// For example, with text "abc", selection start 1 and length 1, "b" is removed and the
        /// result is "a[X]c".
        /// </summary>
        private void gridTable_DoubleClick(object sender, System.EventArgs e)
        {
            int handle = gridTable.FocusedRowHandle;
            if (!gridTable.IsValidRowHandle(handle))
            {
                return;
            }
            lanvaria.Service.ScriptLogicSpace.CVariable var = gridTable.GetRow(handle) as lanvaria.Service.ScriptLogicSpace.CVariable;
            string ds_var = var.Name;
            m_XML = mmeXMLRequest.MultilineText;
            if (mmeXMLRequest.SelectionLength > 0)
                m_XML = m_XML.Remove(mmeXMLRequest.SelectionStart, mmeXMLRequest.SelectionLength);
            // SelectionStart is read after the removal but before the text is reassigned, so it
            // still points at where the selection began.
            mmeXMLRequest.MultilineText = m_XML.Insert(mmeXMLRequest.SelectionStart, "[" + ds_var+"]");
        }
        #endregion 

    }
}
