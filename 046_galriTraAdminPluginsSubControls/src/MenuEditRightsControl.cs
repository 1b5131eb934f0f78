/*
 * Edits who can see a menu item in the client window. A combo box picks between "visible to all
 * except checked" and "visible only to checked", and a checkbox list of all users holds the
 * checked set. The owner fills and reads the control through NegativeUsers and DefaultVisibleAll.
 * It learns the user's decision from SaveChanges or CancelChanges, which the Save (F2) and Cancel
 * (Esc) buttons raise. Resizing the control stretches the combo box up to a fixed cap.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Plugins.SubControls
{
    /// <summary>
    /// Содержит компоненты интерфейса, позволяющие задавать права доступа к пункту меню окна клиента.
    /// </summary>
    public class MenuEditRightsControl : System.Windows.Forms.UserControl
    {
        #region Events
        
        /// <summary>
        /// Raised by the Save button (tag 1). The control stores nothing itself, so the handler
        /// must read NegativeUsers and DefaultVisibleAll.
        /// </summary>
        public event System.Windows.Forms.MethodInvoker SaveChanges;
        public event System.Windows.Forms.MethodInvoker CancelChanges;
        
        #endregion


        private galriTra.Controls.lanvariaLabel lblInfo;
        private galriTra.Controls.lanvariaLabel lblHeader;
        private galriTra.Controls.lanvariaLabel lblExcept;
        private galriTra.Controls.lanvariaLabel lblExceptDescr;
        private galriTra.Controls.lanvariaCheckBoxList lstUsers;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaComboBox2 cbSharedMode;
		/// <summary> Required designer variable. </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Applied to the button bar, list and combo box in the constructor, replacing the White
		/// group set in InitializeComponent.
		/// </summary>
		private galriTra.Controls.EColorGroup m_ColorGroup = EColorGroup.Green;
        /// <summary>
        /// Prefix for every localization key used here, e.g.
        /// "cli.modules.admin.plugins.labels.mrights".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.plugins.";

        public MenuEditRightsControl()
        {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Must follow InitializeComponent, because it writes into the labels and combo box
            // created there. It also fills the combo box items, whose order DefaultVisibleAll
            // depends on.
            SetLanguage();

            // Кнопки
            string strTemp = "";
            strTemp = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
            // The last argument is the tag passed back to ButtonBar_OnButtonPressed: 1 means save
            // and 2 means cancel.
            this.ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(strTemp, "F2",
                Keys.F2, 1));
            strTemp = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
            this.ButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(strTemp, "Esc",
                Keys.Escape, 2));

            this.ButtonBar.ColorGroup = m_ColorGroup;
            // UseColorGroup must be on for the list and combo box to take the group assigned next.
            this.lstUsers.UseColorGroup = true;
            this.lstUsers.ColorGroup = m_ColorGroup;
            this.cbSharedMode.UseColorGroup = true;
            this.cbSharedMode.ColorGroup = m_ColorGroup;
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.lblInfo = new galriTra.Controls.lanvariaLabel();
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.lstUsers = new galriTra.Controls.lanvariaCheckBoxList();
            this.lblExcept = new galriTra.Controls.lanvariaLabel();
            this.lblExceptDescr = new galriTra.Controls.lanvariaLabel();
            this.cbSharedMode = new galriTra.Controls.lanvariaComboBox2();
            ((System.ComponentModel.ISupportInitialize)(this.cbSharedMode.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.White;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 349);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(608, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblInfo.Location = new System.Drawing.Point(16, 16);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(167, 16);
            this.lblInfo.TabIndex = 2;
            this.lblInfo.Text = "#Разграничение прав доступа:";
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.ForeColor = System.Drawing.Color.Gray;
            this.lblHeader.Location = new System.Drawing.Point(24, 43);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(185, 16);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "#Открытый доступ по умолчанию:";
            // 
            // lstUsers
            // 
            this.lstUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstUsers.BlockCheckBoxes = false;
            this.lstUsers.BorderColor = System.Drawing.Color.FromArgb(((byte)(120)), ((byte)(133)), ((byte)(144)));
            this.lstUsers.ColorGroup = galriTra.Controls.EColorGroup.White;
            this.lstUsers.ColorScrollArrow = System.Drawing.Color.FromArgb(((byte)(220)), ((byte)(235)), ((byte)(240)));
            this.lstUsers.ColorScrollBar = System.Drawing.Color.FromArgb(((byte)(195)), ((byte)(202)), ((byte)(208)));
            this.lstUsers.ColorScrollEmpty = System.Drawing.Color.FromArgb(((byte)(220)), ((byte)(235)), ((byte)(240)));
            this.lstUsers.DisabledBackColor = System.Drawing.Color.White;
            this.lstUsers.DisabledColor = System.Drawing.Color.FromArgb(((byte)(248)), ((byte)(249)), ((byte)(250)));
            this.lstUsers.FirstVisible = 0;
            this.lstUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lstUsers.GrayColor = System.Drawing.Color.FromArgb(((byte)(234)), ((byte)(238)), ((byte)(242)));
            this.lstUsers.Location = new System.Drawing.Point(216, 80);
            this.lstUsers.MarkColor = System.Drawing.Color.FromArgb(((byte)(120)), ((byte)(133)), ((byte)(144)));
            this.lstUsers.Name = "lstUsers";
            this.lstUsers.RectColor = System.Drawing.Color.FromArgb(((byte)(120)), ((byte)(133)), ((byte)(144)));
            this.lstUsers.SelColor = System.Drawing.Color.FromArgb(((byte)(185)), ((byte)(197)), ((byte)(207)));
            this.lstUsers.ShowUpDown = false;
            this.lstUsers.Size = new System.Drawing.Size(376, 256);
            this.lstUsers.TabIndex = 4;
            this.lstUsers.UseColorGroup = false;
            // 
            // lblExcept
            // 
            this.lblExcept.AutoSize = true;
            this.lblExcept.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblExcept.ForeColor = System.Drawing.Color.Gray;
            this.lblExcept.Location = new System.Drawing.Point(24, 83);
            this.lblExcept.Name = "lblExcept";
            this.lblExcept.Size = new System.Drawing.Size(169, 16);
            this.lblExcept.TabIndex = 3;
            this.lblExcept.Text = "#Исключения для отмеченных:";
            // 
            // lblExceptDescr
            // 
            this.lblExceptDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblExceptDescr.ForeColor = System.Drawing.Color.Gray;
            this.lblExceptDescr.Location = new System.Drawing.Point(24, 99);
            this.lblExceptDescr.Name = "lblExceptDescr";
            this.lblExceptDescr.Size = new System.Drawing.Size(176, 72);
            this.lblExceptDescr.TabIndex = 3;
            this.lblExceptDescr.Text = "#(доступ закрыт)";
            // 
            // cbSharedMode
            // 
            this.cbSharedMode.EditValue = "";
            this.cbSharedMode.HighLightColor = System.Drawing.Color.FromArgb(((byte)(204)), ((byte)(223)), ((byte)(183)));
            this.cbSharedMode.Location = new System.Drawing.Point(216, 40);
            this.cbSharedMode.MainColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.cbSharedMode.Name = "cbSharedMode";
            this.cbSharedMode.Properties.AllowFocused = false;
            this.cbSharedMode.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.cbSharedMode.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbSharedMode.Properties.Appearance.Options.UseBorderColor = true;
            this.cbSharedMode.Properties.Appearance.Options.UseFont = true;
            this.cbSharedMode.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((byte)(235)), ((byte)(240)), ((byte)(220)));
            this.cbSharedMode.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.cbSharedMode.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbSharedMode.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbSharedMode.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.cbSharedMode.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbSharedMode.Properties.AutoHeight = false;
            this.cbSharedMode.Properties.DropDownRows = 20;
            this.cbSharedMode.Properties.ShowPopupShadow = false;
            this.cbSharedMode.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
            this.cbSharedMode.Size = new System.Drawing.Size(272, 19);
            this.cbSharedMode.TabIndex = 5;
            this.cbSharedMode.UseLeftDots = false;
            this.cbSharedMode.SelectedIndexChanged += new System.EventHandler(this.cbSharedMode_SelectedIndexChanged);
            // 
            // MenuEditRightsControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbSharedMode);
            this.Controls.Add(this.lstUsers);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.lblExcept);
            this.Controls.Add(this.lblExceptDescr);
            this.Name = "MenuEditRightsControl";
            this.Size = new System.Drawing.Size(608, 408);
            this.SizeChanged += new System.EventHandler(this.MenuEditRightsControl_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.cbSharedMode.Properties)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        #region private void SetLanguage()
        /// <summary>
        /// Устанавливает язык для компонентов интерфейса.
        /// </summary>
        private void SetLanguage()
        {
            this.lblInfo.Text = Lang.Get(m_LangPref + "labels.mrights", "Разграничение прав доступа:");
            this.lblHeader.Text = Lang.Get(m_LangPref + "labels.mfreeaccess", "Открытый доступ по умолчанию:");
            this.lblExcept.Text = Lang.Get(m_LangPref + "labels.melimination", "Исключения для отмеченных:");
            this.lblExceptDescr.Text = Lang.Get(m_LangPref + "labels.maccessdenied", "(доступ закрыт)");
            
            // Cleared first so a repeated call adds no duplicates. Item order sets the meaning:
            // index 0 means visible to all except checked users, index 1 means visible only to
            // checked users.
            this.cbSharedMode.Properties.Items.Clear();            
            this.cbSharedMode.Properties.Items.Add(Lang.Get(m_LangPref + "labels.mitmallexcept", "Виден всем пользователям, кроме отмеченных"));
            this.cbSharedMode.Properties.Items.Add(Lang.Get(m_LangPref + "labels.mitmset", "Виден только отмеченным пользователям"));
            this.cbSharedMode.SelectedIndex = 0;
        }
        #endregion SetLanguage

        /// <summary>
        /// Позволяет задавать список пользователей, получающих негативные права доступа.
        /// </summary>
        public ArrayList NegativeUsers
        {
            get
            {                
                // Builds a new list on each read, holding the ID of every checked item in list
                // order. With no items, or none checked, it returns an empty list.
                ArrayList NegativeUserList = new ArrayList();

                for (int i = 0; i < this.lstUsers.Items.Count; i++)
                {
                    ItemInfo tp = this.lstUsers.Items[i];
                    if (tp.Checked == true)
                        NegativeUserList.Add(tp.ID);

                }

                return NegativeUserList;
            }
            set
            {                                
                // The given IDs go into a hashtable used as a set, so duplicates collapse. The
                // value must not be null, and every element must be a Guid or the cast throws.
                Hashtable ht = new Hashtable();
                for (int i = 0; i < value.Count; i++)
                {
                    Guid gs = (Guid)value[i];
                    ht[gs] = true;
                }
                
                // The list is rebuilt from all users that ClientStatic.CP reports, not from the
                // given IDs. Unknown IDs are dropped and unlisted users appear unchecked.
                GuidStringItemCollection users = ClientStatic.CP.Info_GetAllUsersGS();
                ArrayList UserList = new ArrayList(users);

                // Sorted by the elements' own comparison, since no comparer is passed.
                UserList.Sort();

                // Cleared so that checks from an earlier assignment do not survive.
                this.lstUsers.Items.Clear();

                for (int i = 0; i < UserList.Count; i++)
                {
                    CGuidString gs = UserList[i] as CGuidString;
                    ItemInfo info = new ItemInfo();
                    info.ID = gs.Id;
                    info.Text = gs.Name;
                    info.Object = gs;
                    info.Checked = ht.Contains(gs.Id);

                    this.lstUsers.Items.Add(info);
                }

                this.lstUsers.Redraw();
            }
        }

        /// <summary>
        /// Позволяет задавать режим доступа в целом (открытый доступ или нет).
        /// </summary>
        public bool DefaultVisibleAll
        {
            get
            {
                // True only at index 0; index 1 or no selection gives false.
                return (this.cbSharedMode.SelectedIndex == 0);
            }
            set
            {
                // False maps to index 1, "visible only to checked users".
                if (value == true)
                    this.cbSharedMode.SelectedIndex = 0;
                else
                    this.cbSharedMode.SelectedIndex = 1;
            }
        }
        
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // The tag is the integer given in the constructor; any other value does nothing. Each
            // event is raised only if it has a subscriber.
            switch ((int)Tag)
            {
                case 1:
                    if (this.SaveChanges != null)
                        SaveChanges();
                    break;
                case 2:
                    if (this.CancelChanges != null)
                        CancelChanges();
                    break;
            }
        }

        private void cbSharedMode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Relabels the checked users as denied in mode 0 and allowed in mode 1. Any other
            // index leaves the caption unchanged.
            string strDenyAccess = Lang.Get(m_LangPref + "labels.maccessdenied", "(доступ закрыт)");
            string strFreeAccess = Lang.Get(m_LangPref + "labels.maccessfree", "(доступ открыт)");
            if (this.cbSharedMode.SelectedIndex == 0)
                this.lblExceptDescr.Text = strDenyAccess;
            else if (this.cbSharedMode.SelectedIndex == 1)
                this.lblExceptDescr.Text = strFreeAccess;
        }

        // изменение ширины комбобокса в зависимости от ширины юзерконтрола. Не позволяем комбобоксу стать шире, чем 304.
        private void MenuEditRightsControl_SizeChanged(object sender, System.EventArgs e)
        {
            // Space to the right of the combo box. With Width 608 and Left 216 this is 392;
            // 392-16=376 exceeds 304, so the width becomes 304. With Width 450 it is 234-16=218.
            // With Width 250 it is 34-16=18, which is not over 30, so the width stays as it is.
            int maxWidth = this.Width - this.cbSharedMode.Left;
            if (maxWidth - 16 > 30) //16 - padding после конца комбобокса
            {
                if (maxWidth - 16 < 304)
                    this.cbSharedMode.Width = this.Width - this.cbSharedMode.Left - 16;
                else
                    this.cbSharedMode.Width = 304;
            }
        }
    }
}
