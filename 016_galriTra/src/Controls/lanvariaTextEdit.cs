/*
 * Text-entry controls built on DevExpress editors that share colour settings taken from
 * ClientColors tables, indexed by an EColorGroup value. lanvariaTextEdit is a simple white box
 * with a border. lanvariaTextEditDefaultValue adds a default text drawn in a separate colour
 * whenever the content is empty or equals that default, and swaps it out on focus and back on
 * leave. lanvariaTextEditPass places a lanvariaTextEdit inside a UserControl with a painted eye
 * icon; a click toggles password masking, and the control forwards text, font, colours, value and
 * change events to the inner editor. lanvariaUpDownSpinEdit draws its own up and down triangles
 * and steps its value from mouse clicks in that strip.
 */
namespace galriTra.Controls
{
	using System;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using lanvaria.Plugins;
	using galriTra;
	
	public class lanvariaTextEdit:TextEdit
	{
		#region MainColor
		private bool _IsUseColorGroup = false;
		public bool UseColorGroup
		{
			set { _IsUseColorGroup = value; }
			get { return _IsUseColorGroup; }
		}

		private EColorGroup m_ColorGroup = EColorGroup.cgOffice;
		public EColorGroup ColorGroup
		{
			get { return m_ColorGroup; }
			set 
			{
				m_ColorGroup = value;

				// Colours are applied only when UseColorGroup is already true as ColorGroup is
				// assigned. Setting UseColorGroup afterwards does not reapply them, and the enum
				// value is used directly as the array index.
				if(_IsUseColorGroup)
				{
					this.Properties.AppearanceDisabled.Options.UseBackColor = true;
					this.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
					this.Properties.Appearance.Options.UseBorderColor = true;
					this.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
				}
			}
		}

		private Color m_MainColor = Color.Empty;
		public Color MainColor
		{
			get { return m_MainColor; }
			set 
			{
				m_MainColor = value;
				this.Properties.Appearance.Options.UseBorderColor = true;
				this.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			}
		}
		#endregion

		public lanvariaTextEdit():base()
		{
			this.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			// BeginUpdate and EndUpdate group the appearance changes into one update.
			this.Properties.BeginUpdate();
			this.Properties.Appearance.Options.UseBackColor = true;
			this.Properties.Appearance.BackColor = Color.White;
			this.Properties.AutoHeight = false;
			this.Properties.EndUpdate();
			// The font keeps its family but is resized to CGraphic.DefaultFontSize.
			this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
			if(this.DesignMode) 
				this.Height = 19;
		} // oktelTextEdit
	} // class lanvariaTextEdit


	/// <summary>
	/// "Empty-equivalent" means the text equals EmptyValue or DefaultValue. Such text is shown as
	/// DefaultValue in DefaultValueForeColor, and entering the control clears it to EmptyValue so
	/// the user types into an empty box.
	/// </summary>
	public class lanvariaTextEditDefaultValue: lanvariaTextEdit
	{
		#region DefaultValue
		private string m_DefaultValue = "";
		public string DefaultValue
		{
			get { return m_DefaultValue; }
			set { m_DefaultValue = value; }
		}
		#endregion

		#region EmptyValue
		private string m_EmptyValue = "";
		public string EmptyValue
		{
			get { return m_EmptyValue; }
			set { m_EmptyValue = value; }
		}
		#endregion
		
		#region DefaultValueForeColor
		private Color m_DefaultValueForeColor = Color.LightGray;
		public Color DefaultValueForeColor
		{
			get { return m_DefaultValueForeColor; }
			set { m_DefaultValueForeColor = value; }
		}
		#endregion

		#region NormalForeColor
		private Color m_NormalForeColor = Color.Black;
		public Color NormalForeColor
		{
			get { return m_NormalForeColor; }
			set { m_NormalForeColor = value; }
		}
		#endregion

		#region ReturnEmptyIfDefault
		private bool m_ReturnEmptyIfDefault = false;
		public bool ReturnEmptyIfDefault
		{
			get { return m_ReturnEmptyIfDefault; }
			set { m_ReturnEmptyIfDefault = value; }
		}
		#endregion

		public lanvariaTextEditDefaultValue():base()
		{}

