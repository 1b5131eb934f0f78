/*
 * A user control for a number with three fields: a text box, a checkbox for office PBX lines and a
 * department combo box. UpdateDepartments fills the combo with a leading Guid.Empty entry, then
 * the given departments. A change of selection in the combo raises OnDepartmentChanged. The flag
 * m_SkipDepartmentChange is shared by UpdateDepartments, SelectDepartment and the combo handler.
 * While it is set, combo changes raise no event, so refills and selections made in code stay
 * silent and the handler cannot re-enter itself.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;


namespace galriTra.Admin.Numbers.Sub.Editors
{
	public class CtrlFast : System.Windows.Forms.UserControl
  {
        static private string m_LangPref = "cli.modules.admin.numbers.";

        private MethodInvokerCGuidString callOnDepartmentChanged;
        /// <summary>
        /// The handlers are kept in callOnDepartmentChanged, and add and remove combine or strip
        /// delegates on that field, so the combo handler can invoke it directly.
        /// </summary>
        public event MethodInvokerCGuidString OnDepartmentChanged
        {
            add { this.callOnDepartmentChanged = (MethodInvokerCGuidString)System.Delegate.Combine(this.callOnDepartmentChanged, value); }
            remove { this.callOnDepartmentChanged = (MethodInvokerCGuidString)System.Delegate.Remove(this.callOnDepartmentChanged, value); }
        }

		private System.ComponentModel.Container components;
		private galriTra.Controls.lanvariaComboBox2 cbxDepFast;
		private galriTra.Controls.lanvariaCheckBox chkPBXLines;
		private galriTra.Controls.lanvariaTextEdit2 txtFast;
		private galriTra.Controls.lanvariaLabel lblDepFast;
		private galriTra.Controls.lanvariaLabel lblFastnumber;

        private bool m_SkipDepartmentChange=false;
		private EColorGroup m_ColorGroup=EColorGroup.Dark;
        /// <summary>
        /// Filled by SetLanguage, which the constructor calls first. It becomes the caption of the
        /// Guid.Empty entry at the top of the department list.
        /// </summary>
        private string m_EmptyDepartmentText = "";
		public CtrlFast()
		{
			InitializeComponent();
            SetLanguage();
			this.txtFast.UseColorGroup=true;
			txtFast.ColorGroup=m_ColorGroup;
			// Only the colour group is set on the checkbox; the text box and combo also need
			// UseColorGroup turned on, because the designer leaves it off.
			this.chkPBXLines.ColorGroup=m_ColorGroup;
			this.cbxDepFast.UseColorGroup=true;
			cbxDepFast.ColorGroup=m_ColorGroup;
		}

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

		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.cbxDepFast = new galriTra.Controls.lanvariaComboBox2();
			this.chkPBXLines = new galriTra.Controls.lanvariaCheckBox();
			this.txtFast = new galriTra.Controls.lanvariaTextEdit2();
			this.lblDepFast = new galriTra.Controls.lanvariaLabel();
			this.lblFastnumber = new galriTra.Controls.lanvariaLabel();
			((System.ComponentModel.ISupportInitialize)(this.cbxDepFast.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtFast.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// cbxDepFast
			// 
			this.cbxDepFast.EditValue = "";
			this.cbxDepFast.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			this.cbxDepFast.Location = new System.Drawing.Point(176, 77);
			this.cbxDepFast.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbxDepFast.Name = "cbxDepFast";
			this.cbxDepFast.Properties.AllowFocused = false;
			this.cbxDepFast.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbxDepFast.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxDepFast.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxDepFast.Properties.Appearance.Options.UseFont = true;
			this.cbxDepFast.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxDepFast.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbxDepFast.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxDepFast.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxDepFast.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbxDepFast.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxDepFast.Properties.AutoHeight = false;
			this.cbxDepFast.Properties.DropDownRows = 20;
			this.cbxDepFast.Properties.ShowPopupShadow = false;
			this.cbxDepFast.Size = new System.Drawing.Size(200, 19);
			this.cbxDepFast.TabIndex = 13;
			this.cbxDepFast.UseLeftDots = false;
			this.cbxDepFast.SelectedValueChanged += new System.EventHandler(this.cbxDep_SelectedValueChanged);
			// 
			// chkPBXLines
			// 
			this.chkPBXLines.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right));
			this.chkPBXLines.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.chkPBXLines.BlockCheckBoxes = false;
			this.chkPBXLines.CheckByRow = false;
			this.chkPBXLines.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkPBXLines.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkPBXLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.chkPBXLines.Gray = false;
			this.chkPBXLines.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.chkPBXLines.GrayText = "";
			this.chkPBXLines.LeftMargin = 3;
			this.chkPBXLines.Location = new System.Drawing.Point(173, 40);
			this.chkPBXLines.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.chkPBXLines.Name = "chkPBXLines";
			this.chkPBXLines.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
			this.chkPBXLines.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.chkPBXLines.RectSize = 13;
			this.chkPBXLines.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.chkPBXLines.Selected = false;
			this.chkPBXLines.ShowUpDown = false;
			this.chkPBXLines.Size = new System.Drawing.Size(379, 32);
			this.chkPBXLines.TabIndex = 11;
			this.chkPBXLines.Text = "#Использовать внешние линии, подключенные к офисной АТС";
			this.chkPBXLines.TopMargin = 3;
			this.chkPBXLines.WordWrap = false;
			// 
			// txtFast
			// 
			this.txtFast.ColorGroup = galriTra.Controls.EColorGroup.White;
			this.txtFast.EditValue = "";
			this.txtFast.Location = new System.Drawing.Point(176, 13);
			this.txtFast.MainColor = System.Drawing.Color.Empty;
			this.txtFast.Name = "txtFast";
			this.txtFast.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txtFast.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.txtFast.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txtFast.Properties.Appearance.Options.UseBackColor = true;
			this.txtFast.Properties.Appearance.Options.UseBorderColor = true;
			this.txtFast.Properties.Appearance.Options.UseFont = true;
			this.txtFast.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.White;
			this.txtFast.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.txtFast.Properties.AutoHeight = false;
			this.txtFast.Size = new System.Drawing.Size(200, 19);
			this.txtFast.TabIndex = 10;
			this.txtFast.UseColorGroup = false;
			// 
			// lblDepFast
			// 
			this.lblDepFast.AutoSize = true;
			this.lblDepFast.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDepFast.ForeColor = System.Drawing.Color.Gray;
			this.lblDepFast.Location = new System.Drawing.Point(28, 80);
			this.lblDepFast.Name = "lblDepFast";
			this.lblDepFast.Size = new System.Drawing.Size(47, 16);
			this.lblDepFast.TabIndex = 12;
			this.lblDepFast.Text = "#Отдел:";
			// 
			// lblFastnumber
			// 
			this.lblFastnumber.AutoSize = true;
			this.lblFastnumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFastnumber.ForeColor = System.Drawing.Color.Gray;
			this.lblFastnumber.Location = new System.Drawing.Point(28, 16);
			this.lblFastnumber.Name = "lblFastnumber";
			this.lblFastnumber.Size = new System.Drawing.Size(97, 16);
			this.lblFastnumber.TabIndex = 9;
			this.lblFastnumber.Text = "#Быстрый номер:";
			// 
			// CtrlFast
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbxDepFast);
			this.Controls.Add(this.chkPBXLines);
			this.Controls.Add(this.txtFast);
			this.Controls.Add(this.lblDepFast);
			this.Controls.Add(this.lblFastnumber);
			this.Name = "CtrlFast";
			this.Size = new System.Drawing.Size(568, 136);
			((System.ComponentModel.ISupportInitialize)(this.cbxDepFast.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtFast.Properties)).EndInit();
			this.ResumeLayout(false);

		}

        private void SetLanguage()
        {
            m_EmptyDepartmentText=Lang.Get(m_LangPref+"nodepartment","Не входит ни в один отдел");

            this.lblFastnumber.Text=Lang.Get(m_LangPref+"labels.fastnumber","Быстрый номер:");
            this.lblDepFast.Text=Lang.Get(m_LangPref+"labels.department","Отдел:");
            this.chkPBXLines.Text=Lang.Get(m_LangPref+"labels.usepbxlines","Использовать внешние линии, подключенные к офисной АТС");
        }

        public void ClearFields()
        {
            this.txtFast.Text="";
        }

        public void UpdateDepartments(lanvaria.Objects.GuidStringItemCollection departments)
        {
            // The flag is raised before Clear and the SelectedIndex change, so those steps do not
            // reach OnDepartmentChanged.
            this.m_SkipDepartmentChange=true;
            this.cbxDepFast.Properties.Items.Clear();

            // Index 0 always holds this no-department entry. The SelectedDepartment setter falls
            // back to it.
            this.cbxDepFast.Properties.Items.Add(new lanvaria.Objects.CGuidString(Guid.Empty,this.m_EmptyDepartmentText));
            this.cbxDepFast.SelectedIndex=0;
            // A null collection leaves only the no-department entry in the list, with the flag
            // cleared again before the early return.
            if(departments==null)
            {
                this.m_SkipDepartmentChange=false;
                return;
            }
            for(int i=0;i<departments.Count;i++)
            {
                lanvaria.Objects.CGuidString gs=departments[i];
                this.cbxDepFast.Properties.Items.Add(gs);
            }
            this.m_SkipDepartmentChange=false;
        }

        public void SelectDepartment(CGuidString newvalue)
        {
            // When called from inside an OnDepartmentChanged handler the flag is still set, so the
            // call does nothing.
            if(this.m_SkipDepartmentChange)return;
            this.m_SkipDepartmentChange=true;
            this.cbxDepFast.SelectedItem=newvalue;
            this.m_SkipDepartmentChange=false;
        }

        public string SelectedNumber
        {
            set
            {
                this.txtFast.Text=value;
            }
            get
            {
                return this.txtFast.Text;
            }
        }

        public int SelectedSpecialType
        {
            set
            {
                // Any positive value checks the box, while zero or a negative value clears it. The
                // getter returns only 1 or 0, so a value of 5 reads back as 1.
                this.chkPBXLines.Checked=(value>0);
            }
            get
            {
                return this.chkPBXLines.Checked ? 1 : 0;
            }
        }

		public lanvaria.Objects.CGuidString SelectedDepartment
		{
			set
			{
				// A value not found in the list gives -1 and selects the no-department entry. This
				// setter does not set m_SkipDepartmentChange, unlike SelectDepartment.
				int index=this.cbxDepFast.Properties.Items.IndexOf(value);
				if(index<0)index=0;
                this.cbxDepFast.SelectedIndex=index;
			}
            get
            {
                // Yields null when the selected item is not a CGuidString.
                return this.cbxDepFast.SelectedItem as lanvaria.Objects.CGuidString;
            }
		}

        public string SelectedDepartmentText
        {
            get
            {
                return this.cbxDepFast.Text;
            }
        }

        private void cbxDep_SelectedValueChanged(object sender, System.EventArgs e)
        {
            if(this.m_SkipDepartmentChange)return;
            this.m_SkipDepartmentChange=true;

            // The handler is wired only to cbxDepFast, so sender is that combo. The value passed
            // on may be null if the item is not a CGuidString.
            lanvaria.Objects.CGuidString newvalue=(sender as lanvariaComboBox2).SelectedItem as lanvaria.Objects.CGuidString;
            // Skipped when nobody has subscribed, since the delegate field is then null.
            if(this.callOnDepartmentChanged!=null)
            {
                this.callOnDepartmentChanged(newvalue);
            }


            this.m_SkipDepartmentChange=false;
        }
    }
}
