/*
 * Hosts the edit fields for a single contragent contact: a caption, a contact type, a number and a
 * "use by default" flag. Each public property reads or writes one child control directly, so the
 * control holds no copy of the contact data. IsEditNew must be set before PrepareShowing, because
 * PrepareShowing uses it to decide whether to load values from a row or to start a blank new
 * contact.
 */
using System;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Controls;
using lanvaria.Components;
using System.Windows.Forms;
using System.Drawing;
using lanvaria.Data;
using lanvaria.SrvLib;





namespace galriTra.Office.Contragents
{
	/// <summary>
	/// Редактирование свойств контакта
	/// </summary>
	public class CtrlEdit : System.Windows.Forms.UserControl
	{
		private galriTra.Controls.lanvariaLabel lanvariaLabel1;
		private galriTra.Controls.lanvariaLabel lanvariaLabel3;
		private galriTra.Controls.lanvariaLabel lanvariaLabel5;
		private galriTra.Controls.lanvariaLabel lanvariaLabel2;
		private galriTra.Controls.lanvariaTextEdit txtCaption;
		private galriTra.Controls.lanvariaComboBox cbxType;
		private galriTra.Controls.lanvariaTextEdit txtNumber;
		private galriTra.Controls.lanvariaCheckBox cbIsDefault;
        /// <summary>
        /// Colour group passed to the constructor and pushed onto all four input controls.
        /// </summary>
        protected galriTra.Controls.EColorGroup m_ColorGroup;
		

		//********************************************************************
		public string Caption
		{
			get
			{
				return txtCaption.Text;
			}

			set
			{
				txtCaption.Text = value;

			}
		}
		//********************************************************************
		public lanvaria.Objects.EContactType ContactType
		{
			get
			{
				// The selected item index is cast straight to EContactType, so the item order in
				// cbxType must match the enum's numeric values; with nothing selected the index is
				// -1 and becomes an enum value with no named member.
				return (lanvaria.Objects.EContactType)cbxType.SelectedIndex;
			}

			set
			{
				// The reverse mapping: the enum's numeric value is used as the item position in
				// the combo box.
				cbxType.SelectedIndex = (int)value;
			}
		}
        //********************************************************************
        public string Number
        {
            get
            {
                return txtNumber.Text;
            }

            set
            {
                txtNumber.Text = value;
            }
        }
        //********************************************************************
        public bool IsDefault
        {
            get
            {
                return cbIsDefault.Checked;
            }
            set
            {
                cbIsDefault.Checked = value;
            }
        }
		//********************************************************************
		public bool IsEditNew
		{
			get
			{
				return m_bIsEditNew;
			}

			set
			{
				m_bIsEditNew = value;
			}
		}
		//********************************************************************


		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Defaults to true, so a freshly built control treats its contents as a new contact until
		/// IsEditNew is set to false.
		/// </summary>
		bool m_bIsEditNew = true;
		
	
		//********************************************************************
		public CtrlEdit(galriTra.Controls.EColorGroup eColorGroup)
		{
			InitializeComponent();
            // Must run after InitializeComponent, which creates the child controls and gives
            // txtCaption and txtNumber the Customer group; the next line then overwrites that
            // group with the caller's group.
            m_ColorGroup = eColorGroup;
            txtCaption.ColorGroup = cbxType.ColorGroup = txtNumber.ColorGroup = cbIsDefault.ColorGroup = m_ColorGroup;
		}
		//********************************************************************



		/// <summary>
		/// Освободить все используемые ресурсы.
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
		//********************************************************************

