/*
 * A settings page for the automatic activation mode. Depending on the product type, it asks for a
 * registration number and password, company contact details, or both. Each text box checks its own
 * text whenever it changes and colours itself to show the result. Only text that passes the check
 * is stored in m_SelectedRegInfo. After every edit the page works out whether all required fields
 * are valid and raises OnFilled when that answer changes. ActivatedProductInfo must be set before
 * any text changes or SelectedRegInfo is assigned, because the validity check reads its Type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Страница для управления настройками, отображаемую при выборе лицензирования "автоматический"
	/// </summary>
	public class L05_AutoFields : System.Windows.Forms.UserControl
	{

		/// <summary>
		/// Raised from AfterTextChanged with an EventArgsCanProceed whose CanProceed says whether
		/// every field required for the current product type is valid.
		/// </summary>
		public event EventHandler OnFilled;

		// переменные 

			#region ProductControls

		private OLabel lblH1;
		private OLabel lblWhereIsReg;

			#region RegNum

		private Panel pnlRegNum;
		private OLabel lblRegNum;
		private OLabel lblRegNumHint1;
		private OLabel lblRegNumHint2;
		private OTextBox txtRegNum;

			#endregion

			#region RegPass

		private OLabel lblRegPwdHint2;
		private OTextBox txtRegPwd;
		private OLabel lblRegPwd;
		private OLabel lblRegPwdHint1;

			#endregion

			#region CompanyInfo

		private Panel pnlCompanyInfo;

		private OTextBox txtName;
		private OTextBox txtCity;
		private OTextBox txtPhone;
		private OTextBox txtMail;

		private OLabel lblName;
		private OLabel lblCity;
		private OLabel lblPhone;
		private OLabel lblMail;
		#endregion

			#endregion

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Its Type decides which panels are shown and which fields AfterTextChanged requires (1
		/// registration only, 2 company only, 3 both).
		/// </summary>
		private AProductInfo m_ActivatedProductInfo;

		/// <summary>
		/// Prefix joined to each Lang.Get key, e.g. "activation.label.l05." + "header".
		/// </summary>
		private string m_LangPref = "activation.label.l05.";

		/// <summary>
		/// m_BaseRegInfo keeps the raw values passed to SelectedRegInfo, while m_SelectedRegInfo
		/// holds only values the handlers accepted, with an empty string for a blank or invalid
		/// field.
		/// </summary>
		private ARegInfo m_BaseRegInfo = new ARegInfo();
		private ARegInfo m_SelectedRegInfo = new ARegInfo();

		/// <summary>
		/// Last CanProceed value reported through OnFilled, so the event is raised only when the
		/// answer changes or when forced.
		/// </summary>
		private bool m_IsNowOpen = false;

		/// <summary>
		/// Конструктор страницы
		/// </summary>
		public L05_AutoFields()
		{

			// Must run first, since every later line uses controls created here.
			InitializeComponent();

			// Replaces the designer's placeholder texts, which begin with '#', with localized
			// strings.
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9.0F, FontStyle.Bold);

			#region  установка шрифтов

			txtRegNum.UsedFont = CGraphicA.GetFont(8.25F);
			txtRegPwd.UsedFont = CGraphicA.GetFont(8.25F);

			txtName.UsedFont = CGraphicA.GetFont(8.25F);
			txtCity.UsedFont = CGraphicA.GetFont(8.25F);
			txtPhone.UsedFont = CGraphicA.GetFont(8.25F);
			txtMail.UsedFont = CGraphicA.GetFont(8.25F);


			#endregion

			#region установка цветов

			lblH1			.ForeColor = Color.Black;
			lblWhereIsReg	.ForeColor = Color.Black;

			lblRegNum		.ForeColor = Color.Black;
			lblRegNumHint1	.ForeColor = Color.Gray;
			lblRegNumHint2	.ForeColor = Color.Gray;
			txtRegNum		.BorderColor = CGraphicA.ColorBorder;

			lblRegPwd		.ForeColor = Color.Black;
			lblRegPwdHint1	.ForeColor = Color.Gray;
			lblRegPwdHint2	.ForeColor = Color.Gray;
			txtRegPwd		.BorderColor = CGraphicA.ColorBorder;

			lblName			.ForeColor = Color.Black;
			txtName			.BorderColor = CGraphicA.ColorBorder;

			lblCity			.ForeColor = Color.Black;
			txtCity			.BorderColor = CGraphicA.ColorBorder;

			lblPhone		.ForeColor = Color.Black;
			txtPhone		.BorderColor = CGraphicA.ColorBorder;

			lblMail			.ForeColor = Color.Black;
			txtMail			.BorderColor = CGraphicA.ColorBorder;

			#endregion		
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
			this.lblH1 = new OLabel();
			this.lblWhereIsReg = new OLabel();

			this.pnlRegNum = new Panel();
			this.txtRegNum = new OTextBox();
			this.lblRegNum = new OLabel();
			this.lblRegNumHint1 = new OLabel();
			this.lblRegNumHint2 = new OLabel();
			this.lblRegPwdHint2 = new OLabel();
			this.txtRegPwd = new OTextBox();
			this.lblRegPwd = new OLabel();
			this.lblRegPwdHint1 = new OLabel();

			this.pnlCompanyInfo = new Panel();
			this.txtName = new OTextBox();
			this.txtCity = new OTextBox();
			this.txtPhone = new OTextBox();
			this.txtMail = new OTextBox();
			this.lblName = new OLabel();
			this.lblCity = new OLabel();
			this.lblPhone = new OLabel();
			this.lblMail = new OLabel();

			this.pnlRegNum.SuspendLayout();
			this.pnlCompanyInfo.SuspendLayout();
			this.SuspendLayout();

			lblH1.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblH1.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblH1.Location = new Point(8, 24);
			lblH1.Name = "lblH1";
			lblH1.Size = new Size(360, 16);
			lblH1.TabIndex = 19;
			lblH1.Text = "#Активация в автоматическом режиме";

			lblWhereIsReg.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblWhereIsReg.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblWhereIsReg.Location = new Point(8, 8);
			lblWhereIsReg.Name = "lblWhereIsReg";
			lblWhereIsReg.Size = new Size(360, 64);
			lblWhereIsReg.TabIndex = 111;
			lblWhereIsReg.Text = "#Для активации полной версии продукта требуются бла бла бла...";

			pnlRegNum.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			pnlRegNum.Controls.Add(txtRegNum);
			pnlRegNum.Controls.Add(lblWhereIsReg);
			pnlRegNum.Controls.Add(lblRegNum);
			pnlRegNum.Controls.Add(lblRegNumHint1);
			pnlRegNum.Controls.Add(lblRegNumHint2);
			pnlRegNum.Controls.Add(lblRegPwdHint2);
			pnlRegNum.Controls.Add(txtRegPwd);
			pnlRegNum.Controls.Add(lblRegPwd);
			pnlRegNum.Controls.Add(lblRegPwdHint1);
			pnlRegNum.Location = new Point(0, 40);
			pnlRegNum.Name = "pnlRegNum";
			pnlRegNum.Size = new Size(384, 184);
			pnlRegNum.TabIndex = 100;

			txtRegNum.BackColor = Color.White;
			txtRegNum.BorderColor = Color.Black;
			txtRegNum.DisabledColor = Color.FromArgb(((Byte)(240)), ((Byte)(241)), ((Byte)(245)));
			txtRegNum.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtRegNum.Location = new Point(184, 77);
			txtRegNum.MaxLengths = 32767;
			txtRegNum.Multiline = false;
			txtRegNum.Name = "txtRegNum";
			txtRegNum.PasswordChar = '\0';
			txtRegNum.ReadOnly = false;
			txtRegNum.Size = new Size(64, 19);
			txtRegNum.TabIndex = 122;
			txtRegNum.UsedFont = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtRegNum.TextChanged += new System.EventHandler(this.txtRegNum_TextChanged);

			lblRegNum.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblRegNum.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblRegNum.Location = new Point(8, 80);
			lblRegNum.Name = "lblRegNum";
			lblRegNum.Size = new Size(360, 16);
			lblRegNum.TabIndex = 121;
			lblRegNum.Text = "#Регистрационный номер:";

			lblRegNumHint1.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblRegNumHint1.Location = new Point(8, 97);
			lblRegNumHint1.Name = "lblRegNumHint1";
			lblRegNumHint1.Size = new Size(136, 16);
			lblRegNumHint1.TabIndex = 123;
			lblRegNumHint1.Text = "#7 знаков";

			lblRegNumHint2.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblRegNumHint2.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblRegNumHint2.Location = new Point(183, 97);
			lblRegNumHint2.Name = "lblRegNumHint2";
			lblRegNumHint2.Size = new Size(184, 16);
			lblRegNumHint2.TabIndex = 124;
			lblRegNumHint2.Text = "#например 1234567";

			lblRegPwdHint2.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblRegPwdHint2.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblRegPwdHint2.Location = new Point(183, 148);
			lblRegPwdHint2.Name = "lblRegPwdHint2";
			lblRegPwdHint2.Size = new Size(184, 16);
			lblRegPwdHint2.TabIndex = 134;
			lblRegPwdHint2.Text = "#например ABCD-EF12-3456";

			txtRegPwd.BackColor = Color.White;
			txtRegPwd.BorderColor = Color.Black;
			txtRegPwd.DisabledColor = Color.FromArgb(((Byte)(240)), ((Byte)(241)), ((Byte)(245)));
			txtRegPwd.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtRegPwd.Location = new Point(184, 128);
			txtRegPwd.MaxLengths = 32767;
			txtRegPwd.Multiline = false;
			txtRegPwd.Name = "txtRegPwd";
			txtRegPwd.PasswordChar = '\0';
			txtRegPwd.ReadOnly = false;
			txtRegPwd.Size = new Size(112, 19);
			txtRegPwd.TabIndex = 132;
			txtRegPwd.UsedFont = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtRegPwd.TextChanged += new System.EventHandler(this.txtRegPwd_TextChanged);

			lblRegPwd.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblRegPwd.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblRegPwd.Location = new Point(8, 131);
			lblRegPwd.Name = "lblRegPwd";
			lblRegPwd.Size = new Size(360, 16);
			lblRegPwd.TabIndex = 131;
			lblRegPwd.Text = "#Пароль для регистрации:";

			lblRegPwdHint1.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblRegPwdHint1.Location = new Point(8, 148);
			lblRegPwdHint1.Name = "lblRegPwdHint1";
			lblRegPwdHint1.Size = new Size(136, 16);
			lblRegPwdHint1.TabIndex = 133;
			lblRegPwdHint1.Text = "#12 знаков";

			pnlCompanyInfo.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			pnlCompanyInfo.Controls.Add(txtName);
			pnlCompanyInfo.Controls.Add(txtCity);
			pnlCompanyInfo.Controls.Add(txtPhone);
			pnlCompanyInfo.Controls.Add(txtMail);
			pnlCompanyInfo.Controls.Add(lblName);
			pnlCompanyInfo.Controls.Add(lblCity);
			pnlCompanyInfo.Controls.Add(lblPhone);
			pnlCompanyInfo.Controls.Add(lblMail);
			pnlCompanyInfo.Location = new Point(0, 224);
			pnlCompanyInfo.Name = "pnlCompanyInfo";
			pnlCompanyInfo.Size = new Size(384, 160);
			pnlCompanyInfo.TabIndex = 200;

			txtName.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			txtName.BackColor = Color.White;
			txtName.BorderColor = Color.Black;
			txtName.DisabledColor = Color.FromArgb(((Byte)(240)), ((Byte)(241)), ((Byte)(245)));
			txtName.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtName.Location = new Point(184, 24);
			txtName.MaxLengths = 32767;
			txtName.Multiline = false;
			txtName.Name = "txtName";
			txtName.PasswordChar = '\0';
			txtName.ReadOnly = false;
			txtName.Size = new Size(176, 19);
			txtName.TabIndex = 202;
			txtName.UsedFont = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);

			txtCity.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			txtCity.BackColor = Color.White;
			txtCity.BorderColor = Color.Black;
			txtCity.DisabledColor = Color.FromArgb(((Byte)(240)), ((Byte)(241)), ((Byte)(245)));
			txtCity.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtCity.Location = new Point(184, 56);
			txtCity.MaxLengths = 32767;
			txtCity.Multiline = false;
			txtCity.Name = "txtCity";
			txtCity.PasswordChar = '\0';
			txtCity.ReadOnly = false;
			txtCity.Size = new Size(176, 19);
			txtCity.TabIndex = 212;
			txtCity.UsedFont = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtCity.TextChanged += new System.EventHandler(this.txtCity_TextChanged);

			txtPhone.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			txtPhone.BackColor = Color.White;
			txtPhone.BorderColor = Color.Black;
			txtPhone.DisabledColor = Color.FromArgb(((Byte)(240)), ((Byte)(241)), ((Byte)(245)));
			txtPhone.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtPhone.Location = new Point(184, 88);
			txtPhone.MaxLengths = 32767;
			txtPhone.Multiline = false;
			txtPhone.Name = "txtPhone";
			txtPhone.PasswordChar = '\0';
			txtPhone.ReadOnly = false;
			txtPhone.Size = new Size(176, 19);
			txtPhone.TabIndex = 222;
			txtPhone.UsedFont = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtPhone.TextChanged += new System.EventHandler(this.txtPhone_TextChanged);

			txtMail.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			txtMail.BackColor = Color.White;
			txtMail.BorderColor = Color.Black;
			txtMail.DisabledColor = Color.FromArgb(((Byte)(240)), ((Byte)(241)), ((Byte)(245)));
			txtMail.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtMail.Location = new Point(184, 120);
			txtMail.MaxLengths = 32767;
			txtMail.Multiline = false;
			txtMail.Name = "txtMail";
			txtMail.PasswordChar = '\0';
			txtMail.ReadOnly = false;
			txtMail.Size = new Size(176, 19);
			txtMail.TabIndex = 232;
			txtMail.UsedFont = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			txtMail.TextChanged += new System.EventHandler(this.txtMail_TextChanged);

			lblName.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblName.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblName.Location = new Point(8, 27);
			lblName.Name = "lblName";
			lblName.Size = new Size(360, 16);
			lblName.TabIndex = 201;
			lblName.Text = "#Название компании:";

			lblCity.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblCity.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblCity.Location = new Point(8, 59);
			lblCity.Name = "lblCity";
			lblCity.Size = new Size(360, 16);
			lblCity.TabIndex = 211;
			lblCity.Text = "#Город расположения:";

			lblPhone.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblPhone.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblPhone.Location = new Point(8, 91);
			lblPhone.Name = "lblPhone";
			lblPhone.Size = new Size(360, 16);
			lblPhone.TabIndex = 221;
			lblPhone.Text = "#Контактный телефон:";

			lblMail.Anchor =AnchorStyles.Top| AnchorStyles.Left | AnchorStyles.Right;
			lblMail.Font = new Font("Microsoft Sans Serif", 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);
			lblMail.Location = new Point(8, 123);
			lblMail.Name = "lblMail";
			lblMail.Size = new Size(360, 16);
			lblMail.TabIndex = 231;
			lblMail.Text = "#Адрес эл.почты:";



			this.BackColor = Color.White;
			this.Controls.Add(pnlRegNum);
			this.Controls.Add(lblH1);
			this.Controls.Add(pnlCompanyInfo);

			this.Name = "L05_AutoFields";
			this.Size = new System.Drawing.Size(384, 392);
			this.pnlRegNum.ResumeLayout(false);
			this.pnlCompanyInfo.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Установить текста в контролы согласно выбранному языку
		/// </summary>
		private void SetLanguage()
		{
			// Lang.Get takes a key and a default text; the second argument is the fallback.
			lblH1.Text = Lang.Get(m_LangPref + "header", "Активация в автоматическом режиме");

			string deflbl = "Для активации полной версии продукта требуются регистрационный номер и пароль. Их можно найти в лицензионном договоре, поставляемом вместе с программным комплексом. В случае отсутствия свяжитесь с менеджером или выберите другой тип лицензирования.";
			lblWhereIsReg		.Text = Lang.Get(m_LangPref + "wheretofindreg", deflbl );

			lblRegNum			.Text = Lang.Get(m_LangPref + "regnum", "Регистрационный номер:");
			lblRegNumHint1		.Text = Lang.Get(m_LangPref + "regnum_hint1", "7 знаков");
			lblRegNumHint2		.Text = Lang.Get(m_LangPref + "regnum_hint2", "например 1234567");

			lblRegPwd			.Text = Lang.Get(m_LangPref + "regpass", "Пароль для регистрации:");
			lblRegPwdHint1		.Text = Lang.Get(m_LangPref + "regpass_hint1", "12 знаков");
			lblRegPwdHint2		.Text = Lang.Get(m_LangPref + "regpass_hint2", "например A49E-B2FF-881E");

			lblName				.Text = Lang.Get(m_LangPref + "username", "Название организации:");
			lblCity				.Text = Lang.Get(m_LangPref + "usercity", "Город расположения:");
			lblPhone			.Text = Lang.Get(m_LangPref + "userphone", "Контактный телефон:");
			lblMail				.Text = Lang.Get(m_LangPref + "useremail", "Адрес эл.почты:");
		}

		/// <summary>
		/// Данные об активируемом продукте
		/// </summary>
		public AProductInfo ActivatedProductInfo
		{
			get
			{
				return m_ActivatedProductInfo;
			}
			set
			{
				m_ActivatedProductInfo = value;
				// Layout is suspended so that moving and hiding panels is applied as one change at
				// ResumeLayout.
				this.SuspendLayout();

				// For type 3 the company panel is placed at pnlRegNum.Bottom, which is 40 + 184 =
				// 224. Any type other than 1, 2 or 3 leaves the panels as they were.
				switch(m_ActivatedProductInfo.Type)
				{
					case 1:
						pnlRegNum.Visible = true;
						pnlRegNum.Top = 40;
						pnlCompanyInfo.Visible = false;
						break;
					case 2:
						pnlCompanyInfo.Visible = true;
						pnlCompanyInfo.Top = 40;
						pnlRegNum.Visible = false;
						break;
					case 3:
						pnlRegNum.Visible = true;
						pnlRegNum.Top = 40;
						pnlCompanyInfo.Visible = true;
						pnlCompanyInfo.Top = pnlRegNum.Bottom;
						break;				
					} //switch


				this.ResumeLayout();
			}
		} // ActivatedProductInfo

		/// <summary>
		/// Данные о выбранном пользователем варианте лицензирования
		/// </summary>
		public ARegInfo SelectedRegInfo
		{
			get
			{
				return m_SelectedRegInfo;
			}
			set
			{
				// A null value is ignored, and the current fields stay as they are.
				if (value != null)
				{
					m_BaseRegInfo.RegNum		= value.RegNum;
					m_BaseRegInfo.RegPassword	= value.RegPassword;
					m_BaseRegInfo.Name			= value.Name;
					m_BaseRegInfo.City			= value.City;
					m_BaseRegInfo.Phone			= value.Phone;
					m_BaseRegInfo.Email			= value.Email;

					// Filling the text boxes lets their TextChanged handlers check each value and
					// write what they accept into m_SelectedRegInfo, so the getter returns checked
					// values rather than this raw copy.
					txtRegNum		.Text = m_BaseRegInfo.RegNum;
					txtRegPwd		.Text = m_BaseRegInfo.RegPassword;

					txtName			.Text = m_BaseRegInfo.Name;
					txtCity			.Text = m_BaseRegInfo.City;
					txtPhone		.Text = m_BaseRegInfo.Phone;
					txtMail			.Text = m_BaseRegInfo.Email;

					// force is true so OnFilled is raised even if CanProceed did not change,
					// giving the host the state of the freshly loaded values.
					AfterTextChanged(true);
				} //if
			} // set
		} // SelectedRegInfo		

		/// <summary>
		/// Выяснить все ли данные корректны
		/// </summary>
		private void AfterTextChanged(bool force)
		{

			// An empty string stands for both a blank field and an invalid one, because
			// ChangingText returns "" in both cases.
			bool b1 = m_SelectedRegInfo.RegNum		!= "";			
			bool b2 = m_SelectedRegInfo.RegPassword	!= "";
			bool b3 = (m_SelectedRegInfo.Name != "")
				&& (m_SelectedRegInfo.City != "")
				&& (m_SelectedRegInfo.Phone != "")
				&& (m_SelectedRegInfo.Email != "");

			bool canProceed = false;

			// An unknown Type leaves canProceed false.
			switch(m_ActivatedProductInfo.Type)
			{
				case 1: canProceed = b1 && b2; break;
				case 2: canProceed = b3; break;
				case 3: canProceed = b1 && b2 && b3; break;
			} //switch

			// For example, typing the seventh digit of the number (with a valid password) turns
			// false into true and raises the event, and typing an eighth turns it back to false.
			if (m_IsNowOpen != canProceed || force)
			{
				m_IsNowOpen = canProceed;
				EventArgsCanProceed ea = new EventArgsCanProceed();
				ea.CanProceed = canProceed;
				if (OnFilled != null)
					OnFilled(this, ea);
			}
		} // AfterTextChanged

		/// <summary>
		/// Установить цвет фона контрола согласно корректности текста
		/// </summary>
		/// <param name="sender">Изменяемый контрол</param>
		/// <param name="text">Текущий текст контрола</param>
		/// <param name="successcondition">Если выражение равно True, то текст считается корректным</param>
		/// <returns>В случае successcondition=True, возвращать text</returns>
		private string ChangingText(Control sender, string text,  bool successcondition)
		{
			// Empty text resets the box to white without marking it wrong. Otherwise the colour
			// shows the check result, and only accepted text is returned.
			if (text == "")
			{
				sender.BackColor = Color.White;
				return "";
			}

			if (successcondition)
			{
				sender.BackColor = CGraphicA.ColorCorrect;
				return text;
			}
			else
			{
				sender.BackColor = CGraphicA.ColorIncorrect;
				return "";
			}
		} // ChangingText

		#region OnTextChanged Event
		private void txtRegNum_TextChanged(object sender, System.EventArgs e)
		{
			OTextBox tb = sender as OTextBox;
			// Exactly seven digits: "1234567" passes, while "123456" and "12345678" fail.
			bool cond = new Regex("^[\\d]{7}$").IsMatch(tb.Text);

			m_SelectedRegInfo.RegNum = ChangingText(tb, tb.Text, cond);
			AfterTextChanged(false);
		}

		private void txtRegPwd_TextChanged(object sender, System.EventArgs e)
		{
			OTextBox tb = sender as OTextBox;
			// Dashes, spaces and em dashes are removed only for the check; the stored value is the
			// original text in upper case. For example, "a49e-b2ff-881e" is checked as
			// "a49eb2ff881e" (twelve hex characters) and stored as "A49E-B2FF-881E".
			string txt = tb.Text.Replace("-","").Replace(" ","").Replace("—","");
			bool cond = new Regex("^[\\dABCDEFabcdef]{12}$").IsMatch(txt);

			m_SelectedRegInfo.RegPassword = ChangingText(tb, tb.Text.ToUpper(), cond);
			AfterTextChanged(false);
		}

		private void txtName_TextChanged(object sender, System.EventArgs e)
		{
			OTextBox tb = sender as OTextBox;
			// The only rule for name, city and phone is a length of at least three characters.
			bool cond = tb.Text.Length >= 3;

			m_SelectedRegInfo.Name = ChangingText(tb, tb.Text, cond);
			AfterTextChanged(false);
		}

		private void txtCity_TextChanged(object sender, System.EventArgs e)
		{
			OTextBox tb = sender as OTextBox;
			bool cond = tb.Text.Length >= 3;

			m_SelectedRegInfo.City = ChangingText(tb, tb.Text, cond);
			AfterTextChanged(false);
		}

		private void txtPhone_TextChanged(object sender, System.EventArgs e)
		{
			OTextBox tb = sender as OTextBox;
			bool cond = tb.Text.Length >= 3;

			m_SelectedRegInfo.Phone = ChangingText(tb, tb.Text, cond);
			AfterTextChanged(false);
		}

		private void txtMail_TextChanged(object sender, System.EventArgs e)
		{
			OTextBox tb = sender as OTextBox;
			bool cond = tb.Text.Length >= 3;	// не меньше трёх символов
			cond = cond && (tb.Text.IndexOf("@") > 0 );	// есть @, но не в начале
			cond = cond && tb.Text.Remove(0, tb.Text.IndexOf("@") + 1).IndexOf(".") > 0; //после @ есть точка
			cond = cond && tb.Text.Remove(0, tb.Text.IndexOf("@") + 1).IndexOf("@") < 0; //после @ нет другого @
			cond = cond && !tb.Text.EndsWith(".");	// не заканчивается на точку

			m_SelectedRegInfo.Email = ChangingText(tb, tb.Text, cond);
			AfterTextChanged(false);
		}
		#endregion
	} // L05_AutoFields

} // namespace galriTra.Activation.Controls
