/*
 * A reusable dialog that edits the name, fixed text and transfer target of a script message
 * object. The caller sets MessageObject, calls CreateView with the script and the objects to leave
 * out of the transfer list, then shows the form. CreateView fills the transfer combo and loads the
 * object's current values. OK writes the edited values back into the same object and sets
 * IsSelected. Closing only hides the form and clears the combo, so the instance can be shown again
 * unless the session is ending.
 */
namespace galriTra.Management.ScriptRedactors.Talk
{
	public class PropertyMessageForm : galriTra.Controls.lanvariaForm
	{
		private System.ComponentModel.Container components = null;
		
		private lanvaria.Service.ScriptLogicSpace.CObjectHDlgSimple m_MessageObject;
		public lanvaria.Service.ScriptLogicSpace.CObjectHDlgSimple MessageObject
		{
			set
			{
				m_MessageObject = value;
			}
			get
			{
				return m_MessageObject;
			}
		}
		/// <summary>
		/// CreateView resets this to false and only OKBtn_Click sets it true, so after the dialog
		/// closes the caller can check it to learn whether values were written back.
		/// </summary>
		public bool IsSelected = false;
		public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH = null;

		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaComboBox2 TransferEdit;
		private lanvaria.UI.OMultilineEditor SimpleTextEdit;
		private galriTra.Controls.lanvariaLabel lblMessage;
		private galriTra.Controls.lanvariaTextEdit2 ObjectNameEdit;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaLabel lblTransfer;
		private galriTra.Controls.lanvariaButton OKBtn;
		private galriTra.Controls.lanvariaButton CancelBtn;

		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Blue;
		private string m_LangPref = "cli.modules.admin.scripts.forms.dlg.";
		/// <summary>
		/// SetLanguage runs after InitializeComponent so the localized texts replace the designer's
		/// '#'-prefixed placeholders; the colour group then replaces the designer's Gray settings.
		/// </summary>
		public PropertyMessageForm(galriTra.Controls.EColorGroup cg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			SetLanguage();
			m_ColorGroup = cg;
			ObjectNameEdit.UseColorGroup = true;
			ObjectNameEdit.ColorGroup = m_ColorGroup;
		 
			SimpleTextEdit.BorderColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			SimpleTextEdit.Font = this.Font;

			TransferEdit.UseColorGroup = true;
			TransferEdit.ColorGroup = m_ColorGroup;

			lanvariaBevel1.LineColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			OKBtn.UseColorGroup = true;
			OKBtn.ColorGroup = m_ColorGroup;
			CancelBtn.UseColorGroup = true;
			CancelBtn.ColorGroup = m_ColorGroup;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.OKBtn = new galriTra.Controls.lanvariaButton();
			this.CancelBtn = new galriTra.Controls.lanvariaButton();
			this.TransferEdit = new galriTra.Controls.lanvariaComboBox2();
			this.SimpleTextEdit = new lanvaria.UI.OMultilineEditor();
			this.lblMessage = new galriTra.Controls.lanvariaLabel();
			this.ObjectNameEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.lblTransfer = new galriTra.Controls.lanvariaLabel();
			((System.ComponentModel.ISupportInitialize)(this.TransferEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ObjectNameEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = -2;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 149);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(496, 7);
			this.lanvariaBevel1.TabIndex = 50;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.OKBtn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(226)), ((System.Byte)(233)));
			this.OKBtn.BackColor2 = System.Drawing.Color.White;
			this.OKBtn.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(251)), ((System.Byte)(255)));
			this.OKBtn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(72)), ((System.Byte)(93)), ((System.Byte)(110)));
			this.OKBtn.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.OKBtn.Image = null;
			this.OKBtn.Location = new System.Drawing.Point(328, 171);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(88, 22);
			this.OKBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
			this.OKBtn.TabIndex = 49;
			this.OKBtn.Text = "#ОК";
			this.OKBtn.UseColorGroup = false;
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.CancelBtn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(226)), ((System.Byte)(233)));
			this.CancelBtn.BackColor2 = System.Drawing.Color.White;
			this.CancelBtn.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(251)), ((System.Byte)(255)));
			this.CancelBtn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(72)), ((System.Byte)(93)), ((System.Byte)(110)));
			this.CancelBtn.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.CancelBtn.Image = null;
			this.CancelBtn.Location = new System.Drawing.Point(424, 171);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(88, 22);
			this.CancelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
			this.CancelBtn.TabIndex = 48;
			this.CancelBtn.Text = "#Отмена";
			this.CancelBtn.UseColorGroup = false;
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// TransferEdit
			// 
			this.TransferEdit.EditValue = "lanvariaComboBox1";
			this.TransferEdit.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(187)), ((System.Byte)(194)), ((System.Byte)(200)));
			this.TransferEdit.Location = new System.Drawing.Point(280, 30);
			this.TransferEdit.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.TransferEdit.Name = "TransferEdit";
			this.TransferEdit.Properties.AllowFocused = false;
			this.TransferEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.TransferEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.TransferEdit.Properties.Appearance.Options.UseBorderColor = true;
			this.TransferEdit.Properties.Appearance.Options.UseFont = true;
			this.TransferEdit.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.TransferEdit.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.TransferEdit.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.TransferEdit.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.TransferEdit.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.TransferEdit.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.TransferEdit.Properties.AutoHeight = false;
			this.TransferEdit.Properties.DropDownRows = 20;
			this.TransferEdit.Properties.ShowPopupShadow = false;
			this.TransferEdit.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.TransferEdit.Size = new System.Drawing.Size(232, 18);
			this.TransferEdit.TabIndex = 47;
			this.TransferEdit.UseLeftDots = false;
			// 
			// SimpleTextEdit
			// 
			this.SimpleTextEdit.MultilineText = "";
			this.SimpleTextEdit.Location = new System.Drawing.Point(16, 74);
			this.SimpleTextEdit.Name = "SimpleTextEdit";
			this.SimpleTextEdit.BackColor = System.Drawing.Color.White;
			this.SimpleTextEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.SimpleTextEdit.Size = new System.Drawing.Size(496, 67);
			this.SimpleTextEdit.TabIndex = 45;
			// 
			// lblMessage
			// 
			this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.lblMessage.Location = new System.Drawing.Point(16, 59);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(488, 15);
			this.lblMessage.TabIndex = 44;
			this.lblMessage.Text = "#Текст для постоянного отображения внутри карточки:";
			// 
			// ObjectNameEdit
			// 
			this.ObjectNameEdit.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.ObjectNameEdit.EditValue = "";
			this.ObjectNameEdit.Location = new System.Drawing.Point(16, 30);
			this.ObjectNameEdit.MainColor = System.Drawing.Color.Empty;
			this.ObjectNameEdit.Name = "ObjectNameEdit";
			this.ObjectNameEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.ObjectNameEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.ObjectNameEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.ObjectNameEdit.Properties.Appearance.Options.UseBackColor = true;
			this.ObjectNameEdit.Properties.Appearance.Options.UseBorderColor = true;
			this.ObjectNameEdit.Properties.Appearance.Options.UseFont = true;
			this.ObjectNameEdit.Properties.AutoHeight = false;
			this.ObjectNameEdit.Size = new System.Drawing.Size(232, 18);
			this.ObjectNameEdit.TabIndex = 43;
			this.ObjectNameEdit.UseColorGroup = false;
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.lblName.Location = new System.Drawing.Point(16, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(232, 15);
			this.lblName.TabIndex = 42;
			this.lblName.Text = "#Название элемента:";
			// 
			// lblTransfer
			// 
			this.lblTransfer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.lblTransfer.Location = new System.Drawing.Point(280, 15);
			this.lblTransfer.Name = "lblTransfer";
			this.lblTransfer.Size = new System.Drawing.Size(224, 15);
			this.lblTransfer.TabIndex = 46;
			this.lblTransfer.Text = "#Переход:";
			// 
			// PropertyMessageForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(530, 205);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.TransferEdit);
			this.Controls.Add(this.SimpleTextEdit);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.ObjectNameEdit);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblTransfer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertyMessageForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "#Свойства компонента «Уведомление»";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PropertyMessageForm_Closing);
			this.Load += new System.EventHandler(this.PropertyMessageForm_Load);
			this.Closed += new System.EventHandler(this.PropertyMessageForm_Closed);
			((System.ComponentModel.ISupportInitialize)(this.TransferEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ObjectNameEdit.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		private void SetLanguage()
		{
			// Each key is the shared prefix plus a control-specific suffix.
			lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblname", "Название элемента:");
			lblMessage.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblmessage", "Текст для постоянного отображения внутри карточки:");
			CancelBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btncancel", "Отмена");
			OKBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnok", "ОК");
			lblTransfer.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lbltransfer", "Переход:");
			this.Text = lanvaria.Objects.Lang.Get(m_LangPref + "messageheader", "Свойства компонента «Уведомление»");
		}
		private void PropertyMessageForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// While the session is ending the close is not cancelled, so the form really closes.
			if (galriTra.ClientStatic.SessionEnding)
			{
				return;
			}
			// CreateView adds items without clearing them, so without this each reopening would
			// list every object again.
			TransferEdit.Properties.Items.Clear();
			e.Cancel = true;
			this.Hide();
		}

		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			IsSelected = true;

			// With no item selected, SelectedItem is null and Transfer becomes null.
			m_MessageObject.Transfer = (lanvaria.Service.ScriptLogicSpace.CObjectH)TransferEdit.SelectedItem;
			m_MessageObject.StaticMessage = SimpleTextEdit.MultilineText;
			m_MessageObject.Name = ObjectNameEdit.Text;
		}
		public void CreateView(lanvaria.Service.ScriptLogicSpace.CScriptHandle script, System.Collections.ArrayList SelectedObj)
		{
			IsSelected = false;
			ScriptH = script;

			// Example: objects A, B, C with SelectedObj holding B leaves A and C in the combo.
			for (int c = 0; c < ScriptH.ObjectList.Count; c++)
			{
				if (!SelectedObj.Contains((lanvaria.Service.ScriptLogicSpace.CObjectH)ScriptH.ObjectList[c]))
				{
					TransferEdit.Properties.Items.Add((lanvaria.Service.ScriptLogicSpace.CObjectH)ScriptH.ObjectList[c]);
				}
			}
			TransferEdit.Properties.Sorted = true;
			// m_MessageObject must be set before this call; the selection is made after the items
			// are added and sorted.
			TransferEdit.SelectedItem = m_MessageObject.Transfer;

			SimpleTextEdit.MultilineText = m_MessageObject.StaticMessage;

			ObjectNameEdit.Text = m_MessageObject.Name;
		}
		private void PropertyMessageForm_Closed(object sender, System.EventArgs e)
		{
		}
		private void CancelBtn_Click(object sender, System.EventArgs e)
		{
		}

		private void PropertyMessageForm_Load(object sender, System.EventArgs e)
		{

		}
	}
}
