/*
 * Hosts the administrator page for client forms: a form list and, after a double click on an
 * entry, a four-step editor (general information, form body, rights, save). The header tab panel
 * decides which panel is visible. atpHeader_TabChange maps the tab index to an editor while
 * editing mode is on, and to the list otherwise. HeaderSelect switches between the two modes. All
 * editors share m_ClientForm. Saving copies editor data into it with PrepareFormToSave, stores the
 * record through ClientStatic.CP, writes the XML file under the startup folder and, for a server
 * save, uploads that file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Threading;                           
using System.IO;
using System.Text;
using System.Net;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using galriTra.Controls;

namespace galriTra.Admin.ClientForms
{
    /// <summary>
    /// Страница Формы клиентов.
    /// </summary>
    public class ClientFormsControl : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
    {
        private galriTra.Controls.lanvariaTabPanel atpHeader;
        private System.Windows.Forms.Panel pnlContainer;

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// True while the editor tabs are shown and false while the form list is shown;
        /// HeaderSelect sets it and atpHeader_TabChange reads it.
        /// </summary>
        private bool m_IsShowInfo = false;
        private CClientForm m_ClientForm = null;                //переменная, для хранения текущей выбранной клиентской формы
        private UserControl m_ActiveControl = null;             //Переменная для хранения текущего панельного объекта
        /// <summary>
        /// Holds the four editors in the order InitTabPage adds them; it is used to hand each
        /// editor the selected form and to clear all of them.
        /// </summary>
        private ArrayList m_Editors;                            //Массив интерфейсов Редакторов

        private ClientFormList m_ClientFormList = null;
        private ClientFormEditorCommon m_EditorCommon = null;
        private ClientFormEditorForm m_EditorForm = null;
        private ClientFormEditorRights m_EditorRights = null;
        private ClientFormEditorCheck m_EditorCheck = null;

        /// <summary>
        /// Read-only access to the shared form; the save paths pass it to SaveFormBodyToClientSide
        /// after PrepareFormToSave has made sure it is not null.
        /// </summary>
        private CClientForm ClientForm
        {
            get { return m_ClientForm; }
        }

        /// <summary>
        /// Создание страницы
        /// </summary>
        public ClientFormsControl()
        {
            InitializeComponent();

            // Capacity 4 matches the four editors added below.
            m_Editors = new ArrayList(4);

            //Первая страница. панель списка клиентских форм
            m_ClientFormList = new ClientFormList();
            m_ClientFormList.FormListDblClick += new FormListEventHandler(ClientFormList_FormListDblClick);
            m_ClientFormList.Dock = DockStyle.Fill;
            // The list is left visible, while every editor is hidden in InitTabPage, so the list
            // is what shows first.
            m_ClientFormList.Parent = pnlContainer;
            
            //Вторая страница. панель общих сведений
            m_EditorCommon = new ClientFormEditorCommon();
            InitTabPage(m_EditorCommon);

            //Третья страница. панель редактирования формы
            m_EditorForm = new ClientFormEditorForm();
            InitTabPage(m_EditorForm);

            //Четвертая страница. панель прав
            m_EditorRights = new ClientFormEditorRights();
            InitTabPage(m_EditorRights);

            //Пятая страница. панель сохранения
            m_EditorCheck = new ClientFormEditorCheck();
            InitTabPage(m_EditorCheck);
        }

        /// <summary>
        /// Docks the editor into the container, hides it and registers it in m_Editors. It also
        /// sets m_ActiveControl, so after construction that field points at the last editor added,
        /// and the first tab change compares against it.
        /// </summary>
        private void InitTabPage(IClientFormEditor Editor)
        {
            // The check branch subscribes through the m_EditorCheck field rather than Editor,
            // which works only because the constructor assigns that field before calling this
            // method.
            if(Editor is ClientFormEditorCheck)
            {
                // The save editor ends the wizard, so it raises save and exit events instead of
                // Next and Cancel.
                m_EditorCheck.OnSaveLocal += new handler_SaveLocal(Editor_SaveLocalClick);
                m_EditorCheck.OnSaveServer += new handler_SaveServer(Editor_SaveServerClick);
                m_EditorCheck.OnExit += new handler_Exit(Editor_ExitClick);
            }
            else
            {
                Editor.NextClick += new System.EventHandler(Editor_NextClick);
                Editor.CancelClick += new System.EventHandler(Editor_CancelClick);
            }
            Editor.Visible = false;
            Editor.Dock = DockStyle.Fill;
            Editor.Parent = this.pnlContainer;
            // At construction m_ClientForm is still null; editors get the real form later, in
            // ClientFormList_FormListDblClick.
            Editor.ClientForm = m_ClientForm;
            m_Editors.Add(Editor);
            m_ActiveControl = Editor as UserControl;
        }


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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.atpHeader = new galriTra.Controls.lanvariaTabPanel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();

            this.atpHeader.ActiveTabIndex = -1;
            this.atpHeader.BackColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.atpHeader.Caption = "Формы клиентов";
            this.atpHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.atpHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.atpHeader.Location = new System.Drawing.Point(0, 0);
            this.atpHeader.Name = "atpHeader";
            this.atpHeader.Size = new System.Drawing.Size(640, 84);
            this.atpHeader.TabIndex = 0;
            this.atpHeader.TabChange += new System.EventHandler(this.atpHeader_TabChange);

            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 84);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(640, 396);
            this.pnlContainer.TabIndex = 1;

            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.atpHeader);
            this.Name = "ClientFormsControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.Load += new System.EventHandler(this.ClientFormsControl_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// При изменении заголовка
        /// </summary>
        private void atpHeader_TabChange(object sender, System.EventArgs e)
        {
            // The previous panel is remembered so it can be hidden only after the new one is
            // shown.
            UserControl prevActiveControl = m_ActiveControl;
            if (m_IsShowInfo)
            {
                IClientFormEditor newEditor = null;
                // Indices 0–3 follow the tab order added in HeaderSelect(true). Any other index
                // leaves newEditor null, so no editor is shown and the previous panel is still
                // hidden.
                switch (this.atpHeader.ActiveTabIndex)
                {
                    case 0:
                        newEditor = m_EditorCommon;
                        break;
                    case 1:
                        newEditor = m_EditorForm;
                        break;
                    case 2:
                        newEditor = m_EditorRights;
                        break;
                    case 3:
                        newEditor = m_EditorCheck;
                        break;
                }//switch
                m_ActiveControl = newEditor as UserControl;
                // Each tab switch pushes the current name and lists from the general editor into
                // the form editor, so the form tab reflects edits made on the first tab.
                RefreshFormData();
            }
            else
            {
                // In list mode there is only one tab, so any tab change shows the list.
                m_ActiveControl = m_ClientFormList;
            }
            if (m_ActiveControl != prevActiveControl)
            {
                if (m_ActiveControl != null)
                {
                    m_ActiveControl.Show();
                }
                if (prevActiveControl != null)
                {
                    prevActiveControl.Hide();
                }
            }
        }//atpHeader_TabChange

        /// <summary>
        /// Двойной клик в гриде, начало редактирования
        /// </summary>
        private void ClientFormList_FormListDblClick(CClientForm ClientForm)
        {
            // The chosen form becomes the shared form and is passed to every editor before the
            // tabs are rebuilt, so the editors see it when they load their data.
            m_ClientForm = ClientForm;
            foreach(IClientFormEditor Editor in m_Editors)
            {
                Editor.ClientForm = ClientForm;
            }
            HeaderSelect(true);
        }//ClientFormList_FormListDblClick

        /// <summary>
        /// Инициализация заголовка при загрузке
        /// </summary>
        private void ClientFormsControl_Load(object sender, System.EventArgs e)
        {
            // On load the control starts in list mode, which also clears any form state.
            HeaderSelect(false);
        }

        /// <summary>
        /// Клик кнопки - Дальше
        /// </summary>
        private void Editor_NextClick(object sender, System.EventArgs e)
        {
            // Advances one tab. Only the first three editors raise NextClick, so from the rights
            // tab (index 2) it reaches at most the save tab (index 3).
            atpHeader.ActiveTabIndex++;
            RefreshFormData();
        }//Editor_NextClick

        /// <summary>
        /// Клик кнопки - Отмена
        /// </summary>
        private void Editor_CancelClick(object sender, System.EventArgs e)
        {
            HeaderSelect(false);
        }//Editor_CancelClick

        /// <summary>
        /// Сохранение только локально
        /// </summary>
        private void Editor_SaveLocalClick()
        {
            // An empty name is rejected before the character check, because CheckName itself
            // accepts an empty string.
            if (m_EditorCommon.FormName == string.Empty)
            {
                ClientStatic.Notify.ShowError("Название формы не должно быть пустым");
                return;
            }
            if (CheckName(m_EditorCommon.FormName))
            {
                if (null != ClientStatic.CP)
                {
                    PrepareFormToSave();
                    // Stamping VersionClient with the current time makes it later than
                    // VersionServer. ClientFormUtils.GetFormBody then takes its "VersionClient <
                    // VersionServer is false" branch and reads the local file instead of
                    // downloading.
                    m_ClientForm.VersionClient = DateTime.Now;

                    // The form record is saved first, and then the XML body is written to the
                    // local forms folder.
                    ClientStatic.CP.Admin_ClientForms_Save(m_ClientForm);
                    SaveFormBodyToClientSide(ClientForm);
                }
            }//if
            else
            {
                ClientStatic.Notify.ShowError("В названии формы не должно присутствовать символов «\":?*<>/\\|».");
            }
        }//Editor_SaveLocalClick

        /// <summary>
        /// Сохранение на сервере
        /// </summary>
        private void Editor_SaveServerClick()
        {
            if(m_EditorCommon.FormName == string.Empty) 
            { 
                ClientStatic.Notify.ShowError("Название формы не должно быть пустым");
                return;
            }
            if (CheckName(m_EditorCommon.FormName))
            {
                PrepareFormToSave();
                // A server save stamps VersionServer instead, so other clients whose VersionClient
                // is older will download the file in ClientFormUtils.GetFormBody.
                m_ClientForm.VersionServer = DateTime.Now;

                ClientStatic.CP.Admin_ClientForms_Save(m_ClientForm);
                // Returns the relative path of the written file, or an empty string when writing
                // failed or the file mutex was busy.
                string rel_path = SaveFormBodyToClientSide(ClientForm);

                DateTime dt = new DateTime();
                byte[] b = null;
                // Reads back the file just written, as bytes plus its timestamp. f_len > 0 gates
                // the upload.
                long f_len = ClientStatic.GetFileFromPath(Application.StartupPath + rel_path, out dt, out b);
                if (f_len > 0)
                {
                    string desc = rel_path;
                    // Uploads to the same relative path shape (forms folder + name + ".xml") that
                    // ClientFormUtils.GetFormBody later downloads from.
                    ClientStatic.CP.PutFileToRelativePath(desc, dt, b);
                }


                ClientStatic.Notify.ShowInfo("Сохранение на сервер успешно\n произведено");
            }//if
            else 
            {
                ClientStatic.Notify.ShowError("В названии формы не должно присутствовать символов «\":?*<>/\\|».");
            }
        }//Editor_SaveServerClick


        /// <summary>
        /// Клик кнопки - Выход
        /// </summary>
        private void Editor_ExitClick()
        {
            HeaderSelect(false);
        }//Editor_ExitClick


        #region Interface Implementation

        /// <summary>
        /// KeyDownFromMainForm
        /// </summary>
        /// <param name="e">System.Windows.Forms.KeyEventArgs</param>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            // Keys go only to the active panel, and only if that panel implements IClientKeyDown;
            // otherwise they are dropped.
            IClientKeyDown item = m_ActiveControl as IClientKeyDown;
            if (null != item)
            {
                item.KeyDownFromMainForm(e);
            }//if
            item = null;
        }//KeyDownFromMainForm

        #endregion






        #region Private Methods

        /// <summary>
        /// Управление заголовком
        /// </summary>
        private void HeaderSelect(bool b)
        {
            // The mode flag is set before the tabs are rebuilt, so any tab change raised during
            // the rebuild already sees the new mode.
            m_IsShowInfo = b;
            atpHeader.ClearTabs();

            if (b)
            {
                atpHeader.Caption = "Редактирование формы клиента";
                // The order of these tabs must match the indices in atpHeader_TabChange's switch.
                atpHeader.AddTab("Общие сведения");
                atpHeader.AddTab("Форма");
                atpHeader.AddTab("Права");
                atpHeader.AddTab("Сохранение");
                atpHeader.ActiveTabIndex = 0;

                // Загружать данные
                m_EditorRights.RefreshData();
            }//if
            else
            {
                // Leaving edit mode drops the shared form and clears every editor, so the next
                // edit starts empty.
                m_ClientForm = null;
                foreach (IClientFormEditor Editor in m_Editors)
                {
                    Editor.Clear();
                }

                atpHeader.Caption = "Формы клиентов";
                atpHeader.AddTab("Формы");
            }//else
            // In the designer the method stops before selecting a tab.
            if (DesignMode) return;
            
            atpHeader.ActiveTabIndex = 0;
        }//HeaderSelect

        /// <summary>
        /// Подготовка полей для сохранения
        /// </summary>
        private void PrepareFormToSave()
        {
            // When no form is held, a new one is built from the entered name and the current
            // user's ID.
            if (m_ClientForm == null)
            {
                m_ClientForm = new CClientForm(m_EditorCommon.FormName, ClientStatic.User.ID);
            }
            // The name is always overwritten from the general editor, so a rename takes effect on
            // save.
            m_ClientForm.Name = m_EditorCommon.FormName;

            //Подготовка списков
            m_ClientForm.Lists.Clear();
            foreach (CClientFormList cfl in m_EditorCommon.FormLists)
            {
                m_ClientForm.Lists.Add(cfl);
            }

            //Тело формы
            m_ClientForm.FormBody = m_EditorForm.FormBody;

            //Права на изменеие данных формы
            m_ClientForm.RigthEditFormData.Clear();
            // Both right lists are cleared first because SetRigths only appends.
            m_ClientForm.RigthEditForm.Clear();
            SetRigths(m_EditorRights.TreeEditDataRigths, m_ClientForm.RigthEditFormData);
            //Права на изменеие самой формы
            SetRigths(m_EditorRights.TreeEditFormRigths, m_ClientForm.RigthEditForm);
        }//PrepareFormToSave

        /// <summary>
        /// Проверка имени формы на отсутствие недопустимых символов
        /// </summary>
        /// <param name="name">имя формы</param>
        private bool CheckName(string name)
        {
            // The character class matches any of : ? * \ / > < " |. For example, "Заявка" passes,
            // while "a/b" matches and returns false.
            System.Text.RegularExpressions.Regex r_check = new System.Text.RegularExpressions.Regex(@"[:\?\*\\\/><""|]");
            return !r_check.IsMatch(name);
        }//CheckName

        /// <summary>
        /// Перенос данных из визуального дерева в массивы прав
        /// </summary>
        private void SetRigths(galriTra.Controls.TreeSimpleItemCollection TreeItems, System.Collections.ArrayList ClientFormRigths)
        {
            // Expects TreeItems[0] to be a root whose children are catalogs, each holding checked
            // items. A catalog with no children list is skipped.
            galriTra.Controls.TreeSimpleItemInfo ContainerItem = TreeItems[0];
            if (ContainerItem.Children != null)
            {
                foreach (galriTra.Controls.TreeSimpleItemInfo Catalog in ContainerItem.Children)
                {
                    if (Catalog.Children != null)
                    {
                        //если отмечены все дочерние элементы, сохраняем контейнер
                        bool contain_all = true;
                        foreach (galriTra.Controls.TreeSimpleItemInfo Item in Catalog.Children)
                        {
                            if (!Item.Checked)
                            {
                                contain_all = false;
                                break;
                            }
                        }//foreach
                        // A checked catalog whose children are all checked is stored as one entry:
                        // the catalog GUID with flag true. Otherwise each checked child is stored
                        // with flag false. For example, a catalog with A and B both checked gives
                        // one catalog entry; with B unchecked it gives only (A, false).
                        if (contain_all && Catalog.Checked)
                        {
                            if (Catalog.Tag != null)
                            {
                                Guid KeyCatalog = (Guid)(Catalog.Tag);
                                CClientFormRigth cfr = new CClientFormRigth(KeyCatalog, true);
                                ClientFormRigths.Add(cfr);
                            }
                        }//if
                        else
                        {
                            foreach (galriTra.Controls.TreeSimpleItemInfo Item in Catalog.Children)
                            {
                                if (Item.Checked)
                                {
                                    Guid KeyItem = (Guid)(Item.Tag);
                                    CClientFormRigth cfr = new CClientFormRigth(KeyItem, false);
                                    ClientFormRigths.Add(cfr);
                                }
                            }//foreach
                        }//else
                    }//if
                }//foreach
            }//if
        }//SetRigths


        /// <summary>
        /// Создание и сохранение XML файла формы
        /// </summary>
        /// <param name="ClientForm">объект типа CClientForm</param>
        private string SaveFormBodyToClientSide(CClientForm ClientForm)
        {
            XmlTextWriter xmlFile = null;
            string ret = "";
            // The same absolute path that ClientFormUtils.ClientFormFileLocalAbsPath builds, so
            // the reader finds what is written here.
            string FileName = Application.StartupPath + StaticFunctions.GetClientFormsPath() + Path.DirectorySeparatorChar + ClientForm.Name + ".xml";
            // A named system-wide mutex, held together with WaitOne(0), lets only one process
            // write form files at a time. WaitOne(0, true) returns at once, and false while
            // another process holds it.
            Mutex mt = new Mutex(true, "Global\\ClientForms");  //Делаем чтобы только один процесс мог сохранить файл
            bool can = mt.WaitOne(0, true);

            if (can)
            {
                try
                {
                    string strFolder = System.IO.Path.GetDirectoryName(FileName);
                    if (!Directory.Exists(strFolder))
                    {
                        Directory.CreateDirectory(strFolder);
                    }
                    // Any existing file is deleted so the writer starts from an empty file.
                    if (File.Exists(FileName))
                    {
                        File.Delete(FileName);
                    }

                    // Encoding.Unicode writes the file as UTF-16.
                    xmlFile = new XmlTextWriter(FileName, Encoding.Unicode);
                    xmlFile.Formatting = Formatting.Indented;

                    //Note: document-level methods must occur before the elements they apply to
                    xmlFile.WriteStartDocument();
                    string LastWriteUser = ClientStatic.User.NonEmptyName;
                    double FormVersion = ClientForm.GetFormVersion();
                    
                    string FileVersion = "2.0";//Метка версии файла формы
                    
                    // ClientFormUtils.GetFileBodyFromLocal reads the declaration and then this
                    // root element before handing the reader to DataForm.ReadFromXml, so the
                    // declaration must stay first and the root must stay the first element.
                    xmlFile.WriteStartElement("lanvaria");
                    xmlFile.WriteAttributeString("Version", FileVersion);
                    // The same FormVersion value is passed to WriteToXml below and is read back
                    // through GetFormVersion when loading.
                    xmlFile.WriteAttributeString("FormVersion", FormVersion.ToString());
                    xmlFile.WriteAttributeString("LastWriteUser", LastWriteUser);
                    xmlFile.WriteAttributeString("LastWriteServer", Dns.GetHostName());
                    xmlFile.WriteAttributeString("LastWriteDate", DateTime.Now.ToString());
                    xmlFile.WriteStartElement("FormProps");
                    // IsNull is written as "True" or "False" (bool.ToString), and the body is
                    // written only when it exists.
                    if (ClientForm.FormBody == null)
                    {
                        xmlFile.WriteAttributeString("IsNull", true.ToString());
                    }
                    else
                    {
                        xmlFile.WriteAttributeString("IsNull", false.ToString());
                        ClientForm.FormBody.WriteToXml(xmlFile, FormVersion);
                    }//else
                    xmlFile.WriteEndElement();
                    xmlFile.WriteEndDocument();


                    //возвращаем относительный путь в случае успеха
                    ret = StaticFunctions.GetClientFormsPath() + Path.DirectorySeparatorChar + ClientForm.Name + ".xml";
                }
                catch (Exception exc)
                {
                    ClientStatic.Log("ClientForm SaveFile", exc);
                    ClientStatic.Log("ClientForm SaveFile filename='" + FileName + "'");
                    lanvariaMB.ShowError("Не могу сохранить клиентскую форму.\n\nОписание:\n" + exc.ToString());
                }
                finally
                {
                    // The writer is flushed and closed, and the mutex released, whether writing
                    // succeeded or failed.
                    if (xmlFile != null)
                    {
                        xmlFile.Flush();
                        xmlFile.Close();
                        xmlFile = null;
                    }
                    mt.ReleaseMutex();
                    mt.Close();
                    mt = null;
                }
            }
            else
            {
                ClientStatic.Notify.ShowError("Ошибка доступа к файловой системе.\nПовторите попытку сохранения");
            }
            return ret;
        }


        /// <summary>
        /// Вывод измененных данных о форме
        /// </summary>
        private void RefreshFormData()
        {
            // A form that is not yet saved gets Guid.Empty as its id in the form editor's data.
            if(m_ClientForm!=null)
            {
                m_EditorForm.FormData.Id = m_ClientForm.Id;
            }
            else
            {
                m_EditorForm.FormData.Id = System.Guid.Empty;
            }
            m_EditorForm.FormData.Name = m_EditorCommon.FormName;

            // The lists are copied item by item from the general editor, replacing what the form
            // editor held.
            m_EditorForm.FormData.Lists.Clear();
            foreach (CClientFormList l in m_EditorCommon.FormLists)
            {
                m_EditorForm.FormData.Lists.Add(l);
            }
        }
        #endregion

        /// <summary>
        /// Show and hide notifications reach only the form editor; the other panels ignore them.
        /// </summary>
        public void ClientShow()
        {
            if (null != m_EditorForm)
            {
                m_EditorForm.ClientShow();
            }
        }

        public void ClientHide()
        {
            if (null != m_EditorForm)
            {
                m_EditorForm.ClientHide();
            }
        }
    }
}
