/*
 * Hosts a policy editing panel above a Save (F2) and Cancel (Esc) button bar for an indicator.
 * Button presses are turned into SaveClick or CancelClick events, and the show, hide,
 * save-settings, header, setup and prepare calls pass straight through to the policy panel. Key
 * presses from the main form go to the button bar so its shortcuts fire. Setting Indicator turns
 * Save on or off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Indicators
{
	/// <summary>
	/// Управление доступом к показателю
	/// </summary>
	public class AccessPage : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaButtonBar buttonBar;

		private EColorGroup m_ColorGroup = EColorGroup.Blue;
		private galriTra.Controls.PolicyPage policyControl;
		private string m_LangPref = "cli.modules.cc.indicators.";

		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		public AccessPage(EColorGroup colorgroup)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			string caption = "";
			caption = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
			// The last argument is the tag that buttonBar_OnButtonPressed switches on and that
			// ChangeButtonEnable uses to find the button: 1 for Save, 2 for Cancel.
			buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(caption, "F2", System.Windows.Forms.Keys.F2, 1));
			caption = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(caption, "Esc", System.Windows.Forms.Keys.Escape, 2));

			// The constructor's color group replaces the designer's Blue bar and Red panel, so
			// both children match.
			this.m_ColorGroup = colorgroup;
			this.buttonBar.ColorGroup = this.m_ColorGroup;
			this.policyControl.ColorGroup = this.m_ColorGroup;

		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.policyControl = new galriTra.Controls.PolicyPage();
			this.SuspendLayout();
			// 
			// buttonBar
			// 
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 2;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			// 
			// policyControl
			// 
			this.policyControl.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.policyControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.policyControl.Location = new System.Drawing.Point(0, 0);
			this.policyControl.Name = "policyControl";
			this.policyControl.Size = new System.Drawing.Size(640, 421);
			this.policyControl.TabIndex = 3;
			// 
			// AccessPage
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.policyControl);
			this.Controls.Add(this.buttonBar);
			this.Name = "AccessPage";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);

		}
		#endregion
		private void SetLanguage()
		{
		}
		private void buttonBar_OnButtonPressed(object Tag)
		{
			// Tag must box an int, or the cast throws; tags other than 1 and 2 do nothing, and
			// both events are raised with null sender and arguments.
			switch ((int)Tag)
			{
				case 1:		// ok
					if (this.SaveClick != null)
						this.SaveClick(null, null);
					break;
				case 2:		// Cancel
					if (this.CancelClick != null)
						this.CancelClick(null, null);
					break;
			}
		}
		#region IClientControl Members


		public void ClientShow()
		{
			this.policyControl.ClientShow();
		}

		public void ClientHide()
		{
			this.policyControl.ClientHide();
		}
		#endregion
		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			this.buttonBar.KeyDownFromMainForm(e);
		}

		#endregion
		public new void SaveSettings()
		{
			this.policyControl.SaveSettings();
		}
		public void SetHeader(string text)
		{
			this.policyControl.SetHeader(text);
		}
		public void SetUpdate()
		{
			this.policyControl.SetUpdate();
		}
		CCubeIndicator m_Indicator;
		public CCubeIndicator Indicator
		{
			get
			{
				return m_Indicator;
			}
			set
			{
				m_Indicator = value;
				bool canedit = true;
				// A null indicator disables Save; a just-created one keeps it enabled whatever its
				// privileges; an existing one needs the indicator-edit privilege.
				canedit &= m_Indicator != null && (m_Indicator.IsJustCreated || m_Indicator.UserPrivileges.Contains(PolicyConstants.PrivilegeId_IndicatorEdit));
				buttonBar.ChangeButtonEnable(1, canedit);
			}
		}
		public void SetupObject(Guid objectid, int objecttype, bool isjustcreated)
		{
			this.policyControl.SetupObject(objectid, objecttype, isjustcreated);
		}
		public void Prepare()
		{
			this.policyControl.Prepare();
		}
	}
}
