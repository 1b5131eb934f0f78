/*
 * Shows and edits the number plans of one user: a list of the user's numbers sits above a dotted
 * bevel and an editor for the focused number sits below it. The constructor creates both panels in
 * code and sizes them from where the designer put the buttons and bevel. SetUser must be called
 * first, because it loads the list and stores the user that Create needs. Focus changes in the
 * list load the editor, and parameter edits in the editor refresh the list row.
 * ApplyAndSaveChanges is the hook for the host to commit everything.
 */
namespace galriTra.Admin.Users.Sub.Users
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class AdminUserNumbersControl : System.Windows.Forms.UserControl
	{
		private galriTra.Controls.lanvariaBevel bevel;
		private galriTra.Controls.lanvariaButton CrButton;
		private galriTra.Admin.Numbers.Sub.InnerNumbersList innerNumbersList;
		private galriTra.Admin.Numbers.Sub.InnerNumberEditor innerNumberEditor;
		private galriTra.Controls.lanvariaButton DelButton;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// User passed to SetUser; CrButton reads it when it creates a new plan.
		/// </summary>
		private lanvaria.Objects.CUser m_User = null;

		public AdminUserNumbersControl()
		{
			InitializeComponent();
			SetLanguage();

			// This runs after InitializeComponent because the sizes below read CrButton and bevel
			// positions. With the designer layout the list is 656×152 (CrButton.Left by
			// bevel.Top).
			innerNumbersList = new galriTra.Admin.Numbers.Sub.InnerNumbersList();
			innerNumbersList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			innerNumbersList.Location = new System.Drawing.Point( 0, 0 );
			innerNumbersList.Size = new System.Drawing.Size( this.CrButton.Left, this.bevel.Top );
			innerNumbersList.Parent = this;
			innerNumbersList.Visible = true;
			innerNumbersList.ControlType = galriTra.Admin.Numbers.EInnerNumbersControlsType.UserOnly;
			innerNumbersList.InnerNumbersListFocusedRecordChanged += new galriTra.Admin.Numbers.Sub.InnerNumbersListEventHandler( this.innerNumbersList_InnerNumbersListFocusedRecordChanged );

			innerNumberEditor = new galriTra.Admin.Numbers.Sub.InnerNumberEditor();
			innerNumberEditor.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			// The editor fills the area below the bevel with a 4px gap. With the 768×496 designer
			// size it starts at y=157 (bevel bottom 153 + 4) and is 339 high.
			innerNumberEditor.Location = new System.Drawing.Point( 0, this.bevel.Bottom + 4 );
			innerNumberEditor.Size = new System.Drawing.Size( this.Width, this.Height - this.bevel.Bottom - 4 );
			innerNumberEditor.Parent = this;
			innerNumberEditor.Visible = true;
			innerNumberEditor.ControlType = galriTra.Admin.Numbers.EInnerNumbersControlsType.UserOnly;
			innerNumberEditor.UserNumberParamsChanged += new galriTra.Admin.Numbers.Sub.InnerNumbersListEventHandler( this.innerNumberEditor_UserNumberParamsChanged );
			innerNumberEditor.NumberPlan = null;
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
			this.CrButton = new galriTra.Controls.lanvariaButton();
			this.bevel = new galriTra.Controls.lanvariaBevel();
			this.DelButton = new galriTra.Controls.lanvariaButton();
			this.SuspendLayout();
			// 
			// CrButton
			// 
			this.CrButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.CrButton.BackColor = System.Drawing.Color.FromArgb( ((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.CrButton.BackColor2 = System.Drawing.Color.FromArgb( ((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.CrButton.BackColor3 = System.Drawing.Color.White;
			this.CrButton.BorderColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.CrButton.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.CrButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.CrButton.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.CrButton.Image = null;
			this.CrButton.Location = new System.Drawing.Point( 656, 32 );
			this.CrButton.Name = "CrButton";
			this.CrButton.Size = new System.Drawing.Size( 96, 24 );
			this.CrButton.TabIndex = 1;
			this.CrButton.Text = "#Создать";
			this.CrButton.UseColorGroup = false;
			this.CrButton.Click += new System.EventHandler( this.CrButton_Click );
			// 
			// bevel
			// 
			this.bevel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.bevel.BevelType = galriTra.Controls.EBevelType.LineBottom;
			this.bevel.LineColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bevel.LineMargin = 0;
			this.bevel.Location = new System.Drawing.Point( 8, 152 );
			this.bevel.Name = "bevel";
			this.bevel.Size = new System.Drawing.Size( 752, 1 );
			this.bevel.TabIndex = 3;
			this.bevel.Text = "bevel";
			// 
			// DelButton
			// 
			this.DelButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.DelButton.BackColor = System.Drawing.Color.FromArgb( ((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.DelButton.BackColor2 = System.Drawing.Color.FromArgb( ((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.DelButton.BackColor3 = System.Drawing.Color.White;
			this.DelButton.BorderColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.DelButton.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.DelButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.DelButton.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.DelButton.Image = null;
			this.DelButton.Location = new System.Drawing.Point( 656, 72 );
			this.DelButton.Name = "DelButton";
			this.DelButton.Size = new System.Drawing.Size( 96, 24 );
			this.DelButton.TabIndex = 5;
			this.DelButton.Text = "#Удалить";
			this.DelButton.UseColorGroup = false;
			this.DelButton.Click += new System.EventHandler( this.DelButton_Click );
			// 
			// AdminUserNumbersControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add( this.DelButton );
			this.Controls.Add( this.bevel );
			this.Controls.Add( this.CrButton );
			this.Name = "AdminUserNumbersControl";
			this.Size = new System.Drawing.Size( 768, 496 );
			this.ResumeLayout( false );

		}
		#endregion

		#region Language
		private static string m_LangPref = "cli.modules.admin.users.";

		private void SetLanguage()
		{
			CrButton.Text	= lanvaria.Objects.Lang.Get( "cli.buttons.create", "Создать" );
			DelButton.Text	= lanvaria.Objects.Lang.Get( "cli.buttons.delete", "Удалить" );
		}
		#endregion

		public void SetUser( lanvaria.Objects.CUser user )
		{
			// user must not be null, since its ID is read below. The editor is cleared and
			// disabled until the list reports a focused record.
			m_User = user;
			innerNumberEditor.NumberPlan = null;
			innerNumberEditor.Enabled = false;
			innerNumbersList.UserID = user.ID;
		}

		private void innerNumbersList_InnerNumbersListFocusedRecordChanged( lanvaria.Objects.CNumberPlan numberPlan )
		{
			// Skips reloading when the focused plan equals the one already in the editor. A null
			// plan still falls through, which enables the editor with no plan.
			if( numberPlan != null && innerNumberEditor.NumberPlan != null && innerNumberEditor.NumberPlan.Equals( numberPlan ) )
				return;
			innerNumberEditor.Enabled = true;
			innerNumberEditor.NumberPlan = numberPlan;
		}

		private void CrButton_Click( object sender, System.EventArgs e )
		{
			// Pending edits are committed first. If ApplyChanges returns false, no new plan is
			// created.
			if( innerNumberEditor.ApplyChanges() )
			{
				innerNumberEditor.NumberPlan = innerNumbersList.CreateUserNumberPlan( m_User );
				innerNumbersList.AddUserNumberPlan( innerNumberEditor.NumberPlan );
			}
		}

		private void DelButton_Click( object sender, System.EventArgs e )
		{
			innerNumbersList.DeleteNumber();
		}

		public bool ApplyAndSaveChanges()
		{
			// The result of ApplyChanges is ignored; only the list save result reaches the caller.
			innerNumberEditor.ApplyChanges();
			return innerNumbersList.SaveUserNumberList();
		}

		private void innerNumberEditor_UserNumberParamsChanged( lanvaria.Objects.CNumberPlan numberPlan )
		{
			innerNumbersList.RefreshList( numberPlan );
		}
	}
}
