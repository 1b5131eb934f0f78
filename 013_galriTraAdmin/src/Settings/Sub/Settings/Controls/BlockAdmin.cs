/*
 * A settings panel that turns on password protection for saving changes in administration mode,
 * holds that password, and locks or unlocks the current session. The Value setter keeps the stored
 * hash and shows a placeholder in the box. The getter hashes newly typed text, or returns the
 * stored hash if the placeholder is still there. Ticking the checkbox enables the password box and
 * the button. The button locks or unlocks through ClientStatic, and UpdateBlockedState then
 * rewrites the state label and the button caption.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using lanvaria.Objects;

using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class BlockAdmin : System.Windows.Forms.UserControl ,ISettingItem
	{
		private EColorGroup m_ColorGroup = EColorGroup.Gray;

		/// <summary>
		/// These four captions are filled by SetLanguage; UpdateBlockedState picks the pair that
		/// matches the current lock state.
		/// </summary>
		private string m_TextDenied		= "";	// Доступ закрыт
		private string m_TextPermitted	= "";	// Разрешено редактирование на текущий сеанс
		private string m_TextLock		= "";	// Закрыть доступ
		private string m_TextUnlock		= "";	// Открыть доступ

		/// <summary>
		/// Prefix for localisation keys, e.g. "cli.modules.admin.settings.block." + "title".
		/// </summary>
		private static string	m_LangPref		= "cli.modules.admin.settings.block.";
		/// <summary>
		/// Password hash last supplied through Value; the getter returns it while the box still
		/// shows a placeholder.
		/// </summary>
		private string			m_PassValue		= "";

		private	lanvariaBevel Bevel;
		private lanvariaLabel lHeader;
		private lanvariaButton btnActivate;
		private lanvariaCheckBox cbBlock;
		private lanvariaTextEditPass2 txtPass;
		private lanvariaLabel lblPassH;
		private lanvariaLabel lblStateH;
		private lanvariaLabel lblState;
		private Container components = null;

		public event MethodInvoker OnModified;

		public BlockAdmin(EColorGroup cg)
		{
			InitializeComponent();
			// SetLanguage writes into controls, so it must run after InitializeComponent has
			// created them.
			SetLanguage();

			cbBlock.CheckedChanged += new EventHandler(cbBlock_CheckedChanged);
			btnActivate.Click += new EventHandler(btnActivate_Click);

			m_ColorGroup = cg;
			btnActivate.UseColorGroup = true;
			btnActivate.ColorGroup = cg;
			cbBlock.ColorGroup = cg;
			// The ClientColors tables are indexed by the integer value of the colour group.
			txtPass.Properties.Appearance.BackColor = ClientColors.c_DisabledColor[(int)cg];
			txtPass.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)cg];

			lHeader.ForeColor = Color.Black;
			lblState.ForeColor = Color.Black;
			lblStateH.ForeColor = Color.Gray;
			lblPassH.ForeColor = Color.Gray;
		}
		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Designer
		private void InitializeComponent()
		{
			this.Bevel = new galriTra.Controls.lanvariaBevel();
			this.lHeader = new galriTra.Controls.lanvariaLabel();
			this.btnActivate = new galriTra.Controls.lanvariaButton();
			this.cbBlock = new galriTra.Controls.lanvariaCheckBox();
			this.txtPass = new galriTra.Controls.lanvariaTextEditPass2();
			this.lblPassH = new galriTra.Controls.lanvariaLabel();
			this.lblStateH = new galriTra.Controls.lanvariaLabel();
			this.lblState = new galriTra.Controls.lanvariaLabel();
			this.SuspendLayout();
			// 
			// Bevel
			// 
			this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Bevel.BevelType = galriTra.Controls.EBevelType.Vertical;
			this.Bevel.LineColor = System.Drawing.Color.Gray;
			this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel.LineMargin = 0;
			this.Bevel.Location = new System.Drawing.Point(7, 0);
			this.Bevel.Name = "Bevel";
			this.Bevel.Size = new System.Drawing.Size(641, 4);
			this.Bevel.TabIndex = 8;
			this.Bevel.Text = "lanvariaBevel1";
			// 
			// lHeader
			// 
			this.lHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lHeader.ForeColor = System.Drawing.Color.Black;
			this.lHeader.Location = new System.Drawing.Point(7, 11);
			this.lHeader.Name = "lHeader";
			this.lHeader.Size = new System.Drawing.Size(392, 13);
			this.lHeader.TabIndex = 7;
			this.lHeader.Text = "#Блокировка режима администрирования";
			// 
			// btnActivate
			// 
			this.btnActivate.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(231)), ((System.Byte)(197)));
			this.btnActivate.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnActivate.BackColor3 = System.Drawing.Color.White;
			this.btnActivate.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnActivate.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnActivate.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnActivate.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnActivate.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnActivate.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnActivate.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnActivate.Image = null;
			this.btnActivate.Location = new System.Drawing.Point(283, 88);
			this.btnActivate.Name = "btnActivate";
			this.btnActivate.ShowFocusRect = true;
			this.btnActivate.Size = new System.Drawing.Size(120, 24);
			this.btnActivate.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnActivate.TabIndex = 6;
			this.btnActivate.Text = "#Открыть доступ";
			this.btnActivate.UseColorGroup = false;
			// 
			// cbBlock
			// 
			this.cbBlock.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbBlock.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.cbBlock.BlockCheckBoxes = false;
			this.cbBlock.CheckByRow = false;
			this.cbBlock.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.cbBlock.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.cbBlock.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbBlock.Gray = false;
			this.cbBlock.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.cbBlock.GrayText = "";
			this.cbBlock.LeftMargin = 0;
			this.cbBlock.Location = new System.Drawing.Point(7, 32);
			this.cbBlock.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.cbBlock.Name = "cbBlock";
			this.cbBlock.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
			this.cbBlock.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.cbBlock.RectSize = 15;
			this.cbBlock.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
			this.cbBlock.Selected = false;
			this.cbBlock.ShowUpDown = false;
			this.cbBlock.Size = new System.Drawing.Size(639, 24);
			this.cbBlock.TabIndex = 9;
			this.cbBlock.Text = "#Ограничить доступ к сохранению изменений в режиме администрирования по паролю";
			this.cbBlock.TopMargin = 2;
			this.cbBlock.WordWrap = false;
			// 
			// txtPass
			// 
			this.txtPass.AutoSize = false;
			this.txtPass.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.txtPass.ButtonWidth = 20;
			this.txtPass.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.txtPass.EditValue = "";
			this.txtPass.ForeColor = System.Drawing.Color.Black;
			this.txtPass.Location = new System.Drawing.Point(179, 61);
			this.txtPass.MainColor = System.Drawing.Color.Black;
			this.txtPass.Name = "txtPass";
			this.txtPass.SelectionLength = 0;
			this.txtPass.SelectionStart = 0;
			this.txtPass.Size = new System.Drawing.Size(200, 19);
			this.txtPass.TabIndex = 1;
			this.txtPass.UseColorGroup = false;
			// 
			// lblPassH
			// 
			this.lblPassH.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblPassH.ForeColor = System.Drawing.Color.Gray;
			this.lblPassH.Location = new System.Drawing.Point(7, 64);
			this.lblPassH.Name = "lblPassH";
			this.lblPassH.Size = new System.Drawing.Size(128, 16);
			this.lblPassH.TabIndex = 7;
			this.lblPassH.Text = "#Пароль доступа:";
			// 
			// lblStateH
			// 
			this.lblStateH.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblStateH.ForeColor = System.Drawing.Color.Gray;
			this.lblStateH.Location = new System.Drawing.Point(7, 93);
			this.lblStateH.Name = "lblStateH";
			this.lblStateH.Size = new System.Drawing.Size(144, 16);
			this.lblStateH.TabIndex = 7;
			this.lblStateH.Text = "#Текущее состояние:";
			// 
			// lblState
			// 
			this.lblState.AutoSize = true;
			this.lblState.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblState.ForeColor = System.Drawing.Color.Black;
			this.lblState.Location = new System.Drawing.Point(179, 93);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(89, 16);
			this.lblState.TabIndex = 7;
			this.lblState.Text = "#Доступ закрыт";
			// 
			// BlockAdmin
			// 
			this.Controls.Add(this.txtPass);
			this.Controls.Add(this.cbBlock);
			this.Controls.Add(this.Bevel);
			this.Controls.Add(this.lHeader);
			this.Controls.Add(this.lblPassH);
			this.Controls.Add(this.lblStateH);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.btnActivate);
			this.Name = "BlockAdmin";
			this.Size = new System.Drawing.Size(656, 112);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Each caption comes from Lang.Get with a built-in fallback. Until UpdateBlockedState
		/// runs, the panel shows the denied text with the lock caption.
		/// </summary>
		private void SetLanguage()
		{
			lHeader.Text			= Lang.Get( m_LangPref + "title"	,"Блокировка режима администрирования");
			cbBlock.Text			= Lang.Get( m_LangPref + "blockmode","Ограничить доступ к сохранению изменений в режиме администрирования по паролю");
			lblStateH.Text			= Lang.Get( m_LangPref + "state"	,"Текущее состояние:");
			lblPassH.Text			= Lang.Get( m_LangPref + "pass"		,"Пароль доступа:");

			m_TextDenied			= Lang.Get( m_LangPref + "denied"	,"Доступ закрыт");
			m_TextPermitted			= Lang.Get( m_LangPref + "permitted","Разрешено редактирование на текущий сеанс");
			this.lblState.Text		= m_TextDenied;

			m_TextLock				= Lang.Get( m_LangPref + "lock"		,"Закрыть доступ");
			m_TextUnlock			= Lang.Get( m_LangPref + "unlock"	,"Открыть доступ");
			this.btnActivate.Text	= m_TextLock;
		}


		/// <summary>
		/// One background is applied to the password box in both its normal and disabled
		/// appearance, and to the checkbox.
		/// </summary>
		public System.Drawing.Color ColorElementBack
		{
			set
			{
				
				txtPass.BackColor = value;
					txtPass.Properties.Appearance.Options.UseBackColor = true;
					txtPass.Properties.Appearance.BackColor = value;
					txtPass.Properties.AppearanceDisabled.Options.UseBackColor = true;
					txtPass.Properties.AppearanceDisabled.BackColor = value;
				this.cbBlock.BackColor = value;
			}
		}

		public System.Drawing.Color ColorLabelText
		{
			set
			{
				lblStateH.ForeColor = value;
				lblPassH.ForeColor = value;
			}
		}

		public System.Drawing.Color ColorElementDisabledBack
		{
			set
			{
				txtPass.Properties.AppearanceDisabled.BackColor = value;
				cbBlock.DisabledColor = value;
			}
		}

		public System.Windows.Forms.Control MainControl
		{
			get
			{
				return txtPass;
			}
		}

		/// <summary>
		/// For example, typed "abc" contains no '#', '[' or ']', so it is hashed with
		/// Crypt.GetMD5_ANSI_1251. Text containing those characters is also hashed unless it is
		/// exactly "#########" or "[password]". An untouched placeholder therefore keeps the
		/// previously stored hash.
		/// </summary>
		public object Value
		{
			get
			{
				string value = txtPass.Text;
				if(value.IndexOf("#") < 0 && value.IndexOf("[") < 0 && value.IndexOf("]") < 0)
				{
					return Crypt.GetMD5_ANSI_1251(value);
				}
				
				if(value != "#########" && value != "[password]")
				{
					return Crypt.GetMD5_ANSI_1251(value);
				}
				else
				{
					return m_PassValue;
				}
			}
			set
			{
				// A non-empty value is treated as an already hashed password and hidden behind
				// "[password]". An empty value stores the hash of the empty string and clears the
				// box.
				string txt = (string)value;
				if(txt != "")
				{
					m_PassValue = txt;
					txtPass.Text = "[password]";
				}
				else
				{
					m_PassValue = Crypt.GetMD5_ANSI_1251("");
					txtPass.Text = "";
				}
				UpdateBlockedState();
			}
		}

		public System.Drawing.Color ColorBack
		{
			set
			{
				this.BackColor = value;
			}
		}

		public bool Checked
		{
			get
			{
				return cbBlock.Checked;
			}
			set
			{
				// UpdateEnableState is called here as well as from the CheckedChanged handler, so
				// the enabled state follows the new value either way.
				cbBlock.Checked = value;
				UpdateEnableState();
			}
		}

		public System.Drawing.Color ColorElementBorder
		{
			set
			{
				txtPass.Properties.Appearance.BorderColor = value;
				txtPass.Properties.AppearanceFocused.BorderColor = value;
				cbBlock.SelColor = value;
				cbBlock.MarkColor = value;
				cbBlock.RectColor = value;
				// The gray shade is the border colour at alpha 50 of 255.
				cbBlock.GrayColor = Color.FromArgb(50, value.R, value.G, value.B);
			}
		}

		public System.Drawing.Color ColorElementText
		{
			set
			{
				txtPass.Properties.Appearance.ForeColor = value;
				txtPass.Properties.AppearanceFocused.ForeColor = value;
				txtPass.Properties.AppearanceDisabled.ForeColor = value;
				cbBlock.ForeColor = value;
			}
		}

		/// <summary>
		/// The lock state is global and read from ClientStatic. The button sits 16 px to the right
		/// of the auto-sized state label, so a longer status text moves it right.
		/// </summary>
		private void UpdateBlockedState()
		{
			if (ClientStatic.BlockAdmin_IsBlocked())
			{
				lblState.Text = m_TextDenied;
				btnActivate.Text = m_TextUnlock;
			}
			else
			{
				lblState.Text = m_TextPermitted;
				btnActivate.Text = m_TextLock;
			}
			btnActivate.Left = lblState.Right + 16;
		}

		private void cbBlock_CheckedChanged(object sender, EventArgs e)
		{
			UpdateEnableState();
		}

		/// <summary>
		/// The password box and the button can be used only while the checkbox is ticked; otherwise
		/// the state text turns gray.
		/// </summary>
		private void UpdateEnableState()
		{
			bool enabled = cbBlock.Checked;
			txtPass.Enabled = enabled;
			btnActivate.Enabled = enabled;
			lblState.ForeColor = enabled ? Color.Black : Color.Gray;
		}

		/// <summary>
		/// When locked, BlockAdmin_Check(true) decides whether to unlock, and the texts are
		/// refreshed only if it returns true. When unlocked, the session is locked at once.
		/// </summary>
		private void btnActivate_Click(object sender, EventArgs e)
		{
			if(ClientStatic.BlockAdmin_IsBlocked())
			{
				if(ClientStatic.BlockAdmin_Check(true))
				{
					UpdateBlockedState();
				}
			}
			else
			{
				ClientStatic.BlockAdmin_Lock();
				UpdateBlockedState();
			}
		}
	}
}
