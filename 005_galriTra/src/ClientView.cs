/*
 * Shows the current user's clients in a sortable grid that can be filtered by group, and starts
 * calls, transfers, conference invitations, card creation, editing and deletion from a button bar
 * or a context menu. RefreshData loads clients, groups and contact types from ClientStatic.CP,
 * wraps the clients that pass the group filter in CClientsOneRow and binds that list to the grid.
 * Bar buttons and menu items all route through ButtonBar_OnButtonPressed or the Do* methods, which
 * check user rights and map the focused grid row back to its entry in alRows. Nothing is saved
 * here: created and edited cards are handed to ClientEditClick subscribers. The id of the last
 * card handed over is kept so the next reload can refocus its row.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Classes;
using lanvaria.UI;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;


namespace galriTra
{
    public class ClientView : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
    {
        /// <summary>
        /// Tag values carried by the bar buttons and matched in ButtonBar_OnButtonPressed. SWITCH
        /// has no bar button; switching is reached from the context menu, which calls
        /// DoSwitchToClient directly.
        /// </summary>
        private static class ButtonTags
        {
            public const int CREATE = 1;
            public const int EDIT = 2;
            public const int DELETE = 3;
            public const int CALL = 4;
            public const int SWITCH = 5;
        }

        // -------------------------------- CONSTRUCTORS ----------------------------------//
        public ClientView()
        {
            // InitializeComponent sets the grid to an empty column list, so InitializeGridControl
            // must follow it. SetLanguage must come after both, because it writes captions into
            // the columns created there.
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();
            // The bar, the grid and the group combo all take the same m_ColorGroup value, so they
            // draw with one palette.
            ButtonBar.ColorGroup = this.m_ColorGroup;
            ogrdClients.ColorGroup = this.m_ColorGroup;
            cbxClientGroup.UseColorGroup = true;
            cbxClientGroup.ColorGroup = m_ColorGroup;

            // создаём кнопки и даём им имена
            string name = "";
            name = Lang.Get("cli.buttons.call", "Позвонить");
            ButtonBar.RightButtons.Add(new ButtonProperty(name, "Ctrl+Enter", Keys.Enter | Keys.Control, ButtonTags.CALL));
            name = Lang.Get("cli.buttons.add", "Добавить");
            ButtonBar.RightButtons.Add(new ButtonProperty(name, "Ctrl+N", Keys.Control | Keys.N, ButtonTags.CREATE));
            name = Lang.Get("cli.buttons.edit", "Редактировать");
            // A value XORed with itself is zero, so this expression reduces to Keys.Enter alone,
            // which matches the "Enter" caption.
            ButtonBar.RightButtons.Add(new ButtonProperty(name, "Enter", (Keys.ShiftKey | Keys.Control) ^ (Keys.ShiftKey | Keys.Control) | Keys.Enter, ButtonTags.EDIT));
            name = Lang.Get("cli.buttons.delete", "Удалить");
            ButtonBar.RightButtons.Add(new ButtonProperty(name, "Ctrl+Del", Keys.Control | Keys.Delete, ButtonTags.DELETE));
            // Starts with an empty collection that RefreshData fills by reference.
            m_Clients = new ClientCollection();
            // The handlers are created once and reused every time ppmClients_Popup rebuilds the
            // per-number submenus.
            OnMenuCallClick = new EventHandler(OnMniCallClick);
            OnMenuSwitchClick = new EventHandler(OnMniSwitchClick);
            OnMenuConfClick = new EventHandler(OnMniConfClick);
        }
        /// <summary>
        /// Создание колонок для таблицы с контактами
        /// </summary>
        private void InitializeGridControl()
        {
            // The field names "Id", "Name", "Contacts" and "Groups" match the property names of
            // CClientsOneRow, which is the type the grid is bound to. The Id column is hidden, but
            // RefreshData still searches it with LocateByValue to refocus a row.
            ogridColumnId = new CDataColumn("", "Id");
            ogridColumnId.Visible = false;
            oNameGridColumn = new CDataColumn("", "Name");
            oNameGridColumn.Width = 70;
            ogridColumnPhone = new CDataColumn("", "Contacts");
            ogridColumnPhone.Width = 50;
            ogridColumnGroups = new CDataColumn("", "Groups");
            ogridColumnGroups.Width = 170;
            ogrdClients.Columns = new CDataColumn[]
			{
				ogridColumnId,
				oNameGridColumn,
				ogridColumnPhone,
				ogridColumnGroups
			};
            // Because the grid is sorted by name, a row's on-screen position can differ from its
            // index in alRows. That is why every handler converts the row handle with
            // GetDataSourceRowIndex before indexing alRows.
            ogrdClients.SortColumn(oNameGridColumn, true);
            ogrdClients.DoubleClick += new EventHandler(ogrdClients_DoubleClick);
            ogrdClients.ContextMenu = ppmClients;
        }

        /// <summary>
        /// Очистка используемых ресурсов.
        /// </summary>
        /// <param name="disposing"><c>true</c> если необходимо освободить управляемые ресурсы; иначе, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when called from Dispose(); a finalizer call
            // skips them.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. The texts beginning with "#" are placeholders that SetLanguage
        /// overwrites with localized strings, and the grid's empty column list is replaced
        /// afterwards by InitializeGridControl.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientView));
            this.lblClients = new galriTra.Controls.lanvariaLabel();
            this.ppmClients = new System.Windows.Forms.ContextMenu();
            this.mniClientCall = new System.Windows.Forms.MenuItem();
            this.mniClientSwitch = new System.Windows.Forms.MenuItem();
            this.mniClientInviteConf = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mniClientAdd = new System.Windows.Forms.MenuItem();
            this.mniClientEdit = new System.Windows.Forms.MenuItem();
            this.mniClientDelete = new System.Windows.Forms.MenuItem();
            this.cbxClientGroup = new galriTra.Controls.lanvariaComboBox2();
            this.lblGroup = new galriTra.Controls.lanvariaLabel();
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.ogrdClients = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            // 
            // lblClients
            // 
            this.lblClients.AutoSize = true;
            this.lblClients.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblClients.Location = new System.Drawing.Point(16, 16);
            this.lblClients.Name = "lblClients";
            this.lblClients.Size = new System.Drawing.Size(61, 13);
            this.lblClients.TabIndex = 0;
            this.lblClients.Text = "#Клиенты:";
            // 
            // ppmClients
            // 
            this.ppmClients.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniClientCall,
            this.mniClientSwitch,
            this.mniClientInviteConf,
            this.menuItem2,
            this.mniClientAdd,
            this.mniClientEdit,
            this.mniClientDelete});
            this.ppmClients.Popup += new System.EventHandler(this.ppmClients_Popup);
            // 
            // mniClientCall
            // 
            this.mniClientCall.Index = 0;
            this.mniClientCall.Text = "#Позвонить";
            this.mniClientCall.Click += new System.EventHandler(this.mniClientCall_Click);
            // 
            // mniClientSwitch
            // 
            this.mniClientSwitch.Index = 1;
            this.mniClientSwitch.Text = "#Переключить";
            this.mniClientSwitch.Click += new System.EventHandler(this.mniClientSwitch_Click);
            // 
            // mniClientInviteConf
            // 
            this.mniClientInviteConf.Index = 2;
            this.mniClientInviteConf.Text = "#В конференцию";
            this.mniClientInviteConf.Click += new System.EventHandler(this.mniClientInviteConf_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.Text = "-";
            // 
            // mniClientAdd
            // 
            this.mniClientAdd.Index = 4;
            this.mniClientAdd.Text = "#Добавить";
            this.mniClientAdd.Click += new System.EventHandler(this.mniClientAdd_Click);
            // 
            // mniClientEdit
            // 
            this.mniClientEdit.Index = 5;
            this.mniClientEdit.Text = "#Редактировать";
            this.mniClientEdit.Click += new System.EventHandler(this.mniClientEdit_Click);
            // 
            // mniClientDelete
            // 
            this.mniClientDelete.Index = 6;
            this.mniClientDelete.Text = "#Удалить";
            this.mniClientDelete.Click += new System.EventHandler(this.mniClientDelete_Click);
            // 
            // cbxClientGroup
            // 
            this.cbxClientGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxClientGroup.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.cbxClientGroup.ButtonRight = controlButton1;
            this.cbxClientGroup.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxClientGroup.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxClientGroup.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxClientGroup.EditValue = null;
            this.cbxClientGroup.ForeColor = System.Drawing.Color.Black;
            this.cbxClientGroup.HighLightColor = System.Drawing.Color.Empty;
            this.cbxClientGroup.Location = new System.Drawing.Point(448, 13);
            this.cbxClientGroup.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxClientGroup.Name = "cbxClientGroup";
            this.cbxClientGroup.ReadOnly = true;
            this.cbxClientGroup.SelectedIndex = -1;
            this.cbxClientGroup.SelectedItem = null;
            this.cbxClientGroup.SelectedText = "";
            this.cbxClientGroup.SelectionLength = 0;
            this.cbxClientGroup.SelectionStart = 0;
            this.cbxClientGroup.Size = new System.Drawing.Size(176, 19);
            this.cbxClientGroup.TabIndex = 3;
            this.cbxClientGroup.UseLeftDots = false;
            this.cbxClientGroup.ViewOnly = true;
            this.cbxClientGroup.QueryPopUp += new CancelEventHandler(cbxClientGroup_QueryPopUp);
            this.cbxClientGroup.SelectedValueChanged += new System.EventHandler(this.cbxClientGroup_SelectedIndexChanged);
            // 
            // lblGroup
            // 
            this.lblGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblGroup.AutoSize = true;
            this.lblGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblGroup.Location = new System.Drawing.Point(392, 16);
            this.lblGroup.Name = "lblGroup";
            this.lblGroup.Size = new System.Drawing.Size(52, 13);
            this.lblGroup.TabIndex = 4;
            this.lblGroup.Text = "#Группа:";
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
            this.ButtonBar.TabIndex = 5;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // ogrdClients
            // 
            this.ogrdClients.AllowColumnResize = true;
            this.ogrdClients.AllowSort = true;
            this.ogrdClients.AllowToolTip = false;
            this.ogrdClients.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ogrdClients.BackColor = System.Drawing.Color.White;
            this.ogrdClients.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.ogrdClients.BorderWidth = 1;
            this.ogrdClients.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.ogrdClients.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.ogrdClients.DataSource = null;
            this.ogrdClients.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.ogrdClients.DisabledForeColor = System.Drawing.Color.Gray;
            this.ogrdClients.DrawLines = false;
            this.ogrdClients.FocusedColumn = null;
            this.ogrdClients.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.ogrdClients.HeaderHeight = 22;
            this.ogrdClients.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.ogrdClients.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.ogrdClients.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.ogrdClients.LoadColumnWidthFromRegistry = true;
            this.ogrdClients.Location = new System.Drawing.Point(16, 36);
            this.ogrdClients.MultiSelect = false;
            this.ogrdClients.Name = "ogrdClients";
            this.ogrdClients.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.ogrdClients.Size = new System.Drawing.Size(608, 377);
            this.ogrdClients.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.ogrdClients.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.ogrdClients.TabIndex = 6;
            this.ogrdClients.Text = "oGrid1";
            this.ogrdClients.TopPixel = 0;
            this.ogrdClients.TopRowIndex = 0;
            // 
            // ClientView
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.cbxClientGroup);
            this.Controls.Add(this.lblClients);
            this.Controls.Add(this.lblGroup);
            this.Controls.Add(this.ogrdClients);
            this.Name = "ClientView";
            this.Size = new System.Drawing.Size(640, 480);
            this.Load += new System.EventHandler(this.ClientView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Each text is looked up by key, and the Russian literal is used when no translation is
        /// found. Most keys are built from m_LangPref; the button texts share the global
        /// cli.buttons keys.
        /// </summary>
        private void SetLanguage()
        {
            this.oNameGridColumn.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "fullname", "Полное имя, наименование");
            ogridColumnPhone.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "phone", "Телефон");
            ogridColumnGroups.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "groups", "Группы");
            lblClients.Text = lanvaria.Objects.Lang.Get(m_LangPref + "clientlabel2", "Клиенты:");
            mniClientCall.Text = lanvaria.Objects.Lang.Get("cli.buttons.call", "Позвонить");
            mniClientSwitch.Text = lanvaria.Objects.Lang.Get("cli.buttons.switch", "Переключить");
            mniClientInviteConf.Text = lanvaria.Objects.Lang.Get(m_LangPref + "invitetoconf", "В конференцию");
            mniClientAdd.Text = lanvaria.Objects.Lang.Get("cli.buttons.add", "Добавить");
            mniClientEdit.Text = lanvaria.Objects.Lang.Get("cli.buttons.edit", "Редактировать");
            mniClientDelete.Text = lanvaria.Objects.Lang.Get("cli.buttons.delete", "Удалить");
            lblGroup.Text = lanvaria.Objects.Lang.Get(m_LangPref + "grouplabel2", "Группа:");
            // lblGroup is AutoSize, so its width changes with the translated text. Its left edge
            // is recomputed so that it always ends 8 px before the combo: with the combo at 448
            // and a 52 px label, Left becomes 448 − 52 − 8 = 388.
            lblGroup.Left = cbxClientGroup.Left - lblGroup.Width - 8;
        }

        // ------------------------------------ PROPS -------------------------------------//
        private string m_LangPref = "cli.modules.office.contacts.";
        /// <summary>
        /// Raised with the card to show. The card is either a new, unsaved CClientInfo or an
        /// existing one that passed the rights checks.
        /// </summary>
        public event OfficeClientsHandler ClientEditClick;
        /// <summary>
        /// Id of the last card handed to ClientEditClick; RefreshData uses it to put focus back on
        /// that row.
        /// </summary>
        private Guid m_Id = Guid.Empty;
        
        /// <summary>
        /// Does nothing when ClientStatic.CP is null. Any exception raised while loading or binding
        /// is logged and swallowed, and the grid keeps whatever it already showed.
        /// </summary>
        private void RefreshData()
        {
            if (ClientStatic.CP != null)
            {
                // The timestamp is taken before the fetch, so a fetch that fails still postpones
                // the timed reload in ClientShow.
                m_LastReload = (uint) Environment.TickCount;
                try
                {
                    // All three collections are filled through ref, so m_ContactTypes used by
                    // DoCreate also comes from this call.
                    ClientStatic.CP.OfficeClients_Clients_GetAllForUser(
                        ref m_Clients, 
                        ref m_ClientGroups, 
                        ref m_ContactTypes);

                    ArrayList dbRows = new ArrayList();

                    // Index 0 is the blank "all groups" entry added by RefreshGroups, and -1 means
                    // nothing is selected; both disable the filter.
                    if (cbxClientGroup.SelectedIndex <= 0)
                    {
                        m_GroupID = Guid.Empty;
                    }
                    else
                    {
                        m_GroupID = (cbxClientGroup.SelectedItem as CClientGroupInfo).Id;
                    }

                    foreach (CClientInfo ci in this.m_Clients)
                    {
                        // With Guid.Empty every client passes; otherwise only clients whose Groups
                        // contain the selected group id are kept.
                        if (m_GroupID == Guid.Empty || ci.Groups.Contains(m_GroupID))
                        {
                            dbRows.Add(new CClientsOneRow(ci));
                        }
                    }

                    try
                    {
                        ogrdClients.BeginDataUpdate();
                        alRows = dbRows;
                        // The data source is assigned last, after alRows already points at the new
                        // list. Handlers that index alRows by data-source index then always see
                        // the same list the grid shows.
                        ogrdClients.DataSource = alRows; // в последнюю очередь!
                    }
                    finally
                    {
                        ogrdClients.EndDataUpdate();

                        // Focus goes to the row whose hidden Id equals m_Id, if it is still
                        // present, and falls back to the first row otherwise. An empty result
                        // leaves focus untouched.
                        if (alRows.Count > 0)
                        {
                            int index = ogrdClients.LocateByValue(0, this.ogridColumnId, m_Id);
                            if (index >= 0)
                            {
                                ogrdClients.FocusedRowHandle = index;
                            }
                            else
                            {
                                ogrdClients.FocusedRowHandle = 0;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                }
            }
        }

        private void ClientView_Load(object sender, System.EventArgs e)
        {

        }


        /// <summary>
        /// Rebuilds the combo from the server's group list while keeping the current choice. Entry
        /// 0 is the blank "all groups" item, and the groups follow in collection order.
        /// </summary>
        private void RefreshGroups()
        {
            if (ClientStatic.CP != null)
            {
                cbxClientGroup.Properties.Items.BeginUpdate();
                // The selected object is captured before Clear. It is then looked up by Id in the
                // fresh collection, because the old instance is not part of that collection.
                CClientGroupInfo lastGroup = cbxClientGroup.SelectedItem as CClientGroupInfo;
                try
                {
                    ClientGroupCollection CGC = ClientStatic.CP.OfficeClients_Group_GetAll();
                    cbxClientGroup.Properties.Items.Clear();
                    cbxClientGroup.Properties.Items.Add("");
                    foreach (CClientGroupInfo cgi in CGC)
                    {
                        cbxClientGroup.Properties.Items.Add(cgi);
                    }

                    if (lastGroup != null)
                    {
                        lastGroup = CGC.GetById(lastGroup.Id);
                    }
                    // Adds one to skip the blank entry: a group at position 2 in CGC becomes combo
                    // index 3.
                    cbxClientGroup.SelectedIndex = CGC.IndexOf(lastGroup) + 1;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ClientView", ex);
                }
                finally
                {
                    // EndUpdate sits in finally so the item list is released even when the server
                    // call throws.
                    cbxClientGroup.Properties.Items.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Central dispatch for bar buttons and for the Add, Edit and Delete menu items. Tag is
        /// unboxed as int, so it must carry one of the ButtonTags values.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            switch ((int)Tag)
            {
                case ButtonTags.CREATE:
                    {
                        DoCreate();
                        break;
                    }

                case ButtonTags.EDIT:
                    // Edit needs a focused row. The row handle is converted to a data-source index
                    // and range-checked against alRows before the card is read, and nothing
                    // happens when either check fails.
                    if (ogrdClients.FocusedRowHandle != OGrid2.InvalidRowHandle)
                    {
                        int cardIndex = ogrdClients.GetDataSourceRowIndex(ogrdClients.FocusedRowHandle);
                        if (cardIndex >= 0 && cardIndex < alRows.Count)
                        {
                            CClientInfo clientInfo = (alRows[cardIndex] as CClientsOneRow).ClientInfo;
                            DoEdit(clientInfo);
                        }
                    }
                    break;                    

                case ButtonTags.DELETE:
                    ClientStatic.Log("user has clicked DELETE CLIENT btn");
                    DoClientDelete();
                    break;
                case ButtonTags.CALL:
                    DoCallToClient();
                    break;

                case ButtonTags.SWITCH:
                    DoSwitchToClient();
                    break;
            }
        }
        /// <summary>
        /// Создание контакта с номером и именем
        /// </summary>
        /// <param name="number">номер телефона</param>
        /// <param name="name">имя контакта</param>
        private void DoCreate(string number, string name)
        {
            if (!ClientStatic.User.RightIsSet("OfficeClients_Create"))
            {
                ShowNotifyDeniedCreate();
                return;
            }

            CClientInfo ci = new CClientInfo();
            ci.Id = Guid.NewGuid();
            // The new card is owned by the current user. This matters later, because DoEdit and
            // DoClientDelete allow non-owners only with the OfficeClients_CommonGroups right.
            ci.OwnerUserId = ClientStatic.User.ID;
            ci.Name = name;

            if (number != "")
            {
                CClientContactType ccct = null;
                // Uses the first contact type flagged IsPhone. If m_ContactTypes has none, the
                // number is silently dropped and the card gets no contact.
                for (int i = 0; i < m_ContactTypes.Count; i++ )
                {
                    CClientContactType cct = m_ContactTypes[i];
                    if (cct.IsPhone)
                    {
                        ccct = cct;
                        break;
                    }
                }
                if (ccct != null)
                {
                    CClientContactInfo cci = new CClientContactInfo();
                    cci.Id = Guid.NewGuid();
                    cci.IsDefault = true;
                    cci.Content = number;
                    cci.Type = ccct;
                    ci.Contacts.Add(cci);
                }
            }
            
            // When the list is filtered by a group, the new card is put into that group so it will
            // show up under the current filter.
            if (cbxClientGroup.SelectedIndex > 0)
            {
                ci.Groups.Add(cbxClientGroup.SelectedItem as CClientGroupInfo);
            }   

            DoShowEdit(ci);
        }
        /// <summary>
        /// Создание пустого контакта
        /// </summary>
        private void DoCreate()
        {
            // Empty strings mean no contact is added and the name is blank.
            DoCreate("", "");
        }


        private void ShowNotifyDeniedCreate()
        {
            string str = "Недостаточно прав для создания контактов";
            str = Lang.Get(m_LangPref + "notify.cantcreate", str);
            ClientStatic.Notify.ShowWarning(str);
        }

        private void ShowNotifyDeniedDelete()
        {
            string str = "Недостаточно прав для удаления контакта";
            str = Lang.Get(m_LangPref + "notify.cantdelete", str);
            ClientStatic.Notify.ShowWarning(str);
        }

        private void ShowNotifyDeniedEdit()
        {
            string str = "Недостаточно прав для редактирования контакта";
            str = Lang.Get(m_LangPref + "notify.cantedit", str);
            ClientStatic.Notify.ShowWarning(str);
        }

        /// <summary>
        /// Two gates apply: the OfficeClients_Edit right, and then either ownership of the card or
        /// the OfficeClients_CommonGroups right. Failing either one shows the same warning.
        /// </summary>
        private void DoEdit(CClientInfo clientInfo)
        {
            if (!ClientStatic.User.RightIsSet("OfficeClients_Edit"))
            {
                ShowNotifyDeniedEdit();
                return;
            }

            if (clientInfo.OwnerUserId != ClientStatic.User.ID && !ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
            {
                ShowNotifyDeniedEdit();
                return;
            }            

            DoShowEdit(clientInfo);            
        }

        

        /// <summary>
        /// A null card is still passed to subscribers, but in that case m_Id keeps its previous
        /// value.
        /// </summary>
        private void DoShowEdit(CClientInfo clientInfo)
        {
            if (clientInfo != null)
            {
                m_Id = clientInfo.Id;
            }
            if (ClientEditClick != null)
            {
                ClientEditClick(clientInfo);
            }
        }


		/// <summary>
		/// Deletes the selected cards that the user is allowed to delete. Cards the user may not
		/// delete are skipped without a warning, unless that leaves nothing to delete.
		/// </summary>
		private void DoClientDelete()
		{
			if (ClientStatic.CP == null)
			{
				return;
			}

            if (!ClientStatic.User.RightIsSet("OfficeClients_Delete"))
            {
                ShowNotifyDeniedDelete();
                return;
            }

			try
			{
                // Only selected rows are considered, and the grid is configured with MultiSelect
                // false, so at most one card is normally collected here.
                int count = ogrdClients.SelectedRowsCount;
                if (count > 0)
				{
					System.Collections.ArrayList guids = new System.Collections.ArrayList(count);
                    int[] selInds = ogrdClients.GetSelectedRows();
                    count = 0;
                    for (; count < selInds.Length; count++)
                    {
                        int cardIndex = ogrdClients.GetDataSourceRowIndex(selInds[count]);
						if (cardIndex >= 0 && cardIndex < alRows.Count)
						{
							CClientInfo clientInfo = (alRows[cardIndex] as CClientsOneRow).ClientInfo;
                            // Deletion is allowed for the card's owner, or for any card when the
                            // user holds OfficeClients_CommonGroups.
                            if (clientInfo.OwnerUserId == ClientStatic.User.ID
                                || ClientStatic.User.RightIsSet("OfficeClients_CommonGroups"))
                            {
                                guids.Add(clientInfo.Id);
                            }
						}
					}

                    if (guids.Count == 0)
                    {
                        ShowNotifyDeniedDelete();
                        return;
                    }
					// All permitted ids go to the server in a single call.
					ClientStatic.CP.OfficeClients_Clients_Delete(guids);
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log("ClientView", ex);
			}
			// The reload runs after a delete attempt, even a failed one. The early returns above
			// skip it: CP missing, the right missing, or every selected card refused.
			this.RefreshData();
		}

        private void DoCallToClient()
        {
			if (ogrdClients.FocusedRowHandle != OGrid2.InvalidRowHandle)
			{
                // The phone column shows CClientsOneRow.Contacts, which is the contacts joined
                // into one comma-separated string. Only the first entry is dialled, so "101,102"
                // calls "101".
                string docphone = (string)ogrdClients.GetFocusedRowCellValue(ogridColumnPhone);
                if (docphone != string.Empty)
				{
					docphone = docphone.Split(",".ToCharArray())[0];
					PhoneActionBase.Call(docphone, EOutcomingDirection.ctCity);
				}
			}
        }

        private void DoSwitchToClient()
        {
            if (ogrdClients.FocusedRowHandle != OGrid2.InvalidRowHandle)
            {
                // Uses the same first-entry rule as DoCallToClient, but transfers the call instead
                // of placing a new one.
                string docphone = (string)ogrdClients.GetFocusedRowCellValue(ogridColumnPhone);
                if (docphone != string.Empty)
                {
                    docphone = docphone.Split(",".ToCharArray())[0];  
                    PhoneActionBase.Switch(docphone, EOutcomingDirection.ctCity);
                }
            }
        }

        /// <summary>
        /// Invites the focused client's first number into the conference the user is connected to.
        /// It does nothing when the user is not in a conference or no row is focused.
        /// </summary>
        private void DoInviteClientToConf()
        {
            if (!PhoneActionBase.IsConnectedToConference)
                return;

            if (ogrdClients.FocusedRowHandle == OGrid2.InvalidRowHandle)
                return;
            Guid cui = PhoneActionBase.IdConference;

            string docphone = (string)ogrdClients.GetFocusedRowCellValue(ogridColumnPhone);
            if (docphone != string.Empty)
            {
                docphone = docphone.Split(",".ToCharArray())[0];
                // The request has a "conference" set carrying the conference id and a
                // "competitors" set with one "competitor" subset carrying the number. It is
                // serialized under the root "invite".
                lanvaria.Classes.CMapperXmlItemSetCollection msc = new lanvaria.Classes.CMapperXmlItemSetCollection();
                lanvaria.Classes.CMapperXmlItemSet set = new lanvaria.Classes.CMapperXmlItemSet();
                msc.Add(set);
                set.Name = "conference";
                set.Add(lanvaria.Classes.CMapperXmlItem.GetItem("id", cui.ToString()));

                set = new lanvaria.Classes.CMapperXmlItemSet();
                msc.Add(set);
                set.Name = "competitors";
                lanvaria.Classes.CMapperXmlItemSet subset = new lanvaria.Classes.CMapperXmlItemSet();
                set.SubSets.Add(subset);
                subset.Name = "competitor";
                subset.Add(lanvaria.Classes.CMapperXmlItem.GetItem("extnumber", docphone));

                string xml = msc.WriteToXml("invite");
                ClientStatic.CP.Conf_Invite(xml);
            }
        }

        private void mniClientAdd_Click(object sender, System.EventArgs e)
        {
            ButtonBar_OnButtonPressed(ButtonTags.CREATE);
        }

        private void mniClientEdit_Click(object sender, System.EventArgs e)
        {
            ButtonBar_OnButtonPressed(ButtonTags.EDIT);
        }

        private void mniClientDelete_Click(object sender, System.EventArgs e)
        {
            ButtonBar_OnButtonPressed(ButtonTags.DELETE);
        }

        /// <summary>
        /// The submenu items built in ppmClients_Popup use the phone number as their text, so the
        /// number is read back from Text.
        /// </summary>
        private void OnMniCallClick(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                string number = item.Text;
                PhoneActionBase.Call(number, lanvaria.Objects.EOutcomingDirection.ctCity);
            }
        }

        private void OnMniSwitchClick(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                string number = item.Text;
                PhoneActionBase.Switch(number, lanvaria.Objects.EOutcomingDirection.ctCity);
            }
        }

        /// <summary>
        /// Builds the same invite request as DoInviteClientToConf, but for the number chosen in the
        /// submenu, and without checking first whether the user is connected to a conference.
        /// </summary>
        private void OnMniConfClick(object sender, System.EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                string number = item.Text;
                Guid cui = PhoneActionBase.IdConference;
                lanvaria.Classes.CMapperXmlItemSetCollection msc = new lanvaria.Classes.CMapperXmlItemSetCollection();
                lanvaria.Classes.CMapperXmlItemSet set = new lanvaria.Classes.CMapperXmlItemSet();
                msc.Add(set);
                set.Name = "conference";
                set.Add(lanvaria.Classes.CMapperXmlItem.GetItem("id", cui.ToString()));

                set = new lanvaria.Classes.CMapperXmlItemSet();
                msc.Add(set);
                set.Name = "competitors";
                lanvaria.Classes.CMapperXmlItemSet subset = new lanvaria.Classes.CMapperXmlItemSet();
                set.SubSets.Add(subset);
                subset.Name = "competitor";
                subset.Add(lanvaria.Classes.CMapperXmlItem.GetItem("extnumber", number));

                string xml = msc.WriteToXml("invite");
                ClientStatic.CP.Conf_Invite(xml);
            }
        }

        /// <summary>
        /// When false, combo selection changes do not reload the grid. It starts false, so
        /// selection changes before the first popup do not trigger a reload.
        /// </summary>
        private bool b_ComboNeedUpdate = false;
        private void cbxClientGroup_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The flag is lowered around RefreshGroups so that restoring SelectedIndex while
            // rebuilding does not reload the grid. It is raised afterwards so the user's pick in
            // the opened list does reload it.
            b_ComboNeedUpdate = false;
            RefreshGroups();
            b_ComboNeedUpdate = true;
        }

        /// <summary>
        /// Environment.TickCount at the start of the last RefreshData, cast to uint.
        /// </summary>
        private uint m_LastReload = 0;
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged (e);
            // The grid is reloaded every time the control becomes visible.
            if (Visible)
            {
                RefreshData();
            }
        }

        private void cbxClientGroup_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Wired to SelectedValueChanged. A reset to -1 is ignored; index 0 reloads with the
            // filter off.
            if (b_ComboNeedUpdate && cbxClientGroup.SelectedIndex > -1)
            {
                RefreshData();
            }
        }

        private void mniClientCall_Click(object sender, System.EventArgs e)
        {
            DoCallToClient();
        }

        private void mniClientSwitch_Click(object sender, System.EventArgs e)
        {
            DoSwitchToClient();
        }

        private void mniClientInviteConf_Click(object sender, System.EventArgs e)
        {
            DoInviteClientToConf();
        }

        /// <summary>
        /// Keys pressed in the main form are forwarded so the bar can match its shortcuts, such as
        /// Ctrl+N or Ctrl+Del.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }

        /// <summary>
        /// Runs each time the menu opens and rebuilds the Call, Switch and Conference submenus from
        /// the focused card. Clearing first keeps numbers from piling up across openings.
        /// </summary>
        private void ppmClients_Popup(object sender, EventArgs e)
        {
            mniClientCall.MenuItems.Clear();
            mniClientSwitch.MenuItems.Clear();
            mniClientInviteConf.MenuItems.Clear();

            int rowHandle = ogrdClients.FocusedRowHandle;
            // With no focused row the submenus stay empty. The function also returns before the
            // conference item's visibility is updated.
            if (rowHandle < 0)
                return;

            int cardIndex = ogrdClients.GetDataSourceRowIndex(rowHandle);
            if (cardIndex >= 0 && cardIndex < alRows.Count)
            {
                CClientInfo clientInfo = (alRows[cardIndex] as CClientsOneRow).ClientInfo;
                // The contacts string is split on commas, and each trimmed piece becomes one item
                // in each of the three submenus. "101, 102" therefore yields items "101" and
                // "102".
                string contact = clientInfo.Contacts.ToString();
                string[] allContacts = (contact.Split(",".ToCharArray()));
                if (allContacts != null)
                {
                    for (int i = 0; i < allContacts.Length; i++)
                    {
                        mniClientCall.MenuItems.Add(allContacts[i].Trim(), OnMenuCallClick);
                        mniClientSwitch.MenuItems.Add(allContacts[i].Trim(), OnMenuSwitchClick);
                        mniClientInviteConf.MenuItems.Add(allContacts[i].Trim(), OnMenuConfClick);
                    }
                }
            }
            // The conference entry is shown only while the user is connected to a conference.
            mniClientInviteConf.Visible = PhoneActionBase.IsConnectedToConference;
        }

        public void ClientShow()
        {
            // Unsigned subtraction wraps modulo 2^32, so the elapsed time stays correct when
            // TickCount goes past int.MaxValue. A reload happens after more than 180000 ms (three
            // minutes): a last reload at 1,000,000 and a current value of 1,200,000 gives 200,000,
            // so the grid reloads.
            uint time = (uint)Environment.TickCount - m_LastReload;
            if (time > 180000)
            {
                RefreshData();
            }
        }

        public void ClientHide()
        {
        }


        /// <summary>
        /// Opens the card under the mouse on a left double-click. It uses the hit-tested row rather
        /// than the focused one, and any exception is logged.
        /// </summary>
        private void ogrdClients_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                MouseEventArgs mouseEventArgs = e as MouseEventArgs;
                if (mouseEventArgs.Button == MouseButtons.Left)
                {
                    Point P = ogrdClients.PointToClient(MousePosition);
                    GridHitInfo chi = ogrdClients.CalcHitInfo(P);
                    if (chi.InRow)
                    {
                        int cardIndex = ogrdClients.GetDataSourceRowIndex(chi.RowHandle);
                        if (cardIndex >= 0 && cardIndex < alRows.Count)
                        {
                            CClientInfo clientInfo = (alRows[cardIndex] as CClientsOneRow).ClientInfo;
                            DoEdit(clientInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("ClientView", ex);
            }
        }
        
        /// <summary>
        /// Opens the card whose phone contact equals number exactly, or a new card prefilled with
        /// number and abonentname when no card matches.
        /// </summary>
        public void EditCard(string number, string abonentname)
        {
            // Polls in 50 ms steps until alRows is assigned.
            while (this.alRows == null)
            {
                ClientStatic.Timeout(50);
            }

            for (int i = 0; i < alRows.Count; i++)
            {
                CClientsOneRow cor = (alRows[i] as CClientsOneRow);
                CClientInfo clientInfo = cor.ClientInfo;
                for (int cci = 0; cci < clientInfo.Contacts.Count; cci++)
                {
                    // Only contacts of a phone type are compared, with an exact string match, so "
                    // 101" does not match "101". The first matching card wins.
                    if (clientInfo.Contacts[cci].Type.IsPhone
                        && clientInfo.Contacts[cci].Content.Equals(number))
                    {
                        DoEdit(clientInfo);
                        return;
                    }
                }
            }
            DoCreate(number, abonentname);
        }

        #region props

        /// <summary>
        /// Grid columns are kept as fields so SetLanguage can caption them and the handlers can
        /// read cells by column.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn oNameGridColumn;		//колонка c полным именем, наименованием
        private galriTra.Controls.OGrid2.CDataColumn ogridColumnPhone;		//колонка с телефонами
        private galriTra.Controls.OGrid2.CDataColumn ogridColumnGroups;	//колонка с группами
        /// <summary>
        /// Hidden column holding the client Guid, used only for locating rows.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn ogridColumnId;


        #endregion
        #region work with GRIDUI

        /// <summary>
        /// оболочка для строк таблицы с данными, создали для появления шанса строить
        /// таблицу свойств, других данных, заданного формата
        /// </summary>
        private class CClientsOneRow
        {
            /// <summary>
            /// Grid row adapter: the grid reads Id, Name, Contacts and Groups from it by the field
            /// names set in InitializeGridControl.
            /// </summary>
            CClientInfo m_ClientInfo;

            public CClientInfo ClientInfo
            {
                get			{ return m_ClientInfo; }
                set			{ m_ClientInfo = value; }
            }
            public Guid Id
            {
                get { return m_ClientInfo.Id; }
            }
            public string Name
            {
                get { return m_ClientInfo.Name; }
            }
            /// <summary>
            /// Empty unless the card has a contacts collection. The text is fixed at construction,
            /// so later changes to the card appear only after the next RefreshData.
            /// </summary>
            private string m_Contacts = "";
            public string Contacts
            {
                get { return m_Contacts; }
            }
            private string m_Groups = "";
            public string Groups
            {
                get { return m_Groups; }
            }

            /// <summary>
            /// Contacts and Groups are rendered to strings once, here; a null collection leaves the
            /// empty-string default.
            /// </summary>
            public CClientsOneRow(CClientInfo clientInfo)
            {
                m_ClientInfo = clientInfo;
                if (this.m_ClientInfo.Contacts != null)
                    m_Contacts = m_ClientInfo.Contacts.ToString();
                if (this.m_ClientInfo.Groups != null)
                    m_Groups = m_ClientInfo.Groups.ToString();
            }
        }
        #endregion

        #region INTERNAL PROPS


        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private lanvariaButtonBar ButtonBar;
        private lanvariaComboBox2 cbxClientGroup;

        /// <summary>
        /// Компонент TABLEUI.
        /// </summary>
        private lanvariaGridUI ogrdClients;
        private EColorGroup m_ColorGroup;
        private ContextMenu ppmClients;
        private MenuItem mniClientCall;
        private MenuItem mniClientSwitch;
        private ClientCollection m_Clients;
        private ClientGroupCollection m_ClientGroups;
        private ClientContactTypeCollection m_ContactTypes;
        /// <summary>
        /// Rows currently bound to the grid. Grid row handles map to indices in this list through
        /// GetDataSourceRowIndex, and RefreshData replaces the whole list on each reload.
        /// </summary>
        private ArrayList alRows = new ArrayList();
        private CClientInfo m_ClientInfo;
        private MenuItem mniClientAdd;
        private MenuItem mniClientDelete;
        private MenuItem mniClientEdit;
        private EventHandler OnMenuCallClick;
        private EventHandler OnMenuSwitchClick;
        private EventHandler OnMenuConfClick;
        private lanvariaLabel lblClients;
        private lanvariaLabel lblGroup;
        /// <summary>
        /// Group id used by the last RefreshData filter; Guid.Empty means no filter.
        /// </summary>
        private Guid m_GroupID = Guid.Empty;
        private MenuItem mniClientInviteConf;
        private MenuItem menuItem2;
        #endregion
    }

}
