/*
 * Dialog built on PropertyForm for editing a list of alternative addresses, one per line, in a
 * multiline editor. ListText carries the text in and out, while Caption and Hint expose the header
 * and the hint label. It is drawn in the admin colour group.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.Sub
{
	public class AliasForm : galriTra.Controls.PropertyForm
	{
		private System.Windows.Forms.Label lblHint;
		private lanvaria.UI.OMultilineEditor txtList;
		private System.ComponentModel.Container components;

		private static string m_LangPref = "cli.modules.admin.map.";

		public AliasForm()
		{
			InitializeComponent();
			// SetLanguage runs after InitializeComponent, so the localised texts replace the
			// designer defaults.
			SetLanguage();

			// The admin colour group sets the header, button and editor border colours together;
			// change them as one.
			EColorGroup HeaderColor = EColorGroup.cgAdmin;
			this.Tab.BackColor = ClientColors.c_MainColor[(int) HeaderColor];
			this.BtnOk.UseColorGroup = true;
			this.BtnOk.ColorGroup = HeaderColor;
			this.BtnCancel.UseColorGroup = true;
			this.BtnCancel.ColorGroup = HeaderColor;

			txtList.BorderColor = ClientColors.c_MainColor[(int) HeaderColor];
			lblHint.ForeColor = Color.Gray;
			// With KeyPreview off, the form does not get key events before the focused editor
			// does.
			this.KeyPreview = false;

			this.UpdateSizes();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				// txtList is disposed here directly as well as through components.
				txtList.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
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
			this.MainPanel.Controls.Add(this.txtList);
			this.MainPanel.Controls.Add(this.lblHint);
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
			this.lblHint.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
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
			this.txtList.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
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

		private void SetLanguage()
		{
			Tab.Caption = Lang.Get(m_LangPref + "labels.aliasformheader", "Альтернативные адреса");
			lblHint.Text = Lang.Get(m_LangPref + "labels.aliaslisthint", "каждый адрес на отдельной строчке");
		}

		public string Caption
		{
			get
			{
				return Tab.Caption;
			}
			set
			{
				Tab.Caption = value;
				// Refresh repaints the header at once with the new caption.
				Tab.Refresh();
			}
		}

		public string Hint
		{
			get
			{
				return lblHint.Text;
			}
			set
			{
				lblHint.Text = value;
			}
		}

		public string ListText
		{
			get
			{
				return txtList.MultilineText;
			}
			set
			{
				txtList.MultilineText = value;
				txtList.WrapPlease();
			}
		}
	}
}