		/// <summary>
		/// The property setters refresh nothing, so call this after changing DefaultValue,
		/// EmptyValue or the colours. It also rewrites empty-equivalent text to DefaultValue.
		/// </summary>
		protected void UpdateAfterPropertyChange()
		{
			if(base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
			{
				base.Text = m_DefaultValue;
				this.ForeColor = m_DefaultValueForeColor;
			}
			else
			{
				this.ForeColor = m_NormalForeColor;
			}
		} //UpdateAfterPropertyChange
		
		protected override void OnEditValueChanged()
		{
			base.OnEditValueChanged();
			// Only the colour changes here and the text is never rewritten. If DefaultValue is
			// "Search" and the user types "Search", that text turns grey.
			if(base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
			{
				this.ForeColor = m_DefaultValueForeColor;
			}
			else
				this.ForeColor = m_NormalForeColor;
		} //OnEditValueChanged
	
		
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			// OnGotFocus and OnEnter do the same swap. Whichever runs first replaces the default,
			// and the second finds no match and only resets the colour.
			if(base.Text.Equals( m_DefaultValue ))
			{
				base.Text = m_EmptyValue;
			}
			this.ForeColor = m_NormalForeColor;
		} //OnGotFocus


		protected override void OnEnter (EventArgs e)
		{
			base.OnEnter (e);
			if(base.Text.Equals( m_DefaultValue ))
			{
				base.Text = m_EmptyValue;
			}
			this.ForeColor = m_NormalForeColor;
		} //OnEnter


		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave (e);
			// Leaving with empty-equivalent content puts DefaultValue back in the grey colour.
			if(base.Text.Equals( m_EmptyValue ) || base.Text.Equals( m_DefaultValue ) )
			{
				base.Text = m_DefaultValue;
				this.ForeColor = m_DefaultValueForeColor;
			}
			else
			{
				this.ForeColor = m_NormalForeColor;
			}
		} // OnLeave


		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
			if(base.Text.Equals( m_EmptyValue ) || base.Text.Equals( m_DefaultValue ))
			{
				base.Text = m_DefaultValue;
				this.ForeColor = m_DefaultValueForeColor;
			}
			else
			{
				this.ForeColor = m_NormalForeColor;
			}
		} //OnLostFocus


