using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using lanvaria;
using galriTra.Controls;
using lanvaria.Service.ControlEvents;
using lanvaria.UI;




namespace galriTra.CallCenter.Events.Controls
{
	/// <summary>
	/// Свойства работы с данными
	/// </summary>	
	public partial class PropsData : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{


		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaButton btnRunSQL;
		private galriTra.Controls.lanvariaBevel lanvariaBevel2;
		private galriTra.Controls.lanvariaSqlTextEditor mmeSQL;
		private galriTra.Controls.lanvariaLabel lblMappingHeader;
		private galriTra.Controls.lanvariaLabel lblSql;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaGridUI grdMapping;
		private CCEBase m_CtrlEvent;
		private galriTra.Controls.ORepositoryItemComboBox cbxViewType;
		private galriTra.Controls.OGrid2.CDataColumn colFieldName;
		private galriTra.Controls.OGrid2.CDataColumn colViewType;
		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		public CCEBase CtrlEvent
		{
			get{ return m_CtrlEvent; }
			set{ m_CtrlEvent = value; }
		}

		private string m_LangPref = "cli.modules.cc.cevents.";

		public PropsData()
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

			string s = "";

			if (ClientStatic.User.RightIsSet("CCEvents_Save"))
			{
				s = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
				ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "F2", Keys.F2, EButtons.Accept));
			}
			s = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(s, "Esc", Keys.Escape, EButtons.Cancel));
			ButtonBar.ColorGroup = ParentCallcenterEvents.ColorGroup;

			btnRunSQL.UseColorGroup = true;
			btnRunSQL.ColorGroup = ParentCallcenterEvents.ColorGroup;

			mmeSQL.BackColor = Color.White;
			mmeSQL.BorderColor = ClientColors.c_MainColor[(int)ParentCallcenterEvents.ColorGroup];
			mmeSQL.DisabledBackColor = ClientColors.c_DisabledColor[(int)ParentCallcenterEvents.ColorGroup];
			mmeSQL.DisabledBorderColor = ClientColors.c_MainColor[(int)ParentCallcenterEvents.ColorGroup];

			//таблица назначения столбцов

			grdMapping.ColorGroup = ParentCallcenterEvents.ColorGroup;

			cbxViewType.UseColorGroup = true;
			cbxViewType.ColorGroup = ParentCallcenterEvents.ColorGroup;
			cbxViewType.Properties.BeginUpdate();
			cbxViewType.Properties.Items.Clear();
			cbxViewType.Properties.Items.Add(new CMappingType((int)EMappingType.NotSet));
			cbxViewType.Properties.Items.Add(new CMappingType((int)EMappingType.Task));
			cbxViewType.Properties.Items.Add(new CMappingType((int)EMappingType.Operator));
			cbxViewType.Properties.Items.Add(new CMappingType((int)EMappingType.Value));
			cbxViewType.Properties.Items.Add(new CMappingType((int)EMappingType.Description));
			cbxViewType.Properties.EndUpdate();
		}


		#region инициализация

		void InitializeGridControl()
		{
			this.cbxViewType = new galriTra.Controls.ORepositoryItemComboBox();
			colFieldName = new galriTra.Controls.OGrid2.CDataColumn("", "FieldName");
			colViewType = new galriTra.Controls.OGrid2.CDataColumn("", "MappingType");
			colViewType.ColumnEdit = cbxViewType;
			this.grdMapping.Columns = new galriTra.Controls.OGrid2.CDataColumn[2]{ colFieldName, colViewType };
			this.grdMapping.SortColumn(this.colFieldName, true);
			this.grdMapping.ShownEditor += new System.EventHandler(this.grdMapping_ShownEditor);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		void InitializeComponent()
		{
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.btnRunSQL = new galriTra.Controls.lanvariaButton();
			this.lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
			this.mmeSQL = new galriTra.Controls.lanvariaSqlTextEditor();
			this.lblMappingHeader = new galriTra.Controls.lanvariaLabel();
			this.lblSql = new galriTra.Controls.lanvariaLabel();
			this.grdMapping = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(640, 59);
			this.ButtonBar.TabIndex = 0;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// btnRunSQL
			// 
			this.btnRunSQL.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnRunSQL.BackColor = System.Drawing.Color.FromArgb(228, 231, 210);
			this.btnRunSQL.BackColor2 = System.Drawing.Color.FromArgb(241, 241, 230);
			this.btnRunSQL.BackColor3 = System.Drawing.Color.White;
			this.btnRunSQL.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnRunSQL.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnRunSQL.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnRunSQL.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
			this.btnRunSQL.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnRunSQL.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnRunSQL.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnRunSQL.Image = null;
			this.btnRunSQL.Location = new System.Drawing.Point(514, 172);
			this.btnRunSQL.Name = "btnRunSQL";
			this.btnRunSQL.ShowFocusRect = true;
			this.btnRunSQL.Size = new System.Drawing.Size(110, 24);
			this.btnRunSQL.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnRunSQL.TabIndex = 17;
			this.btnRunSQL.Text = "#Выполнить";
			this.btnRunSQL.UseColorGroup = false;
			this.btnRunSQL.Click += new System.EventHandler(this.btnRunSQL_Click);
			// 
			// lanvariaBevel2
			// 
			this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.LineTop;
			this.lanvariaBevel2.LineColor = System.Drawing.Color.Black;
			this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel2.LineMargin = 0;
			this.lanvariaBevel2.Location = new System.Drawing.Point(16, 208);
			this.lanvariaBevel2.Name = "lanvariaBevel2";
			this.lanvariaBevel2.Size = new System.Drawing.Size(608, 3);
			this.lanvariaBevel2.TabIndex = 16;
			this.lanvariaBevel2.Text = "lanvariaBevel2";
			// 
			// mmeSQL
			// 
			this.mmeSQL.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mmeSQL.BackColor = System.Drawing.Color.FromArgb(255, 224, 192);
			this.mmeSQL.BorderColor = System.Drawing.Color.FromArgb(191, 186, 111);
			this.mmeSQL.DisabledBackColor = System.Drawing.Color.White;
			this.mmeSQL.DisabledBorderColor = System.Drawing.Color.Black;
			this.mmeSQL.Font = new System.Drawing.Font("Courier New", 13.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.mmeSQL.HideScrolls = true;
			this.mmeSQL.Keywords = new lanvaria.UI.SQLKeywords();
			this.mmeSQL.LargeFormCaption = "#Редактор SQL";
			this.mmeSQL.LineHeight = 16;
			this.mmeSQL.Location = new System.Drawing.Point(16, 32);
			this.mmeSQL.MultilineText = "";
			this.mmeSQL.Name = "mmeSQL";
			this.mmeSQL.SelectionLength = 0;
			this.mmeSQL.SelectionStart = 0;
			this.mmeSQL.ShowLargeByDblClick = true;
			this.mmeSQL.Size = new System.Drawing.Size(489, 164);
			this.mmeSQL.SqlVisibleType = true;
			this.mmeSQL.TabIndex = 15;
			this.mmeSQL.Tag = "oktellsqltexteditor";
			this.mmeSQL.UseHighlighting = true;
			this.mmeSQL.EditValueChanged += new System.EventHandler(this.mmeSQL_EditValueChanged);
			// 
			// lblMappingHeader
			// 
			this.lblMappingHeader.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblMappingHeader.AutoSize = true;
			this.lblMappingHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMappingHeader.Location = new System.Drawing.Point(16, 224);
			this.lblMappingHeader.Name = "lblMappingHeader";
			this.lblMappingHeader.Size = new System.Drawing.Size(78, 13);
			this.lblMappingHeader.TabIndex = 13;
			this.lblMappingHeader.Text = "#Назначение:";
			// 
			// lblSql
			// 
			this.lblSql.AutoSize = true;
			this.lblSql.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblSql.Location = new System.Drawing.Point(16, 16);
			this.lblSql.Name = "lblSql";
			this.lblSql.Size = new System.Drawing.Size(77, 13);
			this.lblSql.TabIndex = 12;
			this.lblSql.Text = "#SQL-запрос:";
			// 
			// grdMapping
			// 
			this.grdMapping.AllowColumnResize = true;
			this.grdMapping.AllowSort = true;
			this.grdMapping.AllowToolTip = false;
			this.grdMapping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grdMapping.BackColor = System.Drawing.Color.White;
			this.grdMapping.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.grdMapping.BorderWidth = 1;
			this.grdMapping.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.grdMapping.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdMapping.DataSource = null;
			this.grdMapping.DisabledBackColor = System.Drawing.Color.FromArgb(235, 240, 220);
			this.grdMapping.DisabledForeColor = System.Drawing.Color.Gray;
			this.grdMapping.DrawLines = false;
			this.grdMapping.FocusedColumn = null;
			this.grdMapping.HeaderColor = System.Drawing.Color.FromArgb(15, 152, 192, 109);
			this.grdMapping.HeaderHeight = 22;
			this.grdMapping.HighLightColor = System.Drawing.Color.FromArgb(248, 251, 245);
			this.grdMapping.HoverColor = System.Drawing.Color.FromArgb(40, 152, 192, 109);
			this.grdMapping.LineColor = System.Drawing.Color.FromArgb(235, 240, 220);
			this.grdMapping.LoadColumnWidthFromRegistry = true;
			this.grdMapping.Location = new System.Drawing.Point(16, 240);
			this.grdMapping.MultiSelect = false;
			this.grdMapping.Name = "grdMapping";
			this.grdMapping.SelectColor = System.Drawing.Color.FromArgb(229, 239, 218);
			this.grdMapping.Size = new System.Drawing.Size(489, 173);
			this.grdMapping.SplitterColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			this.grdMapping.SplitterDownColor = System.Drawing.Color.FromArgb(51, 0, 0, 0);
			this.grdMapping.TabIndex = 23;
			this.grdMapping.Text = "oGrid1";
			this.grdMapping.TopPixel = 0;
			this.grdMapping.TopRowIndex = 0;
			// 
			// PropsData
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnRunSQL);
			this.Controls.Add(this.lanvariaBevel2);
			this.Controls.Add(this.mmeSQL);
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.grdMapping);
			this.Controls.Add(this.lblSql);
            this.Controls.Add(this.lblMappingHeader);
			this.Name = "PropsData";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

        private void SetLanguage()
        {
			lblSql.Text = lanvaria.Objects.Lang.Get(m_LangPref+"label.sqlquery","SQL-запрос:");
			mmeSQL.LargeFormCaption = lanvaria.Objects.Lang.Get(m_LangPref + "sqleditorheader", "Редактор SQL");
			lblMappingHeader.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.mapping", "Назначение:");
			colFieldName.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.fieldname", "Столбец");
			colViewType.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.viewtype", "Тип");
			btnRunSQL.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnrun", "Выполнить");
		}

		public void ClientShow()
		{
			RefreshData();
		}

		public void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
		}

		void RefreshData()
		{
			if (m_CtrlEvent == null)
			{
				mmeSQL.MultilineText = "";
				SetCompiled(false);
			}
			else
			{
				mmeSQL.MultilineText = (m_CtrlEvent as CCESQL).SQLText;
			}

			mmeSQL.ReadOnly = !ClientStatic.User.RightIsSet("CanEditSQL");

			btnRunSQL_Click(null, null);
		}

		void SetCompiled(bool compiled)
		{
			Color c = compiled ? ClientColors.c_GridMainColumnBackColor[(int)ParentCallcenterEvents.ColorGroup] : Color.White;
			mmeSQL.BackColor = c;
		}

		public class CMappingType
		{
			int m_Type = 0;

			public override string ToString()
			{
				string r = "cli.modules.cc.cevents.sqlmappingtypes.";
				switch (m_Type)
				{
					case (int)EMappingType.Task:
						return (lanvaria.Objects.Lang.Get(r + "task", "Задача"));

					case (int)EMappingType.Operator:
						return (lanvaria.Objects.Lang.Get(r + "operator", "Оператор"));

					case (int)EMappingType.Value:
						return (lanvaria.Objects.Lang.Get(r + "value", "Значение"));

					case (int)EMappingType.Description:
						return (lanvaria.Objects.Lang.Get(r + "description", "Описание"));

					default:
						return (lanvaria.Objects.Lang.Get(r + "notset", "Не назначено"));
				}
			}

			public CMappingType(int type)
			{
				m_Type = type;
			}

			public override bool Equals(object obj)
			{
				if (obj is CMappingType)
				{
					return ((obj as CMappingType).m_Type.Equals(m_Type));
				}
				else
				{
					return base.Equals(obj);
				}
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public int MappingType
			{
				get { return (m_Type); }
				set { m_Type = value;  }
			}
		}

		public class CMappingRow
		{
			string m_FieldName = "";
			CMappingType m_MapType = new CMappingType((int)EMappingType.NotSet);

			public CMappingRow()
			{
			}

			public string FieldName
			{
				get{ return m_FieldName;}
				set{ m_FieldName = value;}
			}

			public CMappingType MappingType
			{
				get{ return m_MapType;}
				set{ m_MapType = value;}
			}
		}
	}
}
