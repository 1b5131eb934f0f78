/*
 * Lets the user check the e-mail settings by sending a test message. The constructor builds the
 * designer layout, replaces the captions with localized texts and applies the given color group to
 * the button. A click asks for a recipient address and checks its shape. If the check passes, it
 * hands SendTestMail to ResourceCounter.StartThread. SendTestMail reads the SMTP settings from
 * ServiceSettings, builds a System.Web.Mail message that lists them, sends it and reports progress
 * and result through ClientStatic.Notify.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using lanvaria.Objects;
using lanvaria.Service;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
    /// <summary>
    /// Блок: Проверка настроек e-mail
    /// </summary>
    public partial class EmailTestControl : UserControl, ISettingItem
    {
      public event MethodInvoker OnModified;//Значение изменено (пользователем)

        /// <summary>
        /// InitializeComponent must run first because SetLanguage and the color settings write to
        /// controls it creates; the button's UseColorGroup is switched on here after the designer
        /// set it to false.
        /// </summary>
        public EmailTestControl(EColorGroup cg)
        {
            InitializeComponent();
            SetLanguage();
            testButton.UseColorGroup = true;
            testButton.ColorGroup = cg;
        }

        /// <summary>
        /// Установка языка
        /// </summary>
        private void SetLanguage()
        {
            // Each key is m_LangPref plus a suffix, with the Russian text passed as the default;
            // these calls replace the designer captions that start with '#'.
            lblCaption.Text = Lang.Get(m_LangPref+"check", "Проверка настроек E-mail");
            testButton.Text = Lang.Get(m_LangPref + "send", "Отправка тестового сообщения");
            
        }
        /// <summary>
        /// Установить цвет фона
        /// </summary>
        public Color ColorBack
        {
            set { BackColor = value; }
        }
        /// <summary>
        /// Установить цвет Label
        /// </summary>
        public Color ColorLabelText
        {
            set { lblCaption.ForeColor = value; }
        }
        /// <summary>
        /// Цвет фона элемента в состоянии disabled
        /// </summary>
        public Color ColorElementDisabledBack
        {
            // This block stores no setting, so this setter and the other empty members below
            // ignore their values and the getters return null or false.
            set { }
        }
        /// <summary>
        /// Отображаемый контрол
        /// </summary>
        public Control MainControl
        {
            get { return null; }
        }
        /// <summary>
        /// Значение установки
        /// </summary>
        public object Value
        {
            get { return null; }
            set { }
        }
        public bool Checked
        {
            get { return false;}
            set {  }
        }
        /// <summary>
        /// Цвет выделения
        /// </summary>
        public Color ColorElementBorder
        {
            set { }
        }
        /// <summary>
        /// Цвет текста
        /// </summary>
        public Color ColorElementText
        {
            set { }
        }
        /// <summary>
        /// Цвет фона элемента
        /// </summary>
        public Color ColorElementBack
        {
            set { }
        }
        //Отправка тестового собщения

        private void testButton_Click(object sender, EventArgs e)
        {
            // Starts empty and is filled through the ref parameter of ShowInput.
            string address = "";
            string text = "Для отправки тестового сообщения применяются настройки, сохраненные на сервере.\r\n\r\nВведите адрес получателя";
            text = Lang.Get(m_LangPref + "enteraddress", text);
            // Any result other than OK ends the click without sending.
            if (lanvariaMB.ShowInput(text, "", ref address) == DialogResult.OK)
            {
                //Проверяем корректность адреса
                if (!Regex.IsMatch(address, @"[a-z0-9_\-]+(?:\.[a-z0-9_\-]+)*@[a-z0-9_\-]+(\.[a-z0-9_\-]+)+", RegexOptions.IgnoreCase))
                { 
                    text = "Некорректный e-mail адрес!";
                    text = Lang.Get(m_LangPref + "incorrectaddress", text);
                    ClientStatic.Notify.ShowWarning(text);
                    return;
                }
                // The address travels as the only element of the parameter array, which
                // SendTestMail reads as param[0].
                ResourceCounter.StartThread(new CommonHandler(SendTestMail), new object[] { address });
            }
        }

        private void SendTestMail(object[] param)
        {
            string address = param[0] as string;
            string text = "Идет отправка тестового сообщения...";
            text = Lang.Get(m_LangPref + "sendingnotify", text);
            // The returned id is kept so that the same progress notice can be hidden in both the
            // success and the failure path.
            Guid id = ClientStatic.Notify.ShowInfo(text, false);

            try
            {
                string server = ServiceSettings.s_SMTPAddress;
                int port      = ServiceSettings.i_SMTPPort;
                string login = ServiceSettings.s_SMTPLogin;
                string password = ServiceSettings.s_SMTPPassword;
                bool useSSL = ServiceSettings.b_SMTPUseSSLAuthorization;
                bool useauth = ServiceSettings.b_SMTPUseAuthorization;

                string from = ServiceSettings.s_SMTPFrom;
                // An empty sender setting is replaced by a localized default address.
                if (from == "") from = Lang.Get(m_LangPref + "messageboxfrom", "mail@mailer.example");

                System.Web.Mail.MailMessage mailMes = new System.Web.Mail.MailMessage();
                string footer = "Lanvaria - системы автоматизации обслуживания клиентов\r\nhttp://www.vendor.example\r\n«Сервисная Компания»\r\n+7 (000) 000-00-00";
                footer = Lang.Get(m_LangPref + "messagefooter", footer);

                mailMes.To = address;
                mailMes.From = from;
                mailMes.Subject = Lang.Get(m_LangPref + "tmsubject", "Тестовое сообщение");
                // The body lists the settings used; the password is shown only as asterisks of the
                // same length, so an 8-character password appears as "********".
                mailMes.Body = string.Format("{0}\r\n\r\n", Lang.Get(m_LangPref + "tmheader", "Это тестовое сообщение было отправлено со следующими настройками системы Lanvaria:"))+
                    string.Format("{0}: {1}\r\n", Lang.Get(m_LangPref + "tmserver", "Сервер"), server)+
                    string.Format("{0}: {1}\r\n", Lang.Get(m_LangPref + "tmport", "Порт"), port)+
                    string.Format("{0}: {1}\r\n", Lang.Get(m_LangPref + "tmlogin", "Логин"), login)+
                    string.Format("{0}: {1}\r\n", Lang.Get(m_LangPref + "tmpassword", "Пароль"), new string('*', password.Length))+
                    "_________________\r\n"+
                    footer;

                // Adds a From header that shows "Lanvaria" as the display name before the sender
                // address.
                mailMes.Headers.Add("From", string.Format("{0} <{1}>", "Lanvaria", mailMes.From));
                // The server and port are passed both as CDO configuration fields on the message
                // and, below, through SmtpMail.SmtpServer.
                mailMes.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserver"] = server;
                mailMes.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = port;
                mailMes.Fields["http://schemas.microsoft.com/cdo/configuration/sendusing"] = 2;
                // Login and password are set only when authorization is switched on in the
                // settings.
                if (useauth)
                {
                    mailMes.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
                    mailMes.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = login;
                    mailMes.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = password;
                }
                if(useSSL)
                {
                    // The SSL field is added only when SSL is enabled; otherwise it is left out.
                    mailMes.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "true");
                }

                System.Web.Mail.SmtpMail.SmtpServer = server;
                System.Web.Mail.SmtpMail.Send(mailMes);

                // Both paths hide the progress notice and call ClientStatic.Timeout(100) before
                // showing the final notice.
                ClientStatic.Notify.Hide(id);
                ClientStatic.Timeout(100);
                text = "Сообщение отправлено!";
                text = Lang.Get(m_LangPref + "sendsuccess", text);
                ClientStatic.Notify.ShowInfo(text);
            }
            catch (Exception ex)
            {
                // Any exception from reading the settings, building the message or sending it is
                // logged and shown as one generic warning.
                ClientStatic.Log(ex);
                ClientStatic.Notify.Hide(id);
                ClientStatic.Timeout(100);
                text = "Не удалось отправить сообщение!";
                text = Lang.Get(m_LangPref + "senderror", text);
                ClientStatic.Notify.ShowWarning(text);
            }
        }
        /// <summary>
        /// Shared by all localization keys of this block, e.g.
        /// "cli.modules.admin.settings.emailtest.send".
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.settings.emailtest.";
    }
}
