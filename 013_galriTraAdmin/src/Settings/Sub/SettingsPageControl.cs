/*
 * Settings page control that hosts a system settings editor above a bottom button bar with Save,
 * Cancel and an optional Defaults button. The constructor builds the layout, adds the buttons,
 * subscribes to their presses and docks the editor into the main panel. Each press is dispatched
 * to the editor's save, reload or defaults method, and a localized notification reports the
 * boolean result. Key presses and mouse wheel events forwarded from the main form go to the button
 * bar and to the hosted control respectively.
 */
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using System.Drawing;
using lanvaria;

namespace galriTra.Admin.Settings.Sub
{
    public class SettingsPageControl : UserControl, IClientKeyDown, IoktellMouseWheel
    {
        /// <summary>
        /// Prefix for localization keys; for example, m_LangPref + "notify.saved" gives
        /// "cli.modules.admin.settings.notify.saved".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.settings.";

        // Костыль для прокрутки по колесу мыши
        private Control m_CurrentControl;

        /// <summary>
        /// The hosted editor that every button action is carried out on.
        /// </summary>
        galriTra.Admin.Settings.Sub.Settings.SystemSettingsControl SysSet;

        private lanvariaButtonBar ButtonBar;
        private Panel MainPanel;

        public SettingsPageControl()
        {
            InitializeComponent();
            SetLanguage();

            string caption = "";
            // The Defaults button is added only when this app setting evaluates to true, with
            // false passed as the fallback, so without the setting the bar shows only Save and
            // Cancel.
            if (Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["ShowSettingsDefaultsButton"], false))
            {
                caption = Lang.Get("cli.buttons.default", "По умолчанию");
                // Its hotkey, Ctrl+D, is combined with the Keys.Control modifier flag and matched
                // through KeyDownFromMainForm.
                ButtonBar.LeftButtons.Add(new ButtonProperty(caption, "Ctrl+D", Keys.D | Keys.Control, ButtonTag.Defaults));
            }
            
            caption = Lang.Get("cli.buttons.save", "Сохранить");
            ButtonBar.RightButtons.Add(new ButtonProperty(caption, "F2", Keys.F2, ButtonTag.Save));
            caption = Lang.Get("cli.buttons.cancel", "Отмена");
            ButtonBar.RightButtons.Add(new ButtonProperty(caption, "Esc", Keys.Escape, ButtonTag.Cancel));

            // Subscribed after all buttons are added, so every button's tag reaches the handler.
            ButtonBar.OnButtonPressed += ButtonBar_OnButtonPressed;

            SysSet = new galriTra.Admin.Settings.Sub.Settings.SystemSettingsControl();
            SysSet.Dock = DockStyle.Fill;
            SysSet.Visible = true;
            // Assigning Parent places the editor inside MainPanel, where DockStyle.Fill makes it
            // take the space above the button bar.
            SysSet.Parent = MainPanel;

            // Target for mouse wheel forwarding in MouseWheelFromMainForm.
            m_CurrentControl = SysSet;
        }

        #region " Код Windows Forms Designer "

        private System.ComponentModel.Container components = null;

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

            this.MainPanel = new System.Windows.Forms.Panel();

            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.WhiteTheme;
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
            // Control
            //            
            this.BackColor = Color.White;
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

        /// <summary>
        /// Disables the pressed button while its action runs, so it cannot be triggered again
        /// mid-operation. The finally block re-enables it even if the action throws.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            try
            {
                ButtonBar.ChangeButtonEnable((ButtonTag)Tag, false);

                bool success;
                switch ((ButtonTag)Tag)
                {
                    case ButtonTag.Save:
                        // When this check returns false, Save does nothing and shows no
                        // notification.
                        if (ClientStatic.BlockAdmin_Check(false))
                        {
                            success = SysSet.SaveToServer();
                            // Settings are merged whether or not the save succeeded.
                            ClientStatic.MergeSettings();
                            if (success == true)
                            {
                                string caption = "Настройки сохранены";
                                caption = Lang.Get(m_LangPref + "notify.saved", caption);
                                ClientStatic.Notify.ShowInfo(caption);
                            }
                            else
                            {
                                string caption = "При сохранении настроек возникла ошибка";
                                caption = Lang.Get(m_LangPref + "notify.errorsaving", caption);
                                ClientStatic.Notify.ShowError(caption);
                            }
                        }
                        break;

                    case ButtonTag.Cancel:
                        // Cancel discards unsaved edits by reloading the values from the server.
                        success = SysSet.ReloadFromServer();
                        if (success == true)
                        {
                            string caption = "Изменения отменены";
                            caption = Lang.Get(m_LangPref + "notify.canceled", caption);
                            ClientStatic.Notify.ShowInfo(caption);
                        }
                        else
                        {
                            string caption = "При загрузке настроек возникла ошибка";
                            caption = Lang.Get(m_LangPref + "notify.errorloading", caption);
                            ClientStatic.Notify.ShowError(caption);
                        }
                        break;

                    case ButtonTag.Defaults:
                        // Defaults only loads the default values into the editor; they reach the
                        // server only through a later Save.
                        success = SysSet.LoadDefaults();
                        if (success == true)
                        {
                            string caption = "Загружены настройки по умолчанию";
                            caption = Lang.Get(m_LangPref + "notify.loadeddefaults", caption);
                            ClientStatic.Notify.ShowInfo(caption);
                        }
                        else
                        {
                            string caption = "При загрузке настроек возникла ошибка";
                            caption = Lang.Get(m_LangPref + "notify.errorloading", caption);
                            ClientStatic.Notify.ShowError(caption);
                        }
                        break;
                }
            }
            finally
            {
                // Runs on every path, including exceptions and tags no case handles.
                ButtonBar.ChangeButtonEnable((ButtonTag)Tag, true);
            }
        }

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            // Lets the F2, Esc and Ctrl+D hotkeys work while focus is elsewhere in the main form.
            ButtonBar.KeyDownFromMainForm(e);
        }

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            // Wheel events are passed on only if the hosted control implements the forwarding
            // interface; otherwise they are ignored.
            if (m_CurrentControl is IoktellMouseWheel)
            {
                ((IoktellMouseWheel)m_CurrentControl).MouseWheelFromMainForm(e);
            }
        }
    }
}
