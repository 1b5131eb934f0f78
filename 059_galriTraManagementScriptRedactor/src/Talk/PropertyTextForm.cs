/*
 * Provides a reusable dialog for editing a CObjectHDlgText: its name, the text always shown inside
 * its card, and the object it moves to next. The caller sets TextObject, calls CreateView with the
 * script and the current selection, then shows the form and reads IsSelected afterwards. OK copies
 * the edits back into the object. Closing only hides the form and empties the target list, so one
 * instance can be shown repeatedly. The list must be emptied because CreateView adds to it without
 * clearing.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using lanvaria.Objects;
using galriTra.Controls;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors.Talk
{
	public class PropertyTextForm : galriTra.Controls.lanvariaForm
	{
		/// <summary>
		/// Reset to false by CreateView and set true only by OK, so after the dialog closes it
		/// tells whether the object was changed.
		/// </summary>
		public bool IsSelected = false;
		private CObjectHDlgText m_TextObject = null;
		public CScriptHandle ScriptH = null;

		private galriTra.Controls.EColorGroup m_ColorGroup = EColorGroup.BasicBlue;

		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaComboBox2 TransferEdit;
		private galriTra.Controls.lanvariaLabel lblMessage;
		private galriTra.Controls.lanvariaTextEdit2 ObjectNameEdit;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaLabel lblTransfer;
		private lanvaria.UI.OMultilineEditor SimpleTextEdit;
		private galriTra.Controls.lanvariaButton OKBtn;
		private galriTra.Controls.lanvariaButton CancelBtn;
		private System.ComponentModel.Container components = null;

		public CObjectHDlgText TextObject
		{
			get{return m_TextObject;}
			set{m_TextObject = value;}
		}

		/// <summary>
		/// Prefix for every localisation key in SetLanguage; for example the name label is looked
		/// up as this prefix plus "lblname".
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.dlg.";

		/// <summary>
		/// Colour-group settings are applied after InitializeComponent, so they replace the
		/// BasicBlue and fixed colours set in the designer code.
		/// </summary>
		public PropertyTextForm(EColorGroup cg)
		{
			InitializeComponent();

			SetLanguage();

			m_ColorGroup = cg;

			ObjectNameEdit.UseColorGroup = true;
			ObjectNameEdit.ColorGroup = m_ColorGroup;

			SimpleTextEdit.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			SimpleTextEdit.Font = this.Font;

			TransferEdit.UseColorGroup = true;
			TransferEdit.ColorGroup = m_ColorGroup;
			
			lanvariaBevel1.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];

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
				if(components != null)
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
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.TransferEdit = new galriTra.Controls.lanvariaComboBox2();
			this.SimpleTextEdit = new lanvaria.UI.OMultilineEditor();
			this.lblMessage = new galriTra.Controls.lanvariaLabel();
			this.ObjectNameEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.lblTransfer = new galriTra.Controls.lanvariaLabel();
			this.OKBtn = new galriTra.Controls.lanvariaButton();
			this.CancelBtn = new galriTra.Controls.lanvariaButton();
			((System.ComponentModel.ISupportInitialize)(this.TransferEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ObjectNameEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.FixedSingle;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(134)), ((System.Byte)(144)));
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 148);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(496, 7);
			this.lanvariaBevel1.TabIndex = 57;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// TransferEdit
			// 
			this.TransferEdit.EditValue = "lanvariaComboBox1";
			this.TransferEdit.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(187)), ((System.Byte)(194)), ((System.Byte)(200)));
			this.TransferEdit.Location = new System.Drawing.Point(280, 30);
			this.TransferEdit.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(134)), ((System.Byte)(144)));
			this.TransferEdit.Name = "TransferEdit";
			// 
			// TransferEdit.Properties
			// 
			this.TransferEdit.Properties.AllowFocused = false;
			this.TransferEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(134)), ((System.Byte)(144)));
			this.TransferEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.TransferEdit.Properties.Appearance.Options.UseBorderColor = true;
			this.TransferEdit.Properties.Appearance.Options.UseFont = true;
			this.TransferEdit.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(241)), ((System.Byte)(220)));
			this.TransferEdit.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(134)), ((System.Byte)(144)));
			this.TransferEdit.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.TransferEdit.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.TransferEdit.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(134)), ((System.Byte)(144)));
			this.TransferEdit.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.TransferEdit.Properties.AutoHeight = false;
			this.TransferEdit.Properties.DropDownRows = 20;
			this.TransferEdit.Properties.ShowPopupShadow = false;
			this.TransferEdit.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.TransferEdit.Size = new System.Drawing.Size(232, 18);
			this.TransferEdit.TabIndex = 56;
			this.TransferEdit.UseLeftDots = false;
			// 
			// SimpleTextEdit
			// 
			this.SimpleTextEdit.MultilineText = "";
			this.SimpleTextEdit.Location = new System.Drawing.Point(16, 74);
			this.SimpleTextEdit.Name = "SimpleTextEdit";
			this.SimpleTextEdit.BackColor = System.Drawing.Color.White;
			this.SimpleTextEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(134)), ((System.Byte)(144)));
			this.SimpleTextEdit.Size = new System.Drawing.Size(496, 67);
			this.SimpleTextEdit.TabIndex = 54;
			// 
			// lblMessage
			// 
			this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.lblMessage.Location = new System.Drawing.Point(16, 59);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(488, 15);
			this.lblMessage.TabIndex = 53;
			this.lblMessage.Text = "#Текст для постоянного отображения внутри карточки:";
			// 
			// ObjectNameEdit
			// 
			this.ObjectNameEdit.ColorGroup = galriTra.Controls.EColorGroup.BasicBlue;
			this.ObjectNameEdit.EditValue = "";
			this.ObjectNameEdit.Location = new System.Drawing.Point(16, 30);
			this.ObjectNameEdit.MainColor = System.Drawing.Color.Empty;
			this.ObjectNameEdit.Name = "ObjectNameEdit";
			// 
			// ObjectNameEdit.Properties
			// 
			this.ObjectNameEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.ObjectNameEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(134)), ((System.Byte)(144)));
			this.ObjectNameEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.ObjectNameEdit.Properties.Appearance.Options.UseBackColor = true;
			this.ObjectNameEdit.Properties.Appearance.Options.UseBorderColor = true;
			this.ObjectNameEdit.Properties.Appearance.Options.UseFont = true;
			this.ObjectNameEdit.Properties.AutoHeight = false;
			this.ObjectNameEdit.Size = new System.Drawing.Size(232, 18);
			this.ObjectNameEdit.TabIndex = 52;
			this.ObjectNameEdit.UseColorGroup = false;
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.lblName.Location = new System.Drawing.Point(16, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(232, 15);
			this.lblName.TabIndex = 51;
			this.lblName.Text = "#Название элемента:";
			// 
			// lblTransfer
			// 
			this.lblTransfer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.lblTransfer.Location = new System.Drawing.Point(280, 15);
			this.lblTransfer.Name = "lblTransfer";
			this.lblTransfer.Size = new System.Drawing.Size(232, 15);
			this.lblTransfer.TabIndex = 55;
			this.lblTransfer.Text = "#Переход:";
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.OKBtn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(225)), ((System.Byte)(233)));
			this.OKBtn.BackColor2 = System.Drawing.Color.White;
			this.OKBtn.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(251)), ((System.Byte)(255)));
			this.OKBtn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(72)), ((System.Byte)(93)), ((System.Byte)(110)));
			this.OKBtn.ColorGroup = galriTra.Controls.EColorGroup.BasicBlue;
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.OKBtn.Image = null;
			this.OKBtn.Location = new System.Drawing.Point(328, 171);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(88, 22);
			this.OKBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			this.OKBtn.TabIndex = 59;
			this.OKBtn.Text = "#ОК";
			this.OKBtn.UseColorGroup = false;
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.CancelBtn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(225)), ((System.Byte)(233)));
			this.CancelBtn.BackColor2 = System.Drawing.Color.White;
			this.CancelBtn.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(251)), ((System.Byte)(255)));
			this.CancelBtn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(72)), ((System.Byte)(93)), ((System.Byte)(110)));
			this.CancelBtn.ColorGroup = galriTra.Controls.EColorGroup.BasicBlue;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.CancelBtn.Image = null;
			this.CancelBtn.Location = new System.Drawing.Point(424, 171);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(88, 22);
			this.CancelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			this.CancelBtn.TabIndex = 58;
			this.CancelBtn.Text = "#Отмена";
			this.CancelBtn.UseColorGroup = false;
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// PropertyTextForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(530, 200);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.TransferEdit);
			this.Controls.Add(this.SimpleTextEdit);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.ObjectNameEdit);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblTransfer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertyTextForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "#Свойства компонента «Ввод текста»";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PropertyTextForm_Closing);
			this.Load += new System.EventHandler(this.PropertyTextForm_Load);
			this.Closed += new System.EventHandler(this.PropertyTextForm_Closed);
			((System.ComponentModel.ISupportInitialize)(this.TransferEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ObjectNameEdit.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void SetLanguage()
		{
			this.lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblname", "Название элемента:");
			this.lblMessage.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblmessage", "Текст для постоянного отображения внутри карточки:");
			this.CancelBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btncancel", "Отмена");
			this.OKBtn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnok", "ОК");
			this.lblTransfer.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lbltransfer", "Переход:");
			this.Text = lanvaria.Objects.Lang.Get(m_LangPref + "textheader", "Свойства компонента «Ввод текста»");
		}

		private void PropertyTextForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// While the session ends the close goes ahead, so the form is really closed and not
			// kept hidden.
			if(ClientStatic.SessionEnding)
				return;

			// The target list is cleared here because CreateView appends; without this, each
			// showing would duplicate every entry.
			this.TransferEdit.Properties.Items.Clear();
			// Cancelling the close and hiding keeps the instance, with its TextObject and ScriptH,
			// alive for reuse.
			e.Cancel = true;
			this.Hide();
		}

		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			IsSelected = true;
			// With no target picked, SelectedItem is null and the cast leaves Transfer null
			// instead of throwing.
			m_TextObject.Transfer = (CObjectH)TransferEdit.SelectedItem;
			m_TextObject.StaticMessage = SimpleTextEdit.MultilineText;
			((lanvaria.Objects.CObject)m_TextObject).Name = this.ObjectNameEdit.Text;
		}

		/// <summary>
		/// TextObject must be set before this call, since the last three lines read from it.
		/// </summary>
		public void CreateView(CScriptHandle script, ArrayList SelectedObj)
		{
			IsSelected = false;
			ScriptH = script;
			for(int i = 0; i < ScriptH.ObjectList.Count; i++)
			{
				// Objects in the current selection are left out, so for example the edited card
				// cannot pick itself as its target.
				if(!SelectedObj.Contains((CObjectH)ScriptH.ObjectList[i]))
					this.TransferEdit.Properties.Items.Add((CObjectH)ScriptH.ObjectList[i]);
			}
			// Sorting is switched on only after filling, so the list shows in sorted order before
			// the current target is selected.
			TransferEdit.Properties.Sorted = true;
			this.TransferEdit.SelectedItem = m_TextObject.Transfer;
			this.SimpleTextEdit.MultilineText = m_TextObject.StaticMessage;
			this.ObjectNameEdit.Text = ((lanvaria.Objects.CObject)m_TextObject).Name;
		}

		private void PropertyTextForm_Closed(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Cancel changes nothing in TextObject; the button's Cancel DialogResult closes the dialog
		/// and IsSelected stays false.
		/// </summary>
		private void CancelBtn_Click(object sender, System.EventArgs e)
		{
		}

		private void PropertyTextForm_Load(object sender, System.EventArgs e)
		{
		}
	}
}
