/*
 * Puts a counter list at the top, a splitter below it and a CCCounterReport filling the rest.
 * ClientShow and ClientHide go to both children, so the report's refresh timer runs only while
 * this control is shown. Key presses go only to the report, whose button bar handles printing.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.CallCenter.Reports
{
	public class CountersControl : UserControl, IClientControl, IClientKeyDown
	{
		private string m_LangPref = "cli.modules.cc.reports.";
		private CCCounterList	ccCounterList;
		private System.Windows.Forms.Splitter splitter;
		private CCCounterReport ccCounterReport;
		private System.ComponentModel.Container components = null;

		public CountersControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			SetLanguage();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region UI

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ccCounterList = new galriTra.CallCenter.Reports.CCCounterList();
			this.splitter = new System.Windows.Forms.Splitter();
			this.ccCounterReport = new galriTra.CallCenter.Reports.CCCounterReport();
			this.SuspendLayout();
			// 
			// ccCounterList
			// 
			this.ccCounterList.BackColor = System.Drawing.Color.White;
			this.ccCounterList.Dock = System.Windows.Forms.DockStyle.Top;
			this.ccCounterList.Location = new System.Drawing.Point(0, 0);
			this.ccCounterList.Name = "ccCounterList";
			this.ccCounterList.Size = new System.Drawing.Size(640, 160);
			this.ccCounterList.TabIndex = 1;
			// 
			// splitter
			// 
			this.splitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter.Location = new System.Drawing.Point(0, 160);
			this.splitter.MinExtra = 250;
			this.splitter.MinSize = 0;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(640, 3);
			this.splitter.TabIndex = 2;
			this.splitter.TabStop = false;
			// 
			// ccCounterReport
			// 
			this.ccCounterReport.BackColor = System.Drawing.Color.White;
			this.ccCounterReport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ccCounterReport.Location = new System.Drawing.Point(0, 163);
			this.ccCounterReport.Name = "ccCounterReport";
			this.ccCounterReport.Size = new System.Drawing.Size(640, 317);
			this.ccCounterReport.TabIndex = 3;
			// 
			// CountersControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ccCounterReport);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.ccCounterList);
			this.Name = "CountersControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		/// <summary>
		/// Empty: neither this control nor its children get any texts here.
		/// </summary>
		private void SetLanguage()
		{
		}
		#region IClientControl Members

		public void ClientShow()
		{
			ccCounterList.ClientShow();
			ccCounterReport.ClientShow();
		}

		public void ClientHide()
		{
			ccCounterList.ClientHide();
			ccCounterReport.ClientHide();
		}

		#endregion
		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ccCounterReport.KeyDownFromMainForm(e);
		}

		#endregion
	}
}
