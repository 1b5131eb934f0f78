/*
 * Edits one CObjectHDlgText in a dialog that stays in memory and is shown again for each use. The
 * caller sets TextObject, then calls CreateView with the script and the objects to leave out.
 * CreateView fills the sorted transfer list with the script's other objects and loads the name and
 * message. OK writes these three values back and sets IsSelected. Closing the form hides it and
 * empties the list, so the next CreateView does not add entries twice.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using static galriTra.Controls.CProperties;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.UI;
using lanvaria.Objects;

namespace galriTra.Management.ScriptRedactors.Talk
{
	/// <summary>
	/// Форма для просмотра и свойств компонентов "ввод данных"
	/// </summary>
	public class PropertyTextForm : lanvariaForm
	{
		#region Объявление передаваемых переменных  и создание событий

		/// <summary>
		/// Must be set before CreateView or OK, because both read it without a null check.
		/// </summary>
		private CObjectHDlgText m_TextObject;
		public CObjectHDlgText TextObject 
		{
			set 
			{
				m_TextObject = value;
			}
			get 
			{
				return m_TextObject;
			}
		}

		private EColorGroup	m_ColorGroup	= EColorGroup.Admin;
		/// <summary>
		/// CreateView sets this to false and OK sets it to true, so after the dialog closes the
		/// caller can tell whether the values were written back.
		/// </summary>
		public	bool		IsSelected;
		public	CScriptHandle	ScriptH;

		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaComboBox2 TransferEdit;
		private lanvaria.UI.OMultilineEditor SimpleTextEdit;
		private galriTra.Controls.lanvariaLabel lblMessage;
		private galriTra.Controls.lanvariaTextEdit2 ObjectNameEdit;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaLabel lblTransfer;
		private galriTra.Controls.lanvariaButton OKBtn;
		private galriTra.Controls.lanvariaButton CancelBtn;
		private System.ComponentModel.Container components = null;

		#endregion

		#region Конструкторы и деструкторы
		private string m_LangPref = "cli.modules.admin.scripts.forms.dlg.";
		/// <summary>
		/// SetLanguage replaces the designer's '#' placeholder texts. The colour group passed in
		/// then overrides the designer's colours on the editors, the bevel and the buttons.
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
		/// Освобождение ресурсов, занятые используемыми компонентами.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Код, automatically generated Windows Form Designer

		/// <summary>
		/// Требуемый метод для поддержки конструктора - не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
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
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Bottom;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 149);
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
			this.TransferEdit.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.TransferEdit.Name = "TransferEdit";
			// 
			// TransferEdit.Properties
			// 
			this.TransferEdit.Properties.AllowFocused = false;
			this.TransferEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.TransferEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
			this.TransferEdit.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
			this.TransferEdit.Size = new System.Drawing.Size(232, 18);
			this.TransferEdit.TabIndex = 56;
			this.TransferEdit.UseLeftDots = false;
			// 
			// SimpleTextEdit
			// 
			this.SimpleTextEdit.BackColor = System.Drawing.Color.White;
			this.SimpleTextEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.SimpleTextEdit.Location = new System.Drawing.Point(16, 74);
			this.SimpleTextEdit.MultilineText = "";
			this.SimpleTextEdit.Name = "SimpleTextEdit";
			this.SimpleTextEdit.Size = new System.Drawing.Size(496, 67);
			this.SimpleTextEdit.TabIndex = 54;
			// 
			// lblMessage
			// 
			this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMessage.Location = new System.Drawing.Point(16, 59);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(488, 15);
			this.lblMessage.TabIndex = 53;
			this.lblMessage.Text = "#Текст для постоянного отображения внутри карточки:";
			// 
			// ObjectNameEdit
			// 
			this.ObjectNameEdit.ColorGroup = galriTra.Controls.EColorGroup.Client;
			this.ObjectNameEdit.EditValue = "";
			this.ObjectNameEdit.Location = new System.Drawing.Point(16, 30);
			this.ObjectNameEdit.MainColor = System.Drawing.Color.Empty;
			this.ObjectNameEdit.Name = "ObjectNameEdit";
			// 
			// ObjectNameEdit.Properties
			// 
			this.ObjectNameEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.ObjectNameEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.ObjectNameEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.Location = new System.Drawing.Point(16, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(232, 15);
			this.lblName.TabIndex = 51;
			this.lblName.Text = "#Название элемента:";
			// 
			// lblTransfer
			// 
			this.lblTransfer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblTransfer.Location = new System.Drawing.Point(280, 15);
			this.lblTransfer.Name = "lblTransfer";
			this.lblTransfer.Size = new System.Drawing.Size(232, 15);
			this.lblTransfer.TabIndex = 55;
			this.lblTransfer.Text = "#Переход:";
			// 
			// OKBtn
			// 
			this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OKBtn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(226)), ((System.Byte)(233)));
			this.OKBtn.BackColor2 = System.Drawing.Color.White;
			this.OKBtn.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(251)), ((System.Byte)(255)));
			this.OKBtn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(72)), ((System.Byte)(93)), ((System.Byte)(110)));
			this.OKBtn.ColorGroup = galriTra.Controls.EColorGroup.Client;
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.OKBtn.Image = null;
			this.OKBtn.Location = new System.Drawing.Point(328, 171);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(88, 22);
			this.OKBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.OKBtn.TabIndex = 59;
			this.OKBtn.Text = "#ОК";
			this.OKBtn.UseColorGroup = false;
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.CancelBtn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(222)), ((System.Byte)(226)), ((System.Byte)(233)));
			this.CancelBtn.BackColor2 = System.Drawing.Color.White;
			this.CancelBtn.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(251)), ((System.Byte)(255)));
			this.CancelBtn.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(72)), ((System.Byte)(93)), ((System.Byte)(110)));
			this.CancelBtn.ColorGroup = galriTra.Controls.EColorGroup.Client;
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.CancelBtn.Image = null;
			this.CancelBtn.Location = new System.Drawing.Point(424, 171);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(88, 22);
			this.CancelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.CancelBtn.TabIndex = 58;
			this.CancelBtn.Text = "#Отмена";
			this.CancelBtn.UseColorGroup = false;
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// PropertyTextForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(530, 205);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.TransferEdit);
			this.Controls.Add(this.SimpleTextEdit);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.ObjectNameEdit);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblTransfer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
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

		#region Обработка событий формы

		private void SetLanguage()
		{
			lblName.Text = Lang.Get(m_LangPref+"lblname", "Название элемента:");
			lblMessage.Text = Lang.Get(m_LangPref+"lblmessage", "Текст для постоянного отображения внутри карточки:");
			CancelBtn.Text = Lang.Get(m_LangPref+"btncancel", "Отмена");
			OKBtn.Text = Lang.Get(m_LangPref+"btnok", "ОК");
			lblTransfer.Text = Lang.Get(m_LangPref+"lbltransfer", "Переход:");
			this.Text = Lang.Get(m_LangPref+"textheader", "Свойства компонента «Ввод текста»");
		}

		/// <summary>
		/// A normal close is cancelled and the form only hides, so the same instance can be used
		/// again. When ClientStatic.SessionEnding is set, the close goes ahead and the list is left
		/// as it is.
		/// </summary>
		private void PropertyTextForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ClientStatic.SessionEnding) return;
			TransferEdit.Properties.Items.Clear();
			e.Cancel = true;
			Hide();
		}

		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			IsSelected = true;

			// If nothing is selected, SelectedItem is null and the cast gives null, so the
			// transfer is cleared.
			m_TextObject.Transfer = (CObjectH)TransferEdit.SelectedItem;

			m_TextObject.StaticMessage		= SimpleTextEdit.MultilineText;
			m_TextObject.Name				= ObjectNameEdit.Text;
		}

		public void CreateView(CScriptHandle script, System.Collections.ArrayList SelectedObj)
		{
			IsSelected	= false;
			ScriptH		= script;

			// Objects in SelectedObj are skipped, so they cannot be picked as a transfer target.
			// Contains compares by Equals.
			for(int i = 0; i < ScriptH.ObjectList.Count; ++i)
			{
				if(!SelectedObj.Contains((CObjectH)ScriptH.ObjectList[i]) )
					TransferEdit.Properties.Items.Add( (CObjectH)ScriptH.ObjectList[i] );
			}
			TransferEdit.Properties.Sorted	= true;
			// This runs after the list is filled, so the current transfer can be matched against
			// the items that are now in it.
			TransferEdit.SelectedItem		= m_TextObject.Transfer;
			SimpleTextEdit.MultilineText	= m_TextObject.StaticMessage;
			ObjectNameEdit.Text		  =	m_TextObject.Name;
		}

		private void PropertyTextForm_Closed(object sender, System.EventArgs e)
		{
		}

		private void CancelBtn_Click(object sender, System.EventArgs e)
		{

		}

		private void PropertyTextForm_Load(object sender, System.EventArgs e)
		{

		}

		#endregion
	}
}
