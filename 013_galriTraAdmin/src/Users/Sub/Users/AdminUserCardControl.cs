/*
 * Shows and edits one user account in an admin panel: full name, department, employment status,
 * operator flag, login, password, photo, and the lists of users this one controls or is controlled
 * by. SetCard fills the controls from a CUser and data loaded through ClientStatic.CP. GetParams
 * writes the edited values back into the same or another CUser. Both methods share m_GroupsGS, so
 * the department combo index picked on screen maps to the group list SetCard loaded. Photo changes
 * go through the UserImageData property, which keeps picBox and the photo buttons in step.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

using lanvaria.HAL;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.UI;

using galriTra.Controls;

namespace galriTra.Admin.Users.Sub.Users
{
	/// <summary>Клиентский элемент управления информации об операторе</summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class AdminUserCardControl : System.Windows.Forms.UserControl, galriTra.IClientControl
	{
		/// <summary>
		/// Key prefix for every Lang.Get call here; each lookup appends a suffix and passes a
		/// Russian fallback text.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.users.";

		private galriTra.Controls.lanvariaLabel lblInfo;
		private galriTra.Controls.lanvariaLabel lblName;
		private galriTra.Controls.lanvariaTextEdit2 FullNameTextEdit;
		private galriTra.Controls.lanvariaLabel lblDepartment;
		private galriTra.Controls.lanvariaComboBox2 OtdelComboBox;
		private galriTra.Controls.lanvariaCheckBox UserDefByOpCheckBox;
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private galriTra.Controls.lanvariaLabel lblAuth;
		private galriTra.Controls.lanvariaLabel lblLogin;
		private galriTra.Controls.lanvariaLabel lblPass;
		private galriTra.Controls.lanvariaTextEdit2 LoginTextEdit;
		private galriTra.Controls.lanvariaTextEditPass2 PasswordTextEdit;
		private galriTra.Controls.lanvariaBevel lanvariaBevel2;

		/// <summary>
		/// The designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// Nested editor for the two control lists; SetCard fills it and GetParams reads its depend
		/// and master GUID lists back.
		/// </summary>
		private galriTra.Admin.Users.Sub.Users.AdminUserPermitions adminUserPermitions;
		private System.Drawing.Pen m_BorderPen;
		/// <summary>
		/// Groups loaded by the last SetCard; combo item 0 is the no-department entry, so combo
		/// index k maps to m_GroupsGS[k-1]. It starts empty, so GetParams before SetCard can only
		/// take the new-group or no-group branch.
		/// </summary>
		private GuidStringItemCollection m_GroupsGS = new GuidStringItemCollection();
		/// <summary>
		/// Built lazily by EmptyBitmap and reused as the placeholder image; the image-swap code
		/// compares against it so it is never disposed there.
		/// </summary>
		private Bitmap m_EmptyBitmap;
		private galriTra.Controls.lanvariaButton btnSelectPhoto;
		private galriTra.Controls.lanvariaButton btnModifyPhoto;
		private galriTra.Controls.lanvariaButton btnDeletePhoto;
		private galriTra.Controls.lanvariaLabel lblMofifPhotoUser;
		/// <summary>
		/// Backing field for UserImageData; assign through the property so the preview and buttons
		/// refresh.
		/// </summary>
		private CUserPhotoImage m_UserImageData;
		private System.Windows.Forms.PictureBox picBox;
		private lanvariaLabel lblPhoto;
		private lanvariaComboBox2 cbxState;
		private lanvariaLabel lblState;
		private lanvariaLinkLabel lblLinkGeneratePass;

		/// <summary>
		/// Constructor
		/// </summary>
		public AdminUserCardControl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Must follow InitializeComponent, because it writes label texts and fills cbxState
			// items on the controls created there.
			SetLanguage();

			// Disposed in Dispose outside the disposing check.
			m_BorderPen = new System.Drawing.Pen(Color.FromArgb(120,133,144));

			// групповые параметры окраски элементов управления
			FullNameTextEdit.UseColorGroup = true;
			FullNameTextEdit.ColorGroup = EColorGroup.TSubSection;
			OtdelComboBox.UseColorGroup = true;
			OtdelComboBox.ColorGroup = EColorGroup.TSubSection;
			LoginTextEdit.UseColorGroup = true;
			LoginTextEdit.ColorGroup = EColorGroup.TSubSection;
			PasswordTextEdit.UseColorGroup = true;
			PasswordTextEdit.ColorGroup = EColorGroup.TSubSection;
			btnModifyPhoto.UseColorGroup = true;
			btnModifyPhoto.ColorGroup = EColorGroup.TSubSection;
			btnSelectPhoto.UseColorGroup = true;
			btnSelectPhoto.ColorGroup = EColorGroup.TSubSection;
			btnDeletePhoto.UseColorGroup = true;
			btnDeletePhoto.ColorGroup = EColorGroup.TSubSection;


			// btnModifyPhoto reuses the select flow; only btnSelectPhoto_Click picks a file.
			this.btnSelectPhoto.Click += new System.EventHandler(btnSelectPhoto_Click);
			this.btnModifyPhoto.Click += new System.EventHandler(btnModifyPhoto_Click);
			this.btnDeletePhoto.Click += new System.EventHandler(btnDeletePhoto_Click);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			if (m_BorderPen != null)
				m_BorderPen.Dispose();
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdminUserCardControl));
			lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton4 = new lanvaria.UI.ControlButton();
			this.lblInfo = new galriTra.Controls.lanvariaLabel();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.FullNameTextEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.lblDepartment = new galriTra.Controls.lanvariaLabel();
			this.OtdelComboBox = new galriTra.Controls.lanvariaComboBox2();
			this.UserDefByOpCheckBox = new galriTra.Controls.lanvariaCheckBox();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.lblAuth = new galriTra.Controls.lanvariaLabel();
			this.lblLogin = new galriTra.Controls.lanvariaLabel();
			this.lblPass = new galriTra.Controls.lanvariaLabel();
			this.LoginTextEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.PasswordTextEdit = new galriTra.Controls.lanvariaTextEditPass2();
			this.lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
			this.adminUserPermitions = new galriTra.Admin.Users.Sub.Users.AdminUserPermitions();
			this.picBox = new System.Windows.Forms.PictureBox();
			this.lblPhoto = new galriTra.Controls.lanvariaLabel();
			this.btnSelectPhoto = new galriTra.Controls.lanvariaButton();
			this.btnModifyPhoto = new galriTra.Controls.lanvariaButton();
			this.btnDeletePhoto = new galriTra.Controls.lanvariaButton();
			this.lblMofifPhotoUser = new galriTra.Controls.lanvariaLabel();
			this.cbxState = new galriTra.Controls.lanvariaComboBox2();
			this.lblState = new galriTra.Controls.lanvariaLabel();
			this.lblLinkGeneratePass = new galriTra.Controls.lanvariaLinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
			this.SuspendLayout();
			// 
			// lblInfo
			// 
			this.lblInfo.AutoSize = true;
			this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInfo.Location = new System.Drawing.Point(16, 16);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(166, 13);
			this.lblInfo.TabIndex = 2;
			this.lblInfo.Text = "#Информация о пользователе:";
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.ForeColor = System.Drawing.Color.Gray;
			this.lblName.Location = new System.Drawing.Point(28, 43);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(78, 13);
			this.lblName.TabIndex = 3;
			this.lblName.Text = "#Полное имя:";
			// 
			// FullNameTextEdit
			// 
			this.FullNameTextEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.FullNameTextEdit.ColorGroup = galriTra.Controls.EColorGroup.Normal;
			this.FullNameTextEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.FullNameTextEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.FullNameTextEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.FullNameTextEdit.EditValue = "";
			this.FullNameTextEdit.Location = new System.Drawing.Point(192, 40);
			this.FullNameTextEdit.MainColor = System.Drawing.Color.Empty;
			this.FullNameTextEdit.Name = "FullNameTextEdit";
			this.FullNameTextEdit.SelectionLength = 0;
			this.FullNameTextEdit.SelectionStart = 0;
			this.FullNameTextEdit.Size = new System.Drawing.Size(216, 19);
			this.FullNameTextEdit.TabIndex = 4;
			this.FullNameTextEdit.UseColorGroup = false;
			this.FullNameTextEdit.Leave += new System.EventHandler(this.FullNameTextEdit_Leave);
			// 
			// lblDepartment
			// 
			this.lblDepartment.AutoSize = true;
			this.lblDepartment.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDepartment.ForeColor = System.Drawing.Color.Gray;
			this.lblDepartment.Location = new System.Drawing.Point(28, 71);
			this.lblDepartment.Name = "lblDepartment";
			this.lblDepartment.Size = new System.Drawing.Size(48, 13);
			this.lblDepartment.TabIndex = 5;
			this.lblDepartment.Text = "#Отдел:";
			// 
			// OtdelComboBox
			// 
			this.OtdelComboBox.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
			controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
			controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
			controlButton1.Width = 16;
			this.OtdelComboBox.ButtonRight = controlButton1;
			this.OtdelComboBox.DisabledBackColor = System.Drawing.Color.Empty;
			this.OtdelComboBox.DisabledBorderColor = System.Drawing.Color.Empty;
			this.OtdelComboBox.DisabledForeColor = System.Drawing.Color.Empty;
			this.OtdelComboBox.EditValue = "";
			this.OtdelComboBox.ForeColor = System.Drawing.Color.Black;
			this.OtdelComboBox.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			this.OtdelComboBox.Location = new System.Drawing.Point(192, 68);
			this.OtdelComboBox.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.OtdelComboBox.Name = "OtdelComboBox";
			this.OtdelComboBox.SelectedIndex = -1;
			this.OtdelComboBox.SelectedItem = null;
			this.OtdelComboBox.SelectedText = "";
			this.OtdelComboBox.SelectionLength = 0;
			this.OtdelComboBox.SelectionStart = 0;
			this.OtdelComboBox.Size = new System.Drawing.Size(216, 19);
			this.OtdelComboBox.TabIndex = 6;
			this.OtdelComboBox.UseLeftDots = false;
			// 
			// UserDefByOpCheckBox
			// 
			this.UserDefByOpCheckBox.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.UserDefByOpCheckBox.BlockCheckBoxes = false;
			this.UserDefByOpCheckBox.CheckByRow = false;
			this.UserDefByOpCheckBox.ColorGroup = galriTra.Controls.EColorGroup.IN;
			this.UserDefByOpCheckBox.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.UserDefByOpCheckBox.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.UserDefByOpCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.UserDefByOpCheckBox.ForeColor = System.Drawing.Color.Gray;
			this.UserDefByOpCheckBox.Gray = false;
			this.UserDefByOpCheckBox.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.UserDefByOpCheckBox.GrayText = "";
			this.UserDefByOpCheckBox.LeftMargin = 3;
			this.UserDefByOpCheckBox.Location = new System.Drawing.Point(189, 124);
			this.UserDefByOpCheckBox.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.UserDefByOpCheckBox.Name = "UserDefByOpCheckBox";
			this.UserDefByOpCheckBox.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
			this.UserDefByOpCheckBox.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.UserDefByOpCheckBox.RectSize = 14;
			this.UserDefByOpCheckBox.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.UserDefByOpCheckBox.Selected = false;
			this.UserDefByOpCheckBox.ShowUpDown = false;
			this.UserDefByOpCheckBox.Size = new System.Drawing.Size(235, 24);
			this.UserDefByOpCheckBox.TabIndex = 7;
			this.UserDefByOpCheckBox.Text = "#Пользователь является оператором";
			this.UserDefByOpCheckBox.TopMargin = 3;
			this.UserDefByOpCheckBox.WordWrap = false;
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.LineBottom;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 156);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(688, 1);
			this.lanvariaBevel1.TabIndex = 8;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// lblAuth
			// 
			this.lblAuth.AutoSize = true;
			this.lblAuth.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblAuth.Location = new System.Drawing.Point(16, 164);
			this.lblAuth.Name = "lblAuth";
			this.lblAuth.Size = new System.Drawing.Size(192, 13);
			this.lblAuth.TabIndex = 9;
			this.lblAuth.Text = "#Аутентификационная информация:";
			// 
			// lblLogin
			// 
			this.lblLogin.AutoSize = true;
			this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLogin.ForeColor = System.Drawing.Color.Gray;
			this.lblLogin.Location = new System.Drawing.Point(24, 190);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Size = new System.Drawing.Size(121, 13);
			this.lblLogin.TabIndex = 10;
			this.lblLogin.Text = "#Пользователь (login):";
			// 
			// lblPass
			// 
			this.lblPass.AutoSize = true;
			this.lblPass.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblPass.ForeColor = System.Drawing.Color.Gray;
			this.lblPass.Location = new System.Drawing.Point(24, 222);
			this.lblPass.Name = "lblPass";
			this.lblPass.Size = new System.Drawing.Size(55, 13);
			this.lblPass.TabIndex = 11;
			this.lblPass.Text = "#Пароль:";
			// 
			// LoginTextEdit
			// 
			this.LoginTextEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.LoginTextEdit.ColorGroup = galriTra.Controls.EColorGroup.Normal;
			this.LoginTextEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.LoginTextEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.LoginTextEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.LoginTextEdit.EditValue = "";
			this.LoginTextEdit.Location = new System.Drawing.Point(192, 188);
			this.LoginTextEdit.MainColor = System.Drawing.Color.Empty;
			this.LoginTextEdit.Name = "LoginTextEdit";
			this.LoginTextEdit.SelectionLength = 0;
			this.LoginTextEdit.SelectionStart = 0;
			this.LoginTextEdit.Size = new System.Drawing.Size(216, 19);
			this.LoginTextEdit.TabIndex = 12;
			this.LoginTextEdit.UseColorGroup = false;
			// 
			// PasswordTextEdit
			// 
			this.PasswordTextEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
			controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
			controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
			controlButton2.Width = 20;
			this.PasswordTextEdit.ButtonHidePass = controlButton2;
			controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
			controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
			controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
			controlButton3.Width = 20;
			this.PasswordTextEdit.ButtonRight = controlButton3;
			this.PasswordTextEdit.ButtonShowPass = controlButton3;
			this.PasswordTextEdit.ButtonWidth = 20;
			this.PasswordTextEdit.ColorGroup = galriTra.Controls.EColorGroup.Normal;
			this.PasswordTextEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.PasswordTextEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.PasswordTextEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.PasswordTextEdit.EditValue = "";
			this.PasswordTextEdit.Location = new System.Drawing.Point(192, 220);
			this.PasswordTextEdit.MainColor = System.Drawing.Color.Empty;
			this.PasswordTextEdit.Name = "PasswordTextEdit";
			this.PasswordTextEdit.SelectionLength = 0;
			this.PasswordTextEdit.SelectionStart = 0;
			this.PasswordTextEdit.Size = new System.Drawing.Size(216, 19);
			this.PasswordTextEdit.TabIndex = 13;
			this.PasswordTextEdit.UseColorGroup = false;
			this.PasswordTextEdit.EditValueChanging += new lanvaria.UI.EditValueChangingEventHandler(this.PasswordTextEdit_EditValueChanging);
			// 
			// lanvariaBevel2
			// 
			this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.LineBottom;
			this.lanvariaBevel2.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel2.LineMargin = 0;
			this.lanvariaBevel2.Location = new System.Drawing.Point(16, 252);
			this.lanvariaBevel2.Name = "lanvariaBevel2";
			this.lanvariaBevel2.Size = new System.Drawing.Size(688, 1);
			this.lanvariaBevel2.TabIndex = 14;
			this.lanvariaBevel2.Text = "lanvariaBevel2";
			// 
			// adminUserPermitions
			// 
			this.adminUserPermitions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.adminUserPermitions.BackColor = System.Drawing.Color.White;
			this.adminUserPermitions.Location = new System.Drawing.Point(0, 260);
			this.adminUserPermitions.Name = "adminUserPermitions";
			this.adminUserPermitions.Size = new System.Drawing.Size(720, 236);
			this.adminUserPermitions.TabIndex = 15;
			// 
			// picBox
			// 
			this.picBox.BackColor = System.Drawing.Color.Gainsboro;
			this.picBox.Location = new System.Drawing.Point(456, 40);
			this.picBox.Name = "picBox";
			this.picBox.Size = new System.Drawing.Size(96, 80);
			this.picBox.TabIndex = 16;
			this.picBox.TabStop = false;
			// 
			// lblPhoto
			// 
			this.lblPhoto.AutoSize = true;
			this.lblPhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblPhoto.Location = new System.Drawing.Point(456, 16);
			this.lblPhoto.Name = "lblPhoto";
			this.lblPhoto.Size = new System.Drawing.Size(82, 13);
			this.lblPhoto.TabIndex = 17;
			this.lblPhoto.Text = "#Фотография:";
			// 
			// btnSelectPhoto
			// 
			this.btnSelectPhoto.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
			this.btnSelectPhoto.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(238)))), ((int)(((byte)(243)))));
			this.btnSelectPhoto.BackColor3 = System.Drawing.Color.White;
			this.btnSelectPhoto.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnSelectPhoto.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnSelectPhoto.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnSelectPhoto.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.btnSelectPhoto.ColorGroup = galriTra.Controls.EColorGroup.TSubSection;
			this.btnSelectPhoto.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnSelectPhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnSelectPhoto.Image = null;
			this.btnSelectPhoto.Location = new System.Drawing.Point(568, 40);
			this.btnSelectPhoto.Name = "btnSelectPhoto";
			this.btnSelectPhoto.ShowFocusRect = true;
			this.btnSelectPhoto.Size = new System.Drawing.Size(96, 24);
			this.btnSelectPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnSelectPhoto.TabIndex = 18;
			this.btnSelectPhoto.Text = "#Выбрать";
			this.btnSelectPhoto.UseColorGroup = true;
			// 
			// btnModifyPhoto
			// 
			this.btnModifyPhoto.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
			this.btnModifyPhoto.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(238)))), ((int)(((byte)(243)))));
			this.btnModifyPhoto.BackColor3 = System.Drawing.Color.White;
			this.btnModifyPhoto.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnModifyPhoto.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnModifyPhoto.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnModifyPhoto.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.btnModifyPhoto.ColorGroup = galriTra.Controls.EColorGroup.TSubSection;
			this.btnModifyPhoto.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnModifyPhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnModifyPhoto.Image = null;
			this.btnModifyPhoto.Location = new System.Drawing.Point(568, 64);
			this.btnModifyPhoto.Name = "btnModifyPhoto";
			this.btnModifyPhoto.ShowFocusRect = true;
			this.btnModifyPhoto.Size = new System.Drawing.Size(96, 24);
			this.btnModifyPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnModifyPhoto.TabIndex = 19;
			this.btnModifyPhoto.Text = "#Изменить";
			this.btnModifyPhoto.UseColorGroup = true;
			this.btnModifyPhoto.Visible = false;
			// 
			// btnDeletePhoto
			// 
			this.btnDeletePhoto.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
			this.btnDeletePhoto.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(238)))), ((int)(((byte)(243)))));
			this.btnDeletePhoto.BackColor3 = System.Drawing.Color.White;
			this.btnDeletePhoto.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDeletePhoto.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDeletePhoto.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDeletePhoto.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.btnDeletePhoto.ColorGroup = galriTra.Controls.EColorGroup.TSubSection;
			this.btnDeletePhoto.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDeletePhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDeletePhoto.Image = null;
			this.btnDeletePhoto.Location = new System.Drawing.Point(568, 96);
			this.btnDeletePhoto.Name = "btnDeletePhoto";
			this.btnDeletePhoto.ShowFocusRect = true;
			this.btnDeletePhoto.Size = new System.Drawing.Size(96, 24);
			this.btnDeletePhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDeletePhoto.TabIndex = 20;
			this.btnDeletePhoto.Text = "#Удалить";
			this.btnDeletePhoto.UseColorGroup = true;
			this.btnDeletePhoto.Visible = false;
			// 
			// lblMofifPhotoUser
			// 
			this.lblMofifPhotoUser.AutoSize = true;
			this.lblMofifPhotoUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMofifPhotoUser.ForeColor = System.Drawing.Color.Gray;
			this.lblMofifPhotoUser.Location = new System.Drawing.Point(568, 40);
			this.lblMofifPhotoUser.Name = "lblMofifPhotoUser";
			this.lblMofifPhotoUser.Size = new System.Drawing.Size(151, 13);
			this.lblMofifPhotoUser.TabIndex = 21;
			this.lblMofifPhotoUser.Text = "#Установил Администратор";
			this.lblMofifPhotoUser.Visible = false;
			// 
			// cbxState
			// 
			this.cbxState.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			controlButton4.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonDown")));
			controlButton4.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonHover")));
			controlButton4.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonUp")));
			controlButton4.Width = 16;
			this.cbxState.ButtonRight = controlButton4;
			this.cbxState.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxState.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxState.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxState.EditValue = "";
			this.cbxState.ForeColor = System.Drawing.Color.Black;
			this.cbxState.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
			this.cbxState.Location = new System.Drawing.Point(192, 96);
			this.cbxState.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbxState.Name = "cbxState";
			this.cbxState.ReadOnly = true;
			this.cbxState.SelectedIndex = -1;
			this.cbxState.SelectedItem = null;
			this.cbxState.SelectedText = "";
			this.cbxState.SelectionLength = 0;
			this.cbxState.SelectionStart = 0;
			this.cbxState.Size = new System.Drawing.Size(216, 19);
			this.cbxState.TabIndex = 22;
			this.cbxState.UseLeftDots = false;
			this.cbxState.ViewOnly = true;
			// 
			// lblState
			// 
			this.lblState.AutoSize = true;
			this.lblState.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblState.ForeColor = System.Drawing.Color.Gray;
			this.lblState.Location = new System.Drawing.Point(28, 99);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(51, 13);
			this.lblState.TabIndex = 23;
			this.lblState.Text = "#Статус:";
			// 
			// lblLinkGeneratePass
			// 
			this.lblLinkGeneratePass.AutoSize = true;
			this.lblLinkGeneratePass.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblLinkGeneratePass.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLinkGeneratePass.Location = new System.Drawing.Point(414, 222);
			this.lblLinkGeneratePass.Name = "lblLinkGeneratePass";
			this.lblLinkGeneratePass.Size = new System.Drawing.Size(90, 13);
			this.lblLinkGeneratePass.TabIndex = 143;
			this.lblLinkGeneratePass.TabStop = true;
			this.lblLinkGeneratePass.Text = "#cгенерировать";
			this.lblLinkGeneratePass.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblLinkGeneratePass_LinkClicked);
			// 
			// AdminUserCardControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblLinkGeneratePass);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.cbxState);
			this.Controls.Add(this.btnDeletePhoto);
			this.Controls.Add(this.btnModifyPhoto);
			this.Controls.Add(this.btnSelectPhoto);
			this.Controls.Add(this.lblPhoto);
			this.Controls.Add(this.picBox);
			this.Controls.Add(this.adminUserPermitions);
			this.Controls.Add(this.lanvariaBevel2);
			this.Controls.Add(this.PasswordTextEdit);
			this.Controls.Add(this.LoginTextEdit);
			this.Controls.Add(this.lblPass);
			this.Controls.Add(this.lblLogin);
			this.Controls.Add(this.lblAuth);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.UserDefByOpCheckBox);
			this.Controls.Add(this.OtdelComboBox);
			this.Controls.Add(this.lblDepartment);
			this.Controls.Add(this.FullNameTextEdit);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lblMofifPhotoUser);
			this.Name = "AdminUserCardControl";
			this.Size = new System.Drawing.Size(720, 496);
			((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		/// <summary>
		/// cbxState gets two items in a fixed order: index 0 carries false (working), index 1
		/// carries true (dismissed). GetParams reads the bool back from the selected item, and
		/// SetCard looks the item up with IndexOf on a CObjectString holding user.IsDeleted.
		/// </summary>
		void SetLanguage()
		{

			lblInfo.Text = Lang.Get(m_LangPref + "labels.userinfo", "Информация о пользователе:");
			lblName.Text = Lang.Get(m_LangPref + "labels.username", "Полное имя:");
			lblDepartment.Text = Lang.Get(m_LangPref + "labels.userdepartment", "Отдел:");
			lblState.Text = Lang.Get(m_LangPref + "labels.userstate", "Статус:");
			string sLang = "";
			// Clearing first keeps a repeated call from adding the two status items twice.
			cbxState.Properties.Items.Clear();
			sLang = Lang.Get(m_LangPref + "labels.userstate_working", "Действующий сотрудник");
			cbxState.Properties.Items.Add(new lanvaria.Objects.CObjectString(false, sLang));
			sLang = Lang.Get(m_LangPref + "labels.userstate_dismissed", "Уволенный сотрудник");
			cbxState.Properties.Items.Add(new lanvaria.Objects.CObjectString(true, sLang));
			
			UserDefByOpCheckBox.Text = Lang.Get(m_LangPref + "labels.userisoperator", "Пользователь является оператором");
			lblAuth.Text = Lang.Get(m_LangPref + "labels.userauthinfo", "Аутентификационная информация:");
			lblLogin.Text = Lang.Get(m_LangPref + "labels.userlogin", "Пользователь (login):");
			lblPass.Text = Lang.Get(m_LangPref + "labels.userpassword", "Пароль:");

			lblPhoto.Text = Lang.Get(m_LangPref + "labels.photo", "Фотография:");
			btnModifyPhoto.Text = Lang.Get(m_LangPref + "labels.btnModifyPhoto", "Изменить");
			btnSelectPhoto.Text = Lang.Get(m_LangPref + "labels.btnSelectPhoto", "Выбрать");
			btnDeletePhoto.Text = Lang.Get(m_LangPref + "labels.btnDeletePhoto", "Удалить");
			// The {0} placeholder stays in the label here; the UserImageData setter formats it
			// with the name of the user who set the photo.
			lblMofifPhotoUser.Text = Lang.Get(m_LangPref + "labels.PhotoModifiedBy", "Установил {0}");

			lblLinkGeneratePass.Text = Lang.Get(m_LangPref + "labels.genpassword", "сгенерировать");
		}

		/// <summary>
		/// Backing delegate for UserNameChanged; FullNameTextEdit_Leave raises it.
		/// </summary>
		event EventHandler bu;
		/// <summary>события имени пользователя</summary>
		public event EventHandler UserNameChanged
		{
			add { bu += value; }
			remove { bu -= value; }
		}

		/// <summary>взятие значений из карточки</summary>
		public void GetParams(ref lanvaria.Objects.CUser user)
		{
			// Any exception is only logged, so the user object can be left partly updated with no
			// error reaching the caller.
			try
			{
				string sDep = Lang.Get(m_LangPref+"nodepartment", "Не входит ни в один отдел");
				string sDepName = OtdelComboBox.Text.Trim();
				int otdelIndex=OtdelComboBox.SelectedIndex;

				// Text typed into the department combo that matches no item leaves SelectedIndex
				// at -1. If that text is non-empty and differs from the no-department caption, a
				// new enabled CGroup with a fresh Guid is saved on the server at once and linked
				// to the user.
				if(sDepName!=sDep && sDepName!="" && otdelIndex==-1)
				{
					CGroup curGroup = new CGroup();
					curGroup.ID = Guid.NewGuid();
					curGroup.Enabled = true;
					curGroup.Name = OtdelComboBox.Text;

					ClientStatic.CP.Admin_UserGroup_Group_Save( curGroup );

					user.ParentGroupID=curGroup.ID; 
					user.ParentGroup = curGroup;
				}
				else if (otdelIndex > 0 && otdelIndex <= m_GroupsGS.Count) 
				{
					lanvaria.Objects.CGuidString selectedGroup = m_GroupsGS[otdelIndex-1];
					user.ParentGroupID=selectedGroup.Id;
					CGroup curGroup = new CGroup();
					curGroup.ID = selectedGroup.Id;
					curGroup.Name = selectedGroup.Name;
					user.ParentGroup = curGroup;
				}
				else
				{
					// Reached for index 0, for an empty text, or for text equal to the
					// no-department caption.
					user.ParentGroupID=Guid.Empty;
					user.ParentGroup = null;
				}

				// Puts the trimmed text back into the combo.
				OtdelComboBox.Text=sDepName;

				// Stays false unless a status item is selected and it carries a bool.
				user.IsDeleted = false;
				// Значение пришло из поля статус. false - действующий сотрудник, true - уволеный сотрудник
				if (cbxState.SelectedIndex >= 0) 
				{					
					lanvaria.Objects.CObjectString obstr = cbxState.Properties.Items[cbxState.SelectedIndex] as lanvaria.Objects.CObjectString;
					if (obstr != null && obstr.ObjIndex is bool)
						user.IsDeleted = (bool)obstr.ObjIndex;

					// An active user gets DeletedDate = MinValue. A dismissed user keeps an
					// existing date unless its year is 2000 or earlier. A date left at MinValue by
					// an earlier active save has year 1, so it becomes DateTime.Now.
					if (!user.IsDeleted)
						user.DeletedDate = DateTime.MinValue;
					else 
					{
						if (user.DeletedDate.Year <= 2000)
							user.DeletedDate = DateTime.Now;
					}
				}
				user.Name = FullNameTextEdit.Text;
				user.IsOperator = UserDefByOpCheckBox.Checked;
				user.Login = LoginTextEdit.Text;
				// b1 and b2 are true when the text does not contain the "[password]" or
				// "#########" marker.
				bool b1 = PasswordTextEdit.Text.IndexOf("[password]") < 0;
				bool b2 = PasswordTextEdit.Text.IndexOf("#########") < 0;
				string cleanPass = "";
				// The field still holds exactly a marker SetCard put there, so user.Password keeps
				// its loaded value. PasswordClear gets a fixed literal, and cleanPass gets a fixed
				// literal used only in the strength check below.
				if (PasswordTextEdit.Text == "#########" || PasswordTextEdit.Text == "[password]")
				{
					cleanPass = "ABCDabcd1234.;!*";
					user.PasswordClear = "E98ED498-4A1D-499C-8E68-469E980CF103";
				}
				else if ((!b1) || !b2 )
				{
					cleanPass = "";
					string LoginPass = Crypt.GetMD5_ANSI_1251("");
					user.Password = LoginPass;
					user.PasswordClear = "";
				}
				else
				{
					// Plain typed text: Password holds the Crypt.GetMD5_ANSI_1251 result, and
					// PasswordClear keeps the text itself.
					cleanPass = PasswordTextEdit.Text;
					string LoginPass = Crypt.GetMD5_ANSI_1251(PasswordTextEdit.Text);
					user.Password = LoginPass;
					user.PasswordClear = cleanPass;
				}
				// With strong passwords on, a cleanPass that Utils.CheckStrongPassword rejects
				// blanks both password fields, so the caller gets an empty Password.
				if (ServiceSettings.b_UseStrongPasswords)
				{
					if (!Utils.CheckStrongPassword(cleanPass))
					{
						// неверный сложный пароль
						user.Password = "";
						user.PasswordClear = "";
					}
				}

				// The object lists are emptied and only the GUID lists are refilled: GetDependList
				// feeds ControlsMeGuids and GetMasterList feeds ControlledByMeGuids.
				user.ControlsMe.Clear();
				user.ControlsMeGuids = adminUserPermitions.GetDependList();
				user.ControlledByMe.Clear();
				user.ControlledByMeGuids = adminUserPermitions.GetMasterList();
			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>выбор карточки для работы</summary>
		public void SetCard(lanvaria.Objects.CUser user)
		{
			// With a null user only the photo is cleared; every other field keeps the previous
			// card's values.
			if(user==null)
			{
				UserImageData=null;
				return;
			}

			// Called before the try block, so a failure here is not caught by the logging handler
			// below.
			UserImageData = ClientStatic.CP.Admin_GetUserPhotoImage(user.ID);

			try
			{
				FullNameTextEdit.Text=user.Name;

				string sDep = Lang.Get(m_LangPref+"nodepartment", "Не входит ни в один отдел");

				CUser us = user;
				// Both lists are reloaded on every call, and m_GroupsGS is replaced so GetParams
				// maps indices against the same list that is shown.
				GuidStringItemCollection arrUsers = ClientStatic.CP.Admin_UserGroup_GetUsersDBInGS( );
				GuidStringItemCollection arrGroups = ClientStatic.CP.Admin_UserGroup_GetGroupsDBInGS( );
				m_GroupsGS = arrGroups;

				OtdelComboBox.Properties.Items.Clear();
				CGuidString gs = new CGuidString( Guid.Empty, sDep );

				// Selected by default, so a user whose ParentGroupID matches no group shows no
				// department.
				OtdelComboBox.Properties.Items.Add(gs);
				OtdelComboBox.SelectedIndex=0;

				CObjectString os = new CObjectString(user.IsDeleted, "");
				// IndexOf returns -1 when no item matches, which leaves the status empty;
				// GetParams then saves IsDeleted as false.
				int curStateIndex = cbxState.Properties.Items.IndexOf(os);
				cbxState.SelectedIndex = curStateIndex;

				int i;
				CGuidString gs2;
				// Group i goes to combo index i+1 because of the entry at index 0.
				for(i=0;  i<arrGroups.Count; i++){
					gs2 = arrGroups[i];
					OtdelComboBox.Properties.Items.Add(gs2);
					if(gs2.Id==user.ParentGroupID)
					{
						OtdelComboBox.SelectedIndex=i+1;
					}
				}
			
				UserDefByOpCheckBox.Checked=us.IsOperator;		
				LoginTextEdit.Text=us.Login;
        
				// When Crypt.CheckIsHex32 accepts the stored value, the field shows the
				// "[password]" marker instead. GetParams and PasswordTextEdit_EditValueChanging
				// both treat that marker as an unchanged password.
				bool IsHex32 = Crypt.CheckIsHex32( us.Password );
				if( ! IsHex32)
					PasswordTextEdit.Text=us.Password;
				else // не совсем верная позиция
					PasswordTextEdit.Text="[password]";

				adminUserPermitions.ClearItems();

				// Keyed by user Id, so a repeated Id in arrUsers yields one row.
				Hashtable ht = new Hashtable( );
				for( i=0; i<arrUsers.Count; i++)
				{
					gs = arrUsers[i];
					ht[gs.Id] = gs;
				}

				// Null lists are replaced by empty ones, so the loops below run zero times and are
				// safe to index later.
				if(us.ControlsMeGuids == null) us.ControlsMeGuids = new System.Collections.ArrayList();
				if(us.ControlledByMeGuids == null) us.ControlledByMeGuids = new System.Collections.ArrayList();

				// Maps each GUID to a bool[2]: [0] is true when it is in ControlsMeGuids, [1] when
				// it is in ControlledByMeGuids. A GUID in both lists gets {true, true}.
				Hashtable xHt = new Hashtable();
				for(i=0 ; i < us.ControlsMeGuids.Count; i++)
				{
					Guid uidTemp = (Guid)us.ControlsMeGuids[i];
					bool[] bi = xHt[uidTemp] as bool[];
					if(bi == null)
					{
						bi = new bool[2];
						xHt[uidTemp] = bi;
					}
					bi[0] = true;
				}

				for(i=0 ; i < us.ControlledByMeGuids.Count; i++)
				{
					Guid uidTemp = (Guid)us.ControlledByMeGuids[i];
					bool[] bi = xHt[uidTemp] as bool[];
					if(bi == null)
					{
						bi = new bool[2];
						xHt[uidTemp] = bi;
					}
					bi[1] = true;
				}
				foreach(DictionaryEntry de in ht)
				{
					lanvaria.Objects.CGuidString gss = (lanvaria.Objects.CGuidString)de.Value;
					// The user is never listed as controlling or controlled by himself.
					if(gss.Id == us.ID) continue;

					// Only users present in arrUsers get a row, so GUIDs in the lists with no such
					// user are dropped. Users in neither list get {false, false}.
					bool[] bi = xHt[gss.Id] as bool[];
					if(bi == null)
						bi = new bool[2];

					adminUserPermitions.AddItem
						(gss.Id, gss.Name,
						bi[0],
						bi[1]);
				}
				adminUserPermitions.SortItems();

			}
			catch(Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		#region Private
		private void button1_Click(object sender, System.EventArgs e)
		{
			adminUserPermitions.ClearItems();
		}
		/// <summary>
		/// Fires on every leave of the name field, whether or not the text changed.
		/// </summary>
		private void FullNameTextEdit_Leave(object sender, System.EventArgs e)
		{
			if(bu!=null) bu(sender, e);
		}
		private void PasswordTextEdit_EditValueChanging(object sender, lanvaria.UI.EditValueChangingEventArgs e)
		{
			// Asks only when the old value is a marker, meaning the stored password would be
			// replaced. Answering No cancels the edit, so the marker stays and GetParams keeps the
			// old password.
			if(e.NewValue!=e.OldValue)
			{
				if(e.OldValue=="#########" || e.OldValue == "[password]" )
				{
					string sLang = Lang.Get(m_LangPref+"notify.changepass", "Редактирование поля приведет к изменению пароля. Продолжить?");
					if( lanvariaMB.ShowQuestion(sLang) == DialogResult.No)
						e.Cancel=true;
				}
			}
		}
		#endregion



		/// <summary>
		/// Sized to picBox on first use and cached, so a later resize of picBox does not resize it.
		/// It paints 8-pixel checker cells: cell (8,0) gives (8+0)/8 = 1, which is odd, so it is
		/// filled gray; cell (0,0) gives 0 and stays white.
		/// </summary>
		private Bitmap EmptyBitmap
		{
			get
			{
				if(m_EmptyBitmap==null)
				{
					m_EmptyBitmap = new Bitmap(picBox.Width, picBox.Height);
					Graphics gr = Graphics.FromImage(m_EmptyBitmap);
					gr.Clear(Color.White);
					using(Brush br = new SolidBrush(Color.FromArgb(240,240,240)))
					{
						for(int x=0; x<m_EmptyBitmap.Width; x+=8)
						{
							for(int y=0; y<m_EmptyBitmap.Height; y+=8)
							{
								if(((x+y)/8)%2 == 1)
									gr.FillRectangle(br, x, y, 8, 8);
							}
						}
					}
					using(Pen p = new Pen(Color.FromArgb(240, 240, 240)))
					{
						gr.DrawRectangle(p, 0, 0, m_EmptyBitmap.Width - 1, m_EmptyBitmap.Height - 1);
					}
					gr.Dispose();
				}
				return m_EmptyBitmap;
			}
		}

		public lanvaria.Objects.CUserPhotoImage UserImageData
		{
			get
			{ 
				return m_UserImageData;
			}
			// First pulls the file from the server into a temp file when a CFileDataStore arrives
			// without bytes. Then it renders Data into picBox, or shows the empty state.
			set
			{
				m_UserImageData = value;

				#region обрабатываем полученные ImageFileInfo с сервера, чтобы они не приходили целиком
				if (m_UserImageData != null && m_UserImageData.ImageFileInfo != null && m_UserImageData.ImageFileInfo is lanvaria.Objects.CFileDataStore)
				{
					if (m_UserImageData.ImageFileInfo.Bytes == null)
					{
						string sFileName = m_UserImageData.ImageFileInfo.Name;
						string sFullTempFileName = System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.TempDirectory, string.Format("UserPhoto\\{0}", sFileName));

						ClientStatic.PutFileToPath_PartialTemp_ClientFromServer(sFullTempFileName, m_UserImageData.ImageFileInfo);
						System.IO.FileStream fs = null;
						try
						{
							fs = new System.IO.FileStream(sFullTempFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

							int iLength = (int)fs.Length;
							m_UserImageData.ImageFileInfo.Bytes = new byte[iLength];
							fs.Read(m_UserImageData.ImageFileInfo.Bytes, 0, iLength);
						}
						finally
						{
							if (fs != null)
								fs.Close();
						}
					}
				}
				#endregion

				if (m_UserImageData != null && m_UserImageData.Data != null)
				{
					MemoryStream memStream = new MemoryStream(m_UserImageData.Data);
					Bitmap bmp = new System.Drawing.Bitmap(memStream);
					// The old image is captured before the swap so it can be disposed after it;
					// the shared EmptyBitmap is skipped.
					Image oldImage = picBox.Image;
					picBox.Image = BitmapForPictureBox(bmp);

					if (oldImage != null)
					{
						if (oldImage != EmptyBitmap)
							oldImage.Dispose();
					}

					// BitmapForPictureBox draws into a new bitmap, so the decoded source can be
					// released here.
					if (bmp != null)
						bmp.Dispose();
					memStream.Close();

					string sLang = Lang.Get(m_LangPref + "labels.PhotoModifiedBy", "Установил {0}");
					sLang = string.Format(sLang, m_UserImageData.ModifiedUser.Name);
					lblMofifPhotoUser.Text = sLang;
					// lblMofifPhotoUser sits at the same spot as btnSelectPhoto, which is why the
					// two swap visibility.
					btnSelectPhoto.Visible = false;
					lblMofifPhotoUser.Visible = true;
					btnModifyPhoto.Visible = true;
					btnDeletePhoto.Visible = true;
				}
				else 
				{
					// Used when there is no image object or its Data is null, and the only action
					// offered is Select.
					Image oldImage = picBox.Image;
					picBox.Image = EmptyBitmap;
					if (oldImage != null)
					{
						if (oldImage != EmptyBitmap)
							oldImage.Dispose();
					}
					btnSelectPhoto.Visible = true;
					lblMofifPhotoUser.Visible = false;
					btnModifyPhoto.Visible = false;
					btnDeletePhoto.Visible = false;
				}
			}
		}

		/// <summary>
		/// Scales the file down to fit 352x288 while keeping its aspect ratio; a smaller image
		/// keeps its size. 1024x768 gives 1024*288 = 294912 &gt; 768*352 = 270336, so the width is
		/// bound: 352 x (352*768/1024 = 264). Any load error returns null.
		/// </summary>
		private Bitmap CIFFromFile(string filename)
		{
			// Загрузка изображения в формат CIF
			try
			{
				Bitmap bmp = (Bitmap)System.Drawing.Image.FromFile(filename);
				if (bmp == null) return null;
				
				// размер изображения для видео СIF
				Size m_CIF_size = new System.Drawing.Size(352, 288);
				// оригинальный размер фотографии
				int realX = bmp.Width;
				int realY = bmp.Height;

				// приведение фотографии к параметрам CIF (подгоняем размер по оригинальному размеру)
				// если хоть один из размеров больше чем у формата  CIF - подгоняем
				if ((realX > m_CIF_size.Width) || (realY > m_CIF_size.Height))
				{
					if (bmp.Width*m_CIF_size.Height > bmp.Height*m_CIF_size.Width)
					{
						realX = m_CIF_size.Width;
						realY = realX*bmp.Height/bmp.Width;
					}
					else
					{
						realY = m_CIF_size.Height;
						realX = realY*bmp.Width/bmp.Height;
					}
				}

				Bitmap res = new Bitmap(realX, realY);
				Graphics gr = Graphics.FromImage(res);
				gr.DrawImage(bmp, 0, 0, realX, realY);
				gr.Dispose();
				bmp.Dispose();

				return res;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Fits the image to picBox and can also enlarge it, then centers it over EmptyBitmap with
		/// a faint border. For a 352x264 image in a 96x80 box: 352*80 = 28160 &gt; 264*96 = 25344,
		/// so it becomes 96x72, drawn at x = 0, y = (80-72)/2 = 4.
		/// </summary>
		private Bitmap BitmapForPictureBox(Bitmap bmp)
		{
			if (bmp == null) return null;

			Size m_temp_size = new System.Drawing.Size(picBox.Width, picBox.Height);

			// оригинальный размер фотографии
			int realX = 0;
			int realY = 0;

			// приведение фотографии по параметрам (подгоняем размер по оригинальному размеру)
			if (bmp.Width*m_temp_size.Height > bmp.Height*m_temp_size.Width)
			{
				realX = m_temp_size.Width;
				realY = realX*bmp.Height/bmp.Width;
			}
			else
			{
				realY = m_temp_size.Height;
				realX = realY*bmp.Width/bmp.Height;
			}

			Bitmap res = new Bitmap(m_temp_size.Width, m_temp_size.Height);
			Graphics gr = Graphics.FromImage(res);

			gr.DrawImage(EmptyBitmap, 0, 0, EmptyBitmap.Width, EmptyBitmap.Height);

			int x = (m_temp_size.Width - realX) / 2;
			int y = (m_temp_size.Height - realY) / 2;

			gr.DrawImage(bmp, x, y, realX, realY);

			using(Pen p = new Pen(Color.FromArgb(30, 0, 0, 0)))
			{
				gr.DrawRectangle(p, 0, 0, m_temp_size.Width - 1, m_temp_size.Height - 1);
			}

			gr.Dispose();
			
			return res;
		}

		/// <summary>
		/// Picks a file, normalizes it with CIFFromFile, and stores it as JPEG bytes in Data with
		/// the current user as the modifier. It also writes those bytes to a temp file, then
		/// assigns UserImageData to refresh the preview.
		/// </summary>
		private void btnSelectPhoto_Click(object sender, System.EventArgs e)
		{
			string sLang = "";
			OpenFileDialog dlg = new OpenFileDialog();
			sLang = Lang.Get(m_LangPref + "pimgfile", "Изображение");
			dlg.Filter = string.Format("{0} (*.bmp;*.gif;*.jpg;*.png)|*.bmp;*.gif;*.jpg;*.png", sLang);
			dlg.Title = Lang.Get(m_LangPref + "popenfileheader", "Загрузка изображения");
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// A file that fails to load gives null and is silently ignored.
				Bitmap bmp = CIFFromFile(dlg.FileName);
				if (bmp != null)
				{
					lanvaria.Objects.CUserPhotoImage newUserImageData = new lanvaria.Objects.CUserPhotoImage();
					newUserImageData.ModifiedUser = new lanvaria.Objects.CGuidString(ClientStatic.User.ID, ClientStatic.User.Name);

					MemoryStream memStream = new MemoryStream();
					bmp.Save(memStream, System.Drawing.Imaging.ImageFormat.Jpeg);
					newUserImageData.Data = memStream.ToArray();
					memStream.Close();
					bmp.Dispose();

					string tempFilePath = Path.Combine(LanvariaApp.TempDirectory, "UserPhoto");
					string tempFileName = "new.jpg";
					string tempFile = Path.Combine(tempFilePath, tempFileName);

					newUserImageData.ImageFileInfo.Name = tempFileName;
					newUserImageData.ImageFileInfo.Location = tempFile;

					FileStream fs = null;
					try
					{
						if (!Directory.Exists(tempFilePath))
						{
							Directory.CreateDirectory(tempFilePath);
						}
						// FileMode.Create overwrites the new.jpg left by an earlier selection.
						fs = new FileStream(tempFile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
						fs.Write(newUserImageData.Data, 0, newUserImageData.Data.Length);
						fs.Flush();
					}
					finally
					{
						if (fs != null)
							fs.Close();
					}

					UserImageData = newUserImageData;
				}
			}
		}

		private void btnModifyPhoto_Click(object sender, System.EventArgs e)
		{
			btnSelectPhoto_Click(sender, e);
		}

		/// <summary>
		/// Builds an image object with the current user as modifier and no file info. Assigning it
		/// runs the setter, which shows the empty state whenever Data is null.
		/// </summary>
		private void btnDeletePhoto_Click(object sender, System.EventArgs e)
		{
			lanvaria.Objects.CUserPhotoImage newUserImageData = new lanvaria.Objects.CUserPhotoImage();
			newUserImageData.ModifiedUser = new lanvaria.Objects.CGuidString(ClientStatic.User.ID, ClientStatic.User.Name);
			newUserImageData.ImageFileInfo = null;
			UserImageData = newUserImageData;
		}
		#region IClientControl Members

		public void ClientShow()
		{
			// The password is hidden again each time the control is shown.
			PasswordTextEdit.PassVisible = false;
		}

		public void ClientHide()
		{
		}
		#endregion

		private void lblLinkGeneratePass_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Shown in clear so the admin can read the generated password. GetParams later stores
			// it like any typed text.
			PasswordTextEdit.Text = lanvaria.Objects.Utils.GenerageStrongPassword();
			PasswordTextEdit.PassVisible = true;
		}
	}
}
