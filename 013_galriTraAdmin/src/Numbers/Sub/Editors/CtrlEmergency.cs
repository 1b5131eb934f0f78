/*
 * A user control with one labelled text box for a single number. SelectedNumber reads and writes
 * the box text directly, and ClearFields empties it.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Controls;


namespace galriTra.Admin.Numbers.Sub.Editors
{
	public class CtrlEmergency : System.Windows.Forms.UserControl
  {
        static private string m_LangPref = "cli.modules.admin.numbers.";

    private System.ComponentModel.Container components;
    private galriTra.Controls.lanvariaTextEdit2 txtEmergency;
    private galriTra.Controls.lanvariaLabel lblEmergency;
    private EColorGroup m_ColorGroup=EColorGroup.Dark;

    public CtrlEmergency()
		{
			InitializeComponent();
      SetLanguage();
      // InitializeComponent sets UseColorGroup false and the White group, so these lines must run
      // after it; otherwise the Dark group would never apply.
      this.txtEmergency.UseColorGroup=true;
      txtEmergency.ColorGroup=m_ColorGroup;
    }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
      this.txtEmergency = new galriTra.Controls.lanvariaTextEdit2();
      this.lblEmergency = new galriTra.Controls.lanvariaLabel();
      ((System.ComponentModel.ISupportInitialize)(this.txtEmergency.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // txtEmergency
      // 
      this.txtEmergency.ColorGroup = galriTra.Controls.EColorGroup.White;
      this.txtEmergency.EditValue = "";
      this.txtEmergency.Location = new System.Drawing.Point(176, 13);
      this.txtEmergency.MainColor = System.Drawing.Color.Empty;
      this.txtEmergency.Name = "txtEmergency";
      this.txtEmergency.Properties.Appearance.BackColor = System.Drawing.Color.White;
      this.txtEmergency.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.txtEmergency.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.txtEmergency.Properties.Appearance.Options.UseBackColor = true;
      this.txtEmergency.Properties.Appearance.Options.UseBorderColor = true;
      this.txtEmergency.Properties.Appearance.Options.UseFont = true;
      this.txtEmergency.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.White;
      this.txtEmergency.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.txtEmergency.Properties.AutoHeight = false;
      this.txtEmergency.Size = new System.Drawing.Size(200, 19);
      this.txtEmergency.TabIndex = 6;
      this.txtEmergency.UseColorGroup = false;
      // 
      // lblEmergency
      // 
      this.lblEmergency.AutoSize = true;
      this.lblEmergency.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblEmergency.ForeColor = System.Drawing.Color.Gray;
      this.lblEmergency.Location = new System.Drawing.Point(28, 16);
      this.lblEmergency.Name = "lblEmergency";
      this.lblEmergency.Size = new System.Drawing.Size(114, 16);
      this.lblEmergency.TabIndex = 5;
      this.lblEmergency.Text = "#Экстренный номер:";
      // 
      // CtrlEmergency
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.txtEmergency);
      this.Controls.Add(this.lblEmergency);
      this.Name = "CtrlEmergency";
      this.Size = new System.Drawing.Size(536, 288);
      ((System.ComponentModel.ISupportInitialize)(this.txtEmergency.Properties)).EndInit();
      this.ResumeLayout(false);

    }

    private void SetLanguage()
    {
      // The lookup key is m_LangPref plus "labels.emergencynumber", and the result replaces the
      // "#" text the designer put on the label.
      this.lblEmergency.Text=Lang.Get(m_LangPref+"labels.emergencynumber","Экстренный номер:");
    }

    public void ClearFields()
    {
      this.txtEmergency.Text="";
    }

    public string SelectedNumber
    {
      get
      {
        return this.txtEmergency.Text;
      }
      set
      {
        this.txtEmergency.Text=value;
      }
    }

	}
}
