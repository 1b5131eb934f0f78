/*
 * Supplies an invisible window whose message loop keeps the application-mode process alive. An
 * optional check delegate is stored, and when Timer_Tick runs and the delegate returns true the
 * process is killed at once. A null delegate means the tick never ends the process.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace lanvaria.HAL
{
	public class SvcForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Timer m_Timer;
		private System.Threading.ManualResetEvent m_StopEvent;
		private Func<bool> m_CheckInvoker;
		private System.ComponentModel.IContainer components;

		public SvcForm()
		{
			InitializeComponent();

			// гарантированное скрытие
			this.Visible = false;

			this.Opacity = 0;
			// Zero opacity, an off-screen 1x1 rectangle and no taskbar entry keep the window
			// hidden even if it is shown.
			this.Bounds = new System.Drawing.Rectangle(-10000, -10000, 1, 1);
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.ShowIcon = false;
			this.Text = "";
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			bool closeit = false;
			if(m_CheckInvoker != null)
			{
				closeit = m_CheckInvoker();
			}
			if(closeit)
			{
				// Kill ends the process immediately, so no form closing or disposal code runs.
				Process.GetCurrentProcess().Kill();
			}
		}

		internal void RegisterMyStopEvent(System.Threading.ManualResetEvent mre)
		{
			this.m_StopEvent = mre;
		}

		public void SetCheckInvoker(Func<bool> invoker)
		{
			this.m_CheckInvoker = invoker;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.ControlBox = false;
			this.Name = "SvcForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
