using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Activation.Components
{
	partial class MsgBox
	{
		private PictureBox IconBox;
		private PictureBox pbError;
		private PictureBox pbInfo;
		private PictureBox pbQuestion;
		private PictureBox pbCoffee;
		private PictureBox pbAlert;
		private OLabel lblMessage;
		private OButton btnYes;
		private OButton btnNo;
		private OButton btnOk;
		private OButton btnCancel;
		private OButton btnSkip;
		private OButton btnRemove;
		private PictureBoxMovingForm HeaderBox;
		private TextBox txtInput;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MsgBox));
			this.lblMessage = new galriTra.Activation.Components.OLabel();
			this.IconBox = new System.Windows.Forms.PictureBox();
			this.pbError = new System.Windows.Forms.PictureBox();
			this.pbInfo = new System.Windows.Forms.PictureBox();
			this.pbQuestion = new System.Windows.Forms.PictureBox();
			this.pbAlert = new System.Windows.Forms.PictureBox();
			this.pbCoffee = new System.Windows.Forms.PictureBox();
			this.txtInput = new System.Windows.Forms.TextBox();
			this.btnYes = new galriTra.Activation.Components.OButton();
			this.btnNo = new galriTra.Activation.Components.OButton();
			this.btnOk = new galriTra.Activation.Components.OButton();
			this.btnCancel = new galriTra.Activation.Components.OButton();
			this.btnSkip = new galriTra.Activation.Components.OButton();
			this.btnRemove = new galriTra.Activation.Components.OButton();
			this.HeaderBox = new galriTra.Activation.Components.PictureBoxMovingForm();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblMessage.BackColor = System.Drawing.Color.Transparent;
			this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMessage.Location = new System.Drawing.Point(112, 80);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(360, 88);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "label1";
			// 
			// IconBox
			// 
			this.IconBox.Location = new System.Drawing.Point(24, 80);
			this.IconBox.Name = "IconBox";
			this.IconBox.Size = new System.Drawing.Size(64, 64);
			this.IconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.IconBox.TabIndex = 8;
			this.IconBox.TabStop = false;
			// 
			// pbError
			// 
			this.pbError.Image = ((System.Drawing.Image)(resources.GetObject("pbError.Image")));
			this.pbError.Location = new System.Drawing.Point(8, 328);
			this.pbError.Name = "pbError";
			this.pbError.Size = new System.Drawing.Size(96, 96);
			this.pbError.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbError.TabIndex = 10;
			this.pbError.TabStop = false;
			this.pbError.Visible = false;
			// 
			// pbInfo
			// 
			this.pbInfo.Image = ((System.Drawing.Image)(resources.GetObject("pbInfo.Image")));
			this.pbInfo.Location = new System.Drawing.Point(120, 328);
			this.pbInfo.Name = "pbInfo";
			this.pbInfo.Size = new System.Drawing.Size(96, 96);
			this.pbInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbInfo.TabIndex = 11;
			this.pbInfo.TabStop = false;
			this.pbInfo.Visible = false;
			// 
			// pbQuestion
			// 
			this.pbQuestion.Image = ((System.Drawing.Image)(resources.GetObject("pbQuestion.Image")));
			this.pbQuestion.Location = new System.Drawing.Point(232, 328);
			this.pbQuestion.Name = "pbQuestion";
			this.pbQuestion.Size = new System.Drawing.Size(96, 96);
			this.pbQuestion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbQuestion.TabIndex = 12;
			this.pbQuestion.TabStop = false;
			this.pbQuestion.Visible = false;
			// 
			// pbAlert
			// 
			this.pbAlert.Image = ((System.Drawing.Image)(resources.GetObject("pbAlert.Image")));
			this.pbAlert.Location = new System.Drawing.Point(344, 328);
			this.pbAlert.Name = "pbAlert";
			this.pbAlert.Size = new System.Drawing.Size(96, 96);
			this.pbAlert.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbAlert.TabIndex = 13;
			this.pbAlert.TabStop = false;
			this.pbAlert.Visible = false;
			// 
			// pbCoffee
			// 
			this.pbCoffee.Image = ((System.Drawing.Image)(resources.GetObject("pbCoffee.Image")));
			this.pbCoffee.Location = new System.Drawing.Point(448, 328);
			this.pbCoffee.Name = "pbCoffee";
			this.pbCoffee.Size = new System.Drawing.Size(96, 96);
			this.pbCoffee.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbCoffee.TabIndex = 14;
			this.pbCoffee.TabStop = false;
			this.pbCoffee.Visible = false;
			// 
			// txtInput
			// 
			this.txtInput.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.txtInput.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtInput.ForeColor = System.Drawing.SystemColors.MenuText;
			this.txtInput.Location = new System.Drawing.Point(112, 108);
			this.txtInput.Name = "txtInput";
			this.txtInput.Size = new System.Drawing.Size(360, 20);
			this.txtInput.TabIndex = 1;
			this.txtInput.Text = "";
			this.txtInput.Visible = false;
			// 
			// btnYes
			// 
			this.btnYes.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnYes.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
			this.btnYes.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
			this.btnYes.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnYes.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnYes.Image = null;
			this.btnYes.Location = new System.Drawing.Point(0, 184);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(88, 24);
			this.btnYes.TabIndex = 2;
			this.btnYes.Text = "#Да";
			this.btnYes.Visible = false;
			// 
			// btnNo
			// 
			this.btnNo.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnNo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
			this.btnNo.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
			this.btnNo.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnNo.Image = null;
			this.btnNo.Location = new System.Drawing.Point(96, 184);
			this.btnNo.Name = "btnNo";
			this.btnNo.ShowFocusRect = true;
			this.btnNo.Size = new System.Drawing.Size(88, 24);
			this.btnNo.TabIndex = 3;
			this.btnNo.Text = "#Нет";
			this.btnNo.Visible = false;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
			this.btnOk.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnOk.Image = null;
			this.btnOk.Location = new System.Drawing.Point(192, 184);
			this.btnOk.Name = "btnOk";
			this.btnOk.ShowFocusRect = true;
			this.btnOk.Size = new System.Drawing.Size(88, 24);
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "OK";
			this.btnOk.Visible = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
			this.btnCancel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnCancel.Image = null;
			this.btnCancel.Location = new System.Drawing.Point(288, 184);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ShowFocusRect = true;
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "#Отмена";
			this.btnCancel.Visible = false;
			// 
			// btnSkip
			// 
			this.btnSkip.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnSkip.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
			this.btnSkip.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
			this.btnSkip.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnSkip.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnSkip.Image = null;
			this.btnSkip.Location = new System.Drawing.Point(384, 184);
			this.btnSkip.Name = "btnSkip";
			this.btnSkip.ShowFocusRect = true;
			this.btnSkip.Size = new System.Drawing.Size(88, 24);
			this.btnSkip.TabIndex = 6;
			this.btnSkip.Text = "#Пропустить";
			this.btnSkip.Visible = false;
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnRemove.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(226)))), ((int)(((byte)(233)))));
			this.btnRemove.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(72)))), ((int)(((byte)(93)))), ((int)(((byte)(110)))));
			this.btnRemove.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnRemove.Image = null;
			this.btnRemove.Location = new System.Drawing.Point(480, 184);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.ShowFocusRect = true;
			this.btnRemove.Size = new System.Drawing.Size(88, 24);
			this.btnRemove.TabIndex = 7;
			this.btnRemove.Text = "#Удалить";
			this.btnRemove.Visible = false;
			// 
			// HeaderBox
			// 
			this.HeaderBox.BackColor = System.Drawing.Color.DarkSlateBlue;
			this.HeaderBox.CanDragForm = true;
			this.HeaderBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.HeaderBox.Location = new System.Drawing.Point(0, 0);
			this.HeaderBox.Name = "HeaderBox";
			this.HeaderBox.Size = new System.Drawing.Size(494, 48);
			this.HeaderBox.TabIndex = 15;
			this.HeaderBox.TabStop = false;
			this.HeaderBox.Paint += new System.Windows.Forms.PaintEventHandler(this.HeaderBox_Paint);
			// 
			// MsgBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(494, 222);
			this.ControlBox = false;
			this.Controls.Add(this.HeaderBox);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnSkip);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.txtInput);
			this.Controls.Add(this.pbCoffee);
			this.Controls.Add(this.pbAlert);
			this.Controls.Add(this.pbQuestion);
			this.Controls.Add(this.pbInfo);
			this.Controls.Add(this.pbError);
			this.Controls.Add(this.IconBox);
			this.Controls.Add(this.lblMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.KeyPreview = true;
			this.Name = "MsgBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MsgBox_Closing);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MsgBox_KeyPress);
			this.Load += new System.EventHandler(this.MsgBox_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
