/*
 * Floating tool window for the form designer: a grid of picture-box buttons whose Tag strings hold
 * integer EFormObject values. Clicking a button stores that type, shows its localized hint in the
 * caption label and passes the type to the parent Designer through SetSelection. ActiveBtn and
 * HoveredBtn are shared by the paint and mouse handlers to draw highlights. Closing is cancelled
 * unless the session is ending. Key events are passed to an owner that implements the client key
 * interfaces.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra.Controls;


namespace galriTra.FormDesigner
{
	public class ObjectPanelForm : lanvariaForm
	{

		private ToolTip Hint;
		private PictureBox SelectBtn;
		private PictureBox b1;
		private PictureBox b2;
		private PictureBox b3;
		private PictureBox b4;
		private PictureBox b6;
		private PictureBox b7;
		private PictureBox b9;
		private PictureBox b10;
		private PictureBox b11;
		private PictureBox b12;
		private PictureBox b13;
		private PictureBox b14;
		private PictureBox b15;
		private PictureBox b16;
		/// <summary>
		/// Set by ObjectBtn_MouseMove and cleared by ObjectBtn_MouseLeave; a hovered button gets an
		/// outline even when it is not active.
		/// </summary>
		private PictureBox HoveredBtn;
		/// <summary>
		/// Button whose type is currently selected; it is painted with a tinted background and
		/// outline, and starts as SelectBtn on Load.
		/// </summary>
		private PictureBox ActiveBtn;
		private lanvariaLabel lblCaption;
		private PictureBoxMovingForm HeaderBox;
		private lanvariaBevel lanvariaBevel1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Receives SetSelection on every successful button click.
		/// </summary>
		private Designer m_ParentEditor;
		/// <summary>
		/// Created on the first form paint at the client size minus the header; with a 108x258
		/// client and a 24-pixel header this gives 108x234.
		/// </summary>
		private Bitmap bmp;
		private EFormObject m_SelectedType;

		/// <summary>
		/// Для того чтобы передавать наружу выбранный элемент.
		/// </summary>
		public EFormObject SelectedType { get { return m_SelectedType; } }

		public ObjectPanelForm( Designer parenteditor )
		{
			InitializeComponent();
			// Called after InitializeComponent because it writes to lblCaption, which must already
			// exist.
			SetLanguage();
			HeaderBox.BackColor = ClientColors.c_HeaderBack;
			m_ParentEditor = parenteditor;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Код, автоматически созданный конструктором форм Windows

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.b3 = new System.Windows.Forms.PictureBox();
			this.b2 = new System.Windows.Forms.PictureBox();
			this.b4 = new System.Windows.Forms.PictureBox();
			this.b1 = new System.Windows.Forms.PictureBox();
			this.Hint = new System.Windows.Forms.ToolTip( components );
			this.SelectBtn = new System.Windows.Forms.PictureBox();
			this.b6 = new System.Windows.Forms.PictureBox();
			this.b7 = new System.Windows.Forms.PictureBox();
			this.b9 = new System.Windows.Forms.PictureBox();
			this.b11 = new System.Windows.Forms.PictureBox();
			this.b10 = new System.Windows.Forms.PictureBox();
			this.HeaderBox = new galriTra.Controls.PictureBoxMovingForm();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.b13 = new System.Windows.Forms.PictureBox();
			this.b14 = new System.Windows.Forms.PictureBox();
			this.b12 = new System.Windows.Forms.PictureBox();
			this.lblCaption = new galriTra.Controls.lanvariaLabel();
			this.b15 = new System.Windows.Forms.PictureBox();
			this.b16 = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// b3
			// 
			this.b3.BackColor = System.Drawing.Color.Transparent;
			this.b3.Location = new System.Drawing.Point( 70, 110 );
			this.b3.Name = "b3";
			this.b3.Size = new System.Drawing.Size( 30, 30 );
			this.b3.TabIndex = 0;
			this.b3.TabStop = false;
			this.b3.Tag = "105";
			this.b3.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b3.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b3.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b3.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b2
			// 
			this.b2.BackColor = System.Drawing.Color.Transparent;
			this.b2.Location = new System.Drawing.Point( 40, 110 );
			this.b2.Name = "b2";
			this.b2.Size = new System.Drawing.Size( 30, 30 );
			this.b2.TabIndex = 0;
			this.b2.TabStop = false;
			this.b2.Tag = "104";
			this.b2.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b2.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b2.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b2.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b4
			// 
			this.b4.BackColor = System.Drawing.Color.Transparent;
			this.b4.Location = new System.Drawing.Point( 10, 80 );
			this.b4.Name = "b4";
			this.b4.Size = new System.Drawing.Size( 30, 30 );
			this.b4.TabIndex = 0;
			this.b4.TabStop = false;
			this.b4.Tag = "201";
			this.b4.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b4.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b4.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b4.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b1
			// 
			this.b1.BackColor = System.Drawing.Color.Transparent;
			this.b1.Location = new System.Drawing.Point( 10, 110 );
			this.b1.Name = "b1";
			this.b1.Size = new System.Drawing.Size( 30, 30 );
			this.b1.TabIndex = 0;
			this.b1.TabStop = false;
			this.b1.Tag = "103";
			this.b1.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b1.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b1.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b1.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// SelectBtn
			// 
			this.SelectBtn.BackColor = System.Drawing.Color.Transparent;
			this.SelectBtn.Location = new System.Drawing.Point( 10, 32 );
			this.SelectBtn.Name = "SelectBtn";
			this.SelectBtn.Size = new System.Drawing.Size( 90, 30 );
			this.SelectBtn.TabIndex = 7;
			this.SelectBtn.TabStop = false;
			this.SelectBtn.Tag = "0";
			this.Hint.SetToolTip( this.SelectBtn, "#Выделение" );
			this.SelectBtn.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.SelectBtn.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.SelectBtn.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.SelectBtn.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b6
			// 
			this.b6.BackColor = System.Drawing.Color.Transparent;
			this.b6.Location = new System.Drawing.Point( 40, 80 );
			this.b6.Name = "b6";
			this.b6.Size = new System.Drawing.Size( 30, 30 );
			this.b6.TabIndex = 0;
			this.b6.TabStop = false;
			this.b6.Tag = "101";
			this.b6.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b6.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b6.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b6.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b7
			// 
			this.b7.BackColor = System.Drawing.Color.Transparent;
			this.b7.Location = new System.Drawing.Point( 70, 80 );
			this.b7.Name = "b7";
			this.b7.Size = new System.Drawing.Size( 30, 30 );
			this.b7.TabIndex = 0;
			this.b7.TabStop = false;
			this.b7.Tag = "102";
			this.b7.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b7.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b7.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b7.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b9
			// 
			this.b9.BackColor = System.Drawing.Color.Transparent;
			this.b9.Location = new System.Drawing.Point( 10, 140 );
			this.b9.Name = "b9";
			this.b9.Size = new System.Drawing.Size( 30, 30 );
			this.b9.TabIndex = 0;
			this.b9.TabStop = false;
			this.b9.Tag = "106";
			this.b9.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b9.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b9.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b9.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b11
			// 
			this.b11.BackColor = System.Drawing.Color.Transparent;
			this.b11.Location = new System.Drawing.Point( 70, 140 );
			this.b11.Name = "b11";
			this.b11.Size = new System.Drawing.Size( 30, 30 );
			this.b11.TabIndex = 0;
			this.b11.TabStop = false;
			this.b11.Tag = "108";
			this.b11.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b11.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b11.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b11.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b10
			// 
			this.b10.BackColor = System.Drawing.Color.Transparent;
			this.b10.Location = new System.Drawing.Point( 40, 140 );
			this.b10.Name = "b10";
			this.b10.Size = new System.Drawing.Size( 30, 30 );
			this.b10.TabIndex = 0;
			this.b10.TabStop = false;
			this.b10.Tag = "107";
			this.b10.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b10.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b10.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b10.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// HeaderBox
			// 
			this.HeaderBox.CanDragForm = true;
			this.HeaderBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderBox.Font = new System.Drawing.Font( "Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel );
			this.HeaderBox.Location = new System.Drawing.Point( 0, 0 );
			this.HeaderBox.Name = "HeaderBox";
			this.HeaderBox.Size = new System.Drawing.Size( 108, 24 );
			this.HeaderBox.TabIndex = 6;
			this.HeaderBox.TabStop = false;
			this.HeaderBox.Paint += new System.Windows.Forms.PaintEventHandler( this.HeaderBox_Paint );
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.Silver;
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point( 10, 67 );
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size( 85, 4 );
			this.lanvariaBevel1.TabIndex = 5;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// b13
			// 
			this.b13.BackColor = System.Drawing.Color.Transparent;
			this.b13.Location = new System.Drawing.Point( 40, 170 );
			this.b13.Name = "b13";
			this.b13.Size = new System.Drawing.Size( 30, 30 );
			this.b13.TabIndex = 0;
			this.b13.TabStop = false;
			this.b13.Tag = "110";
			this.b13.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b13.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b13.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b13.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b14
			// 
			this.b14.BackColor = System.Drawing.Color.Transparent;
			this.b14.Location = new System.Drawing.Point( 70, 170 );
			this.b14.Name = "b14";
			this.b14.Size = new System.Drawing.Size( 30, 30 );
			this.b14.TabIndex = 0;
			this.b14.TabStop = false;
			this.b14.Tag = "111";
			this.b14.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b14.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b14.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b14.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b12
			// 
			this.b12.BackColor = System.Drawing.Color.Transparent;
			this.b12.Location = new System.Drawing.Point( 10, 170 );
			this.b12.Name = "b12";
			this.b12.Size = new System.Drawing.Size( 30, 30 );
			this.b12.TabIndex = 0;
			this.b12.TabStop = false;
			this.b12.Tag = "109";
			this.b12.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b12.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b12.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b12.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// lblCaption
			// 
			this.lblCaption.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.lblCaption.Font = new System.Drawing.Font( "Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 204 ) ) );
			this.lblCaption.ForeColor = System.Drawing.Color.Gray;
			this.lblCaption.Location = new System.Drawing.Point( 10, 240 );
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size( 95, 10 );
			this.lblCaption.TabIndex = 11;
			this.lblCaption.Text = "#Выделение";
			// 
			// b15
			// 
			this.b15.BackColor = System.Drawing.Color.Transparent;
			this.b15.Location = new System.Drawing.Point( 10, 200 );
			this.b15.Name = "b15";
			this.b15.Size = new System.Drawing.Size( 30, 30 );
			this.b15.TabIndex = 0;
			this.b15.TabStop = false;
			this.b15.Tag = "112";
			this.b15.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b15.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b15.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b15.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// b16
			// 
			this.b16.BackColor = System.Drawing.Color.Transparent;
			this.b16.Location = new System.Drawing.Point( 40, 200 );
			this.b16.Name = "b16";
			this.b16.Size = new System.Drawing.Size( 30, 30 );
			this.b16.TabIndex = 0;
			this.b16.TabStop = false;
			this.b16.Tag = "113";
			this.b16.Click += new System.EventHandler( this.ObjectBtn_Click );
			this.b16.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectBtn_Paint );
			this.b16.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectBtn_MouseMove );
			this.b16.MouseLeave += new System.EventHandler( this.ObjectBtn_MouseLeave );
			// 
			// Panel
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size( 108, 258 );
			this.ControlBox = false;
			this.Controls.Add( this.lblCaption );
			this.Controls.Add( this.SelectBtn );
			this.Controls.Add( this.HeaderBox );
			this.Controls.Add( this.lanvariaBevel1 );
			this.Controls.Add( this.b3 );
			this.Controls.Add( this.b2 );
			this.Controls.Add( this.b4 );
			this.Controls.Add( this.b1 );
			this.Controls.Add( this.b6 );
			this.Controls.Add( this.b7 );
			this.Controls.Add( this.b9 );
			this.Controls.Add( this.b11 );
			this.Controls.Add( this.b10 );
			this.Controls.Add( this.b13 );
			this.Controls.Add( this.b14 );
			this.Controls.Add( this.b12 );
			this.Controls.Add( this.b15 );
			this.Controls.Add( this.b16 );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Panel";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler( this.ObjectPanelForm_KeyDown );
			this.Closing += new System.ComponentModel.CancelEventHandler( this.ObjectPanelForm_Closing );
			this.Load += new System.EventHandler( this.ObjectPanelForm_Load );
			this.Paint += new System.Windows.Forms.PaintEventHandler( this.ObjectPanelForm_Paint );
			this.MouseMove += new System.Windows.Forms.MouseEventHandler( this.ObjectPanelForm_MouseMove );
			this.MouseLeave += new System.EventHandler( this.ObjectPanelForm_MouseLeave );
			this.KeyUp += new System.Windows.Forms.KeyEventHandler( this.ObjectPanelForm_KeyUp );
			this.ResumeLayout( false );

		}
		#endregion
		/// <summary>
		/// Builds the language key from the numeric value of EFormObject.Select, and passes the
		/// default hint without its leading '#' to Lang.Get as the fallback text.
		/// </summary>
		private void SetLanguage()
		{
			// Вывод подсказки для кнопки выделения

			string FormObjectID = ((int)EFormObject.Select).ToString();
			string Hint = AbstractDataObject.GetDefaultHint( EFormObject.Select ).TrimStart( '#' );
			string LanguageKey = "cli.modules.admin.scripts.formobjects." + FormObjectID + ".hint";

			lblCaption.Text = Lang.Get( LanguageKey, Hint );
		}
		private void ObjectPanelForm_Load(object sender, System.EventArgs e)
		{
			// Marks SelectBtn as active so it shows the highlight before any click.
			ActiveBtn = SelectBtn;
		}


		/// <summary>
		/// Keeps the panel alive when the user tries to close it; only a session shutdown lets the
		/// close go through.
		/// </summary>
		private void ObjectPanelForm_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			if ( galriTra.ClientStatic.SessionEnding == true )
			{
				return;
			}
			e.Cancel = true;
		}

		private void ObjectBtn_Paint( object sender, PaintEventArgs e )
		{
			PictureBox Btn = sender as PictureBox;
			// The tag is parsed again on every paint, and the tooltip is reset each time, so it
			// follows the current language strings.
			string TagStr = ( sender as PictureBox ).Tag.ToString();
			Bitmap bitmap = null;
			if ( TagStr.Length > 0 )
			{
				EFormObject type = (EFormObject)int.Parse( TagStr );
				string Hint = AbstractDataObject.GetDefaultHint( type ).TrimStart( '#' );
				string LanguageKey = "cli.modules.admin.scripts.formobjects." + TagStr + ".hint";

				Hint = Lang.Get( LanguageKey, Hint );
				this.Hint.SetToolTip( sender as PictureBox, Hint );
				bitmap = Designer.GetIconByType( type );
			}
			else
			{
				bitmap = lanvaria.Objects.XmlResource.GetImageByName( "" );
			}
			// убиваем прошлый цвет
			#region back color
			Color backColor = Color.Empty;
			// Inactive buttons are filled with the form's own BackColor so that a highlight left
			// from an earlier paint is wiped out.
			if ( ActiveBtn == sender )
			{
				backColor = Color.FromArgb( 245, 244, 224 );
			}
			else
			{
				backColor = this.BackColor;
			}
			Brush brush = new SolidBrush( backColor );
			e.Graphics.FillRectangle( brush, Btn.ClientRectangle );
			brush.Dispose();
			#endregion
			// рисуем контур у кнопки
			Rectangle buttonRect = new Rectangle( 
				Btn.ClientRectangle.X,
				Btn.ClientRectangle.Y,
				Btn.ClientRectangle.Width - 1,
				Btn.ClientRectangle.Height - 1 );
			// Width and height are one pixel less so the outline stays inside the client area;
			// active and hovered buttons use the same pen.
			if ( ActiveBtn == sender )
			{
				e.Graphics.DrawRectangle( Pens.LightSteelBlue, buttonRect );
			}
			else if ( HoveredBtn == sender )
			{
				e.Graphics.DrawRectangle( Pens.LightSteelBlue, buttonRect );
			}
			// рисуем картинку
			#region draw image
			int ImageWidthWithInt = 0;
			int ImageHeightWithInt = 0;
			lock ( bitmap )
			{
				ImageHeightWithInt = bitmap.Height;
				ImageWidthWithInt = bitmap.Width;
			}
			// Centres the icon: for example, a 16x16 icon in a 30x30 box is drawn at offset (7,7).
			Rectangle destrect = new Rectangle(
				( Btn.ClientRectangle.Width - ImageWidthWithInt ) / 2,
				( Btn.ClientRectangle.Height - ImageHeightWithInt ) / 2,
				ImageWidthWithInt,
				ImageHeightWithInt );

			CGraphic.DrawResourceImage( e.Graphics, bitmap, destrect );
			#endregion
		}

		private void ObjectBtn_Click( object sender, EventArgs e )
		{
			try
			{
				PictureBox btn = sender as PictureBox;
				string TagStr = btn.Tag.ToString();

				// The previous active button is kept so both it and the new one repaint, moving
				// the highlight.
				PictureBox old = ActiveBtn;
				ActiveBtn = btn;

				// SelectBtn has tag "0", so clicking it selects the EFormObject with value 0.
				m_SelectedType = (EFormObject)int.Parse( TagStr );
				string Hint = AbstractDataObject.GetDefaultHint( m_SelectedType ).TrimStart( '#' );
				string LanguageKey = "cli.modules.admin.scripts.formobjects." + TagStr + ".hint";

				lblCaption.Text = Lang.Get( LanguageKey, Hint );

				m_ParentEditor.SetSelection( m_SelectedType );

				if ( old != null )
				{
					old.Refresh();
				}
				ActiveBtn.Refresh();
			}
			catch ( Exception ex )
			{
				// Errors are logged rather than rethrown, so a bad click does not break the UI
				// event loop.
				ClientStatic.Log( "_Designer, Panel, ObjectBtn_Click", ex );
			}
		}


		private void ObjectBtn_MouseMove( object sender, MouseEventArgs e )
		{
			if ( HoveredBtn != sender )
			{
				HoveredBtn = sender as PictureBox;
				( sender as PictureBox ).Refresh();
			}
			// Forwards to the form handler with null arguments so the panel takes focus and
			// repaints while the pointer is over a button.
			ObjectPanelForm_MouseMove( null, null );
		}

		private void ObjectBtn_MouseLeave( object sender, EventArgs e )
		{
			// Clears the hover only if it still belongs to this button, so a button entered in the
			// meantime keeps its outline.
			if ( HoveredBtn == sender )
			{
				HoveredBtn = null;
				( sender as PictureBox ).Refresh();
			}
		}

		private void ObjectPanelForm_Paint( object sender, PaintEventArgs e )
		{
			if ( bmp == null )
			{
				bmp = new Bitmap( ClientRectangle.Width, ClientRectangle.Height - HeaderBox.Height );
			}
			// Copies from the top of bmp into the area below the header, so the header strip is
			// not drawn over.
			Rectangle dest = new Rectangle( 0, HeaderBox.Height, bmp.Width, bmp.Height );
			e.Graphics.DrawImage(
				bmp,
				dest,
				dest.X,
				0,
				dest.Width,
				dest.Height,
				GraphicsUnit.Pixel );
		}
		private void HeaderBox_Paint( object sender, PaintEventArgs e )
		{
			//рисуем текст
			e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Font font = CGraphic.GetFont( 8F );
			string Caption = Lang.Get( "cli.modules.admin.scripts.formdesigner.objectformheader", "Элементы (F10)" );
			// The caption is cut to fit the header width minus 8 pixels, measured with the form's
			// Font.
			Caption = TextFunctions.GetTextInWidth( e.Graphics, Caption, this.Font, this.HeaderBox.Width - 8 );

			StringFormat SF = new StringFormat();
			SF.Alignment = StringAlignment.Center;
			SF.LineAlignment = StringAlignment.Center;

			e.Graphics.DrawString( Caption, font, Brushes.White, this.HeaderBox.ClientRectangle, SF );
			SF.Dispose();
			font.Dispose();
		}

		/// <summary>
		/// Возвращает текущий выбраный элемент.
		/// </summary>
		public EFormObject CurrentType => m_SelectedType;

		/// <summary>
		/// Для установки выбора в дизайнере , сброса выбора и переключения кнопки указателя.
		/// </summary>
		public void SetObjectCreated()
		{
			SetSelection();
		}
		/// <summary>
		/// Для установки выбора в дизайнере , сброса выбора и переключения кнопки указателя.
		/// </summary>
		public void SetSelection()
		{
			// Simulates a click on SelectBtn with null EventArgs, which the click handler does not
			// read; this resets the designer to the pointer tool.
			ObjectBtn_Click( SelectBtn, null );
		}

		/// <summary>
		/// KeyPreview lets the form see keys before its buttons do. Without an IClientKeyDown
		/// owner, F10 hides the panel; other keys are passed on and left unhandled.
		/// </summary>
		private void ObjectPanelForm_KeyDown( object sender, KeyEventArgs e )
		{
			if ( e.KeyCode == Keys.F10 )
			{
				if ( Owner is IClientKeyDown )
				{
					( Owner as IClientKeyDown ).KeyDownFromMainForm( e );
				}
				else
				{
					this.Hide();
					e.Handled = true;
				}
			}
			else
			{
                if ( Owner is IClientKeyDown )
                {
                    ( Owner as IClientKeyDown ).KeyDownFromMainForm( e );
                }
				e.Handled = false;
			}
		}

		private void ObjectPanelForm_KeyUp( object sender, KeyEventArgs e )
		{
			if ( Owner is IgalriTraKeyUp )
			{
				( Owner as IgalriTraKeyUp ).KeyUpFromMainForm( e );
			}
			else
			{
				e.Handled = false;
			}
		}
		bool AlreadyAbove = false;

		private void ObjectPanelForm_MouseMove( object sender, MouseEventArgs e )
		{
			if ( !AlreadyAbove )
			{
				Focus();
				Refresh();
			}
		}

		/// <summary>
		/// Gives keyboard focus back to the owning window once the pointer leaves the panel.
		/// </summary>
		private void ObjectPanelForm_MouseLeave( object sender, EventArgs e )
		{
			AlreadyAbove = false;
			if ( Owner != null )
			{
				Owner.Focus();
			}
		}
	}
}
