/*
 * A user control with no child controls: InitializeComponent only names and sizes it, and
 * SetLanguage has an empty body.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Numbers.Sub.Editors
{
    public class CtrlHunt : System.Windows.Forms.UserControl
    {
        static private string m_LangPref = "cli.modules.admin.numbers.";

        /// <summary>
        /// Stays null, so Dispose skips it and only the base disposal runs.
        /// </summary>
        private System.ComponentModel.Container components=null;

        private EColorGroup m_ColorGroup = EColorGroup.Dark;

        public CtrlHunt()
        {
            InitializeComponent();
            // Called after InitializeComponent, in the same order as the other editors, though its
            // body does nothing.
            SetLanguage();
        }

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
            this.SuspendLayout();
            // 
            // CtrlHunt
            // 
            this.Name = "CtrlHunt";
            this.Size = new System.Drawing.Size(164, 151);
            this.ResumeLayout(false);

        }

        private void SetLanguage()
        {
        }

    }
}
