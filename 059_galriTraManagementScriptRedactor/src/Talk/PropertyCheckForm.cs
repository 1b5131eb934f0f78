/*
 * Edits a multiple-choice dialog component (CObjectHDlgCheck) in place: its name, a static
 * message, a transfer target and a list of CCheckString variants shown in a one-column grid. The
 * caller sets CheckObject and then calls CreateView, which fills the transfer combo, snapshots the
 * variants and binds the grid to the live variant list. OK commits the pending cell edit, drops
 * blank variants and writes the fields back. Closing hides the form instead of disposing it, and
 * puts the snapshot back unless OK set IsSelected.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using lanvaria.UI;

using galriTra.Controls;

using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk;

namespace galriTra.Management.ScriptRedactors.Talk
{
	/// <summary>
	/// Форма редактирования компоненты выбора нескольких вариантов
	/// </summary>
	public class PropertyCheckForm : galriTra.Controls.lanvariaForm
	{
		/// <summary>
		/// The object is edited directly, so grid edits change it before OK is pressed. It must be
		/// assigned before CreateView runs.
		/// </summary>
		CObjectHDlgCheck m_CheckObject;

		public CObjectHDlgCheck CheckObject
		{
			get { return m_CheckObject; }
			set { m_CheckObject = value; }
		}

		/// <summary>
		/// CreateView resets this to false and OKBtn_Click sets it to true. The Closing handler
		/// reads it to decide whether to restore the snapshot.
		/// </summary>
		public bool IsSelected = false;
		public CScriptHandle ScriptH = null;

		#region Controls

		private galriTra.Controls.lanvariaTextEdit2 ObjectNameEdit;
		private galriTra.Controls.lanvariaLabel lblName;

		private galriTra.Controls.lanvariaLabel lblVariants;
		private galriTra.Controls.lanvariaLabel lblMessage;
		private galriTra.Controls.lanvariaLabel lblTransfer;
        private lanvaria.UI.OMultilineEditor SimpleTextEdit;
		private galriTra.Controls.lanvariaComboBox2 TransferEdit;
		private galriTra.Controls.lanvariaButton CancelBtn;
		private galriTra.Controls.lanvariaButton OKBtn;
		private galriTra.Controls.lanvariaButton AddBtn;
		private galriTra.Controls.lanvariaButton DelBtn;
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;

		private galriTra.Controls.lanvariaGridUI gridVals;

		/// <summary>
		/// колонка значения
		/// </summary>
		galriTra.Controls.OGrid2.CDataColumn colVal;

		/// <summary>
		/// редактор
		/// </summary>
		galriTra.Controls.ORepositoryItemTextBox txtEdit;
		#endregion

		private System.ComponentModel.Container components = null;
		private EColorGroup m_ColorGroup = EColorGroup.blueGroup;

		// выравнивание
		/// <summary>
		/// преффикс языка
		/// </summary>
		string m_LangPref = "cli.modules.admin.scripts.forms.dlg.";
		/// <summary>
		/// Holds the localized placeholder, filled by SetLanguage. It is shown for empty labels,
		/// and OK treats a label equal to it as blank.
		/// </summary>
		string m_Empty = "";
		/// <summary>
		/// The copied list shares the CCheckString objects with the live list, so grid edits change
		/// them too. That is why each label is saved separately.
		/// </summary>
		ArrayList m_SavedVariants;
		string[] m_SavedLabels;

		#region Constructors

		/// <summary>
		/// Конструктор присоединённой формы редактирования компонента выбора нескольких вариантов
		/// </summary>
		public PropertyCheckForm(EColorGroup cg)
		{	
			// InitializeGridControl must run before SetLanguage, because SetLanguage sets
			// colVal.Caption and colVal is created there.
			InitializeComponent();

			InitializeGridControl();
			
			// выравнивание
			SetLanguage();

			m_ColorGroup = cg;

			gridVals.ColorGroup = m_ColorGroup;
			txtEdit.ColorGroup = m_ColorGroup;
			ObjectNameEdit.UseColorGroup = true;
			ObjectNameEdit.ColorGroup = m_ColorGroup;
			// The color table is indexed by the numeric value of the color group.
			SimpleTextEdit.BorderColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			SimpleTextEdit.Font = this.Font;
			TransferEdit.UseColorGroup = true;
			TransferEdit.ColorGroup = m_ColorGroup;
			lanvariaBevel1.LineColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			OKBtn.UseColorGroup = true;
			OKBtn.ColorGroup = m_ColorGroup;
			CancelBtn.UseColorGroup = true;
			CancelBtn.ColorGroup = m_ColorGroup;
			AddBtn.UseColorGroup = true;
			AddBtn.ColorGroup = m_ColorGroup;
			DelBtn.UseColorGroup = true;
			DelBtn.ColorGroup = m_ColorGroup;
		}


		/// <summary>
		/// Используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( null!=components )
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.ObjectNameEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.lblVariants = new galriTra.Controls.lanvariaLabel();
			this.SimpleTextEdit = new lanvaria.UI.OMultilineEditor();
			this.lblMessage = new galriTra.Controls.lanvariaLabel();
			this.lblTransfer = new galriTra.Controls.lanvariaLabel();
			this.TransferEdit = new galriTra.Controls.lanvariaComboBox2();
			this.CancelBtn = new galriTra.Controls.lanvariaButton();
			this.OKBtn = new galriTra.Controls.lanvariaButton();
			this.AddBtn = new galriTra.Controls.lanvariaButton();
			this.DelBtn = new galriTra.Controls.lanvariaButton();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.gridVals = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// ObjectNameEdit
			// 
			this.ObjectNameEdit.AutoSize = false;
            this.ObjectNameEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.ObjectNameEdit.ColorGroup = galriTra.Controls.EColorGroup.UI;
			this.ObjectNameEdit.EditValue = "";
			this.ObjectNameEdit.ForeColor = System.Drawing.Color.Black;
			this.ObjectNameEdit.Location = new System.Drawing.Point(16, 30);
			this.ObjectNameEdit.MainColor = System.Drawing.Color.Empty;
			this.ObjectNameEdit.Name = "ObjectNameEdit";
			this.ObjectNameEdit.SelectionLength = 0;
			this.ObjectNameEdit.SelectionStart = 0;
			this.ObjectNameEdit.Size = new System.Drawing.Size(232, 19);
			this.ObjectNameEdit.TabIndex = 15;
			this.ObjectNameEdit.UseColorGroup = false;
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.Location = new System.Drawing.Point(16, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(224, 15);
			this.lblName.TabIndex = 6;
			this.lblName.Text = "#Название элемента:";
			// 
			// lblVariants
			// 
			this.lblVariants.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblVariants.Location = new System.Drawing.Point(16, 156);
			this.lblVariants.Name = "lblVariants";
			this.lblVariants.Size = new System.Drawing.Size(400, 15);
			this.lblVariants.TabIndex = 32;
			this.lblVariants.Text = "#Предлагаемые варианты";
			// 
			// SimpleTextEdit
			this.SimpleTextEdit.MultilineText = "";
			this.SimpleTextEdit.Location = new System.Drawing.Point(16, 74);
			this.SimpleTextEdit.Name = "SimpleTextEdit";
			this.SimpleTextEdit.BackColor = System.Drawing.Color.White;
			this.SimpleTextEdit.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.SimpleTextEdit.Size = new System.Drawing.Size(496, 67);
			this.SimpleTextEdit.TabIndex = 30;
			// 
			// lblMessage
			// 
			this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMessage.Location = new System.Drawing.Point(16, 59);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(496, 15);
			this.lblMessage.TabIndex = 29;
			this.lblMessage.Text = "#Текст для постоянного отображения внутри карточки:";
			// 
			// lblTransfer
			// 
			this.lblTransfer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblTransfer.Location = new System.Drawing.Point(280, 15);
			this.lblTransfer.Name = "lblTransfer";
			this.lblTransfer.Size = new System.Drawing.Size(224, 15);
			this.lblTransfer.TabIndex = 32;
			this.lblTransfer.Text = "#Переход:";
			// 
			// TransferEdit
			// 
			this.TransferEdit.AutoSize = false;
			this.TransferEdit.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.TransferEdit.EditValue = "lanvariaComboBox1";
			this.TransferEdit.ForeColor = System.Drawing.Color.Black;
			this.TransferEdit.HighLightColor = System.Drawing.Color.FromArgb(187, 194, 200);
			this.TransferEdit.Location = new System.Drawing.Point(280, 30);
			this.TransferEdit.MainColor = System.Drawing.Color.FromArgb(120, 133, 144);
			this.TransferEdit.Name = "TransferEdit";
			this.TransferEdit.ReadOnly = true;
			this.TransferEdit.SelectedIndex = -1;
			this.TransferEdit.SelectedItem = "lanvariaComboBox1";
			this.TransferEdit.SelectedText = "";
			this.TransferEdit.SelectionLength = 0;
			this.TransferEdit.SelectionStart = 0;
			this.TransferEdit.Size = new System.Drawing.Size(232, 19);
			this.TransferEdit.TabIndex = 36;
			this.TransferEdit.Text = "lanvariaComboBox1";
			this.TransferEdit.UseLeftDots = false;
			this.TransferEdit.ViewOnly = true;
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.CancelBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
            this.CancelBtn.BackColor2 = System.Drawing.Color.White;
            this.CancelBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.CancelBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.CancelBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.CancelBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.CancelBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.CancelBtn.ColorGroup = galriTra.Controls.EColorGroup.UI;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.CancelBtn.Image = null;
			this.CancelBtn.Location = new System.Drawing.Point(424, 349);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.ShowFocusRect = true;
			this.CancelBtn.Size = new System.Drawing.Size(88, 22);
			this.CancelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.CancelBtn.TabIndex = 37;
			this.CancelBtn.Text = "#Отмена";
			this.CancelBtn.UseColorGroup = false;
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.OKBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
            this.OKBtn.BackColor2 = System.Drawing.Color.White;
            this.OKBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.OKBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.OKBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.OKBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.OKBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.OKBtn.ColorGroup = galriTra.Controls.EColorGroup.UI;
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.OKBtn.Image = null;
			this.OKBtn.Location = new System.Drawing.Point(328, 349);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.ShowFocusRect = true;
			this.OKBtn.Size = new System.Drawing.Size(88, 22);
			this.OKBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.OKBtn.TabIndex = 38;
			this.OKBtn.Text = "#ОК";
			this.OKBtn.UseColorGroup = false;
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// AddBtn
			// 
			this.AddBtn.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.AddBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
            this.AddBtn.BackColor2 = System.Drawing.Color.White;
            this.AddBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.AddBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.AddBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.AddBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.AddBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.AddBtn.ColorGroup = galriTra.Controls.EColorGroup.UI;
			this.AddBtn.DialogResult = System.Windows.Forms.DialogResult.None;
			this.AddBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.AddBtn.Image = null;
			this.AddBtn.Location = new System.Drawing.Point(424, 171);
			this.AddBtn.Name = "AddBtn";
			this.AddBtn.ShowFocusRect = true;
			this.AddBtn.Size = new System.Drawing.Size(88, 22);
			this.AddBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.AddBtn.TabIndex = 39;
			this.AddBtn.Text = "#Добавить";
			this.AddBtn.UseColorGroup = false;
			this.AddBtn.Click += new System.EventHandler(this.AddBtn_Click);
			// 
			// DelBtn
			// 
			this.DelBtn.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.DelBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
            this.DelBtn.BackColor2 = System.Drawing.Color.White;
            this.DelBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
			this.DelBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.DelBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.DelBtn.BackColorPressedTop = System.Drawing.Color.Empty;
			this.DelBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
			this.DelBtn.ColorGroup = galriTra.Controls.EColorGroup.UI;
			this.DelBtn.DialogResult = System.Windows.Forms.DialogResult.None;
			this.DelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.DelBtn.Image = null;
			this.DelBtn.Location = new System.Drawing.Point(424, 201);
			this.DelBtn.Name = "DelBtn";
			this.DelBtn.ShowFocusRect = true;
			this.DelBtn.Size = new System.Drawing.Size(88, 22);
			this.DelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.DelBtn.TabIndex = 40;
			this.DelBtn.Text = "#Удалить";
			this.DelBtn.UseColorGroup = false;
			this.DelBtn.Click += new System.EventHandler(this.DelBtn_Click);
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Hline;
            this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(120, 133, 144);
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 327);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(496, 7);
			this.lanvariaBevel1.TabIndex = 41;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// gridVals
			// 
			this.gridVals.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.gridVals.BackColor = System.Drawing.Color.White;
			this.gridVals.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.gridVals.BorderWidth = 1;
			this.gridVals.ColorGroup = galriTra.Controls.EColorGroup.UI;
			this.gridVals.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.gridVals.DataSource = null;
			this.gridVals.HeaderColor = System.Drawing.Color.FromArgb(15, 152, 192, 109);
			this.gridVals.HeaderHeight = 22;
			this.gridVals.HighLightColor = System.Drawing.Color.FromArgb(248, 251, 245);
			this.gridVals.HoverColor = System.Drawing.Color.FromArgb(40, 152, 192, 109);
			this.gridVals.LoadColumnWidthFromRegistry = true;
			this.gridVals.Location = new System.Drawing.Point(16, 171);
			this.gridVals.Name = "gridVals";
			this.gridVals.SelectColor = System.Drawing.Color.FromArgb(229, 239, 218);
			this.gridVals.Size = new System.Drawing.Size(400, 148);
			this.gridVals.SplitterColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			this.gridVals.TabIndex = 42;
			this.gridVals.Text = "ogridVals1";
			// 
			// PropertyCheckForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(530, 383);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.DelBtn);
			this.Controls.Add(this.AddBtn);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.TransferEdit);
			this.Controls.Add(this.ObjectNameEdit);
			this.Controls.Add(this.lblVariants);
			this.Controls.Add(this.SimpleTextEdit);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblTransfer);
			this.Controls.Add(this.gridVals);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertyCheckForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "#Свойства компонента «Выбор нескольких вариантов»";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PropertyCheckForm_Closing);
			this.Load += new System.EventHandler(this.PropertyCheckForm_Load);
			this.Closed += new System.EventHandler(this.PropertyCheckForm_Closed);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// метод выравнивающий язык
		/// </summary>
		private void SetLanguage()
		{
            // Each text is looked up by prefix plus key, and the second argument is the fallback.
            lblName.Text										= lanvaria.Objects.Lang.Get( m_LangPref + "lblname", "Название элемента:" );
            lblVariants.Text									= lanvaria.Objects.Lang.Get( m_LangPref + "lblvariants", "Предлагаемые варианты" );
			lblMessage.Text										= lanvaria.Objects.Lang.Get( m_LangPref + "lblmessage", "Текст для постоянного отображения внутри карточки:" );
			lblTransfer.Text									= lanvaria.Objects.Lang.Get( m_LangPref + "lbltransfer", "Переход:" );
			CancelBtn.Text										= lanvaria.Objects.Lang.Get( m_LangPref + "btncancel", "Отмена" );
			OKBtn.Text											= lanvaria.Objects.Lang.Get( m_LangPref + "btnok", "ОК" );
			AddBtn.Text											= lanvaria.Objects.Lang.Get( m_LangPref + "btnadd", "Добавить" );
			DelBtn.Text											= lanvaria.Objects.Lang.Get( m_LangPref + "btndelete", "Удалить" );
            this.Text											= lanvaria.Objects.Lang.Get( m_LangPref + "checkheader", "Свойства компонента «Выбор нескольких вариантов»" );
            colVal.Caption										= lanvaria.Objects.Lang.Get( m_LangPref + "colvalue", "Значение" );
			m_Empty												= lanvaria.Objects.Lang.Get( m_LangPref + "empty", "<Не назначено>" );
		}
		#endregion

		#region Events

		/// <summary>
		/// инициализация грида
		/// </summary>
		void InitializeGridControl()
		{
			txtEdit												= new galriTra.Controls.ORepositoryItemTextBox();
			this.txtEdit.Name									= "txtEdit";

			#region Grid
			this.colVal											= new galriTra.Controls.OGrid2.CDataColumn();
			this.colVal.Caption									= "#Значение";
			// Binds the column to the CheckLabel member of each CCheckString row.
			this.colVal.FieldName								= "CheckLabel";
			this.colVal.ColumnEdit								= this.txtEdit;
			this.colVal.Alignment								= System.Drawing.StringAlignment.Near;
			this.colVal.Width									= 188f;

			gridVals.CustomColumnDisplayText					+= new galriTra.Controls.OGrid2.CustomColumnDisplayTextEventHandler( this.gridVals_CustomColumnDisplayText );
			gridVals.LostFocus									+= new EventHandler( this.gridVals_LostFocus );

			gridVals.AllowSort									=false;
			gridVals.Columns									= new galriTra.Controls.OGrid2.CDataColumn[] { this.colVal };

			#endregion
		}


		#endregion

		/// <summary>
		/// закрыть форму
		/// </summary>
		private void PropertyCheckForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// During session end the close is not cancelled, so the form really closes and nothing
			// is restored.
			if(ClientStatic.SessionEnding)
				return;
			if(!IsSelected)
				RestoreVariants();

			// The combo is refilled by every CreateView, so it is cleared here to avoid duplicate
			// items next time.
			TransferEdit.Properties.Items.Clear();
			// Cancelling and hiding keeps the same instance reusable for the next CreateView.
			e.Cancel = true;
			this.Hide();
		}

		/// <summary>
		/// диалоговая кнопка OK
		/// </summary>
		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			// Commits any cell still being edited, so its text reaches CheckLabel before the list
			// is filtered.
			gridVals.CloseEditor();
			IsSelected = true;

			m_CheckObject.Transfer = (CObjectH)this.TransferEdit.SelectedItem;
			// The loop runs backward so RemoveAt does not shift entries not yet visited. For
			// example, labels ["a", " ", ""] lose index 2 and then index 1, leaving ["a"].
			for(int i = m_CheckObject.CheckVariants.Arr.Count - 1;i >= 0;i--)
			{
				CCheckString check = (CCheckString)m_CheckObject.CheckVariants.Arr[i];

				if(check.CheckLabel.Trim() == "" || check.CheckLabel.Trim() == m_Empty)
					m_CheckObject.CheckVariants.Arr.RemoveAt(i);
			}

            m_CheckObject.StaticMessage							= SimpleTextEdit.MultilineText;            
			m_CheckObject.Name									= this.ObjectNameEdit.Text;
		}

		/// <summary>
		/// создание представления объекта.
		/// </summary>
		public void CreateView(CScriptHandle script,ArrayList SelectedObj)
		{	
			IsSelected = false;
			ScriptH = script;

			// Offers every script object not in SelectedObj as a transfer target.
			for (int i=0; i<ScriptH.ObjectList.Count; i++)
			{
				if(!SelectedObj.Contains((CObjectH)ScriptH.ObjectList[i]))
					this.TransferEdit.Properties.Items.Add((CObjectH)ScriptH.ObjectList[i]);
			}

			// Sorting is switched on after all items are added.
			this.TransferEdit.Properties.Sorted = true;

			// The current transfer is selected only after the items are in the list.
			this.TransferEdit.SelectedItem = m_CheckObject.Transfer;

			if(m_CheckObject.CheckVariants == null)
				m_CheckObject.CheckVariants = new CCheckArray();
			// Snapshot for cancel: the list order plus each label's text at open time.
			m_SavedVariants = new ArrayList(m_CheckObject.CheckVariants.Arr);
			m_SavedLabels = new string[m_SavedVariants.Count];
			for(int i = 0;i < m_SavedVariants.Count;i++)
				m_SavedLabels[i] = ((CCheckString)m_SavedVariants[i]).CheckLabel;

			// With no variants the grid would have no row to edit, so a blank one is added. OK
			// removes it again if it stays blank.
			if(m_CheckObject.CheckVariants.Arr.Count == 0)
				m_CheckObject.CheckVariants.Arr.Add(new CCheckString(""));
				
			// Always true after the step above, so the grid is always bound to the live Arr; a
			// cancelled dialog puts back the list saved above.
			if(m_CheckObject.CheckVariants.Arr.Count > 0)
			{
				this.gridVals.DataSource						= m_CheckObject.CheckVariants.Arr;
				this.gridVals.Refresh();
			}

			SimpleTextEdit.MultilineText						= m_CheckObject.StaticMessage;
			ObjectNameEdit.Text									= m_CheckObject.Name;
		}

		/// <summary>
		/// добавить вариант
		/// </summary>
		private void AddBtn_Click(object sender, System.EventArgs e)
		{
			// DataSource is set again and the grid refreshed so the grid shows the changed list.
			m_CheckObject.CheckVariants.Arr.Add(new CCheckString(""));
			this.gridVals.DataSource							= m_CheckObject.CheckVariants.Arr;
			this.gridVals.Refresh();
		}

		/// <summary>
		/// удалить вариант
		/// </summary>
		private void DelBtn_Click(object sender, System.EventArgs e)
		{
			// The focused grid row is mapped to an index in Arr. Nothing is removed if the row or
			// index is invalid.
			int row												= gridVals.FocusedRowHandle;
			if(gridVals.IsValidRowHandle(row))
			{
				int ind											= gridVals.GetDataSourceRowIndex(row);
				if(ind >= 0)
					m_CheckObject.CheckVariants.Arr.RemoveAt(ind);
			}
			this.gridVals.DataSource							= m_CheckObject.CheckVariants.Arr;
			this.gridVals.Refresh();
		}

		/// <summary>
		/// Clears the live list and re-adds the saved objects with their saved labels. This undoes
		/// adds, deletes and edits made since CreateView. Setting the snapshot to null makes a
		/// second call do nothing.
		/// </summary>
		private void RestoreVariants()
		{
			if(m_SavedVariants == null)
				return;
			gridVals.CloseEditor();
			m_CheckObject.CheckVariants.Arr.Clear();
			for(int i = 0;i < m_SavedVariants.Count;i++)
			{
				CCheckString check = (CCheckString)m_SavedVariants[i];
				check.CheckLabel = m_SavedLabels[i];
				m_CheckObject.CheckVariants.Arr.Add(check);
			}
			m_SavedVariants = null;
		}

		/// <summary>
		/// закрыто
		/// </summary>
		private void PropertyCheckForm_Closed(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Отмена
		/// </summary>
		private void CancelBtn_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// загрузка формы
		/// </summary>
		private void PropertyCheckForm_Load(object sender, System.EventArgs e)
		{
		}

		#region Grid Events
		private void gridVals_CustomColumnDisplayText(object sender, galriTra.Controls.OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			if(e.Column == colVal)
			{
				CCheckString check								= e.RowObject as CCheckString;
				// Changes only the displayed text. The stored label stays empty.
				if(check.CheckLabel == "")
					e.DisplayText								= m_Empty;
			}
		}

		private void gridVals_LostFocus(object sender, EventArgs e)
		{
			// Commits the cell edit when the grid loses focus, so a value typed before clicking a
			// button is not lost.
			gridVals.CloseEditor();
		}
		#endregion

	}
}
