/*
 * A small window that is shown when the server runs as an application. It has a path box and a
 * button that tries to create that directory, then reports either the runtime version or the full
 * exception text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace lanvaria.FileService
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	#region public class Form1 : System.Windows.Forms.Form {...}

	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Конструктор Form1() {...}
		public Form1()
		{
			InitializeComponent();
		}
		#endregion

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.button1 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(168, 48);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(112, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "Test create dir";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(56, 24);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(224, 20);
			this.textBox1.TabIndex = 2;
			this.textBox1.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 23);
			this.label1.TabIndex = 4;
			this.label1.Text = "Path:";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(296, 94);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "FileServer";
			this.ResumeLayout(false);

		}
		#endregion

		#region private void button1_Click(object sender, System.EventArgs e) {...}
		private void button1_Click(object sender, System.EventArgs e)
		{
			try
			{
				// CreateDirectory also creates missing parent folders and resolves a relative path
				// against the current directory. It throws on an empty path, which lands in the
				// catch below.
				System.IO.Directory.CreateDirectory(textBox1.Text);
				MessageBox.Show("OK!\r\n\r\n"+System.Environment.Version.ToString());
			}
			catch(Exception ex) 
			{
				// ex.ToString() shows the exception type, message and stack trace in the box.
				MessageBox.Show(ex.ToString());
			}
		}
		#endregion

	}
	#endregion
}
