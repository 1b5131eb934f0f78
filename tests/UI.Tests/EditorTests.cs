using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using lanvaria.Miniphone.UI;
using lanvaria.UI.Components;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UI.Tests
{
    /// <summary>
    /// The softphone settings editor over Miniphone.exe.config, and the Miniphone dialogs.
    /// </summary>
    public class EditorTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
        readonly string oldDir = Environment.CurrentDirectory;

        public EditorTests()
        {
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Miniphone.exe.config"), Path.Combine(dir, "Miniphone.exe.config"));
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        string Setting(string name)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "Miniphone.exe.config"));
            return doc.SelectSingleNode($"//setting[@name='{name}']/value").InnerText;
        }

        void SetSetting(string name, string value)
        {
            string file = Path.Combine(dir, "Miniphone.exe.config");
            var doc = new XmlDocument();
            doc.Load(file);
            doc.SelectSingleNode($"//setting[@name='{name}']/value").InnerText = value;
            doc.Save(file);
        }

        static void RunEditor()
        {
            var main = Assembly.Load("TraySoftPhoneSettingsEditor").EntryPoint;
            try { main.Invoke(null, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        static OButton Button(Form form, string text)
        {
            return form.Controls.OfType<OButton>().First(b => b.Text == text);
        }

        [Fact]
        public void EditorSavesChangedLoginServerAndPort()
        {
            string shown = null;
            Ui.OnThread(() =>
            {
                Ui.WhenOpen<SettingsDialog>(d =>
                {
                    shown = d.Login + "@" + d.Server + ":" + d.Port;
                    d.Login = "alice";
                    d.Server = "sip.example";
                    d.Port = 5070;
                    Ui.Click(Button(d, "OK"));
                });
                RunEditor();
            });
            Assert.Equal("100@127.0.0.1:5060", shown);
            Assert.Equal("alice", Setting("UserName"));
            Assert.Equal("100", Setting("Password"));
            Assert.Equal("sip.example:5070", Setting("SipProxy"));
            Assert.Equal("sip.example", Setting("Domain"));
        }

        [Fact]
        public void EditorWithEmptyServerOffersPort5060AndSavesItAsGiven()
        {
            SetSetting("SipProxy", "");
            string shown = null;
            Ui.OnThread(() =>
            {
                Ui.WhenOpen<SettingsDialog>(d => { shown = "[" + d.Server + "]:" + d.Port; Ui.Click(Button(d, "OK")); });
                RunEditor();
            });
            Assert.Equal("[]:5060", shown);
            Assert.Equal(":5060", Setting("SipProxy"));
            Assert.Equal("", Setting("Domain"));
        }

        [Fact]
        public void EditorStopsOnStoredPortThatIsNoNumberAndLeavesTheFile()
        {
            SetSetting("SipProxy", "sip.example:abc");
            Exception error = null;
            Ui.OnThread(() => error = Record.Exception(() => RunEditor()));
            Assert.IsType<FormatException>(error);
            Assert.Equal("sip.example:abc", Setting("SipProxy"));
        }

        [Fact]
        public void CancelLeavesTheFileAndPortThatIsNoNumberDisablesOK()
        {
            bool okWithLetters = true, okWithDigits = false;
            Ui.OnThread(() =>
            {
                Ui.WhenOpen<SettingsDialog>(d =>
                {
                    d.Login = "bob";
                    var port = (Control)Ui.Field(d, "txtPort");
                    port.Text = "50x0";
                    okWithLetters = Button(d, "OK").Enabled;
                    port.Text = "5070";
                    okWithDigits = Button(d, "OK").Enabled;
                    Ui.Click(Button(d, "Отмена"));
                });
                RunEditor();
            });
            Assert.False(okWithLetters);
            Assert.True(okWithDigits);
            Assert.Equal("100", Setting("UserName"));
        }

        [Fact]
        public void RegistrationDialogShowsDaysLeftAndDisablesContinueAtZero()
        {
            Ui.OnThread(() =>
            {
                using (var dialog = new ProductRegistrationDialog())
                {
                    var remain = (Label)Ui.Field(dialog, "lblRemain");
                    var cont = (Control)Ui.Field(dialog, "btnContinue");
                    dialog.Remain = 21;
                    Assert.Equal("21 день.", remain.Text);
                    dialog.Remain = 3;
                    Assert.Equal("3 дня.", remain.Text);
                    Assert.True(cont.Enabled);
                    dialog.Remain = 0;
                    Assert.False(cont.Enabled);
                    Assert.False(remain.Visible);
                }
            });
        }

        [Fact]
        public void RegistrationDialogRaisesReadyClickWithUpperCasedSerialAndKeepsItOpenOnRefusal()
        {
            string serial = null, error = null;
            DialogResult result = DialogResult.None;
            Ui.OnThread(() =>
            {
                var dialog = new ProductRegistrationDialog { Remain = 5 };
                dialog.ReadyClick += (s, e) => { serial = dialog.Serial; e.Cancel = true; e.ErrorText = "Неверный номер"; };
                Ui.WhenOpen<ProductRegistrationDialog>(d =>
                {
                    Ui.Click((Control)Ui.Field(d, "btnEdit"));
                    Ui.Type((Control)Ui.Field(d, "txtSerial"), "ab-12");
                    Ui.Click((Control)Ui.Field(d, "btnReady"));
                    error = ((Label)Ui.Field(d, "lblError")).Text;
                    Ui.Click((Control)Ui.Field(d, "btnClose"));
                });
                result = dialog.ShowDialog();
            });
            Assert.Equal("AB-12", serial);
            Assert.Equal("Неверный номер", error);
            Assert.Equal(DialogResult.Cancel, result);
        }
    }
}
