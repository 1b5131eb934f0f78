/*
 * A property-inspector panel for picking a file attached to a script. PrepareShowing stores a
 * target directory and fills the combo box with the names of the files already in it. The browse
 * button copies a chosen .bmp or .jpg file into that same directory and selects its name.
 * PrepareShowing should run before browsing, because the copy uses the directory it stores. The
 * error path of the copy reads the script's local address from the value given to ScriptH.
 */
using System;
using System.IO;

using System.Windows.Forms;
using DevExpress.XtraEditors;
using lanvaria;
using System.Drawing;
using galriTra;


namespace galriTra.Controls.FormObjectInspector.PropForms
{
    public class PropFormFile : UserControl
   {
		private lanvariaLabel LBLtop1;
		private lanvariaLabel LblBrowse2;
		private lanvariaLabel LblBrowse;
		private lanvariaButton btBrowse;
		public lanvariaComboBox2 m_cbFileName;
		private EColorGroup m_eColorGroup;
		/// <summary>
		/// Prefix for localization keys: Lang.Get receives, for example, this prefix plus
		/// "lblheader", with the second argument as the fallback text.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.imageattach.";
		private string m_sTargetDirectory;
        private lanvaria.Service.ScriptLogicSpace.CScriptHandle m_Script;

		public PropFormFile(EColorGroup eColorGroup) 
		{
			m_eColorGroup = eColorGroup;
			InitializeComponent();
			SetLanguage();
			m_sTargetDirectory = null;

			// Replaces the designer's fixed border colors with the main color for the group passed
			// in, indexed by the enum's integer value.
			m_cbFileName.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int) m_eColorGroup];
			m_cbFileName.Properties.AppearanceDropDown.BorderColor = ClientColors.c_MainColor[(int) m_eColorGroup];
			btBrowse.UseColorGroup = true;
			btBrowse.ColorGroup = m_eColorGroup;
		}

		private void InitializeComponent()
		{
			this.m_cbFileName = new lanvariaComboBox2();
			this.LBLtop1 = new lanvariaLabel();
			this.LblBrowse2 = new lanvariaLabel();
			this.LblBrowse = new lanvariaLabel();
			this.btBrowse = new lanvariaButton();
			((System.ComponentModel.ISupportInitialize)(this.m_cbFileName.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// m_cbFileName
			// 
			this.m_cbFileName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.m_cbFileName.EditValue = "";
			this.m_cbFileName.HighLightColor = System.Drawing.Color.Empty;
			this.m_cbFileName.Location = new System.Drawing.Point(32, 48);
			this.m_cbFileName.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.m_cbFileName.Name = "m_cbFileName";
			this.m_cbFileName.Properties.AllowFocused = false;
			this.m_cbFileName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.m_cbFileName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.m_cbFileName.Properties.Appearance.Options.UseBorderColor = true;
			this.m_cbFileName.Properties.Appearance.Options.UseFont = true;
			this.m_cbFileName.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.m_cbFileName.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.m_cbFileName.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.m_cbFileName.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.m_cbFileName.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.m_cbFileName.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.m_cbFileName.Properties.AutoHeight = false;
			this.m_cbFileName.Properties.DropDownRows = 20;
			this.m_cbFileName.Properties.ShowPopupShadow = false;
			this.m_cbFileName.Size = new System.Drawing.Size(368, 19);
			this.m_cbFileName.TabIndex = 3;
			// 
			// LBLtop1
			// 
			this.LBLtop1.AutoSize = true;
			this.LBLtop1.BackColor = System.Drawing.Color.White;
			this.LBLtop1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LBLtop1.Location = new System.Drawing.Point(16, 8);
			this.LBLtop1.Name = "LBLtop1";
			this.LBLtop1.Size = new System.Drawing.Size(185, 16);
			this.LBLtop1.TabIndex = 5;
			this.LBLtop1.Text = "#Статически прикрепляемый файл";
			// 
			// LblBrowse2
			// 
			this.LblBrowse2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.LblBrowse2.BackColor = System.Drawing.Color.White;
			this.LblBrowse2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LblBrowse2.ForeColor = System.Drawing.SystemColors.GrayText;
			this.LblBrowse2.Location = new System.Drawing.Point(32, 72);
			this.LblBrowse2.Name = "LblBrowse2";
			this.LblBrowse2.Size = new System.Drawing.Size(368, 64);
			this.LblBrowse2.TabIndex = 6;
			this.LblBrowse2.Text = "#Выберите файл из списка уже присоединенных к сценарию файлов...";
			// 
			// LblBrowse
			// 
			this.LblBrowse.AutoSize = true;
			this.LblBrowse.BackColor = System.Drawing.Color.White;
			this.LblBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LblBrowse.Location = new System.Drawing.Point(32, 32);
			this.LblBrowse.Name = "LblBrowse";
			this.LblBrowse.Size = new System.Drawing.Size(36, 16);
			this.LblBrowse.TabIndex = 4;
			this.LblBrowse.Text = "#Файл:";
			// 
			// btBrowse
			// 
			this.btBrowse.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btBrowse.BackColor = System.Drawing.Color.White;
			this.btBrowse.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btBrowse.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btBrowse.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btBrowse.ColorGroup = EColorGroup.cgOffice;
			this.btBrowse.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btBrowse.Image = null;
			this.btBrowse.Location = new System.Drawing.Point(408, 48);
			this.btBrowse.Name = "btBrowse";
			this.btBrowse.Size = new System.Drawing.Size(80, 19);
			this.btBrowse.TabIndex = 7;
			this.btBrowse.Text = "#Обзор";
			this.btBrowse.UseColorGroup = false;
			this.btBrowse.Click += new System.EventHandler(this.btBrowse_Click);
			// 
			// PropFormFile
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btBrowse);
			this.Controls.Add(this.m_cbFileName);
			this.Controls.Add(this.LblBrowse2);
			this.Controls.Add(this.LblBrowse);
			this.Controls.Add(this.LBLtop1);
			this.Name = "PropFormFile";
			this.Size = new System.Drawing.Size(514, 224);
			((System.ComponentModel.ISupportInitialize)(this.m_cbFileName.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		private void SetLanguage()
		{
			LBLtop1.Text = lanvaria.Objects.Lang.Get(m_LangPref+"lblheader", "Статически прикрепляемый файл");
			LblBrowse2.Text = lanvaria.Objects.Lang.Get(m_LangPref+"lblhint", "Выберите файл из списка уже присоединенных к сценарию файлов или нажмите кнопку обзор.");
			LblBrowse.Text = lanvaria.Objects.Lang.Get(m_LangPref+"lblfile", "Файл:");
			btBrowse.Text = lanvaria.Objects.Lang.Get("cli.buttons.browse", "Обзор");
		}

        public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH
        {
            set { m_Script = value; }
        }


		public void PrepareShowing(string sTargetDirectory)
		{
			try
			{
				m_sTargetDirectory = sTargetDirectory;
				m_cbFileName.Properties.Items.Clear();
				// A missing directory, or a null path (for which Directory.Exists returns false),
				// leaves the list empty rather than throwing.
				if (Directory.Exists(m_sTargetDirectory))
				{
					string[] coll = Directory.GetFiles(m_sTargetDirectory, "*.*");

					for (int i = 0; i < coll.Length; i++)
					{
						// Only bare file names are listed, so a selection must later be combined
						// with the target directory.
						m_cbFileName.Properties.Items.Add(Path.GetFileName(coll[i]));
					}
				}
			}
			catch (Exception e)
			{
				ClientStatic.Log("_FormDesigner", e);
			}
		}

		private void btBrowse_Click(object sender, EventArgs e)
		{
			string sFilePath = "";
			try
			{
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.Title = lanvaria.Objects.Lang.Get(m_LangPref+"ofdheader", "Выберите графический файл");
				ofd.ReadOnlyChecked = true;
				ofd.Multiselect = false;
				string s = lanvaria.Objects.Lang.Get(m_LangPref+"imagefiles", "Файлы картинок");
				ofd.Filter = s+" (*.bmp, *.jpg)|*.bmp; *.jpg";
				if (ofd.ShowDialog(this) == DialogResult.OK)
				{
					sFilePath = ofd.FileName;
					string sFileName = Path.GetFileName(sFilePath);
					if (!Directory.Exists(m_sTargetDirectory))
					{
						Directory.CreateDirectory(m_sTargetDirectory);
					}

					// Overwriting is allowed, so copying a file with an existing name replaces the
					// file in place, and the check below keeps the list free of duplicates.
					File.Copy(sFilePath, m_sTargetDirectory+"\\"+sFileName, true);
					if (!m_cbFileName.Properties.Items.Contains(sFileName))
					{
						m_cbFileName.Properties.Items.Add(sFileName);
					}
					m_cbFileName.SelectedIndex = m_cbFileName.Properties.Items.IndexOf(sFileName);
				}
			}
			catch (Exception ex)
			{
				// The log message includes the source path and the script's address to help trace
				// failed copies.
				ClientStatic.Log("FormDataImageSource btBrowse_Click,\r\n\tfilepath = "+sFilePath+"\r\n\tscriptpath = "+((lanvaria.Service.ScriptLogicSpace.CScript)m_Script).LocalAddress+"\r\n\t", ex);
				string sErrorSave = "Ошибка при попытке сохранить файл";
				sErrorSave = lanvaria.Objects.Lang.Get(m_LangPref+"errorsave", sErrorSave);
				ClientStatic.Notify.ShowError(sErrorSave);
			}
		}
   }
}
