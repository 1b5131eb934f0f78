/*
 * A borderless, centred dialog that shows either an "About" page or a licence-acceptance page,
 * chosen through the AboutFormType property. Setting that property disposes the child controls of
 * the other mode, creates the ones the chosen mode needs and sets the form height; the Paint
 * handler then draws the border, the mode icon, the separator line and, in About mode, the text
 * blocks. The buttons store a DialogResult and set m_AlreadySetDR, which the Closing handler reads
 * to decide whether to force Cancel. Localized captions are loaded before the first mode switch so
 * the new controls get translated text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Imaging;

using lanvaria.Objects;

namespace galriTra.Controls
{
	public class OAboutForm : lanvariaForm
	{
		/// <summary>
		/// Resource image name for the icon drawn in Paint, set by the AboutFormType setter for
		/// each mode.
		/// </summary>
		string m_ImgName = "";

		public enum EAboutFormType{About,Licence};

		private lanvariaSmallTabPanel tabPanel;
		private lanvariaCheckBox checkAgree;
		private lanvariaButton btnThankYou, btnContinue, btnCancel;
		private lanvaria.UI.OMultilineEditor editor;

		private string sProduct = "lanvaria";

		private string
			sThankYou	   = "Спасибо",
			sContinue	   = "Продолжить",
			sCancel		   = "Отмена",
			sAgree		   = "Принимаю",
			sTabAbout	   = "О программе",
			sTabLicence	   = "Лицензионное соглашение",
			sRegistration  = "Регистрация";

		/// <summary>
		/// Current mode; the setter lays out the controls for it and Paint reads it to choose what
		/// to draw.
		/// </summary>
		EAboutFormType m_AboutFormType;
		/// <summary>
		/// Set by every button handler so the Closing handler keeps the result the user chose
		/// instead of overwriting it with Cancel.
		/// </summary>
		bool m_AlreadySetDR;
		EColorGroup m_ColorGroup = EColorGroup.cgCommon;

		public EColorGroup ColorGroup
		{
			get{return this.m_ColorGroup;}
			// Applies the new colour group to whichever child controls currently exist.
			set
			{
				m_ColorGroup = value;
				SetColor();
			}
		}

		string m_LangPref = "cli.about.";
		string m_LicenceText = "";
		string m_Text1 = "";
		string m_Text2 = "";
        string m_Text3 = "";

		public OAboutForm()
		{
			SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.UserPaint,true);
			// Runs before AboutFormType is first set so the tab caption and button texts created
			// there are already localized.
			SetLanguage();

			// The tab panel is created before AboutFormType is set because both branches of that
			// setter call ClearTabs and AddTab on it.
			tabPanel = new lanvariaSmallTabPanel();
			tabPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tabPanel.BackColor = ClientColors.c_HeaderBack;
			// A 1-pixel inset on each side keeps the border drawn in Paint visible around the
			// 50-pixel header.
			tabPanel.Bounds = new Rectangle(1,1,ClientRectangle.Width - 2,50);
			tabPanel.Dock = System.Windows.Forms.DockStyle.None;
			tabPanel.AutoMakeTopDock = false;
			tabPanel.DrawLogo = true;
			tabPanel.Parent = this;
			tabPanel.Visible = true;

			BackColor = Color.White;
			// Fixes the width before the first mode switch, because GetHeight and the child
			// control bounds are derived from ClientRectangle.
			Size = new Size(500,350);
			Text = "";
			ControlBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;

			this.AboutFormType = EAboutFormType.About;

			this.Closing += new System.ComponentModel.CancelEventHandler(this.OAboutForm_Closing);
			this.Paint +=new PaintEventHandler(OAboutForm_Paint);
			this.SizeChanged +=new EventHandler(OAboutForm_SizeChanged);
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose (disposing);
			if(checkAgree != null)
			{
				checkAgree.Dispose();
				checkAgree = null;
			}

			if(btnThankYou != null)
			{
				btnThankYou.Dispose();
				btnThankYou = null;
			}

			if(btnContinue != null)
			{
				btnContinue.Dispose();
				btnContinue = null;
			}

			if(btnCancel != null)
			{
				btnCancel.Dispose();
				btnCancel = null;
			}

			if(editor != null)
			{
				editor.Dispose();
				editor = null;
			}
		}

		/// <summary>
		/// Each control is null-checked because the current mode decides which of them exist; the
		/// editor takes its border from the colour table indexed by the group.
		/// </summary>
		public void SetColor(){
			if(btnCancel != null)
			{
				btnCancel.UseColorGroup = true;
				btnCancel.ColorGroup = m_ColorGroup;
			}
			
			if(btnContinue != null)
			{
				btnContinue.UseColorGroup = true;
				btnContinue.ColorGroup = m_ColorGroup;
			}
			
			if(btnThankYou != null)
			{
				btnThankYou.UseColorGroup = true;
				btnThankYou.ColorGroup = m_ColorGroup;
			}
			
			if(editor != null)
			{
				editor.BorderColor = ClientColors.c_MainColor[(int) m_ColorGroup]; 
			}
			if(checkAgree!=null){
				checkAgree.ColorGroup = m_ColorGroup;
			}
		}


		void SetLanguage()
		{
			// Each Lang.Get call passes a Russian fallback text for when no translation is found
			// under the key.
			sProduct = CGraphic.GetAppName();

			sTabLicence		= Lang.Get(this.m_LangPref + "hlicenseagreement","Лицензионное соглашение");
			sTabAbout		= Lang.Get(this.m_LangPref + "habout","О программе");
			sRegistration	= Lang.Get(this.m_LangPref + "hregistration","Регистрация");

			sThankYou		= Lang.Get("cli.buttons.thank","Спасибо");
			sContinue		= Lang.Get("cli.buttons.proceed","Продолжить");
			sCancel			= Lang.Get("cli.buttons.cancel","Отмена");
			sAgree			= Lang.Get("cli.buttons.imagree","Принимаю");
		}

		public string LicenceText
		{
			get{return m_LicenceText;}
			// The editor exists only in Licence mode; if it is missing, the text is kept and used
			// when the editor is created.
			set
			{
				m_LicenceText = value;
				if(editor!=null)
				{
					editor.MultilineText = m_LicenceText;
					editor.WrapPlease();
				}
				Invalidate();
			}
		}

		public string Text1
		{
			get{return m_Text1;}
			set
			{
				m_Text1 = value;
				Invalidate();
			}
		}

		public string Text2
		{
			get{return m_Text2;}
			set
			{
				m_Text2 = value;
				this.AboutFormType = this.AboutFormType;
				Invalidate();
			}
		}

		public string Text3
		{
			get{return m_Text3;}
			set
			{
				m_Text3 = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Returns the About-mode form height: Text2 measured in an 11-pixel font over the text
		/// column width (client width minus 150), floored at 70 and then increased by 280. For
		/// example, a 40-pixel-tall text gives 70 + 280 = 350, and a 100-pixel-tall text gives 380.
		/// </summary>
		int GetHeight()
		{
			Font f = new Font("Microsoft Sans Serif",11,GraphicsUnit.Pixel);
			// A 1x1 bitmap gives a Graphics object for measuring text without drawing anything on
			// screen.
			Bitmap b = new Bitmap(1,1);
			Graphics g = Graphics.FromImage(b);
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			int height = (int) g.MeasureString(this.Text2,f, this.ClientRectangle.Width - 130 - 20).Height;
			g.Dispose();
			b.Dispose();
			f.Dispose();
			return (Math.Max(height,70) + (350 - 70));
		}


		public EAboutFormType AboutFormType
		{
			get{return m_AboutFormType;}
			// Switching modes disposes the controls of the other mode and creates only the ones
			// that are null, so setting the same mode again keeps the existing controls and just
			// resets the tab, icon and height.
			set
			{
				m_AboutFormType = value;
				switch(m_AboutFormType)
				{
					case EAboutFormType.About:
						tabPanel.ClearTabs();
						tabPanel.AddTab(sTabAbout);
						m_ImgName = "ICON_msg_about";
						// The height is set before the button is created, so its bottom-right
						// bounds use the new client height.
						this.Height = GetHeight();

						if( editor!= null)
						{
							editor.Dispose();
							editor = null;
						}

						if (checkAgree != null )
						{
							checkAgree.Dispose();
							checkAgree = null;
						}

						if (btnContinue != null )
						{
							btnContinue.Dispose();
							btnContinue = null;
						}

						if (btnCancel != null )
						{
							btnCancel.Dispose();
							btnCancel = null;
						}
						if (btnThankYou == null)
						{
							btnThankYou = new lanvariaButton();
							btnThankYou.ColorGroup = m_ColorGroup;
							btnThankYou.UseColorGroup = true;
							btnThankYou.Text = sThankYou;
							// A 100x24 button placed 20 pixels from the right edge and 18 from the
							// bottom; the bottom-right anchor keeps it there when the height
							// changes later.
							btnThankYou.Bounds = new Rectangle(ClientRectangle.Width - 20 - 100,ClientRectangle.Height - 24 - 18,100,24);
							btnThankYou.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
							btnThankYou.Parent = this;
							btnThankYou.Visible = true;
							btnThankYou.Click +=new EventHandler(btnThankYou_Click);
						}
						SetColor();
						break;

					case EAboutFormType.Licence:
						tabPanel.ClearTabs();
						tabPanel.AddTab(sTabLicence);
						m_ImgName = "ICON_msg_license";
						// The licence layout uses a fixed height; the editor height below comes to
						// client height minus 180, which is 170 pixels with a 350-pixel client
						// height.
						this.Height = 350;

						if (btnThankYou != null)
						{
							btnThankYou.Dispose();
							btnThankYou = null;
						}



						if (editor == null)
						{
							editor = new lanvaria.UI.OMultilineEditor();
							editor.BorderColor = ClientColors.c_MainColor[(int) m_ColorGroup];
							// Starts at x 130, right of the 90-pixel icon drawn at x 20, with a
							// 20-pixel right margin to match the text column of About mode.
							editor.Bounds = new Rectangle(130,80,ClientRectangle.Width - 130 - 20,ClientRectangle.Height - 80 - 60 - 20 - 20);
							editor.Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
							editor.Font = new Font("Microsoft Sans Serif",12,GraphicsUnit.Pixel);
							editor.MultilineText = m_LicenceText;
							editor.WrapPlease();
							editor.ReadOnly = true;
							editor.Parent = this;
							editor.Visible = true;
						}

						if (checkAgree == null )
						{
							checkAgree = new lanvariaCheckBox();
							checkAgree.ColorGroup = m_ColorGroup;
							checkAgree.Anchor = AnchorStyles.Bottom | AnchorStyles.Left |AnchorStyles.Right;
							checkAgree.Text = sAgree;
							checkAgree.LeftMargin = 0;
							checkAgree.Font = CGraphic.GetFontInPixel(11);
							// Placed 90 pixels above the bottom, just above the separator line
							// that Paint draws 60 pixels from the bottom.
							checkAgree.Location = new Point(130,this.ClientRectangle.Height - 60 - 30);
							checkAgree.Size = new Size(this.ClientRectangle.Width - 146,24);
							checkAgree.OnCheck +=new DoCheck(checkAgree_OnCheck);
							checkAgree.Parent = this;
							checkAgree.Visible = true;
						}

						if(btnContinue == null)
						{
							btnContinue = new lanvariaButton();
							btnContinue.UseColorGroup = true;
							btnContinue.ColorGroup = m_ColorGroup;
							btnContinue.Text = sContinue;
							// Continue stays disabled until checkAgree_OnCheck enables it, so the
							// licence cannot be accepted without ticking the box.
							btnContinue.Enabled = false;
							// Sits 10 pixels to the left of the Cancel button, which takes the
							// rightmost slot.
							btnContinue.Bounds = new Rectangle(ClientRectangle.Width - 20 - 100 - 10 - 100,ClientRectangle.Height - 24 - 18,100,24);
							btnContinue.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
							btnContinue.Parent = this;
							btnContinue.Visible = true;
							btnContinue.Click +=new EventHandler(btnContinue_Click);
						}

						if (btnCancel == null)
						{
							btnCancel = new lanvariaButton();
							btnContinue.UseColorGroup = true;
							btnContinue.ColorGroup = m_ColorGroup;
							btnCancel.Text = sCancel;
							btnCancel.Bounds = new Rectangle(ClientRectangle.Width - 20 - 100,ClientRectangle.Height - 24 - 18,100,24);
							btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
							btnCancel.Parent = this;
							btnCancel.Visible = true;
							btnCancel.Click +=new EventHandler(btnCancel_Click);
						}
						SetColor();
						break;
				}
			}
		}

		void btnThankYou_Click(object sender, EventArgs e)
		{
			// In a modal dialog, setting DialogResult closes the form.
			DialogResult = DialogResult.OK;
			m_AlreadySetDR = true;
		}

		void btnContinue_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			m_AlreadySetDR = true;
		}

		void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			m_AlreadySetDR = true;
		}

		void checkAgree_OnCheck(lanvariaCheckBox s,bool Value)
		{
			// Enables or disables Continue to match the check box state.
			if(btnContinue!=null)
			btnContinue.Enabled = Value;
		}

		private void OAboutForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing the form by any route other than the buttons gives a Cancel result.
			if(!m_AlreadySetDR)
				DialogResult = DialogResult.Cancel;
		}

		void OAboutForm_SizeChanged(object sender, EventArgs e)
		{
			// Only the width changes here; the other child controls follow the form through their
			// anchors.
			tabPanel.Bounds = new Rectangle(1,1,this.ClientRectangle.Width - 2,50);
		}

		void OAboutForm_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				Pen pen = new Pen(ClientColors.c_FormBorder);
				e.Graphics.DrawRectangle(pen,0,0,ClientRectangle.Width - 1,ClientRectangle.Height - 1);
				pen.Dispose();

				Image img = XmlResource.GetImageByName(m_ImgName);
				// Draws the icon chosen by the current mode in a 90x90 box at the left of the
				// content area.
				CGraphic.DrawResourceImage(e.Graphics,img,new Rectangle(20,80,90,90));

				switch(AboutFormType)
				{
					case EAboutFormType.About:
						e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
						Font f1 = CGraphic.GetFontInPixel(12);
						Font f2 = CGraphic.GetFontInPixel(11);
						Font f3 = CGraphic.GetFontInPixel(11);
						
						Brush b1 = Brushes.Black;
						Brush b2 = Brushes.Black;
						Brush b3 = Brushes.Gray;

						

						// About layout: the Text1 heading at the top of the column starting at x
						// 130, Text2 from y 130, and the registration caption and Text3 placed
						// relative to the bottom edge, so they stay above the separator when
						// GetHeight makes the form taller.
						Rectangle r = new Rectangle(130,80,ClientRectangle.Width - 130 - 20,45);

						e.Graphics.DrawString(Text1,f1,b1,r);

						r = new Rectangle(130,130,ClientRectangle.Width - 130 - 20, ClientRectangle.Width - 130 - 150 + 2);

						e.Graphics.DrawString(Text2,f3,b3,r);

						r = new Rectangle(130,ClientRectangle.Height - 130,ClientRectangle.Width - 130 - 20, 20);

						e.Graphics.DrawString(sRegistration,f2,b2,r);

						r = new Rectangle(130,ClientRectangle.Height - 110,ClientRectangle.Width - 130 - 20, 40);

						e.Graphics.DrawString(Text3,f3,b3,r);

						f1.Dispose();
						f2.Dispose();
						f3.Dispose();
						break;
					case EAboutFormType.Licence:
						break;
				}
				Pen pen2 = new Pen(Color.Gray);
				try{

// The separator above the button row is 60 pixels from the bottom and is drawn in both modes.
e.Graphics.DrawLine(pen2,0,ClientRectangle.Height - 60,ClientRectangle.Width - 0,ClientRectangle.Height - 60);
				}finally{
if(pen2!=null)
pen2.Dispose();
				}
			}
			catch(Exception ex)
			{
				// Any drawing error is logged and not rethrown, so a failed paint leaves the form
				// open.
				ClientStatic.Log(ex);
			}
		}
	}
}