		#region Component Designer generated code
		/// <summary>
		/// Требуемый метод для поддержки конструктора - не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.txtCaption = new galriTra.Controls.lanvariaTextEdit();
            this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
            this.cbxType = new galriTra.Controls.lanvariaComboBox();
            this.lanvariaLabel5 = new galriTra.Controls.lanvariaLabel();
            this.txtNumber = new galriTra.Controls.lanvariaTextEdit();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            this.cbIsDefault = new galriTra.Controls.lanvariaCheckBox();
            this.txtCaption.Properties.BeginInit();
            this.cbxType.Properties.BeginInit();
            this.txtNumber.Properties.BeginInit();
            this.SuspendLayout();
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel1.Location = new System.Drawing.Point(24, 16);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(118, 16);
            this.lanvariaLabel1.TabIndex = 2;
            this.lanvariaLabel1.Text = "Параметры контакта:";
            // 
            // txtCaption
            // 
            this.txtCaption.ColorGroup = galriTra.Controls.EColorGroup.Customer;
            this.txtCaption.EditValue = "";
            this.txtCaption.Location = new System.Drawing.Point(139, 80);
            this.txtCaption.MainColor = System.Drawing.Color.Empty;
            this.txtCaption.Name = "txtCaption";
            this.txtCaption.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txtCaption.Properties.Appearance.BorderColor = System.Drawing.Color.Gray;
            this.txtCaption.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtCaption.Properties.Appearance.Options.UseBackColor = true;
            this.txtCaption.Properties.Appearance.Options.UseBorderColor = true;
            this.txtCaption.Properties.Appearance.Options.UseFont = true;
            this.txtCaption.Properties.AutoHeight = false;
            this.txtCaption.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.txtCaption.Size = new System.Drawing.Size(288, 20);
            this.txtCaption.TabIndex = 4;
            this.txtCaption.UseColorGroup = false;
            // 
            // lanvariaLabel3
            // 
            this.lanvariaLabel3.AutoSize = true;
            this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel3.Location = new System.Drawing.Point(40, 82);
            this.lanvariaLabel3.Name = "lanvariaLabel3";
            this.lanvariaLabel3.Size = new System.Drawing.Size(53, 16);
            this.lanvariaLabel3.TabIndex = 2;
            this.lanvariaLabel3.Text = "Подпись:";
            // 
            // cbxType
            // 
            this.cbxType.EditValue = "";
            this.cbxType.HighLightColor = System.Drawing.Color.Empty;
            this.cbxType.Location = new System.Drawing.Point(139, 45);
            this.cbxType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxType.Name = "cbxType";
            this.cbxType.Properties.AllowFocused = false;
            this.cbxType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cbxType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxType.Properties.Appearance.Options.UseFont = true;
            this.cbxType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxType.Properties.AutoHeight = false;
            this.cbxType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.cbxType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbxType.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.cbxType.Properties.DropDownRows = 20;
            this.cbxType.Properties.ShowPopupShadow = false;
            this.cbxType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cbxType.Size = new System.Drawing.Size(288, 20);
            this.cbxType.TabIndex = 3;
            this.cbxType.UseLeftDots = false;
            // 
            // lanvariaLabel5
            // 
            this.lanvariaLabel5.AutoSize = true;
            this.lanvariaLabel5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel5.Location = new System.Drawing.Point(40, 47);
            this.lanvariaLabel5.Name = "lanvariaLabel5";
            this.lanvariaLabel5.Size = new System.Drawing.Size(77, 16);
            this.lanvariaLabel5.TabIndex = 2;
            this.lanvariaLabel5.Text = "Тип контакта:";
            // 
            // txtNumber
            // 
            this.txtNumber.ColorGroup = galriTra.Controls.EColorGroup.Customer;
            this.txtNumber.EditValue = "";
            this.txtNumber.Location = new System.Drawing.Point(139, 115);
            this.txtNumber.MainColor = System.Drawing.Color.Empty;
            this.txtNumber.Name = "txtNumber";
            this.txtNumber.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txtNumber.Properties.Appearance.BorderColor = System.Drawing.Color.Gray;
            this.txtNumber.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.txtNumber.Properties.Appearance.Options.UseBackColor = true;
            this.txtNumber.Properties.Appearance.Options.UseBorderColor = true;
            this.txtNumber.Properties.Appearance.Options.UseFont = true;
            this.txtNumber.Properties.AutoHeight = false;
            this.txtNumber.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.txtNumber.Size = new System.Drawing.Size(288, 20);
            this.txtNumber.TabIndex = 4;
            this.txtNumber.UseColorGroup = false;
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.AutoSize = true;
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lanvariaLabel2.Location = new System.Drawing.Point(40, 117);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(42, 16);
            this.lanvariaLabel2.TabIndex = 2;
            this.lanvariaLabel2.Text = "Номер:";
            // 
            // cbIsDefault
            // 
            this.cbIsDefault.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cbIsDefault.BlockCheckBoxes = false;
            this.cbIsDefault.CheckByRow = false;
            this.cbIsDefault.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.cbIsDefault.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cbIsDefault.Gray = false;
            this.cbIsDefault.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.cbIsDefault.GrayText = "";
            this.cbIsDefault.LeftMargin = 3;
            this.cbIsDefault.Location = new System.Drawing.Point(136, 152);
            this.cbIsDefault.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cbIsDefault.Name = "cbIsDefault";
            this.cbIsDefault.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.cbIsDefault.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.cbIsDefault.RectSize = 13;
            this.cbIsDefault.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.cbIsDefault.Selected = false;
            this.cbIsDefault.ShowUpDown = false;
            this.cbIsDefault.Size = new System.Drawing.Size(216, 24);
            this.cbIsDefault.TabIndex = 5;
            this.cbIsDefault.Text = "использовать по умолчанию";
            this.cbIsDefault.TopMargin = 3;
            this.cbIsDefault.WordWrap = false;
            // 
            // CtrlEdit
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbIsDefault);
            this.Controls.Add(this.cbxType);
            this.Controls.Add(this.lanvariaLabel1);
            this.Controls.Add(this.txtCaption);
            this.Controls.Add(this.lanvariaLabel3);
            this.Controls.Add(this.lanvariaLabel5);
            this.Controls.Add(this.txtNumber);
            this.Controls.Add(this.lanvariaLabel2);
            this.Name = "CtrlEdit";
            this.Size = new System.Drawing.Size(514, 264);
            this.txtCaption.Properties.EndInit();
            this.cbxType.Properties.EndInit();
            this.txtNumber.Properties.EndInit();
            this.ResumeLayout(false);
        }
		#endregion

		public void PrepareShowing(CContragentContactRow ContactRow)
		{
			// All inputs are reset first so that values from a previously shown contact never
			// carry over into the next one.
			txtCaption.Text = txtNumber.Text = string.Empty;
			cbxType.SelectedIndex = -1;
            cbIsDefault.Checked = false;
            // Only in edit mode is ContactRow read, so it may be null when IsEditNew is true.
            if (!m_bIsEditNew)
            {
                Caption = ContactRow.Caption;
                ContactType = ContactRow.Type;
                Number = ContactRow.Number;
                IsDefault = ContactRow.IsDefalut;
            }
            else
            {
                // New contacts start with the first item selected, which ContactType then reports
                // as enum value 0.
                cbxType.SelectedIndex = 0;
            }
		}


	
	}

}
