/*
 * Shows and edits the name of a call-center project for the project editor. The Project setter
 * copies the project's Name into teName and focuses it. FillProjectBySelected later copies the
 * edited text back into the project passed by ref.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using lanvaria.Objects;


namespace galriTra.CallCenter.Projects.Controls
{
	public class CCProjectBaseProps : System.Windows.Forms.UserControl, IClientControl
	{
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaTextEdit2 teName;
        private galriTra.Controls.lanvariaLabel lblInfo;

		private System.ComponentModel.Container components = null;

        galriTra.Controls.EColorGroup m_ColorGroup = 
            galriTra.Controls.EColorGroup.cgCommon;
        string m_LangPref = "cli.modules.cc.projects.";

        public CCProjectBaseProps()
        {
            InitializeComponent();
            SetLanguage();
            
            // The color group is set after InitializeComponent, so this control's m_ColorGroup
            // replaces the designer's setting.
            teName.UseColorGroup = true;
            teName.ColorGroup = m_ColorGroup;
        }

        bool m_SelfRChanged = false;
		/// <summary>
        /// Осовобождение ресурсов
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

		#region Designer
		/// <summary>
		/// Метод поддержки дизайнера - не изменяйте
		/// с помощью редактора
		/// </summary>
		private void InitializeComponent()
		{
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.teName = new galriTra.Controls.lanvariaTextEdit2();
            this.lblInfo = new galriTra.Controls.lanvariaLabel();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.ForeColor = System.Drawing.Color.Gray;
            this.lblName.Location = new System.Drawing.Point(24, 41);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(144, 16);
            this.lblName.TabIndex = 11;
            this.lblName.Text = "#Название проекта:";
            // 
            // teName
            // 
            this.teName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.teName.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.teName.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
            this.teName.DisabledBackColor = System.Drawing.Color.Empty;
            this.teName.DisabledBorderColor = System.Drawing.Color.Empty;
            this.teName.DisabledForeColor = System.Drawing.Color.Empty;
            this.teName.EditValue = "";
            this.teName.Location = new System.Drawing.Point(192, 38);
            this.teName.MainColor = System.Drawing.Color.Empty;
            this.teName.Name = "teName";
            this.teName.SelectionLength = 0;
            this.teName.SelectionStart = 0;
            this.teName.Size = new System.Drawing.Size(400, 19);
            this.teName.TabIndex = 10;
            this.teName.UseColorGroup = true;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.ForeColor = System.Drawing.Color.Black;
            this.lblInfo.Location = new System.Drawing.Point(16, 16);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(144, 13);
            this.lblInfo.TabIndex = 10;
            this.lblInfo.Text = "#Характеристики проекта:";
            // 
            // CCProjectBaseProps
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.teName);
            this.Controls.Add(this.lblInfo);
            this.Name = "CCProjectBaseProps";
            this.Size = new System.Drawing.Size(616, 408);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void SetLanguage()
        {
            lblName.Text =
                Lang.Get(m_LangPref + "label.name", "Название проекта:");
            lblInfo.Text =
                Lang.Get(m_LangPref + "label.info", "Характеристики проекта:");
        }

		#region Данные

        public lanvaria.Service.TaskManagerSpace.TaskProject Project
        {
            set
            {
                // A null project is ignored, and the previous text stays in the box.
                if (value == null) return;
                lanvaria.Service.TaskManagerSpace.TaskProject tp = value;

                // Setting a project again replaces any unsaved text in the box.
                teName.Text = tp.Name;             

                teName.Focus();
            }
        }
       
        public void FillProjectBySelected(ref lanvaria.Service.TaskManagerSpace.TaskProject tp)
        {
            // The text is copied as typed, even if empty; tp is expected to be non-null.
            tp.Name = teName.Text;
        }
        #endregion

        #region ClientControl
        public void ClientShow()
        {
            
        }

        public void ClientHide()
        {

        }
        #endregion
    }
}
