/*
 * Lets an administrator set a user's control rights with two check-box lists that hold the same
 * items. The left list sits under the "usercontrolled" caption and the right one under the
 * "usercontrols" caption. The caller fills both with ClearItems, AddItem and then SortItems, and
 * later reads back the checked IDs with GetDependList and GetMasterList. A resize handler keeps
 * the two lists side by side at equal width.
 */
namespace galriTra.Admin.Users.Sub.Users
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using lanvaria.Objects;
	using galriTra.Controls;

	public class AdminUserPermitions : UserControl
	{
		private lanvariaCheckBoxList DependCheckBoxControl;
		private lanvariaCheckBoxList MasterCheckBoxControl;
		private System.ComponentModel.Container components = null;
		private lanvariaLabel lblCaption2;
		private lanvariaLabel lblCaption1;
		private lanvariaLabel lblRights;

		private EColorGroup m_ColorGroup = EColorGroup.Admin;

		public AdminUserPermitions()
		{
			// Double buffering and redraw on resize reduce flicker while the lists are stretched.
			SetStyle( ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			InitializeComponent();
			SetLanguage();
			// These lines override the designer's UseColorGroup=false and give both lists the
			// Admin colour group.
			MasterCheckBoxControl.UseColorGroup = true;
			MasterCheckBoxControl.ColorGroup = m_ColorGroup;
			DependCheckBoxControl.UseColorGroup = true;
			DependCheckBoxControl.ColorGroup = m_ColorGroup;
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
			galriTra.Controls.ItemInfo DependCheckBoxControl_SelectedItem = new galriTra.Controls.ItemInfo();
			galriTra.Controls.ItemInfo MasterCheckBoxControl_SelectedItem = new galriTra.Controls.ItemInfo();
			this.lblCaption2 = new galriTra.Controls.lanvariaLabel();
			this.lblCaption1 = new galriTra.Controls.lanvariaLabel();
			this.lblRights = new galriTra.Controls.lanvariaLabel();
			this.DependCheckBoxControl = new lanvariaCheckBoxList();
			this.MasterCheckBoxControl = new lanvariaCheckBoxList();
			this.SuspendLayout();
			// 
			// lblCaption2
			// 
			this.lblCaption2.AutoSize = true;
			this.lblCaption2.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.lblCaption2.ForeColor = System.Drawing.Color.Gray;
			this.lblCaption2.Location = new System.Drawing.Point( 344, 32 );
			this.lblCaption2.Name = "lblCaption2";
			this.lblCaption2.Size = new System.Drawing.Size( 87, 13 );
			this.lblCaption2.TabIndex = 20;
			this.lblCaption2.Text = "#Контролирует:";
			// 
			// lblCaption1
			// 
			this.lblCaption1.AutoSize = true;
			this.lblCaption1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.lblCaption1.ForeColor = System.Drawing.Color.Gray;
			this.lblCaption1.Location = new System.Drawing.Point( 28, 32 );
			this.lblCaption1.Name = "lblCaption1";
			this.lblCaption1.Size = new System.Drawing.Size( 83, 13 );
			this.lblCaption1.TabIndex = 19;
			this.lblCaption1.Text = "#Подчиняется:";
			// 
			// lblRights
			// 
			this.lblRights.AutoSize = true;
			this.lblRights.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.lblRights.Location = new System.Drawing.Point( 16, 8 );
			this.lblRights.Name = "lblRights";
			this.lblRights.Size = new System.Drawing.Size( 99, 13 );
			this.lblRights.TabIndex = 18;
			this.lblRights.Text = "#Права контроля:";
			// 
			// DependCheckBoxControl
			// 
			this.DependCheckBoxControl.BlockCheckBoxes = false;
			this.DependCheckBoxControl.BorderColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.DependCheckBoxControl.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.DependCheckBoxControl.ColorScrollArrow = System.Drawing.Color.FromArgb( ((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.DependCheckBoxControl.ColorScrollBar = System.Drawing.Color.FromArgb( ((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.DependCheckBoxControl.ColorScrollEmpty = System.Drawing.Color.FromArgb( ((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.DependCheckBoxControl.DisabledBackColor = System.Drawing.Color.White;
			this.DependCheckBoxControl.DisabledColor = System.Drawing.Color.FromArgb( ((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.DependCheckBoxControl.FirstVisible = 0;
			this.DependCheckBoxControl.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.DependCheckBoxControl.GrayColor = System.Drawing.Color.FromArgb( ((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.DependCheckBoxControl.Location = new System.Drawing.Point( 28, 48 );
			this.DependCheckBoxControl.MarkColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.DependCheckBoxControl.Name = "DependCheckBoxControl";
			this.DependCheckBoxControl.RectColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.DependCheckBoxControl.SelColor = System.Drawing.Color.FromArgb( ((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
			this.DependCheckBoxControl.SelectedItem = DependCheckBoxControl_SelectedItem;
			this.DependCheckBoxControl.ShowUpDown = false;
			this.DependCheckBoxControl.Size = new System.Drawing.Size( 304, 298 );
			this.DependCheckBoxControl.TabIndex = 21;
			this.DependCheckBoxControl.UseColorGroup = false;
			// 
			// MasterCheckBoxControl
			// 
			this.MasterCheckBoxControl.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.MasterCheckBoxControl.BlockCheckBoxes = false;
			this.MasterCheckBoxControl.BorderColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.MasterCheckBoxControl.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.MasterCheckBoxControl.ColorScrollArrow = System.Drawing.Color.FromArgb( ((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.MasterCheckBoxControl.ColorScrollBar = System.Drawing.Color.FromArgb( ((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.MasterCheckBoxControl.ColorScrollEmpty = System.Drawing.Color.FromArgb( ((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.MasterCheckBoxControl.DisabledBackColor = System.Drawing.Color.White;
			this.MasterCheckBoxControl.DisabledColor = System.Drawing.Color.FromArgb( ((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.MasterCheckBoxControl.FirstVisible = 0;
			this.MasterCheckBoxControl.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.MasterCheckBoxControl.GrayColor = System.Drawing.Color.FromArgb( ((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.MasterCheckBoxControl.Location = new System.Drawing.Point( 344, 48 );
			this.MasterCheckBoxControl.MarkColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.MasterCheckBoxControl.Name = "MasterCheckBoxControl";
			this.MasterCheckBoxControl.RectColor = System.Drawing.Color.FromArgb( ((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.MasterCheckBoxControl.SelColor = System.Drawing.Color.FromArgb( ((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
			this.MasterCheckBoxControl.SelectedItem = MasterCheckBoxControl_SelectedItem;
			this.MasterCheckBoxControl.ShowUpDown = false;
			this.MasterCheckBoxControl.Size = new System.Drawing.Size( 304, 298 );
			this.MasterCheckBoxControl.TabIndex = 22;
			this.MasterCheckBoxControl.UseColorGroup = false;
			// 
			// AdminUserPermitions
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add( this.lblRights );
			this.Controls.Add( this.MasterCheckBoxControl );
			this.Controls.Add( this.DependCheckBoxControl );
			this.Controls.Add( this.lblCaption1 );
			this.Controls.Add( this.lblCaption2 );
			this.Name = "AdminUserPermitions";
			this.Size = new System.Drawing.Size( 664, 352 );
			this.Resize += new System.EventHandler( this.AdminUserPermitions_Resize );
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		#region Language
		private static string m_LangPref = "cli.modules.admin.users.";

		private void SetLanguage()
		{
			lblCaption2.Text	= Lang.Get( m_LangPref + "labels.usercontrols", "Контролирует:" );
			lblCaption1.Text	= Lang.Get( m_LangPref + "labels.usercontrolled", "Подчиняется:" );
			lblRights.Text		= Lang.Get( m_LangPref + "labels.controlrights", "Права контроля:" );
		}
		#endregion

		public void ClearItems()
		{
			DependCheckBoxControl.Items.Clear();
			MasterCheckBoxControl.Items.Clear();
		}

		public void AddItem( Guid id, string Name, bool Check1, bool Check2 )
		{
			// Each list gets its own ItemInfo, so the two checks for the same id stay independent.
			// Check1 goes to the left list and Check2 to the right one.
			galriTra.Controls.ItemInfo Item1 = new galriTra.Controls.ItemInfo( id, Name ) { Tag = id, Checked = Check1 };
			DependCheckBoxControl.Items.Add( Item1 );
			galriTra.Controls.ItemInfo Item2 = new galriTra.Controls.ItemInfo( id, Name ) { Tag = id, Checked = Check2 };
			MasterCheckBoxControl.Items.Add( Item2 );
		}

		public void SortItems()
		{
			// Sorting and redrawing are done once here, after all AddItem calls, not per item.
			DependCheckBoxControl.Items.SortByName();
			MasterCheckBoxControl.Items.SortByName();
			DependCheckBoxControl.Redraw();
			MasterCheckBoxControl.Redraw();
		}

		public ArrayList GetDependList()
		{
			ArrayList al = new ArrayList();
			// If reading the items throws, the error is logged and the IDs collected so far are
			// returned, so the list may be partial.
			try
			{
				for( int i=0; i<DependCheckBoxControl.Items.Count; i++ )
				{
					if( DependCheckBoxControl.Items[i].Checked )
						al.Add( DependCheckBoxControl.Items[i].ID );
				}
			}
			catch( Exception ex )
			{
				ClientStatic.Log( ex );
			}
			return al;
		}

		public ArrayList GetMasterList()
		{
			ArrayList al = new ArrayList();
			try
			{
				for( int i=0; i<MasterCheckBoxControl.Items.Count; i++ )
				{
					if( MasterCheckBoxControl.Items[i].Checked )
						al.Add( MasterCheckBoxControl.Items[i].ID );
				}
			}
			catch( Exception ex )
			{
				ClientStatic.Log( ex );
			}
			return al;
		}

		private void AdminUserPermitions_Resize( object sender, System.EventArgs e )
		{
			try
			{
				// Skipped when Width is 0, where the split below would be negative.
				if( Width > 0 )
				{
					SuspendLayout();
					// The 60px covers both side margins and the gap. At 664 wide each list becomes
					// (664−60)/2 = 302.
					MasterCheckBoxControl.Width = DependCheckBoxControl.Width = ( Width - 60 ) / 2;
					// The right list and its caption start 16px after the left list, so at 664
					// wide they start at 28+302+16 = 346.
					lblCaption2.Left = MasterCheckBoxControl.Left = DependCheckBoxControl.Right + 16;
					// Heights fill down to an 8px bottom margin: 352−48−8 = 296 at the designer
					// size.
					DependCheckBoxControl.Height = MasterCheckBoxControl.Height = Height - MasterCheckBoxControl.Top - 8;
					ResumeLayout();
				}
			}
			catch( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}
	}
}
