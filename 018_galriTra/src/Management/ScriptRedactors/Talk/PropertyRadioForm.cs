/*
 * A dialog that edits a radio-choice script object, where each grid row pairs a label with a
 * target object picked from a combo box. The caller sets RadioObject and then calls CreateView
 * with the script and a list of objects to leave out. CreateView fills the combo, makes sure there
 * is at least one row, and uses the object's own pair list as the grid's data source. OK drops
 * pairs whose label is blank or equals the placeholder, then copies the message and name back.
 * Closing is turned into hiding, so the same form can be shown again, unless the session is
 * ending.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Management.ScriptRedactors.Talk
{
	/// <summary>
	/// Окно для редактирования компонента «Выбор одного из вариантов»
	/// </summary>
	public class PropertyRadioForm : galriTra.Controls.lanvariaForm
	{
		#region Поля
		lanvaria.Service.ScriptLogicSpace.CObjectHDlgRadio m_RadioObject;
		/// <summary>
		/// Must be assigned before CreateView, which reads and may replace its RadioPairs without a
		/// null check.
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.CObjectHDlgRadio RadioObject
		{ 
			get{ return m_RadioObject; }
			set{ m_RadioObject = value; }
		}
		
		private galriTra.Controls.lanvariaLabel lblVariants;
		private lanvaria.UI.OMultilineEditor SimpleTextEdit;
		private galriTra.Controls.lanvariaLabel lblMessage;
		private galriTra.Controls.lanvariaTextEdit2 ObjectNameEdit;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaButton DelBtn;
		private galriTra.Controls.lanvariaButton AddBtn;
		private galriTra.Controls.lanvariaButton OKBtn;
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaButton CancelBtn;
		private galriTra.Controls.lanvariaGridUI gridVals;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Green;
		private galriTra.Controls.OGrid2.CDataColumn colVal;
		private galriTra.Controls.OGrid2.CDataColumn colTrans;
		private galriTra.Controls.ORepositoryItemComboBox cbxEdit;
		private galriTra.Controls.ORepositoryItemTextBox txtEdit;
		/// <summary>
		/// CreateView sets this to false and OK sets it to true, so after the dialog hides a caller
		/// can tell whether OK was pressed.
		/// </summary>
		public bool IsSelected;
		#endregion

		#region Конструктор

		/// <summary>
		/// InitializeGridControl has to run before SetLanguage, because SetLanguage writes the
		/// captions of colVal and colTrans, and those columns are only created in
		/// InitializeGridControl.
		/// </summary>
		public PropertyRadioForm(galriTra.Controls.EColorGroup cg)
		{
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

			m_ColorGroup = cg;
			gridVals.ColorGroup = m_ColorGroup;
			cbxEdit.UseColorGroup = true;
			cbxEdit.ColorGroup = m_ColorGroup;
			cbxEdit.UseColorGroup = true;
			cbxEdit.ColorGroup = m_ColorGroup;
			ObjectNameEdit.UseColorGroup = true;
			ObjectNameEdit.ColorGroup = m_ColorGroup;
			// Border and bevel colours come from the ClientColors table, indexed by the integer
			// value of the colour group.
			SimpleTextEdit.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			SimpleTextEdit.Font = this.Font;
			lanvariaBevel1.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			OKBtn.UseColorGroup = true;
			OKBtn.ColorGroup = m_ColorGroup;
			CancelBtn.UseColorGroup = true;
			CancelBtn.ColorGroup = m_ColorGroup;
			AddBtn.UseColorGroup = true;
			AddBtn.ColorGroup = m_ColorGroup;
			DelBtn.UseColorGroup = true;
			DelBtn.ColorGroup = m_ColorGroup;
		}

		#endregion

		#region Region
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblVariants = new galriTra.Controls.lanvariaLabel();
			this.SimpleTextEdit = new lanvaria.UI.OMultilineEditor();
			this.lblMessage = new galriTra.Controls.lanvariaLabel();
			this.ObjectNameEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.DelBtn = new galriTra.Controls.lanvariaButton();
			this.AddBtn = new galriTra.Controls.lanvariaButton();
			this.OKBtn = new galriTra.Controls.lanvariaButton();
			this.CancelBtn = new galriTra.Controls.lanvariaButton();
			this.gridVals = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblVariants
			// 
			this.lblVariants.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblVariants.Location = new System.Drawing.Point(16, 156);
			this.lblVariants.Name = "lblVariants";
			this.lblVariants.Size = new System.Drawing.Size(392, 15);
			this.lblVariants.TabIndex = 32;
			this.lblVariants.Text = "#Предлагаемые варианты:";
			// 
			// SimpleTextEdit
			// 
			this.SimpleTextEdit.MultilineText = "";
			this.SimpleTextEdit.Location = new System.Drawing.Point(16, 74);
			this.SimpleTextEdit.Name = "SimpleTextEdit";
			this.SimpleTextEdit.BackColor = System.Drawing.Color.White;
			this.SimpleTextEdit.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
			this.SimpleTextEdit.Size = new System.Drawing.Size(496, 67);
			this.SimpleTextEdit.TabIndex = 38;
			// 
			// lblMessage
			// 
			this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMessage.Location = new System.Drawing.Point(16, 59);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(488, 15);
			this.lblMessage.TabIndex = 37;
			this.lblMessage.Text = "#Текст для постоянного отображения внутри карточки:";
			// 
			// ObjectNameEdit
			// 
			this.ObjectNameEdit.AutoSize = false;
			this.ObjectNameEdit.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
			this.ObjectNameEdit.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.ObjectNameEdit.EditValue = "";
			this.ObjectNameEdit.ForeColor = System.Drawing.Color.Black;
			this.ObjectNameEdit.Location = new System.Drawing.Point(16, 30);
			this.ObjectNameEdit.MainColor = System.Drawing.Color.Empty;
			this.ObjectNameEdit.Name = "ObjectNameEdit";
			this.ObjectNameEdit.SelectionLength = 0;
			this.ObjectNameEdit.SelectionStart = 0;
			this.ObjectNameEdit.Size = new System.Drawing.Size(232, 19);
			this.ObjectNameEdit.TabIndex = 36;
			this.ObjectNameEdit.UseColorGroup = false;
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.Location = new System.Drawing.Point(16, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(232, 15);
			this.lblName.TabIndex = 35;
			this.lblName.Text = "#Название элемента:";
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.VerticalBevel;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(120, 133, 144);
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 327);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(496, 7);
			this.lanvariaBevel1.TabIndex = 46;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// DelBtn
			// 
			this.DelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.DelBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
			this.DelBtn.BackColor2 = System.Drawing.Color.White;
			this.DelBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.DelBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.DelBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.DelBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.DelBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.DelBtn.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.DelBtn.DialogResult = System.Windows.Forms.DialogResult.None;
			this.DelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.DelBtn.Image = null;
			this.DelBtn.Location = new System.Drawing.Point(424, 201);
			this.DelBtn.Name = "DelBtn";
			this.DelBtn.ShowFocusRect = true;
			this.DelBtn.Size = new System.Drawing.Size(88, 22);
			this.DelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.DelBtn.TabIndex = 45;
			this.DelBtn.Text = "#Удалить";
			this.DelBtn.UseColorGroup = false;
			this.DelBtn.Click += new System.EventHandler(this.DelBtn_Click);
			// 
			// AddBtn
			// 
			this.AddBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.AddBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
			this.AddBtn.BackColor2 = System.Drawing.Color.White;
			this.AddBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.AddBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.AddBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.AddBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.AddBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.AddBtn.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.AddBtn.DialogResult = System.Windows.Forms.DialogResult.None;
			this.AddBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.AddBtn.Image = null;
			this.AddBtn.Location = new System.Drawing.Point(424, 171);
			this.AddBtn.Name = "AddBtn";
			this.AddBtn.ShowFocusRect = true;
			this.AddBtn.Size = new System.Drawing.Size(88, 22);
			this.AddBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.AddBtn.TabIndex = 44;
			this.AddBtn.Text = "#Добавить";
			this.AddBtn.UseColorGroup = false;
			this.AddBtn.Click += new System.EventHandler(this.AddBtn_Click);
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OKBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
			this.OKBtn.BackColor2 = System.Drawing.Color.White;
			this.OKBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.OKBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.OKBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.OKBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.OKBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.OKBtn.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.OKBtn.Image = null;
			this.OKBtn.Location = new System.Drawing.Point(328, 349);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.ShowFocusRect = true;
			this.OKBtn.Size = new System.Drawing.Size(88, 22);
			this.OKBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.OKBtn.TabIndex = 43;
			this.OKBtn.Text = "#ОК";
			this.OKBtn.UseColorGroup = false;
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.CancelBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
			this.CancelBtn.BackColor2 = System.Drawing.Color.White;
			this.CancelBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.CancelBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.CancelBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.CancelBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.CancelBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.CancelBtn.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.CancelBtn.Image = null;
			this.CancelBtn.Location = new System.Drawing.Point(424, 349);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.ShowFocusRect = true;
			this.CancelBtn.Size = new System.Drawing.Size(88, 22);
			this.CancelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.CancelBtn.TabIndex = 42;
			this.CancelBtn.Text = "#Отмена";
			this.CancelBtn.UseColorGroup = false;
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// gridVals
			// 
			this.gridVals.AllowSort = true;
			this.gridVals.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.gridVals.BackColor = System.Drawing.Color.White;
			this.gridVals.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.gridVals.BorderWidth = 1;
			this.gridVals.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.gridVals.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridVals.DataSource = null;
			this.gridVals.HeaderColor = System.Drawing.Color.FromArgb(15, 152, 192, 109);
			this.gridVals.HeaderHeight = 22;
			this.gridVals.HighLightColor = System.Drawing.Color.FromArgb(248, 251, 245);
			this.gridVals.HoverColor = System.Drawing.Color.FromArgb(40, 152, 192, 109);
			this.gridVals.LoadColumnWidthFromRegistry = true;
			this.gridVals.Location = new System.Drawing.Point(16, 171);
			this.gridVals.MultiSelect = false;
			this.gridVals.Name = "gridVals";
			this.gridVals.SelectColor = System.Drawing.Color.FromArgb(229, 239, 218);
			this.gridVals.Size = new System.Drawing.Size(400, 149);
			this.gridVals.SplitterColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			this.gridVals.TabIndex = 47;
			// 
			// PropertyRadioForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(530, 383);
			this.Controls.Add(this.gridVals);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.DelBtn);
			this.Controls.Add(this.AddBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.SimpleTextEdit);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.ObjectNameEdit);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblVariants);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertyRadioForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "#Свойства компонента «Выбор одного из вариантов»";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PropertyRadioForm_Closing);
			this.Closed += new System.EventHandler(this.PropertyRadioForm_Closed);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		#region Инициализация
		/// <summary>
		/// Each Lang.Get call appends a key to this prefix and passes the Russian text to use as a
		/// fallback.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.dlg.";

		private void SetLanguage()
		{
			lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblname", "Название элемента:");
			lblVariants.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblvariants", "Предлагаемые варианты");
			lblMessage.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblmessage", "Текст для постоянного отображения внутри карточки:");
			colVal.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "colvalue", "Значение");
			colTrans.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "coltransfer", "Переход");

			CancelBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btncancel", "Отмена");
			OKBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnok", "ОК");
			AddBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnadd", "Добавить");
			DelBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btndelete", "Удалить");

			this.Text = lanvaria.Objects.Lang.Get(m_LangPref + "checkheader", "Свойства компонента «Выбор одного из вариантов»");

			// Placeholder shown in empty label cells; OK also removes rows whose trimmed label
			// equals it.
			m_Empty = lanvaria.Objects.Lang.Get(m_LangPref + "empty", "<Не назначено>");
		}
		
		/// <summary>
		/// The columns bind by field name. RadioLabel is edited as text, and RadioObject through a
		/// combo box whose text editor is disabled, so its value can only come from the list items.
		/// </summary>
		private void InitializeGridControl()
		{
			txtEdit = new galriTra.Controls.ORepositoryItemTextBox();
			txtEdit.Name = "txtEdit";
			cbxEdit = new galriTra.Controls.ORepositoryItemComboBox();
			cbxEdit.Name = "cbxEdit";
			cbxEdit.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			colVal = new galriTra.Controls.OGrid2.CDataColumn();
			colVal.Caption = "#Значение";
			colVal.FieldName = "RadioLabel";
			colVal.ColumnEdit = this.txtEdit;
			colVal.Alignment = StringAlignment.Near;
            colVal.Width = 188;
			
			colTrans = new galriTra.Controls.OGrid2.CDataColumn();
			colTrans.Caption = "#Переход";
			colTrans.FieldName = "RadioObject";
			colTrans.ColumnEdit = this.cbxEdit;
            colTrans.Alignment = StringAlignment.Near;
            colTrans.Width = 197;
			gridVals.CustomColumnDisplayText += new galriTra.Controls.OGrid2.CustomColumnDisplayTextEventHandler(this.gridVals_CustomColumnDisplayText);
			gridVals.LostFocus += new EventHandler(this.gridVals_LostFocus);
			gridVals.AllowSort = false;
			gridVals.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {this.colVal, this.colTrans};
		}
		#endregion

		#region Методы и события
		private void PropertyRadioForm_Closing(object sender, CancelEventArgs e)
		{
			// While the session ends, the close goes ahead. Otherwise the close is cancelled, the
			// form is hidden, and the combo items are cleared so the next CreateView does not add
			// them twice.
			if( ClientStatic.SessionEnding ) return;
			
			cbxEdit.Properties.Items.Clear();
			e.Cancel = true;
			this.Hide();
		}
		
		#region Сохранение
		private void OKBtn_Click(object sender, EventArgs e)
		{
			// Closes any open cell editor before the pair list is read.
			gridVals.CloseEditor();

			IsSelected=true;

			// Walks the list backwards so that RemoveAt does not shift entries not yet visited.
			// For example, with labels "Yes", "  ", "No": i=2 is kept, i=1 is removed, i=0 is
			// kept, which leaves "Yes" and "No".
			for(int i=m_RadioObject.RadioPairs.Arr.Count-1;i>=0;i-- )
			{
				lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair rp = (lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair)m_RadioObject.RadioPairs.Arr[i];
				if(rp.RadioLabel.Trim()=="" || rp.RadioLabel.Trim()==m_Empty)
				{
					m_RadioObject.RadioPairs.Arr.RemoveAt(i);
				}
			}
			m_RadioObject.StaticMessage = this.SimpleTextEdit.MultilineText;
			m_RadioObject.Name = this.ObjectNameEdit.Text;
		}
		#endregion

		#region Создание формы
		public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH;
		/// <summary>
		/// Objects in SelectedObj are not offered as transitions; every other object in the script
		/// is added to the combo, which is then sorted.
		/// </summary>
		public void CreateView(lanvaria.Service.ScriptLogicSpace.CScriptHandle script, ArrayList SelectedObj)
		{
			IsSelected = false;
			ScriptH = script;
			for(int i=0; i<ScriptH.ObjectList.Count;i++)
			{
				if(!SelectedObj.Contains( (lanvaria.Service.ScriptLogicSpace.CObjectH)ScriptH.ObjectList[i]) )
					cbxEdit.Properties.Items.Add( (lanvaria.Service.ScriptLogicSpace.CObjectH)ScriptH.ObjectList[i] );
			}
			cbxEdit.Properties.Sorted = true;

			if(m_RadioObject.RadioPairs==null)
				m_RadioObject.RadioPairs = new lanvaria.Service.ScriptLogicSpace.Talk.CRadioPairArray();
			// An empty list gets one blank pair, so the grid opens with a row ready to edit.
			if(m_RadioObject.RadioPairs.Arr.Count==0)
				m_RadioObject.RadioPairs.Arr.Add(new lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair("",null));
			if(m_RadioObject.RadioPairs.Arr.Count>0)
				gridVals.DataSource=m_RadioObject.RadioPairs.Arr;

			SimpleTextEdit.MultilineText = m_RadioObject.StaticMessage;
			ObjectNameEdit.Text = m_RadioObject.Name;
		}
		#endregion

		#region Добавление/удаление вариантов
		private void AddBtn_Click(object sender, EventArgs e)
		{
			// Appends a blank pair and sets DataSource to the same list again, as the delete
			// handler does.
			m_RadioObject.RadioPairs.Arr.Add(new lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair("",null));
			gridVals.DataSource=m_RadioObject.RadioPairs.Arr;
		}

		private void DelBtn_Click(object sender, EventArgs e)
		{
			// The focused row handle is mapped to a list index before removing. An invalid handle
			// or a negative index removes nothing, but the grid is still rebound.
			int rowhandle = gridVals.FocusedRowHandle;
			if(gridVals.IsValidRowHandle(rowhandle))
			{
				int index = gridVals.GetDataSourceRowIndex(rowhandle);
				if(index>=0)
				{
					m_RadioObject.RadioPairs.Arr.RemoveAt(index);
				}
			}
			gridVals.DataSource=m_RadioObject.RadioPairs.Arr;
		}
		#endregion

		#region Закрытие формы
		private void PropertyRadioForm_Closed(object sender, EventArgs e)
		{
			
		}
		/// <summary>
		/// Nothing runs here. The button's DialogResult is Cancel, and unlike OK this path does not
		/// copy the name or message back.
		/// </summary>
		private void CancelBtn_Click(object sender, EventArgs e)
		{
			
		}
		#endregion

		#region Отображение данных в таблице
		private string m_Empty = "";
		/// <summary>
		/// Only the value column is changed: an empty label is shown as the placeholder, while the
		/// stored label stays empty.
		/// </summary>
		private void gridVals_CustomColumnDisplayText(object sender, galriTra.Controls.OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			if( e.Column == colVal)
			{
				lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair rp = e.RowObject as lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair;
				if(rp.RadioLabel == "")
					e.DisplayText = m_Empty;
			}
		}
		#endregion

		/// <summary>
		/// Ends any open cell editor when the grid loses focus.
		/// </summary>
		private void gridVals_LostFocus(object sender, EventArgs e)
		{
			gridVals.CloseEditor();
		}
		#endregion
	}
}
