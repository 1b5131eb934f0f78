namespace galriTra.CallCenter.Resources
{
	/// <summary>
	/// Summary description for ResourceLinesControl.
	/// </summary>
	partial class ResourceLinesControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Panel HeaderPanel;
		private galriTra.Controls.lanvariaBevel bevel1;
		private galriTra.Controls.lanvariaComboBox2 comboInterval;
		private galriTra.Controls.lanvariaLabel lblInterval;
		private galriTra.Controls.lanvariaLabel lblLines;
		private galriTra.CallCenter.Resources.TaskResourceGrid Grid;
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceLinesControl));
			this.HeaderPanel = new System.Windows.Forms.Panel();
			this.bevel1 = new galriTra.Controls.lanvariaBevel();
			this.comboInterval = new galriTra.Controls.lanvariaComboBox2();
			this.lblInterval = new galriTra.Controls.lanvariaLabel();
			this.lblLines = new galriTra.Controls.lanvariaLabel();
			this.Grid = new galriTra.CallCenter.Resources.TaskResourceGrid();
			this.HeaderPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// HeaderPanel
			// 
			this.HeaderPanel.Controls.Add(this.bevel1);
			this.HeaderPanel.Controls.Add(this.comboInterval);
			this.HeaderPanel.Controls.Add(this.lblInterval);
			this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
			this.HeaderPanel.Name = "HeaderPanel";
			this.HeaderPanel.Size = new System.Drawing.Size(616, 40);
			this.HeaderPanel.TabIndex = 3;
			// 
			// bevel1
			// 
			this.bevel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right));
			this.bevel1.BevelType = galriTra.Controls.EBevelType.LineBottom;
			this.bevel1.LineColor = System.Drawing.Color.Black;
			this.bevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bevel1.LineMargin = 0;
			this.bevel1.Location = new System.Drawing.Point(16, 32);
			this.bevel1.Name = "bevel1";
			this.bevel1.Size = new System.Drawing.Size(584, 8);
			this.bevel1.TabIndex = 2;
			this.bevel1.Text = "lanvariaBevel1";
			// 
			// comboInterval
			// 
			this.comboInterval.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
			controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
			controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
			controlButton1.Width = 16;
			this.comboInterval.ButtonRight = controlButton1;
			this.comboInterval.DisabledBackColor = System.Drawing.Color.Empty;
			this.comboInterval.DisabledBorderColor = System.Drawing.Color.Empty;
			this.comboInterval.DisabledForeColor = System.Drawing.Color.Empty;
			this.comboInterval.EditValue = null;
			this.comboInterval.ForeColor = System.Drawing.Color.Black;
			this.comboInterval.HighLightColor = System.Drawing.Color.Empty;
			this.comboInterval.Location = new System.Drawing.Point(80, 13);
			this.comboInterval.MainColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.comboInterval.Name = "comboInterval";
			this.comboInterval.ReadOnly = true;
			this.comboInterval.SelectedIndex = -1;
			this.comboInterval.SelectedItem = null;
			this.comboInterval.SelectedText = "";
			this.comboInterval.SelectionLength = 0;
			this.comboInterval.SelectionStart = 0;
			this.comboInterval.Size = new System.Drawing.Size(100, 19);
			this.comboInterval.TabIndex = 1;
			this.comboInterval.UseLeftDots = false;
			this.comboInterval.ViewOnly = true;
			this.comboInterval.SelectedIndexChanged += new System.EventHandler(this.comboInterval_SelectedIndexChanged);
			// 
			// lblInterval
			// 
			this.lblInterval.AutoSize = true;
			this.lblInterval.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInterval.Location = new System.Drawing.Point(16, 16);
			this.lblInterval.Name = "lblInterval";
			this.lblInterval.Size = new System.Drawing.Size(66, 13);
			this.lblInterval.TabIndex = 0;
			this.lblInterval.Text = "#Интервал:";
			// 
			// lblLines
			// 
			this.lblLines.AutoSize = true;
			this.lblLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLines.Location = new System.Drawing.Point(16, 48);
			this.lblLines.Name = "lblLines";
			this.lblLines.Size = new System.Drawing.Size(256, 13);
			this.lblLines.TabIndex = 0;
			this.lblLines.Text = "#Линии, распределенные по активным задачам:";
			// 
			// Grid
			// 
			this.Grid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.Grid.BackColor = System.Drawing.Color.White;
			this.Grid.BaseColor = System.Drawing.Color.Green;
			this.Grid.Caption = "";
			this.Grid.CrossValues = ((System.Collections.Hashtable)(resources.GetObject("Grid.CrossValues")));
			this.Grid.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Grid.Items = ((System.Collections.ArrayList)(resources.GetObject("Grid.Items")));
			this.Grid.Location = new System.Drawing.Point(16, 64);
			this.Grid.Name = "Grid";
			this.Grid.Size = new System.Drawing.Size(584, 320);
			this.Grid.TabIndex = 4;
			this.Grid.Tasks = ((System.Collections.ArrayList)(resources.GetObject("Grid.Tasks")));
			// 
			// ResourceLinesControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.Grid);
			this.Controls.Add(this.HeaderPanel);
			this.Controls.Add(this.lblLines);
			this.Name = "ResourceLinesControl";
			this.Size = new System.Drawing.Size(616, 392);

			this.HeaderPanel.ResumeLayout(false);
			this.HeaderPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
