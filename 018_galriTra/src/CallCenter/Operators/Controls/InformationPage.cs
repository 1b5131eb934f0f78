/*
 * Wraps the operator information display in a page with a Save (F2) and a Cancel (Esc) button at
 * the bottom. Button presses are raised as the SaveClick and CancelClick events. The operator,
 * show/hide calls and main-form key presses are passed on to the inner control or the button bar.
 */
namespace galriTra.CallCenter.Operators.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using lanvaria.Objects;
	using galriTra.Controls;

	public class InformationPage : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		#region Events

		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		#endregion

		private System.ComponentModel.Container components;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private System.Windows.Forms.Panel MainPanel;

		private galriTra.CallCenter.Operators.Controls.InformationControl		m_InfoCtrl;

		private galriTra.Controls.EColorGroup	m_ColorGroup = EColorGroup.cgCommon;

		private string m_LangPref = "cli.modules.cc.operators.";
		
		public InformationPage()
		{
			InitializeComponent();
			SetLanguage();

			string s;
			s = lanvaria.Objects.Lang.Get( "cli.buttons.save", "Сохранить" );
			// The integer tags given here are the values ButtonBar_OnButtonPressed switches on.
			this.ButtonBar.RightButtons.Add( new ButtonProperty( s, "F2", Keys.F2, (int)EButton.Save ) );

			s = lanvaria.Objects.Lang.Get( "cli.buttons.cancel", "Отмена" );
			this.ButtonBar.RightButtons.Add( new ButtonProperty( s, "Esc", Keys.Escape, (int)EButton.Cancel ) );
			ButtonBar.OnButtonPressed += new ButtonPressed_handler( ButtonBar_OnButtonPressed );

			// Created after InitializeComponent so that MainPanel exists to become its parent; it
			// shares this page's color group.
			this.m_InfoCtrl = new InformationControl( this.m_ColorGroup );
			this.m_InfoCtrl.Dock = DockStyle.Fill;
			this.m_InfoCtrl.Parent = MainPanel;
			this.m_InfoCtrl.Visible = true;

			ButtonBar.ColorGroup = this.m_ColorGroup;
		}

		/// <summary> Clean up any resources being used. </summary>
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
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.MainPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 269);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(568, 59);
			this.ButtonBar.TabIndex = 0;
			// 
			// MainPanel
			// 
			this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainPanel.Location = new System.Drawing.Point(0, 0);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(568, 269);
			this.MainPanel.TabIndex = 1;
			// 
			// InformationPage
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.MainPanel);
			this.Controls.Add(this.ButtonBar);
			this.Name = "InformationPage";
			this.Size = new System.Drawing.Size(568, 328);
			this.ResumeLayout(false);

		}
		#endregion

		void SetLanguage() 
		{
		}

		/// <summary>
		/// Forwards to the inner control, so the Id used for data calls follows this value; returns
		/// null only if no inner control exists.
		/// </summary>
		public CCallCenterOperator Operator
		{
			set
			{ 
				if ( this.m_InfoCtrl != null ) this.m_InfoCtrl.Operator = value;
			}
			get
			{
				if ( this.m_InfoCtrl != null ) return this.m_InfoCtrl.Operator;
				return null;
			}
		}

		/// <summary>
		/// Both events are raised with null sender and null arguments, and only when there are
		/// subscribers; other tags are ignored.
		/// </summary>
		private void ButtonBar_OnButtonPressed( object Tag )
		{
			switch ( (int)Tag )
			{
				case (int)EButton.Save:
					if ( SaveClick != null)
						SaveClick(null, null);
					break;

				case (int)EButton.Cancel:
					if ( CancelClick != null)
						CancelClick(null, null);
					break;

				default:
					break;
			}	
		}

		/// <summary>
		/// Starts the inner control's periodic refresh; ClientHide stops it.
		/// </summary>
		public void ClientShow()
		{
			if ( this.m_InfoCtrl != null )
				this.m_InfoCtrl.ClientShow();
		}
		
		public void ClientHide()
		{
			if ( this.m_InfoCtrl != null )
				this.m_InfoCtrl.ClientHide();
		}

		/// <summary>
		/// Lets the button bar act on F2 and Esc pressed while the main form has focus.
		/// </summary>
		public void KeyDownFromMainForm( KeyEventArgs e )
		{
			ButtonBar.KeyDownFromMainForm( e );
		}
	}
}