		public override string Text 
		{
			get {
				string s_Text = base.Text;
				// With ReturnEmptyIfDefault, callers do not read the default text as data. For
				// example, with DefaultValue "Name" and EmptyValue "", a box showing "Name"
				// returns "".
				if(m_ReturnEmptyIfDefault && s_Text.Equals(m_DefaultValue))
					return m_EmptyValue;
				else
					return s_Text;
			}
			set {
				base.Text = value;
				// Assigning an empty-equivalent value shows DefaultValue in grey. Any other value
				// keeps the current ForeColor, which is not reset to NormalForeColor here.
				if(base.Text.Equals(m_EmptyValue) || base.Text.Equals(m_DefaultValue))
				{
					base.Text = m_DefaultValue;
					this.ForeColor = m_DefaultValueForeColor;
				}
			}
		} // Text

	} // class lanvariaTextEditDefaultValue


	public class lanvariaTextEditPass: System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The static width is reserved to the right of the inner editor for the eye icon.
		/// </summary>
		private static int m_ExtraEyeWidth = 24;
		public static int ExtraEyeWidth { get {return m_ExtraEyeWidth;}}

		#region Designer
		private lanvariaTextEdit editor;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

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
		private void InitializeComponent()
		{ 
			this.editor = new galriTra.Controls.lanvariaTextEdit();
			((System.ComponentModel.ISupportInitialize)(this.editor.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// editor
			// 
			this.editor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.editor.ColorGroup = EColorGroup.cgOffice;
			this.editor.EditValue = "";
			this.editor.Location = new System.Drawing.Point(0, 0);
			this.editor.MainColor = System.Drawing.Color.Empty;
			this.editor.Name = "editor";
			this.editor.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.editor.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.editor.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.editor.Properties.Appearance.Options.UseBackColor = true;
			this.editor.Properties.Appearance.Options.UseBorderColor = true;
			this.editor.Properties.Appearance.Options.UseFont = true;
			this.editor.Properties.AutoHeight = false;
			this.editor.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.editor.Size = new System.Drawing.Size(200, 19);
			this.editor.TabIndex = 0;
			this.editor.UseColorGroup = false;
			// 
			// lanvariaTextEditPass
			// 
			this.Controls.Add(this.editor);
			this.Name = "lanvariaTextEditPass";
			this.Size = new System.Drawing.Size(224, 20);
			this.Click += new System.EventHandler(this.lanvariaTextEditPass_Click);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.lanvariaTextEditPass_Paint);
			((System.ComponentModel.ISupportInitialize)(this.editor.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		private bool m_HideChar = true;
		private char m_PassChar = '*';
		public lanvariaTextEditPass():base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			editor.Properties.PasswordChar = m_PassChar;
			// With the designer width of 224 the editor gets 200, which matches its designer size.
			// The editor's four-side anchor then keeps this gap when the control is resized.
			editor.Width = this.Width - m_ExtraEyeWidth;
			editor.EditValueChanged += new EventHandler(editor_EditValueChanged);
			if(this.DesignMode)
				this.Height = 19;
		} // lanvariaTextEditPass

		/// <summary>
		/// Chooses the icon from the masking state, clears an area 2 px larger than the image with
		/// BackColor, and draws the icon 4 px right of the editor, centred vertically. Any
		/// exception is logged rather than raised from the paint handler.
		/// </summary>
		private void lanvariaTextEditPass_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				string s_imagename = m_HideChar ? "ICON_eyecharshow" : "ICON_eyecharhide";
				Image i_Image = lanvaria.Objects.XmlResource.GetImageByName(s_imagename);

				int i_ImageHeight = 0;
				int i_ImageWidth = 0;

				lock(i_Image)
				{
					i_ImageHeight = i_Image.Height;
					i_ImageWidth = i_Image.Width;
				}

				Rectangle i_Rect = new Rectangle(editor.Right + 4, (this.Height - i_ImageHeight) / 2, i_ImageWidth, i_ImageHeight);
				i_Rect.Inflate(2, 2);
				Brush i_Brush = new SolidBrush(this.BackColor);
				e.Graphics.FillRectangle(i_Brush, i_Rect);
				i_Brush.Dispose();
				i_Rect.Inflate(-2, -2);
				CGraphic.DrawResourceImage(e.Graphics, i_Image, i_Rect);
			}
			catch(Exception i_exp)
			{
				ClientStatic.Log( i_exp );
			}
		} //lanvariaTextEditPass_Paint

		/// <summary>
		/// Handles clicks that land on the UserControl's own surface, not on the inner editor. Each
		/// click flips the masking, and new char() ('\0') as PasswordChar shows plain text.
		/// </summary>
		private void lanvariaTextEditPass_Click(object sender, EventArgs e)
		{
			Point i_Point = new Point(Control.MousePosition.X, Control.MousePosition.Y);
			PointToClient(i_Point);
			m_HideChar = !m_HideChar;
			if(m_HideChar)
			{
				editor.Properties.PasswordChar = m_PassChar;
			}
			else
			{
				editor.Properties.PasswordChar = new char();
			}
			// Invalidate(true) includes the child editor, and Refresh repaints immediately so the
			// icon switches at once.
			this.Invalidate(true);
			this.Refresh();
		} //lanvariaTextEditPass_Click

		
		#region InnerControl
		public lanvariaTextEdit InnerControl
		{
			get { return editor; }
		}
		#endregion


		/// <summary>
		/// Each change of visibility resets the control to masked text.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);

			m_HideChar = true;
			if(m_HideChar)
			{
				editor.Properties.PasswordChar = m_PassChar;
			}
			else
			{
				editor.Properties.PasswordChar = new char();
			}
			this.Invalidate();
			this.Refresh();
		} // OnVisibleChanged


		public override string Text
		{
			get { return editor.Text; }
			set { editor.Text = value; }
		}


		#region Colors
		public bool UseColorGroup
		{
			get { return editor.UseColorGroup; }
			set { editor.UseColorGroup = value; }
		}

		public EColorGroup ColorGroup
		{
			get { return editor.ColorGroup; }
			set { editor.ColorGroup = value; }
		}

		public Color MainColor
		{
			get { return editor.MainColor; }
			set { editor.MainColor = value; }
		}
		#endregion

		#region Imitation
		public object EditValue
		{
			get { return editor.EditValue; }
			set { editor.EditValue = value; }
		}

		public override Font Font
		{
			get { return editor.Font; }
			set { editor.Font = value; }
		}

		public DevExpress.XtraEditors.Repository.RepositoryItemTextEdit Properties
		{
			get { return editor.Properties; }
		}

		private EventHandler cb;
		/// <summary>
		/// Handlers are kept in cb under a lock on this control, and editor_EditValueChanged passes
		/// the inner editor as the sender.
		/// </summary>
		public event EventHandler EditValueChanged
		{
			add { lock(this) cb += value; }
			remove { lock(this) cb -= value; }
		}
		
		private void editor_EditValueChanged(object sender, EventArgs e)
		{
			if(cb != null) cb(sender, e);
		} //editor_EditValueChanged

		public override Color ForeColor
		{
			get { return editor.ForeColor; }
			set { editor.ForeColor = value; }
		}
		
		#endregion
	} // class lanvariaTextEditPass


	public class lanvariaUpDownSpinEdit: DevExpress.XtraEditors.SpinEdit
	{
		#region MainColor
		private bool _IsUseColorGroup = false;
		public bool UseColorGroup
		{
			set { _IsUseColorGroup = value; }
			get { return _IsUseColorGroup; }
		}

		private EColorGroup m_ColorGroup = EColorGroup.cgOffice;

		public EColorGroup ColorGroup
		{
			get { return m_ColorGroup; }
			set 
			{ 
				m_ColorGroup = value;

				// When UseColorGroup is true, a group change also replaces MainColor with the
				// group's colour, sets a white background and sets the group's disabled
				// background.
				if(_IsUseColorGroup)
				{
					m_MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
					this.Properties.Appearance.Options.UseBorderColor = true;
					this.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
					this.Properties.Appearance.Options.UseBackColor = true;
					this.Properties.Appearance.BackColor = Color.White;
					this.Properties.AppearanceDisabled.Options.UseBackColor = true;
					this.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
					ChangeColor();
				}
			}
		}

		private Color m_MainColor = Color.FromArgb(186,74,67);
		public Color MainColor
		{
			get { return m_MainColor; }
			set
			{ 
				if(m_MainColor != value) 
				{
					m_MainColor = value;
					ChangeColor();
				}
			}
		} //MainColor

		/// <summary>
		/// Only the border follows m_MainColor here; DrawButton reads m_MainColor again for the
		/// triangles on each paint.
		/// </summary>
		private void ChangeColor()
		{
			this.Properties.Appearance.BorderColor = m_MainColor;
		}
		#endregion

		public lanvariaUpDownSpinEdit():base()
		{
			ChangeColor();
			this.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			// The built-in spin button becomes a borderless glyph, and DrawButton paints over it
			// with custom triangles.
			this.Properties.Buttons[0].Kind = ButtonPredefines.Glyph;

			this.Properties.AutoHeight = false;
			this.Properties.AllowFocused = false;
			this.RightToLeft = RightToLeft.Yes;
			this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);

			// Selectable and UserMouse let the control receive mouse input itself, which
			// OnMouseDown relies on to step the value.
			this.SetStyle(System.Windows.Forms.ControlStyles.Selectable | System.Windows.Forms.ControlStyles.UserMouse, true);

			if(this.DesignMode) 
				this.Height = 19;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			DrawButton(e);
		}

		/// <summary>
		/// Uses a 20 px strip at the right edge inside a 1 px inset. It is filled with the
		/// Appearance back colour when enabled, or the AppearanceDisabled back colour when
		/// disabled, and white if neither is set. The up triangle is drawn at X-1 and the down
		/// triangle at X+6.
		/// </summary>
		private void DrawButton(System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle i_NewClient = this.ClientRectangle;
			i_NewClient.Inflate(-1, -1);
			i_NewClient.X = i_NewClient.Right - 20;
			i_NewClient.Width = 20;
			Color i_BackColor = Color.Empty;
			if(this.Enabled)
			{
				if(this.Properties.Appearance.BackColor != Color.Empty)
				{
					i_BackColor = this.Properties.Appearance.BackColor;
				}
				else if(this.BackColor != Color.Empty)
					i_BackColor = this.Properties.Appearance.BackColor;
			}
			else
			{
				if(this.Properties.AppearanceDisabled.BackColor != Color.Empty)
				{
					i_BackColor = this.Properties.AppearanceDisabled.BackColor;
				}
				else if(this.BackColor != Color.Empty)
					i_BackColor = this.Properties.Appearance.BackColor;
			}
			if(i_BackColor == Color.Empty)
			{
				i_BackColor = Color.White;
			}
			using(SolidBrush i_Brush = new SolidBrush( i_BackColor ))
			{
				e.Graphics.FillRectangle(i_Brush, i_NewClient);
			}
			e.Graphics.DrawImage(CGraphic.GetTriangePicture(true, m_MainColor), i_NewClient.X - 1, i_NewClient.Y + 1);
			e.Graphics.DrawImage(CGraphic.GetTriangePicture(false, m_MainColor), i_NewClient.X + 6, i_NewClient.Y);
		}

		protected override void Dispose(bool disposing)
		{		
			base.Dispose( disposing );
		}


		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				// The rightmost 20 px are split along a diagonal. With Width 100, a click at
				// (95,3) gives 95 > 83 and decrements; a click at (82,10) gives 82 > 90 false and
				// increments.
				if(e.X > this.Width - 20)
				{
					if(e.X > (this.Width - 20 + e.Y))
					{
						// A decrement never takes Value below MinValue.
						if(this.Value - this.Properties.Increment >= this.Properties.MinValue)
						{
							this.Value = this.Value - this.Properties.Increment;
						}
					}
					else
					{
						// A MaxValue of 0 means no upper limit; otherwise an increment must not
						// pass MaxValue.
						if(this.Properties.MaxValue == 0 || this.Value + this.Properties.Increment <= this.Properties.MaxValue)
						{
							this.Value = this.Value + this.Properties.Increment;
						}
					}
				}
			}
		}  //OnMouseDown
		
		protected override void WndProc(ref Message m)
		{
			// Window message 522 is dropped before the base handler sees it.
			if(m.Msg == 522) return;
			base.WndProc (ref m);
		}


	} // class lanvariaUpDownSpinEdit

}
