/*
 * A WinForms control that walks the user from a client form to one of its sheets and then to an
 * editable view of that sheet's fields. RefreshData runs when the control becomes visible while
 * the dirty flag is set. It loads every form into cbxForms and builds a link list of used and
 * granted forms. Choosing a form, from the combo or a link, runs CreateListStep2, which fills the
 * sheet combo and sheet links; choosing a sheet runs CreateListStep3, which swaps the list for
 * FormCtrl and runs the form there. SaveData reads the runner's values back and sends them for the
 * shown form and sheet, while the host reacts through the SaveClick and CancelClick delegates.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using lanvaria.Engine;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

using galriTra.Admin.ClientForms;
using galriTra.ClientKernel;
using galriTra.Controls;
using galriTra.FormDesigner;
using galriTra.FormDesigner.Common;
using galriTra.Office;

namespace galriTra.Office.Contragents
{
	/// <summary>
	/// Summary description for ClientEditorData.
	/// </summary>
	public class ClientEditorData : UserControl, IContragentEditor, IContragentPage
	{
        #region Data

		#region Constructor
		////////////////////

        private SettingsList         List;
        private lanvariaButtonBar     ButtonBar;
        private FormDesigner.FormCtrl     FormCtrl;
        private System.Windows.Forms.Panel panelMain;

        /// <summary>
        /// When null, a form switch with unsaved changes is saved through the host's SaveClick
        /// delegate instead of SaveData.
        /// </summary>
        private CContragent         m_Contragent            = null;
        private EColorGroup         m_eColorGroup;
        /// <summary>
        /// CClientFormItem wrappers for every form returned by the server; the same objects are the
        /// items of cbxForms, so a link's form can be mapped back to a combo index.
        /// </summary>
        private ArrayList           m_alClientForms;
        /// <summary>
        /// Dirty flag: set by the constructor and Clear, consumed by RefreshData so the forms are
        /// reloaded once per Clear.
        /// </summary>
        private bool                m_bNeedRefresh;
        /// <summary>
        /// The form and sheet last opened by CreateListStep3; SaveData prefers these over the combo
        /// selections.
        /// </summary>
        private CClientFormItem     m_ShownFormItem         = null;
        private CClientFormList     m_ShownFormList         = null;

        private lanvariaLabel lanvariaLabel1;
        private System.Windows.Forms.Panel pnlLists;
        private lanvariaLabel lanvariaLabel2;
        private System.Windows.Forms.Panel pnlForms;
        private lanvariaComboBox cbxForms;
        private lanvariaComboBox cbxLists;
        private System.Windows.Forms.Panel pnlDelimeter;

		/// <summary>
		/// Uses the MainBlue color group when none is given.
		/// </summary>
		public ClientEditorData()
            : this(EColorGroup.MainBlue)
		{
		}
        /// <summary>
        /// Конструктор
        /// </summary>
		public ClientEditorData(EColorGroup eColorGroup)
		{
            // Must run first, because the lines below set properties on List and ButtonBar, which
            // it creates.
            InitializeComponent();

            m_eColorGroup = eColorGroup;
            // Overrides the designer's color groups (MainBlue for List, OletGreen for ButtonBar)
            // with the one passed in.
            ButtonBar.ColorGroup = List.ColorGroup = m_eColorGroup;
            List.UseColorGroup = true;

            // Each button's tag is an eButtonType value cast to int; ButtonBar_OnButtonPressed
            // casts the tag back to int to dispatch.
            this.ButtonBar.RightButtons.Add(new ButtonProperty("Далее", "F2", Keys.F2, (int)eButtonType.bNext));
            this.ButtonBar.RightButtons.Add(new ButtonProperty("Отмена", "Esc", Keys.Escape, (int)eButtonType.bCancel));
            this.ButtonBar.OnButtonPressed += new ButtonPressed_handler(this.ButtonBar_OnButtonPressed);

            m_bNeedRefresh = true;
            // These override the designer values of 0 and false, leaving a 16-pixel top gap and
            // keeping folders open.
            List.StartOffsetX = 0;
            List.StartOffsetY = 16;
            List.AlwaysOpened = true;

            this.List.BackColor = System.Drawing.Color.White;

            // form
            Runner runner = new Runner((FormPreview)null);

            // FormCtrl is built in code rather than in InitializeComponent, around a Runner that
            // has no preview form.
            FormCtrl = new FormCtrl(runner);
            this.SuspendLayout();
            FormCtrl.SuspendLayout();
            // Kept hidden until a sheet is opened in CreateListStep3.
            FormCtrl.Hide();

            // Binds the runner to the control that will display the executed form.
            FormCtrl.Runner.Init(FormCtrl);
            // Fixed RGB colors for the form renderer's background, groups, cells, elements and
            // text.
            FormCtrl.ColorBack = Color.FromArgb(
                    ((Int32)(((Byte)(255)))), ((Int32)(((Byte)(255)))), ((Int32)(((Byte)(255)))));
            FormCtrl.ColorGroupOpenBack = Color.FromArgb(
                    ((Int32)(((Byte)(243)))), ((Int32)(((Byte)(247)))), ((Int32)(((Byte)(249)))));
            FormCtrl.ColorGroupTriangle = Color.FromArgb(
                    ((Int32)(((Byte)(66)))), ((Int32)(((Byte)(92)))), ((Int32)(((Byte)(114)))));
            FormCtrl.ColorCellSelectedBack = Color.FromArgb(
                    ((Int32)(((Byte)(205)))), ((Int32)(((Byte)(219)))), ((Int32)(((Byte)(231)))));
            FormCtrl.ColorCellAddBack = Color.FromArgb(
                    ((Int32)(((Byte)(226)))), ((Int32)(((Byte)(233)))), ((Int32)(((Byte)(240)))));
            FormCtrl.ColorCellAddSelectedBack = Color.FromArgb(
                    ((Int32)(((Byte)(205)))), ((Int32)(((Byte)(219)))), ((Int32)(((Byte)(231)))));
            FormCtrl.ColorElementDisabledBack = Color.FromArgb(
                    ((Int32)(((Byte)(236)))), ((Int32)(((Byte)(238)))), ((Int32)(((Byte)(243)))));
            FormCtrl.ColorCellBorder = Color.FromArgb(
                    ((Int32)(((Byte)(175)))), ((Int32)(((Byte)(192)))), ((Int32)(((Byte)(205)))));
            FormCtrl.ColorCellSelectedBorder = Color.FromArgb(
                    ((Int32)(((Byte)(120)))), ((Int32)(((Byte)(133)))), ((Int32)(((Byte)(144)))));
            FormCtrl.ColorElementBorder = Color.FromArgb(
                    ((Int32)(((Byte)(23)))), ((Int32)(((Byte)(108)))), ((Int32)(((Byte)(167)))));
            FormCtrl.ColorText = Color.FromArgb(
                    ((int)(((Byte)(77)))), ((int)(((Byte)(73)))), ((int)(((Byte)(72)))));
            FormCtrl.ColorGroupText = Color.FromArgb(
                    ((int)(((Byte)(20)))), ((int)(((Byte)(21)))), ((int)(((Byte)(22)))));
            FormCtrl.ColorElementText = Color.FromArgb(
                    ((int)(((Byte)(20)))), ((int)(((Byte)(21)))), ((int)(((Byte)(22)))));
            FormCtrl.ColorElementDisabledText = Color.FromArgb(
                    ((int)(((Byte)(170)))), ((int)(((Byte)(170)))), ((int)(((Byte)(170)))));
            FormCtrl.ColorElementSubscriptionText = Color.FromArgb(
                    ((int)(((Byte)(77)))), ((int)(((Byte)(73)))), ((int)(((Byte)(72)))));
            this.FormCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            // FormCtrl fills panelMain, the same area List occupies; the CreateListStep methods
            // show one and hide the other.
            this.FormCtrl.Parent = this.panelMain;
            this.FormCtrl.Script = null;
            this.FormCtrl.ScrollPos = 0;
            this.FormCtrl.TabIndex = 0;

            FormCtrl.ResumeLayout();

            panelMain.Controls.Add (FormCtrl);

            this.ResumeLayout();

            m_alClientForms = new ArrayList();
		}
		/// <summary>
		/// Releases the designer components and FormCtrl, which was created outside
		/// InitializeComponent and so is disposed here explicitly.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

                if (FormCtrl != null)
                {
                    FormCtrl.Dispose();
                }
			}
			base.Dispose(disposing);
		}
		////////////////////
		#endregion

		#region InitializeComponent
		////////////////////
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The Location values place pnlForms at the top of panelMain, the 10-pixel pnlDelimeter
		/// under it and pnlLists under that, with List docked to fill the remaining space.
		/// </summary>
		private void InitializeComponent() 
		{
            this.List = new galriTra.Controls.SettingsList();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.panelMain = new System.Windows.Forms.Panel();
            this.pnlLists = new System.Windows.Forms.Panel();
            this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
            this.cbxLists = new galriTra.Controls.lanvariaComboBox();
            this.pnlDelimeter = new System.Windows.Forms.Panel();
            this.pnlForms = new System.Windows.Forms.Panel();
            this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
            this.cbxForms = new galriTra.Controls.lanvariaComboBox();
            this.panelMain.SuspendLayout();
            this.pnlLists.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxLists.Properties)).BeginInit();
            this.pnlForms.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxForms.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // List
            // 
            this.List.AlwaysOpened = false;
            this.List.AutoScroll = true;
            this.List.BackColor = System.Drawing.Color.White;
            this.List.ColorBack = System.Drawing.Color.Empty;
            this.List.ColorElementBorder = System.Drawing.Color.FromArgb(120, 133, 144);
            this.List.ColorElementDisabledBack = System.Drawing.Color.Gainsboro;
            this.List.ColorElementText = System.Drawing.Color.Gray;
            this.List.ColorGroup = galriTra.Controls.EColorGroup.MainBlue;
            this.List.ColorScrollArrow = System.Drawing.Color.FromArgb(220, 235, 240);
            this.List.ColorScrollBar = System.Drawing.Color.FromArgb(195, 202, 208);
            this.List.ColorScrollEmpty = System.Drawing.Color.FromArgb(220, 235, 240);
            this.List.ColorTextFolder = System.Drawing.Color.Empty;
            this.List.ColorTextItem = System.Drawing.Color.Empty;
            this.List.ColorTriangle = System.Drawing.Color.Empty;
            this.List.Dock = System.Windows.Forms.DockStyle.Fill;
            this.List.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.List.Location = new System.Drawing.Point(0, 0);
            this.List.Name = "List";
            this.List.Size = new System.Drawing.Size(606, 392);
            this.List.StartOffsetX = 0;
            this.List.StartOffsetY = 0;
            this.List.TabIndex = 1;
            this.List.UseColorGroup = true;
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.OletGreen;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 17;
            // 
            // panelMain
            // 
            this.panelMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMain.Controls.Add(this.pnlLists);
            this.panelMain.Controls.Add(this.pnlDelimeter);
            this.panelMain.Controls.Add(this.pnlForms);
            this.panelMain.Controls.Add(this.List);
            this.panelMain.Location = new System.Drawing.Point(16, 16);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(606, 392);
            this.panelMain.TabIndex = 18;
            // 
            // pnlLists
            // 
            this.pnlLists.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.pnlLists.Controls.Add(this.lanvariaLabel2);
            this.pnlLists.Controls.Add(this.cbxLists);
            this.pnlLists.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLists.Location = new System.Drawing.Point(0, 50);
            this.pnlLists.Name = "pnlLists";
            this.pnlLists.Size = new System.Drawing.Size(606, 40);
            this.pnlLists.TabIndex = 13;
            // 
            // lanvariaLabel2
            // 
            this.lanvariaLabel2.AutoSize = true;
            this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lanvariaLabel2.Location = new System.Drawing.Point(8, 11);
            this.lanvariaLabel2.Name = "lanvariaLabel2";
            this.lanvariaLabel2.Size = new System.Drawing.Size(80, 16);
            this.lanvariaLabel2.TabIndex = 10;
            this.lanvariaLabel2.Text = "Текущий лист:";
            // 
            // cbxLists
            // 
            this.cbxLists.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxLists.EditValue = "";
            this.cbxLists.HighLightColor = System.Drawing.Color.FromArgb(204, 223, 183);
            this.cbxLists.Location = new System.Drawing.Point(128, 10);
            this.cbxLists.MainColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxLists.Name = "cbxLists";
            this.cbxLists.Properties.AllowFocused = false;
            this.cbxLists.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxLists.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxLists.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxLists.Properties.Appearance.Options.UseFont = true;
            this.cbxLists.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.cbxLists.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxLists.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxLists.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxLists.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxLists.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxLists.Properties.AutoHeight = false;
            this.cbxLists.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.cbxLists.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
												  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbxLists.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.cbxLists.Properties.DropDownRows = 20;
            this.cbxLists.Properties.ShowPopupShadow = false;
            this.cbxLists.Size = new System.Drawing.Size(464, 19);
            this.cbxLists.TabIndex = 9;
            this.cbxLists.UseLeftDots = false;
            this.cbxLists.SelectedIndexChanged += new System.EventHandler(this.cbxLists_SelectedIndexChanged);
            // 
            // pnlDelimeter
            // 
            this.pnlDelimeter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDelimeter.Location = new System.Drawing.Point(0, 40);
            this.pnlDelimeter.Name = "pnlDelimeter";
            this.pnlDelimeter.Size = new System.Drawing.Size(606, 10);
            this.pnlDelimeter.TabIndex = 12;
            // 
            // pnlForms
            // 
            this.pnlForms.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.pnlForms.Controls.Add(this.lanvariaLabel1);
            this.pnlForms.Controls.Add(this.cbxForms);
            this.pnlForms.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlForms.Location = new System.Drawing.Point(0, 0);
            this.pnlForms.Name = "pnlForms";
            this.pnlForms.Size = new System.Drawing.Size(606, 40);
            this.pnlForms.TabIndex = 11;
            // 
            // lanvariaLabel1
            // 
            this.lanvariaLabel1.AutoSize = true;
            this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaLabel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lanvariaLabel1.Location = new System.Drawing.Point(8, 11);
            this.lanvariaLabel1.Name = "lanvariaLabel1";
            this.lanvariaLabel1.Size = new System.Drawing.Size(89, 16);
            this.lanvariaLabel1.TabIndex = 10;
            this.lanvariaLabel1.Text = "Форма клиента:";
            // 
            // cbxForms
            // 
            this.cbxForms.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxForms.EditValue = "";
            this.cbxForms.HighLightColor = System.Drawing.Color.FromArgb(204, 223, 183);
            this.cbxForms.Location = new System.Drawing.Point(128, 10);
            this.cbxForms.MainColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxForms.Name = "cbxForms";
            this.cbxForms.Properties.AllowFocused = false;
            this.cbxForms.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxForms.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxForms.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxForms.Properties.Appearance.Options.UseFont = true;
            this.cbxForms.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(235, 240, 220);
            this.cbxForms.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxForms.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxForms.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxForms.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.cbxForms.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxForms.Properties.AutoHeight = false;
            this.cbxForms.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.cbxForms.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
												  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbxForms.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.cbxForms.Properties.DropDownRows = 20;
            this.cbxForms.Properties.ShowPopupShadow = false;
            this.cbxForms.Size = new System.Drawing.Size(464, 19);
            this.cbxForms.TabIndex = 9;
            this.cbxForms.UseLeftDots = false;
            this.cbxForms.SelectedIndexChanged += new System.EventHandler(this.cbxForms_SelectedIndexChanged);
            // 
            // ClientEditorData
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.ButtonBar);
            this.Name = "ClientEditorData";
            this.Size = new System.Drawing.Size(640, 480);
            this.VisibleChanged += new System.EventHandler(this.ClientEditorData_VisibleChanged);
            this.panelMain.ResumeLayout(false);
            this.pnlLists.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxLists.Properties)).EndInit();
            this.pnlForms.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxForms.Properties)).EndInit();
            this.ResumeLayout(false);

        }
		////////////////////
		#endregion

		#region RefreshData
        ////////////////////
        private void RefreshData()
        {
            // Nothing is loaded without a connection object or while the control is hosted in the
            // designer.
            if (ClientStatic.CP == null || base.DesignMode )
            {
                return;
            }
            if (m_bNeedRefresh == false)
            {
                return;
            }
            // Cleared before the reload, so a load that fails is not retried on the next show
            // until Clear sets the flag again.
            m_bNeedRefresh = false;

            // The sheet picker stays hidden until a form is chosen; CreateListStep2 shows it.
            pnlLists.Hide();
            RefreshTopClientFormsComboBox();
            CreateList();
        }
        /// <summary>
        /// Fetches all forms, wraps each one in a CClientFormItem and loads the wrappers into
        /// cbxForms. If the server returns null, the error is logged and cbxForms keeps its
        /// previous items while m_alClientForms stays empty.
        /// </summary>
        private void RefreshTopClientFormsComboBox()
        {
            #region вынимаем формы клиента
            
            m_alClientForms.Clear();

            ArrayList alforms = null;

            ClientStatic.CP.Admin_ClientForms_GetAll(ref alforms);
            if ( alforms == null)
            {
                ClientStatic.Log("ClientForms: Ошибка при получении данных из БД");
                return;
            }

            CClientFormItem newitem;

            foreach (CClientForm form in alforms)
            {
                newitem = new CClientFormItem(form);
                m_alClientForms.Add(newitem);
            }
            alforms.Clear();
            alforms = null;

            #endregion
            #region заполняем список доступных форм в главном combobox

            cbxForms.Properties.Items.Clear();
            // The combo holds the same wrapper objects as m_alClientForms, which is what lets
            // LinkLabelForm_LinkClicked find a form with IndexOf.
            cbxForms.Properties.Items.AddRange(this.m_alClientForms.ToArray());

            #endregion
        }
        /// <summary>
        /// Rebuilds List as two folders, forms already filled for the client and forms the user may
        /// fill, each entry a hyperlink that leads to LinkLabelForm_LinkClicked.
        /// </summary>
        private void CreateList()
        {
            SettingsFolder sf = null;
            SettingsItem si = null;

            // list
            List.Folders.Clear();

            #region списки
            ArrayList alusedforms = null;
            ArrayList allowedforms = null;

            // The server fills both lists, and both are enumerated below as CClientFormItem
            // elements.
            ClientStatic.CP.OfficeContragents_GetClientFormsUsedAndGranted( ref alusedforms, ref allowedforms);

            sf = new SettingsFolder("Заполненные формы клиента", false, 25 );
            sf.ParentControl = List;
            List.Folders.Add(sf);

            foreach (CClientFormItem item in alusedforms )
            {
                si = new SettingsItem();
                // The CClientForm passed last is the object LinkLabelForm_LinkClicked expects to
                // read from the link data.
                si.InitHyperLink(List, item.ClientForm.Name, 0, 250, (object)item.ClientForm);

                ((lanvariaLinkLabel)si.Ctrl.MainControl).LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabelForm_LinkClicked);

                sf.Items.Add(si);
            }

            // group default forms
            sf = new SettingsFolder("Доступные формы", false, 25 );
            sf.ParentControl = List;
            List.Folders.Add(sf);

            foreach (CClientFormItem item in allowedforms )
            {
                si = new SettingsItem();
                si.InitHyperLink(List, item.ClientForm.Name, 0, 250, (object)item.ClientForm);

                ((lanvariaLinkLabel)si.Ctrl.MainControl).LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabelForm_LinkClicked);

                sf.Items.Add(si);
            }
            #endregion


            // Recomputes item positions once both folders are populated.
            List.UpdatePositions();
        }
        /// <summary>
        /// Returns from the form view to the list view, fills cbxLists with the chosen form's
        /// sheets and lists the same sheets as links handled by LinkLabelList_LinkClicked.
        /// </summary>
        private void CreateListStep2(CClientFormItem SelectedFormItem)
        {
            FormCtrl.Hide();
            List.Show();

            List.Folders.Clear();

            #region заполняем список доступных листов в главном combobox

            this.pnlLists.Show();

            cbxLists.Properties.Items.Clear();
            // The combo and the links share the same CClientFormList objects, so IndexOf in
            // LinkLabelList_LinkClicked finds the clicked sheet.
            cbxLists.Properties.Items.AddRange(SelectedFormItem.ClientForm.Lists.ToArray());

            #endregion

            // list
            SettingsFolder sf = null;
            SettingsItem si = null;

            sf = new SettingsFolder("Существующие листы выбранной формы", false, 25 );
            sf.ParentControl = List;
            List.Folders.Add(sf);

            foreach (CClientFormList item in SelectedFormItem.ClientForm.Lists )
            {
                si = new SettingsItem();
                si.InitHyperLink(List, item.Name, 0, 250, (object)item);

                ((lanvariaLinkLabel)si.Ctrl.MainControl).LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabelList_LinkClicked);

                sf.Items.Add(si);
            }

            List.UpdatePositions();

        }        
        /// <summary>
        /// Records the form and sheet for SaveData, swaps the list for FormCtrl, then loads the
        /// form body and the sheet's prepared values into the runner and executes it.
        /// </summary>
        private void CreateListStep3( CClientFormItem Form, CClientFormList FormList)
        {
            // Set before the try block, so even when loading fails SaveData still targets this
            // form and sheet.
            m_ShownFormItem = Form;
            m_ShownFormList = FormList;
            List.Folders.Clear();

            List.Hide();
            FormCtrl.Show();

            try
            {
                // Called before FormBody is read on the next line.
                ClientFormUtils.GetFormBody(Form.ClientForm);
                FormCtrl.Data = Form.ClientForm.FormBody;
                FormCtrl.Runner.Values = ClientStatic.CP.OfficeContragents_PrepareFormValues(Form.ClientForm.Id, Form.ClientForm.Name, FormList.Id);
                FormCtrl.Runner.Execute();
            }
            catch (Exception ex) 
            {
                // Load errors are only logged; FormCtrl stays visible with whatever it held
                // before.
                ClientStatic.Log("ClientForms", ex);
            }

            List.UpdatePositions();
        }
        public void SaveData()
        {
            try
            {
                // получаем список элементов
                FormCtrl.Runner.GetUserValues();

                // Read after GetUserValues, so the list holds what the user entered in FormCtrl.
                ArrayList values = FormCtrl.Runner.Values;

                // The form and sheet are those last opened in FormCtrl, or taken from the combos
                // when no sheet has been opened yet.
                CClientFormItem FormItem = m_ShownFormItem != null ? m_ShownFormItem : cbxForms.SelectedItem as CClientFormItem;
				CClientFormList FormList = m_ShownFormList != null ? m_ShownFormList : cbxLists.SelectedItem as CClientFormList;

                // The server identifies the target by form id, form name and sheet id, matching
                // the arguments used to prepare the values.
                ClientStatic.CP.OfficeContragents_SaveFormValues(FormItem.ClientForm.Id, FormItem.ClientForm.Name, FormList.Id, values);
            }
            catch (Exception ex)
            {
                // Save errors are logged and reported to the user; they are not passed on, so
                // callers cannot tell whether the values reached the server.
                ClientStatic.Log("ClientForms", ex);
                ClientStatic.Notify.ShowWarning(ex.Message);
            }            
        }
        ////////////////////
        #endregion

        #region Events
        ////////////////////
        private void ClientEditorData_VisibleChanged(object sender, EventArgs e)
        {
            #region 
            // Only becoming visible triggers a reload, and only when the dirty flag is set; hiding
            // does nothing.
            if (this.Visible)
            {
                // refresh dirty flag form
                RefreshData();
            }
            #endregion
        }

        protected override void WndProc(ref Message m)
        {
			switch( m.Msg )
			{
				case 0x20a: //WM_MOUSEWHEEL
					{
						// The wheel delta is the signed high word of WParam, and the shift also
						// drops the key-state low word. For example, 0x00780000 gives 120 (one
						// notch up), and 0xFF880000 cast to int gives -120.
						int delta = ((int)m.WParam.ToInt64()) >> 16;
						// Point(int) splits LParam into X from the low word and Y from the high
						// word, which for WM_MOUSEWHEEL are screen coordinates.
						Point cursor = new Point( (int)m.LParam );
						MouseEventArgs args = new MouseEventArgs( MouseButtons.None, 0, cursor.X, cursor.Y, delta );
						MouseWheelDetected(this, args);
					}
					break;
			}
			// The message still goes to default processing after being forwarded.
			base.WndProc(ref m);
        }
		protected void MouseWheelDetected(object sender, MouseEventArgs e)
        {
            // form
            if (this.FormCtrl != null)
            {
                // The wheel is forwarded whether or not FormCtrl is currently shown.
                FormCtrl.MouseWheelFromMainForm(e);
            }
		}        
        #endregion
		////////////////////
		#endregion

		#region Held
		////////////////////
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Tag">Тег кнопки</param>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // The tag is the int given when the buttons were added in the constructor.
            switch ((int)Tag)
            {
                case (int)eButtonType.bCancel:
                    if (CancelClick != null)
                    {
                        CancelClick(null, null);
                    }
                    break;
                // Next first lets the host save through SaveClick, then, if a form is selected,
                // shows its sheet list again, which also hides FormCtrl.
                case (int)eButtonType.bNext:
                    if (this.SaveClick != null)
                    {
                        SaveClick(null, null);
                    }
                    CClientFormItem SelectedFormItem = cbxForms.SelectedItem as CClientFormItem;

                    if (SelectedFormItem != null)
                    {
                        CreateListStep2(SelectedFormItem);
                    }

                    break;
            }
        }

        /// <summary>
        /// Before switching forms, unsaved edits in FormCtrl can be saved. The question names the
        /// sheet currently in cbxLists and the form last shown. Without a contragent the host saves
        /// through SaveClick; otherwise SaveData does. The new form's sheets are then listed.
        /// </summary>
        private void cbxForms_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CClientFormItem SelectedFormItem = cbxForms.SelectedItem as CClientFormItem;
            CClientFormList SelectedListItem = cbxLists.SelectedItem as CClientFormList;

            if (FormCtrl.IsModified)
            {
                if (lanvariaMB.ShowQuestion(string.Format("Сохранить лист {0} формы {1}", SelectedListItem.Name, m_ShownFormItem.ClientForm.Name), StyleType.YN) == DialogResult.Yes)
                {
                    if (m_Contragent == null)
                    {
                        if (this.SaveClick != null)
                        {
                            SaveClick(null, null);
                        }
                    }
                    else
                    {
                        SaveData();
                    }
                }
            }

            CreateListStep2(SelectedFormItem);
        }
        /// <summary>
        /// Opens the chosen sheet with whatever form is currently selected in cbxForms.
        /// </summary>
        private void cbxLists_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CClientFormItem SelectedFormItem = cbxForms.SelectedItem as CClientFormItem;
            CClientFormList SelectedListItem = cbxLists.SelectedItem as CClientFormList;

            CreateListStep3(SelectedFormItem, SelectedListItem);
        }

        /// <summary>
        /// Maps the clicked form to its wrapper in m_alClientForms by Id. Setting SelectedIndex
        /// then raises cbxForms_SelectedIndexChanged, which does the actual switch.
        /// </summary>
        private void LinkLabelForm_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            CClientForm Form = e.Link.LinkData as CClientForm;
            CClientFormItem FormItem = null;
            foreach (CClientFormItem item in m_alClientForms)
            {
                if (Form != null && item.ClientForm.Id.Equals(Form.Id))
                {
                    FormItem = item;
                    break;
                }
            }

            cbxForms.SelectedIndex = cbxForms.Properties.Items.IndexOf(FormItem);
        }
        /// <summary>
        /// Selecting the sheet in cbxLists raises cbxLists_SelectedIndexChanged, which opens it.
        /// </summary>
        private void LinkLabelList_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            CClientFormList FormList = e.Link.LinkData as CClientFormList;

            cbxLists.SelectedIndex = cbxLists.Properties.Items.IndexOf(FormList);
        }
		////////////////////
		#endregion Held (can be non public )

		#region IContragentEditor Members
		////////////////////
        private EventHandler m_SaveClick;
        /// <summary>
        /// A plain delegate property rather than an event. The host assigns it, and it is invoked
        /// with null sender and arguments.
        /// </summary>
        public EventHandler SaveClick
        {
            get { return m_SaveClick; }
            set { m_SaveClick = value; }
        }
        private EventHandler m_CancelClick;
        public EventHandler CancelClick
        {
            get { return m_CancelClick; }
            set { m_CancelClick = value; }
        }
        /// <summary>
        /// Only marks the data stale; the reload happens the next time the control becomes visible,
        /// not immediately if it is already shown.
        /// </summary>
        public void Clear()
        {
            m_bNeedRefresh = true;
        }

		#endregion

		#region IContragentPage Members
		////////////////////
		DockStyle IContragentPage.Dock
		{
			// The IContragentPage members are write-only and forward to the inherited Control
			// properties.
			set
			{
				this.Dock = value;
			}
		}
		Control IContragentPage.Parent
		{
			set
			{
				this.Parent = value;
			}
		}
		bool IContragentPage.Visible
		{
			set
			{
				this.Visible = value;
			}
		}
        /// <summary>
        /// Its null check decides, in cbxForms_SelectedIndexChanged, whether pending edits are
        /// saved via SaveClick or SaveData.
        /// </summary>
        public CContragent Contragent
        {
            get
            {
                return this.m_Contragent;
            }
            set
            {
                this.m_Contragent = value;
            }
        }
        #endregion
		//==================================================
	}
}
