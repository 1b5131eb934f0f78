/*
 * A UserControl holding the common page of a client-form editor: a name box, a sorted list of
 * sheets with add, edit and delete buttons, and a button bar whose Next (F2) and Cancel (Esc)
 * buttons raise NextClick and CancelClick. The constructor recolors the designer-built controls
 * from one color group. The name and sheets are loaded from ClientForm only when the control
 * becomes visible and the refresh flag is set. Clear empties the fields and sets the flag again.
 * The host reads the results through FormName and FormLists.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using galriTra.Controls;
using lanvaria;
using lanvaria.Objects;



namespace galriTra.Admin.ClientForms
{
    public class ClientFormEditorCommon : System.Windows.Forms.UserControl, IClientKeyDown, IClientFormEditor
    {
        private galriTra.Controls.lanvariaLabel lanvariaLabel3;
        private galriTra.Controls.lanvariaLabel lanvariaLabel1;
        private galriTra.Controls.lanvariaTextEdit txtFormName;
        public DevExpress.XtraEditors.ListBoxControl lstFormLists;
        private galriTra.Controls.lanvariaLabel lanvariaLabel2;
        private galriTra.Controls.lanvariaButton btnAdd;
        private galriTra.Controls.lanvariaButton btnEdit;
        private galriTra.Controls.lanvariaButton btnDelete;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        /// <summary>
        /// Both events are raised with a null sender and null arguments. They can also be read or
        /// replaced through the IClientFormEditor properties below.
        /// </summary>
        public event System.EventHandler CancelClick = null;
        public event System.EventHandler NextClick = null;

        /// <summary>
        /// Cast to int, this indexes the ClientColors arrays, so each group value needs an entry in
        /// them.
        /// </summary>
        private EColorGroup m_eColorGroup;
        public string FormName { get { return this.txtFormName.Text; } }
        public DevExpress.XtraEditors.Controls.ListBoxItemCollection FormLists { get { return lstFormLists.Items; } }
        /// <summary>
        /// Необходимая переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public ClientFormEditorCommon() : this(EColorGroup.ecg4) { }
        public ClientFormEditorCommon(EColorGroup eColorGroup)
        {
            this.m_eColorGroup = eColorGroup;
            // Обязательный вызов для конструктора
            InitializeComponent();

            // These overwrite the fixed colors set in InitializeComponent, so the designer colors
            // only show if a color group lookup is skipped.
            this.txtFormName.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_eColorGroup];
            this.txtFormName.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)this.m_eColorGroup];
            this.lstFormLists.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_eColorGroup];
            this.btnAdd.ColorGroup = this.btnEdit.ColorGroup = this.btnDelete.ColorGroup = this.m_eColorGroup;
            this.btnAdd.UseColorGroup = this.btnEdit.UseColorGroup = this.btnDelete.UseColorGroup = true;

            // This replaces the bar's designer ecg3 with the chosen group before its buttons are
            // added.
            this.ButtonBar.ColorGroup = this.btnAdd.ColorGroup = this.btnEdit.ColorGroup = this.btnDelete.ColorGroup = this.m_eColorGroup;
            // The tag is the enum's int value, which ButtonBar_OnButtonPressed casts back to
            // choose the event.
            this.ButtonBar.RightButtons.Add(new ButtonProperty("Далее", "F2", Keys.F2, (int)EClientFormButtonBarButtons.Next));
            this.ButtonBar.RightButtons.Add(new ButtonProperty("Отмена", "Esc", Keys.Escape, (int)EClientFormButtonBarButtons.Cancel));
            this.ButtonBar.OnButtonPressed += new ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
        }

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.txtFormName = new galriTra.Controls.lanvariaTextEdit();
            this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.lstFormLists = new DevExpress.XtraEditors.ListBoxControl();
            this.btnAdd = new galriTra.Controls.lanvariaButton();
            this.btnEdit = new galriTra.Controls.lanvariaButton();
            this.btnDelete = new galriTra.Controls.lanvariaButton();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            ((System.ComponentModel.ISupportInitialize)(this.txtFormName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lstFormLists)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.ecg3;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 12;
            // 
            // txtFormName
            // 
            this.txtFormName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFormName.ColorGroup = galriTra.Controls.EColorGroup.ecg1;
            this.txtFormName.EditValue = "";
            this.txtFormName.Location = new System.Drawing.Point(136, 45);
            this.txtFormName.MainColor = System.Drawing.Color.Empty;
            this.txtFormName.Name = "txtFormName";
            this.txtFormName.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.txtFormName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
            this.txtFormName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txtFormName.Properties.Appearance.Options.UseBackColor = true;
            this.txtFormName.Properties.Appearance.Options.UseBorderColor = true;
            this.txtFormName.Properties.Appearance.Options.UseFont = true;
            this.txtFormName.Properties.AutoHeight = false;
            this.txtFormName.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.txtFormName.Size = new System.Drawing.Size(488, 20);
            this.txtFormName.TabIndex = 15;
            this.txtFormName.UseColorGroup = false;
            // 
            // lanvariaLabel3
            // 
            this.lanvariaLabel3.AutoSize = true;
            this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel3.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaLabel3.Location = new System.Drawing.Point(32, 48);
            this.lanvariaLabel3.Name = "lanvariaLabel3";
            this.lanvariaLabel3.Size = new System.Drawing.Size(59, 16);
            this.lanvariaLabel3.TabIndex = 14;
            this.lanvariaLabel3.Text = "Название:";
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel1.Location = new System.Drawing.Point(16, 16);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(129, 16);
            this.lanvariaLabel1.TabIndex = 13;
            this.lanvariaLabel1.Text = "Общие данные формы:";
            // 
            // lstFormLists
            // 
            this.lstFormLists.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstFormLists.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(0)));
            this.lstFormLists.Appearance.Options.UseBorderColor = true;
            this.lstFormLists.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.lstFormLists.ItemHeight = 18;
            this.lstFormLists.Location = new System.Drawing.Point(136, 88);
            this.lstFormLists.Name = "lstFormLists";
            this.lstFormLists.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstFormLists.Size = new System.Drawing.Size(368, 120);
            this.lstFormLists.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.lstFormLists.TabIndex = 16;
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
            this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
            this.btnAdd.BackColor3 = System.Drawing.Color.White;
            this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
            this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.ecg1;
            this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnAdd.Image = null;
            this.btnAdd.Location = new System.Drawing.Point(514, 88);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(110, 24);
            this.btnAdd.TabIndex = 17;
            this.btnAdd.Text = "Добавить";
            this.btnAdd.UseColorGroup = false;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
            this.btnEdit.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
            this.btnEdit.BackColor3 = System.Drawing.Color.White;
            this.btnEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
            this.btnEdit.ColorGroup = galriTra.Controls.EColorGroup.ecg1;
            this.btnEdit.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnEdit.Image = null;
            this.btnEdit.Location = new System.Drawing.Point(514, 122);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(110, 24);
            this.btnEdit.TabIndex = 17;
            this.btnEdit.Text = "Изменить";
            this.btnEdit.UseColorGroup = false;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(223)), ((System.Byte)(224)));
            this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(241)), ((System.Byte)(241)));
            this.btnDelete.BackColor3 = System.Drawing.Color.White;
            this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
            this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.ecg1;
            this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnDelete.Image = null;
            this.btnDelete.Location = new System.Drawing.Point(514, 156);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(110, 24);
            this.btnDelete.TabIndex = 17;
            this.btnDelete.Text = "Удалить";
            this.btnDelete.UseColorGroup = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.AutoSize = true;
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel2.ForeColor = System.Drawing.Color.DimGray;
            this.lanvariaLabel2.Location = new System.Drawing.Point(32, 88);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(82, 16);
            this.lanvariaLabel2.TabIndex = 14;
            this.lanvariaLabel2.Text = "Листы формы:";
            // 
            // ClientFormEditorCommon
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lstFormLists);
            this.Controls.Add(this.txtFormName);
            this.Controls.Add(this.lanvariaLabel3);
            this.Controls.Add(this.lanvariaLabel1);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.lanvariaLabel2);
            this.Name = "ClientFormEditorCommon";
            this.Size = new System.Drawing.Size(640, 480);
            this.VisibleChanged += new System.EventHandler(this.ClientFormEditorCommon_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.txtFormName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lstFormLists)).EndInit();
            this.ResumeLayout(false);

        }
        #region Заполнение данных
        /// <summary>
        /// This is true until the first load and is set back to true by Clear, so becoming visible
        /// again does not add the sheets a second time.
        /// </summary>
        private bool m_bNeedRefresh = true;
        private CClientForm m_ClientForm;
        /// <summary>
        /// Items are appended without emptying the list, so only the flag stops repeats. Without a
        /// ClientForm, the list starts with a single default sheet and the name box keeps its text.
        /// </summary>
        private void RefreshData()
        {
            #region Обновляем список объектов
            if (m_bNeedRefresh)
            {
                if (this.ClientForm != null)
                {
                    this.txtFormName.Text = this.ClientForm.Name;
                    foreach (CClientFormList ClientFormList in this.ClientForm.Lists)
                        lstFormLists.Items.Add(ClientFormList);
                }
                else lstFormLists.Items.Add(new CClientFormList("Основной"));

                m_bNeedRefresh = false;
            }
            #endregion
        }
        /// <summary>
        /// Loading waits until the control is shown, so ClientForm has to be assigned before
        /// Visible becomes true.
        /// </summary>
        private void ClientFormEditorCommon_VisibleChanged(object sender, System.EventArgs e)
        {
            if (this.Visible) RefreshData();
        }
        #endregion
        #region Обработка событий
        #region События кнопок
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // Tags other than Next and Cancel fall through and do nothing.
            switch ((EClientFormButtonBarButtons)(int)Tag)
            {
                case EClientFormButtonBarButtons.Next: if (NextClick != null) NextClick(null, null); break;
                case EClientFormButtonBarButtons.Cancel: if (CancelClick != null) CancelClick(null, null); break;
            }
        }
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            // The suggested name counts the current sheets. With 2 sheets, the dialog offers "Лист
            // 3".
            DialogResult Result = lanvariaMB.Show("Имя листа", StyleType.List, IconStyleType.Question, string.Format("Лист {0}", this.lstFormLists.ItemCount + 1));
            if (Result == DialogResult.OK)
            {
                string FormListName = lanvariaMB.TextValue;

                CClientFormList FormList = new CClientFormList(FormListName);

                // Names are compared with ==, which is exact and case-sensitive, so "лист 1" and
                // "Лист 1" can both exist.
                foreach (CClientFormList existsFormName in this.lstFormLists.Items) 
                {
                    if (existsFormName.Name == FormListName)
                    {
                        lanvariaMB.ShowError("Лист с таким именем уже существует.\nПожалуйста введите другое имя листа");
                        return;
                    }
                }


                this.lstFormLists.Items.Add(FormList);
            }
        }
        private void btnEdit_Click(object sender, System.EventArgs e)
        {
            // With nothing selected, no dialog opens.
            if (this.lstFormLists.SelectedItem == null) return;
            DialogResult Result = lanvariaMB.Show("Имя листа", StyleType.List, IconStyleType.Question, this.lstFormLists.SelectedItem.ToString());
             if (Result == DialogResult.OK)
            {
              string FormListName = lanvariaMB.TextValue;
                CClientFormList FormList = this.lstFormLists.SelectedItem as CClientFormList;

                // The selected sheet is also in this loop. Confirming its unchanged name therefore
                // shows the duplicate error, and the name is left as it was.
                foreach (CClientFormList existsFormName in this.lstFormLists.Items) 
                {
                    if (existsFormName.Name == FormListName)
                    {
                        lanvariaMB.ShowError("Лист с таким именем уже существует.\nПожалуйста введите другое имя листа");
                        return;
                    }
                }

                // The existing object is renamed in place, not removed and re-added to the list.
                FormList.Name = FormListName;
            }
        }
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            // Only SelectedItem is removed, so with several sheets selected under MultiExtended,
            // just one of them goes.
            CClientFormList FormList = this.lstFormLists.SelectedItem as CClientFormList;
            this.lstFormLists.Items.Remove(FormList);
        }
        #endregion
        #endregion
        #region IClientKeyDown  Members
        /// <summary>
        /// Forwarding keys from the main form lets F2 and Esc reach the bar even when focus is
        /// outside this control.
        /// </summary>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            this.ButtonBar.KeyDownFromMainForm(e);
        }
        #endregion
        #region IClientFormEditor Members

        /// <summary>
        /// Assigning through this property replaces all handlers instead of adding one.
        /// </summary>
        System.EventHandler IClientFormEditor.NextClick
        {
            get { return this.NextClick; }
            set { this.NextClick = value; }
        }

        System.EventHandler IClientFormEditor.CancelClick
        {
            get { return this.CancelClick; }
            set { this.CancelClick = value; }
        }

        /// <summary>
        /// These interface members are set-only and pass the value straight to the control.
        /// </summary>
        DockStyle IClientFormEditor.Dock
        {
            set { this.Dock = value; }
        }

        Control IClientFormEditor.Parent
        {
            set { this.Parent = value; }
        }

        bool IClientFormEditor.Visible { set { this.Visible = value; } }
        #endregion
        #region IClientFormEditor Members

        /// <summary>
        /// Setting this does not reload the controls. Call Clear first so that the next showing
        /// reads the new form.
        /// </summary>
        public CClientForm ClientForm
        {
            get { return this.m_ClientForm; }
            set { this.m_ClientForm = value; }
        }
        #endregion
        #region IClear Members
        /// <summary>
        /// After this, the next time the control becomes visible it reloads from ClientForm.
        /// </summary>
        public void Clear()
        {
            this.txtFormName.Text = string.Empty;
            this.lstFormLists.Items.Clear();
            this.m_bNeedRefresh = true;
        }
        #endregion
    }
}
