/*
 * Lets the user pick a PKCS#12 certificate file and its password, and checks that the pair opens
 * as an X509Certificate2 before accepting it. btnFile_Click does the first check, stores the path,
 * file name and password, and redraws through internal_RefreshView. RefreshFields calls SaveData,
 * which starts internal_SaveFile on a worker thread and blocks on a ManualResetEvent until that
 * thread has checked the file again and either uploaded it or cleared the selection. The value "#"
 * in m_SelectedFilePath, set by RefreshView, tells SaveData there is no new file to upload. The
 * ISettingItem members restyle the child controls.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    public partial class CertX509 : UserControl, galriTra.Controls.ISettingItem
    {
        /// <summary>
        /// Prefix for every language key; each Lang.Get call appends a suffix such as "lblcert" and
        /// passes a built-in default text as the second argument.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.settings.sys.certx509.";

        #region ==================  CERTPROP  ==================

        /// <summary>
        /// SetLanguage runs right after InitializeComponent so the designer's placeholder texts are
        /// replaced before the control is shown; only the file button follows the colour group,
        /// while txtPass stays white.
        /// </summary>
        public CertX509(galriTra.Controls.EColorGroup cg)
        {
            InitializeComponent();

            SetLanguage();

            m_ColorGroup = cg;

            lblCertificate.ForeColor = Color.Black;

            #region [.set back & border color.]

            txtPass.BackColor = Color.White;

            #endregion

            btnFile.UseColorGroup = true;
            btnFile.ColorGroup = m_ColorGroup;
        }

        #endregion

        #region ==================  DISPOSE  ==================

        /// <summary>
        /// The designer's container is disposed only on explicit disposal; when disposing is false,
        /// control goes straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region ==================  SET LANGUAGE  ==================

        /// <summary>
        /// Default group, replaced by the constructor argument.
        /// </summary>
        private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Green;

        /// <summary>
        /// Texts containing {0} are filled later by string.Format: the join-failed text takes an
        /// exception message on a new line, the not-found text takes a path, and the password
        /// prompt takes a file name. The label and button get starting texts here until
        /// internal_RefreshView picks the right ones.
        /// </summary>
        private void SetLanguage()
        {
            lblCert.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblcert", "Серверный сертификат X.509 с private ключом");
            lblPass.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblpass", "Пароль к файлу сертификата");

            m_TextNotSet = lanvaria.Objects.Lang.Get(m_LangPref + "txtnotset", "Не выбран");
            lblCertificate.Text = m_TextNotSet;
            m_TextSelect = lanvaria.Objects.Lang.Get(m_LangPref + "btnselect", "Выбрать");
            m_TextChange = lanvaria.Objects.Lang.Get(m_LangPref + "btnchange", "Изменить");
            btnFile.Text = m_TextChange;
            m_TextInvalidCertificate = lanvaria.Objects.Lang.Get(m_LangPref + "txtinvalidcert", "Файл сертификата имеет некорректный формат");
            m_TextInvalidPassword = lanvaria.Objects.Lang.Get(m_LangPref + "txtinvalidpass", "Указанный пароль не подходит к файлу сертификата");
            m_TextInvalidCertOrPass = lanvaria.Objects.Lang.Get(m_LangPref + "txtinvalidcertorpass", "Файл сертификата имеет некорректный формат или неверно указан пароль");
            m_TextJoinFailed = lanvaria.Objects.Lang.Get(m_LangPref + "txtjoinfailed", "Не удалось привязать сертификат."
                + "\r\n{0}");
            m_TextFileNotFound = lanvaria.Objects.Lang.Get(m_LangPref + "txtfilenotfound", "Файл не найден: {0}");
            m_TextError = lanvaria.Objects.Lang.Get(m_LangPref + "txterror", "Ошибка");
            m_TextEnterPassword = lanvaria.Objects.Lang.Get(m_LangPref + "txtenterpwd", "Введите пароль для доступа к файлу сертификата '{0}'");
        }

        private string m_TextNotSet = "";
        private string m_TextSelect = "";
        private string m_TextChange = "";
        private string m_TextInvalidCertificate = "";
        private string m_TextInvalidPassword = "";
        private string m_TextInvalidCertOrPass = "";
        private string m_TextJoinFailed = "";
        private string m_TextFileNotFound = "";
        private string m_TextError = "";
        private string m_TextEnterPassword = "";

        #endregion

        #region ==================  REFRESH DATA  ==================

        /// <summary>
        /// m_IsFilled records that a refresh has started, so Load and VisibleChanged trigger only
        /// the first one; m_IsLoaded keeps Refresh from running before the Load event.
        /// </summary>
        bool m_IsFilled = false;
        bool m_IsLoaded = false;

        /// <summary>
        /// m_CertFile holds only a file name with no directory, and "" means none is chosen;
        /// m_CertPass mirrors the text of txtPass.
        /// </summary>
        private string m_CertFile;
        private string m_CertPass;

        private void this_Load(object sender, EventArgs e)
        {
            m_IsLoaded = true;
            if (!m_IsFilled)
            {
                internal_Refresh();
            }
        }

        /// <summary>
        /// Covers the case where Refresh cleared m_IsFilled while the control was hidden, so the
        /// deferred refresh runs once it becomes visible.
        /// </summary>
        private void this_VisibleChanged(object sender, EventArgs e)
        {
            if (!m_IsFilled && Visible)
            {
                internal_Refresh();
            }
        }

        /// <summary>
        /// Hides Control.Refresh instead of overriding it, so only calls made through a CertX509
        /// reference reach it. While the control is not loaded or not visible, it only clears
        /// m_IsFilled, which defers the work to the next Load or visibility change.
        /// </summary>
        public new void Refresh()
        {
            if (m_IsLoaded && Visible)
            {
                internal_Refresh();
            }
            else
            {
                m_IsFilled = false;
            }
        }

        void internal_Refresh()
        {
            // The flag is set before the thread starts, so a visibility change while that thread
            // runs does not start a second one.
            m_IsFilled = true;
            lanvaria.Service.ResourceCounter.StartThread(new ThreadStart(internal_LoadFromServer));
        }

        void internal_LoadFromServer()
        {
        }

        /// <summary>
        /// Full local path of the picked file: "#" means nothing new to save, and "" means nothing
        /// was picked or the last save check failed.
        /// </summary>
        public string SelectedFilePath
        {
            get { return m_SelectedFilePath; }
            set { m_SelectedFilePath = value; }
        }

        public string CertFile
        {
            get { return m_CertFile; }
            set { m_CertFile = value; }
        }

        public string CertPass
        {
            get { return m_CertPass; }
            set { m_CertPass = value; }
        }

        /// <summary>
        /// Callers set CertFile and CertPass first; the "#" marker makes a following SaveData skip
        /// the upload of an unchanged certificate.
        /// </summary>
        public void RefreshView()
        {
            m_SelectedFilePath = "#";
            internal_RefreshView();
        }
        /// <summary>
        /// An empty name shows the red not-set text with the "select" button; any other name is
        /// shown in green with the "change" button.
        /// </summary>
        void internal_RefreshView()
        {
            // on control..
            if (m_CertFile == "")
            {
                lblCertificate.Text = m_TextNotSet;
                lblCertificate.ForeColor = Color.Red;
                btnFile.Text = m_TextSelect;
            }
            else
            {
                lblCertificate.Text = m_CertFile;
                lblCertificate.ForeColor = Color.Green;
                btnFile.Text = m_TextChange;
            }
            txtPass.Text = m_CertPass;
        }

        /// <summary>
        /// SaveData runs first, so a newly picked file is checked and uploaded (blocking) before
        /// the fields are read back. When the path is "#" or "", m_CertFile keeps its value, which
        /// internal_SaveFile may already have cleared to "". A file whose name equals the not-set
        /// text counts as no file. Exceptions from Path.GetFileName are swallowed and leave
        /// m_CertFile unchanged.
        /// </summary>
        public void RefreshFields()
        {
            // from control..
            SaveData();
            try
            {
                if (m_SelectedFilePath != "#" && m_SelectedFilePath != "")
                {
                    m_CertFile = Path.GetFileName(m_SelectedFilePath);
                    if (m_CertFile == m_TextNotSet)
                    {
                        m_CertFile = "";
                    }
                }
            }
            catch (Exception ex)
            {
            }

            m_CertPass = txtPass.Text;
        }

        /// <summary>
        /// Created once and reused; the Reset in SaveData keeps a signal from an earlier save from
        /// releasing the next wait.
        /// </summary>
        ManualResetEvent m_SaveEvent = null;
        private string m_SavePass = "";
        /// <summary>
        /// Returns true on every path. The password is copied into m_SavePass on the UI thread so
        /// the worker thread never reads txtPass. The wait cursor is cleared in finally even if the
        /// wait throws. The initial "" is not "#", so a save before any pick or RefreshView still
        /// runs the file check, fails File.Exists, and shows the not-found warning.
        /// </summary>
        public bool SaveData()
        {
            if (m_SelectedFilePath == "#") return true;

            if (m_SaveEvent == null)
            {
                m_SaveEvent = new ManualResetEvent(false);
            }
            m_SaveEvent.Reset();
            m_SavePass = txtPass.Text;
            lanvaria.Service.ResourceCounter.StartThread(new ThreadStart(internal_SaveFile));

            Guid wcid = ClientStatic.CursorSet(System.Windows.Forms.Cursors.WaitCursor);
            try
            {
                ClientStatic.WaitForEvent(m_SaveEvent);
            }
            finally
            {
                ClientStatic.CursorClear(wcid);
            }
            return true;
        }

        /// <summary>
        /// Runs on a worker thread. Each failure hides the previous notification and shows one
        /// warning, then clears the path and name and posts the red error label to the UI thread
        /// with BeginInvoke. Success uploads the file instead.
        /// </summary>
        void internal_SaveFile()
        {
            bool ok = false;

            if (File.Exists(m_SelectedFilePath))
            {
                try
                {
                    // The object is built only to prove that the file and password match, and is
                    // then discarded.
                    X509Certificate2 xc = new X509Certificate2(m_SelectedFilePath, m_SavePass);
                    ok = true;
                }
                catch (System.Security.Cryptography.CryptographicException cex)
                {
                    // A CryptographicException here typically means a wrong password or unreadable
                    // PKCS#12 data; its message goes into the join-failed text.
                    ClientStatic.Log(cex);
                    ClientStatic.Notify.Hide(m_LastNotifyShown);
                    m_LastNotifyShown = ClientStatic.Notify.ShowWarning(string.Format(m_TextJoinFailed, cex.Message).Trim());
                }
                catch (Exception ex)
                {
                    ClientStatic.Log(ex);
                    ClientStatic.Notify.Hide(m_LastNotifyShown);
                    m_LastNotifyShown = ClientStatic.Notify.ShowWarning(m_TextInvalidCertificate);
                }
            }
            else
            {
                ClientStatic.Notify.Hide(m_LastNotifyShown);
                m_LastNotifyShown = ClientStatic.Notify.ShowWarning(string.Format(m_TextFileNotFound, m_SelectedFilePath).Trim()); // .Trim() не даст не вставиться строке, если наименование пустое
            }
            if (!ok)
            {
                m_SelectedFilePath = "";
                m_CertFile = "";

                BeginInvoke(new MethodInvoker(delegate
                {
                    lblCertificate.Text = m_TextError;
                    lblCertificate.ForeColor = Color.Red;
                }));
            }
            else
            {
                // For example, C:\certs\server.pfx is uploaded as Certificates\server.pfx.
                string remote_file = string.Format(@"Certificates\{0}",
                    Path.GetFileName(m_SelectedFilePath));
                ClientStatic.Files_UploadToServer(m_SelectedFilePath, remote_file, true);
            }

            // Signalled on success and on failure alike, so SaveData's wait always ends after the
            // outcome is known and any upload has returned.
            if (m_SaveEvent != null)
            {
                m_SaveEvent.Set();
            }
        }

        #endregion

        #region ==================  BROWSE  ==================

        private string m_SelectedFilePath = "";

        /// <summary>
        /// Id of the last warning shown; each new warning first hides this one, so only one stays
        /// visible.
        /// </summary>
        Guid m_LastNotifyShown = Guid.Empty;

        // file select
        private void btnFile_Click(object sender, EventArgs e)
        {
            // Multiselect is on, but only the first chosen file is used. The starting folder comes
            // from the registry value "CertificateDirDefault" and falls back to the Personal
            // folder when that directory no longer exists.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            string filter_language = lanvaria.Objects.Lang.Get(m_LangPref + "pfx", "Файлы сертификата PKCS#12");
            ofd.Filter = filter_language + " (*.pfx)|*.pfx";
            ofd.Multiselect = true;

            string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string last_selected_dir = ClientStatic.Registry_GetString("CertificateDirDefault", personalFolder);
            if (!Directory.Exists(last_selected_dir))
            {
                last_selected_dir = personalFolder;
            }
            ofd.InitialDirectory = last_selected_dir;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string filePath = ofd.FileNames[0];
                string dirname = Path.GetDirectoryName(filePath);
                ClientStatic.Registry_Set("CertificateDirDefault", dirname);

                string pass = txtPass.Text;
                // Two tries: the current txtPass text, then one typed password. For example, the
                // first attempt throws CryptographicException, tries drop to 1, and the prompt
                // appears; on OK, continue jumps to the while test (1 > 0) and the typed password
                // is tried. If that attempt also fails, tries are 0, so the warning is shown and
                // the loop breaks. Cancel leaves the loop without changes.
                int pass_tryes = 2;
                do
                {
                    pass_tryes--;

                    try
                    {
                        // The fields change only after this succeeds, so a failed pick keeps the
                        // earlier selection.
                        X509Certificate2 xc = new X509Certificate2(filePath, pass);

                        m_SelectedFilePath = filePath;
                        m_CertFile = Path.GetFileName(m_SelectedFilePath);
                        m_CertPass = pass;

                        internal_RefreshView();
                    }
                    catch (System.Security.Cryptography.CryptographicException cex) // неверный пароль или прочее
                    {
                        if (pass_tryes > 0)
                        {
                            string pwd_text = string.Format(m_TextEnterPassword, Path.GetFileName(filePath));
                            System.Windows.Forms.DialogResult pwd_dr = lanvariaMB.ShowInput(pwd_text);
                            if (pwd_dr == DialogResult.OK)
                            {
                                pass = lanvariaMB.TextValue;
                                continue;
                            }
                            else
                            {
                                break; // exit: выход по отмене
                            }
                        }
                        else
                        {
                            ClientStatic.Log(cex);
                            ClientStatic.Notify.Hide(m_LastNotifyShown);
                            m_LastNotifyShown = ClientStatic.Notify.ShowWarning(String.Format(m_TextJoinFailed, cex.Message).Trim());
                        }
                    }
                    catch (Exception ex)
                    {
                        // For a non-cryptographic failure, continue retries with the same password
                        // while tries remain.
                        ClientStatic.Log(ex);
                        ClientStatic.Notify.Hide(m_LastNotifyShown);
                        m_LastNotifyShown = ClientStatic.Notify.ShowWarning(m_TextInvalidCertificate);
                        continue;
                    }

                    break; // for: прочее
                }
                while (pass_tryes > 0);
            }
        }

        #endregion

        #region ==================  ISETTINGITEM  ==================

        public event MethodInvoker OnModified;

        /// <summary>
        /// m_ElementBackColor and m_LabelColor keep the last assigned values; the setters also
        /// apply them at once.
        /// </summary>
        private Color m_ElementBackColor = Color.White;
        public Color ColorElementBack
        {
            set
            {
                m_ElementBackColor = value;
                txtPass.BackColor = value;
            }
        }

        private Color m_LabelColor = Color.Gray;
        public Color ColorLabelText
        {
            set
            {
                m_LabelColor = value;
                lblCert.ForeColor = value;
                lblPass.ForeColor = value;
            }
        }

        /// <summary>
        /// txtPass is the only child control with disabled styling.
        /// </summary>
        public Color ColorElementDisabledBack
        {
            set
            {
                this.txtPass.DisabledBackColor = value;
            }
        }

        public Control MainControl
        {
            get { return null; }
        }

        public object Value
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public Color ColorBack
        {
            set
            {
                this.BackColor = value;
            }
        }

        public bool Checked
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public Color ColorElementBorder
        {
            set
            {
                // The same colour is used for the normal and the disabled border.
                txtPass.BorderColor = value;
                this.txtPass.DisabledBorderColor = value;
            }
        }

        public Color ColorElementText
        {
            set
            {
                this.txtPass.ForeColor = Color.Black;
            }
        }

        #endregion
    }
}
