/*
 * A user control that stacks a policy editor above a bottom button bar with Save (F2) and Cancel
 * (Esc). It hands show, hide, header, setup, prepare, update and save calls straight to the policy
 * editor. Bar presses raise SaveClick or CancelClick with null sender and arguments. Setting
 * ListInfo decides whether Save is enabled.
 */
namespace galriTra.CallCenter.Lists
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using galriTra.Controls;
	using lanvaria.Objects;
	using System.Linq;

	public class AccessPage : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>
		/// These ids are the Tag the bar hands back on a press, and ChangeButtonEnable finds Save
		/// by the same id.
		/// </summary>
		private const int BUTTON_SAVE = 1;
		private const int BUTTON_CANCEL = 2;

		private System.ComponentModel.Container components;
		private lanvariaButtonBar buttonBar;
		private EColorGroup m_ColorGroup=EColorGroup.Default;
		private string m_LangPref="cli.modules.cc.lists.";
		private PolicyPage policyControl;

		#region GUI EVENTS

		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		#endregion

		#region INIT

		public AccessPage(EColorGroup colorgroup )
		{
		  //
		  // Требуется для поддержки конструктора форм Windows
		  //
		  InitializeComponent();

		  string cap="";
		  #region button bar
		  // Labels come from the language table, with the Russian text as fallback.
		  cap=lanvaria.Objects.Lang.Get("cli.buttons.save","Сохранить");
		  this.buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(cap, "F2",Keys.F2,BUTTON_SAVE));
		  cap=lanvaria.Objects.Lang.Get("cli.buttons.cancel","Отмена");
		  this.buttonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(cap, "Esc",Keys.Escape,BUTTON_CANCEL));
		  #endregion

		  // This runs after InitializeComponent, so the caller's colour group replaces the
		  // designer's Default and Gray on both children.
		  m_ColorGroup=colorgroup;
		  buttonBar.ColorGroup=m_ColorGroup;
		  policyControl.ColorGroup=m_ColorGroup;

		}
		#endregion

		#region DISPOSE
		/// <summary>
		/// Освободить все используемые ресурсы.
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
		#endregion

		#region COMPONENT DESIGNER
		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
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
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Default;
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
			this.policyControl.ColorGroup = galriTra.Controls.EColorGroup.Gray;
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

		#region OLD_BINDINGS
		private void SetLanguage()
		{
		}
		#endregion

		#region  BUTTONBAR
		private void buttonBar_OnButtonPressed(object Tag)
		{
			// Tag is cast to int to match the ids given in the constructor, and any other value
			// does nothing.
			switch ((int)Tag)
			{
				case BUTTON_CANCEL:
					if (CancelClick != null)
						CancelClick(null, null);
					break;
				case BUTTON_SAVE:
					if (SaveClick != null)
						SaveClick(null, null);
					break;
			}
		}

		#endregion

		#region ACTIONS

		public void ClientShow()
		{
			this.policyControl.ClientShow();
		}

		public void ClientHide()
		{
		   this.policyControl.ClientHide();
		}

		#endregion

		#region PROPERTIES

		private lanvaria.Objects.CTaskListInfo m_ListInfo;
		public CTaskListInfo ListInfo
		{
			get { return m_ListInfo; }
			set
			{
				m_ListInfo = value;


				// Save is enabled only for a new list or when the user holds the edit privilege; a
				// null list or an existing list without it gives false.
				var hasPrivilege = m_ListInfo != null && (m_ListInfo.IsJustCreated || m_ListInfo.UserPrivileges.Contains(PolicyConstants.PrivilegeId_CalllistEdit));

			    buttonBar.ChangeButtonEnable(BUTTON_SAVE, hasPrivilege);
			}
		}

		#endregion

		#region KEYDOWN EVENTS
		/// <summary>
		/// Main-form key presses go to the bar, which holds the F2 and Esc shortcuts.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
		  buttonBar.KeyDownFromMainForm(e);
		}

		public bool SaveSettings()
		{
			// The policy editor's result is returned unchanged.
			return this.policyControl.SaveSettings();
		}
		#endregion

		#region SET Header
		public void SetHeader(string text)
		{
		  this.policyControl.SetHeader(text);
		}
		#endregion

		public void SetUpdate()
		{
			this.policyControl.SetUpdate();
		}

		public void SetupObject(Guid objectid, int objecttype, bool isjustcreated)
		{
			this.policyControl.SetupObject(objectid, objecttype, isjustcreated);
		}

		public void Prepare()
		{
			this.policyControl.Prepare();
		}
	} // of CLASS
}
