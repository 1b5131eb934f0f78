/*
 * Dialog for editing a multi-line text list, one address per line according to its hint. The
 * constructor builds the controls and replaces the designer placeholder texts with localized ones.
 * It then tints the tab, buttons and editor border with the Admin colour group before UpdateSizes.
 * Callers set and read the header, hint and list through Caption, Hint and ListText.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.CStructObject.StructCommon;
using lanvaria.BaseLib;

namespace galriTra.Admin.Workplaces.Sub {
	/// <summary>
	/// Summary description for AliasForm.
	/// </summary>
	public class AliasForm : galriTra.Controls.PropertyForm {		
		private static string m_LangPref = "cli.modules.admin.map.";		
		private System.Windows.Forms.Label lblHint;
		private lanvaria.UI.OMultilineEditor txtList;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AliasForm() {
			//			
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// This must follow InitializeComponent, because lblHint only exists after it and its
			// designer text is a placeholder.
			SetLanguage();

			galriTra.Controls.EColorGroup em = galriTra.Controls.EColorGroup.Admin;
			Tab.BackColor = ClientColors.c_MainColor[(int)em];
			
			BtnOk.UseColorGroup = true;
			BtnOk.ColorGroup    = em;
			BtnCancel.UseColorGroup = true;
			BtnCancel.ColorGroup    = em;

			txtList.BorderColor = ClientColors.c_MainColor[(int)em];
			lblHint.ForeColor   = Color.Gray;

			// With KeyPreview off, key presses go to the focused control, such as the editor,
			// before the form.
			KeyPreview = false;
			UpdateSizes();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
				// txtList is disposed explicitly here, next to the components container.
				txtList.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {            
			this.lblHint = new System.Windows.Forms.Label();
			this.txtList = new lanvaria.UI.OMultilineEditor();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(504, 50);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(258, 296);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.Location = new System.Drawing.Point(370, 296);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(0, 230);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(492, 1);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.txtList,
            this.lblHint});
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(504, 232);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(504, 344);
			// 
			// lblHint
			// 
			this.lblHint.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.lblHint.AutoSize = true;
			this.lblHint.ForeColor = System.Drawing.Color.Gray;
			this.lblHint.Location = new System.Drawing.Point(285, 212);
			this.lblHint.Name = "lblHint";
			this.lblHint.Size = new System.Drawing.Size(205, 16);
			this.lblHint.TabIndex = 2;
			this.lblHint.Text = "#каждый адрес на отдельной строчке";
			// 
			// txtList
			// 
			this.txtList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.txtList.DisabledBackColor = System.Drawing.Color.White;
			this.txtList.DisabledBorderColor = System.Drawing.Color.Black;
			this.txtList.Keywords = null;
			this.txtList.LineHeight = 16;
			this.txtList.Location = new System.Drawing.Point(16, 16);
			this.txtList.MultilineText = "";
			this.txtList.Name = "txtList";
			this.txtList.SelectionLength = 0;
			this.txtList.SelectionStart = 0;
			this.txtList.Size = new System.Drawing.Size(470, 192);
			this.txtList.TabIndex = 3;
			// 
			// AliasForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(506, 344);
			this.Name = "AliasForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
		}

		#endregion

		private void SetLanguage() {
			base.Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "labels.aliasformheader", "Альтернативные адреса");
			lblHint.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.aliaslisthint", "каждый адрес на отдельной строчке");

		}
		public string Caption {
			get {
				return base.Tab.Caption;
			}
			set {
				base.Tab.Caption = value;
				// The tab is refreshed so the new caption is drawn at once.
				Tab.Refresh();
			}
		}

		public string Hint {
			get {
				return lblHint.Text;
			}
			set {
				lblHint.Text = value;
			}
		}

		public string ListText {
			get {
				return txtList.MultilineText;				
			}
			set {
				txtList.MultilineText = value;
				// WrapPlease is called after every assignment of MultilineText.
				txtList.WrapPlease();
			}
		}
	}
}
