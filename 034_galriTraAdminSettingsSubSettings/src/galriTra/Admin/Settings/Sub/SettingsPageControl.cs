/*
 * Hosts one system settings page above a bottom button bar offering Default, Save and Cancel. The
 * constructor fills the bar, subscribes to its press event and docks a SystemSettingsControl into
 * the main panel, recording it as the current control. Each press goes through one handler. It
 * disables the pressed button, calls the page's save, reload or defaults method, shows a localized
 * notice and re-enables the button. Key and mouse-wheel events forwarded from the main form go to
 * the button bar and to the current control respectively.
 */
#region

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.Sockets;
using lanvaria.Objects;
using lanvaria.SrvLib;
using galriTra.Controls;

#endregion

namespace galriTra.Admin.Settings.Sub
{
    public class SettingsPageControl : System.Windows.Forms.UserControl, IClientKeyDown, IoktellMouseWheel
    {
        #region Members
        /// <summary>
        /// Prefix joined with "notify.*" keys to build localization keys, e.g.
        /// "cli.modules.admin.settings.notify.saved".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.settings.";

        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private System.Windows.Forms.Panel MainPanel;

        /// <summary>
        /// Receives forwarded mouse-wheel events; the constructor sets it to the settings page.
        /// </summary>
        private System.Windows.Forms.Control m_CurrentControl = null;
        /// <summary>
        /// The page whose SaveToServer, ReloadFromServer and LoadDefaults the button handler calls;
        /// it is created in the constructor, and the handler relies on it being set by then.
        /// </summary>
        private galriTra.Admin.Settings.Sub.Settings.SystemSettingsControl SysSet = null;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        #endregion

        #region Init
        public SettingsPageControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            SetLanguage();

            string caption = "";
            caption = Lang.Get("cli.buttons.default", "По умолчанию");
            // Each button holds a caption, a hotkey label, the key combination and its EButtons
            // value cast to int; that int is the tag the press handler casts back to EButtons.
            ButtonBar.LeftButtons.Add
                (new galriTra.Controls.ButtonProperty
                (caption, "Ctrl+D", Keys.Control | Keys.D, (int)EButtons.Default));

            caption = Lang.Get("cli.buttons.save", "Сохранить");
            ButtonBar.RightButtons.Add
                (new galriTra.Controls.ButtonProperty
                (caption, "F2", Keys.F2, (int)EButtons.Save));

            caption = Lang.Get("cli.buttons.cancel", "Отмена");
            ButtonBar.RightButtons.Add
                (new galriTra.Controls.ButtonProperty
                (caption, "Esc", Keys.Escape, (int)EButtons.Cancel));

            // Without this subscription the buttons and their hotkeys would do nothing.
            ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(ButtonBar_OnButtonPressed);

            //Создаём элемент страницы настроек
            SysSet = new galriTra.Admin.Settings.Sub.Settings.SystemSettingsControl();
            SysSet.Dock = DockStyle.Fill;
            SysSet.Visible = true;
            // Setting Parent adds the page to MainPanel, where Fill docking sizes it to the area
            // above the bottom-docked button bar.
            SysSet.Parent = MainPanel;
            m_CurrentControl = SysSet;
        }
        /// <summary> 
        /// Clean up any resources being used.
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
        #endregion

        #region Visual Studio Generated
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.NoAdmin;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Location = new System.Drawing.Point(0, 269);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.Size = new System.Drawing.Size(488, 59);
            this.ButtonBar.TabIndex = 1;
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(488, 269);
            this.MainPanel.TabIndex = 2;
            // 
            // SettingsPageControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "SettingsPageControl";
            this.Size = new System.Drawing.Size(488, 328);
            this.ResumeLayout(false);

        }
        #endregion

        private void SetLanguage()
        {
        }

        #region Event Handlers
        /// <summary>
        /// Tag is the int registered with the button. A value outside the three cases does nothing
        /// beyond the disable and re-enable.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            try
            {
                // Keeps the same action from being started again while it runs; the finally block
                // re-enables the button even if a call throws.
                ButtonBar.ChangeButtonEnable((int)Tag, false);

                bool res;
                switch ((EButtons)Tag)
                {

                    case EButtons.Save:
                        // Saving happens only when this check returns true; otherwise the branch
                        // ends with no save and no notification.
                        if (ClientStatic.BlockAdmin_Check(false))
                        {
                            res = SysSet.SaveToServer();
                            // Runs after every attempted save, whether it succeeded or failed.
                            ClientStatic.MergeSettings();
                            if (res)
                            {
                                string message = "Настройки сохранены";
                                // Lang.Get returns a localized text for the key, with the built-in
                                // text as the fallback.
                                message = Lang.Get(m_LangPref + "notify.saved", message);

                                ClientStatic.Notify.ShowInfo(message);
                            }
                            else
                            {
                                string message = "При сохранении настроек возникла ошибка";
                                message = Lang.Get(m_LangPref + "notify.errorsaving", message);

                                ClientStatic.Notify.ShowError(message);
                            }
                        }
                        break;
                    case EButtons.Cancel:
                        // Discards edits on the page by loading the stored settings back from the
                        // server.
                        res = SysSet.ReloadFromServer();
                        if (res)
                        {
                            string message = "Изменения отменены";
                            message = Lang.Get(m_LangPref + "notify.canceled", message);

                            ClientStatic.Notify.ShowInfo(message);
                        }
                        else
                        {
                            string message = "При загрузке настроек возникла ошибка";
                            message = Lang.Get(m_LangPref + "notify.errorloading", message);

                            ClientStatic.Notify.ShowError(message);
                        }
                        break;
                    case EButtons.Default:
                        res = SysSet.LoadDefaults();
                        if (res)
                        {
                            string message = "Загружены настройки по умолчанию";
                            message = Lang.Get(m_LangPref + "notify.loadeddefaults", message);

                            ClientStatic.Notify.ShowInfo(message);
                        }
                        else
                        {
                            // Shares the errorloading key and text with the Cancel branch, so both
                            // failures show the same message.
                            string message = "При загрузке настроек возникла ошибка";
                            message = Lang.Get(m_LangPref + "notify.errorloading", message);

                            ClientStatic.Notify.ShowError(message);
                        }
                        break;
                }
            }
            finally
            {
                ButtonBar.ChangeButtonEnable((int)Tag, true);
            }
        }

        #endregion

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            // Passes key events to the button bar, which holds the Ctrl+D, F2 and Esc combinations
            // registered in the constructor.
            ButtonBar.KeyDownFromMainForm(e);
        }

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            // Forwarded only when the current page implements the wheel interface; otherwise the
            // event is dropped.
            if (m_CurrentControl is IoktellMouseWheel)
                (m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
        }
    }
}
