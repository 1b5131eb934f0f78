/*
 * A WinForms user control that shows a success header and a block of HTML license text, and turns
 * links clicked in that text into browser launches or a manual-mode callback. The header text
 * comes from a language lookup with a built-in default. SetInfo fills the HTML label and sizes it
 * to its content, while SizeChanged keeps the label's width in step with the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Summary description for L13_Success.
	/// </summary>
	public class L13_Success : System.Windows.Forms.UserControl
	{
		private galriTra.Activation.Components.OLabel lblH1;
		private galriTra.Activation.Components.OPanelScroll pnlScroll;
		private galriTra.Activation.Components.OLabelHtml lblInfo;
		private LinkClickInvoker m_LinkClicked;
		/// <summary>
		/// Occurs when [on link clicked].
		/// </summary>
		public event LinkClickInvoker OnLinkClicked
		{
			add { m_LinkClicked = (LinkClickInvoker)System.Delegate.Combine(m_LinkClicked, value); }
			remove { m_LinkClicked = (LinkClickInvoker)System.Delegate.Remove(m_LinkClicked, value); }
		}
		/// <summary>
		/// Backing delegate for OnManualMode. It stays null until someone subscribes, which the
		/// link handler checks before invoking it.
		/// </summary>
		private MethodInvoker m_ManualMode;
		/// <summary>
		/// Occurs when [on manual mode].
		/// </summary>
		public event MethodInvoker OnManualMode
		{
			add { m_ManualMode = (MethodInvoker)System.Delegate.Combine(m_ManualMode, value); }
			remove { m_ManualMode = (MethodInvoker)System.Delegate.Remove(m_ManualMode, value); }
		}
    private System.ComponentModel.Container components = null;
		private string m_LangPref = "activation.label.l13.";
    /// <summary>
    /// Initializes a new instance of the <see cref="L13_Success"/> class.
    /// </summary>
		public L13_Success()
		{
			InitializeComponent();
			// Must run after InitializeComponent, which creates lblH1. It replaces the designer
			// placeholder header with the localized text.
			this.SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9.0F, FontStyle.Bold);
			lblInfo.Font = CGraphicA.GetFont(8.25F);
			// Automatic height is off, so SetInfo sets the label's height itself from RealHeight.
			lblInfo.AutoHeight = false;
			lblInfo.LinkClick += new OLabelHtml.LinkClickHandler(this.lblInfo_LinkClick);
			lblInfo.LinkColor = Color.Blue;
            lblH1.ForeColor = Color.Black;
            lblInfo.ForeColor = Color.Black;

		}

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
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
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			this.lblH1 = new galriTra.Activation.Components.OLabel();
			this.pnlScroll = new galriTra.Activation.Components.OPanelScroll();
			this.lblInfo = new galriTra.Activation.Components.OLabelHtml();
			this.pnlScroll.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblH1
			// 
			this.lblH1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lblH1.Location = new System.Drawing.Point(8, 24);
			this.lblH1.Name = "lblH1";
			this.lblH1.Size = new System.Drawing.Size(488, 23);
			this.lblH1.TabIndex = 7;
			this.lblH1.Text = "#Активация успешно завершена";
			// 
			// pnlScroll
			// 
			this.pnlScroll.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.pnlScroll.Controls.Add(this.lblInfo);
			this.pnlScroll.FillBackColor = true;
			this.pnlScroll.Font = new System.Drawing.Font("Tahoma", 17F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
			this.pnlScroll.Location = new System.Drawing.Point(0, 48);
			this.pnlScroll.Name = "pnlScroll";
			this.pnlScroll.Size = new System.Drawing.Size(512, 376);
			this.pnlScroll.TabIndex = 10;
			// 
			// lblInfo
			// 
			this.lblInfo.AutoHeight = false;
			this.lblInfo.BackColor = System.Drawing.Color.White;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInfo.LinkColor = System.Drawing.Color.DarkBlue;
			this.lblInfo.Location = new System.Drawing.Point(8, 0);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(488, 184);
			this.lblInfo.TabIndex = 9;
			this.lblInfo.TabStop = false;
			this.lblInfo.Text = "#Ваша лицензия имеет следующие ограничения:";
			// 
			// L13_Success
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlScroll);
			this.Controls.Add(this.lblH1);
			this.Name = "L13_Success";
			this.Size = new System.Drawing.Size(528, 432);
			this.SizeChanged += new System.EventHandler(this.L13_Success_SizeChanged);
			this.pnlScroll.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		void SetLanguage()
		{
			string strDefaultTextLog1 = "Активация успешно завершена";
			this.lblH1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "header", strDefaultTextLog1);
		}

		/// <summary>
		/// Sets the info.
		/// </summary>
		/// <param name="license">The license.</param>
		public void SetInfo(string license)
		{
			lblInfo.Text = license;
			// Reading RealHeight after assigning the text makes the label's height match the new
			// content.
			lblInfo.Height = lblInfo.RealHeight;
		}

		//====================================================
		private void L13_Success_SizeChanged(object sender, System.EventArgs e)
		{
			// Keeps a 40-pixel margin. For example, the designer width of 528 gives 488, the
			// label's designer width.
			lblInfo.Width = this.Width - 40;
		}

		private void lblInfo_LinkClick(object sender, OLabelHtml.LinkEventArgs e)
		{
			string url = "www.vendor.example";
			// Lowercasing lets aliases like "Manual" match. The default branch still passes the
			// href with its original casing.
			switch(e.Href.ToLower())
			{
				case "1":
				case "activate.vendor.example":
				case "http://activate.vendor.example":
					url = "http://activate.vendor.example";
					break;
				case "2":
				case "www.vendor.example":
				case "http://www.vendor.example":
					url = "http://www.vendor.example";
					break;
				case "3":
				case "r.vendor.example":
				case "http://r.vendor.example":
					url = "http://r.vendor.example";
					break;
				case "4":
				case "manual":
					if (m_ManualMode != null)
						m_ManualMode();
					// Returning here skips BrowseWeb, so manual mode never opens a browser.
					return;
				default:
					url = e.Href;
					break;
			}
			ClientStatic.BrowseWeb(url);
		}
		//====================================================

	}
}
