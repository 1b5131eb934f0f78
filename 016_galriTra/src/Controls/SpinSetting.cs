/*
 * Builds one settings row: a caption, an optional second caption, an optional check box, a numeric
 * spin editor and an optional slider, exposed through ISettingItem. The constructor measures the
 * caption to pick a one-line, two-line or caption-above layout, then places the check box, spin,
 * slider and second caption, seeds the spin at its minimum and applies the initial value through
 * Value. Spin and slider mirror each other: dragging the slider writes Spin under the
 * spindontchange flag, and spin edits move the slider. The check box enables or disables both
 * editors. Changes to the check box, to the spin when not driven by the slider, and to the slider
 * raise OnModified.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.UI;
using lanvaria.Objects;
using System.Drawing.Drawing2D;

namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for SpinSetting.
	/// </summary>
	public class SpinSetting : System.Windows.Forms.UserControl, ISettingItem
	{
		private System.ComponentModel.Container components = null;
		public event MethodInvoker OnModified;
		private bool m_Checked;
		private bool m_UseCheck;
		private lanvariaLabel Label2;
		private lanvariaCheckBox CheckBox;
		private lanvariaSpinEdit2 Spin;
		private lanvariaSlider Slider;
		private lanvariaLabel Label;
		/// <summary>
		/// True only while Slider_MouseMove copies the slider position into Spin, so that
		/// Spin_EditValueChanged and Spin_EditValueChanging neither write back to the slider nor
		/// raise OnModified for that copy.
		/// </summary>
		private bool spindontchange;

		public object Value
		{
			get
			{
				return ( Spin.Value );
			}
			set
			{
            // A null value leaves the current value as it is, and so does any type not in the list
            // below, such as a string "5" or a short.
            if ( value == null ) return;
            Type t = value.GetType();
            if (t == typeof(int) ||
               t == typeof(decimal) ||
               t == typeof(Int64) ||
               t == typeof(uint) ||
               t == typeof(float) ||
               t == typeof(double) )
            {
               if ( !Spin.IsFloatValue )
               {
                  // In integer mode an out-of-range value is dropped silently: with min 0 and max
                  // 100, 150 leaves Spin unchanged. Convert.ToInt32 rounds a double to even (2.5
                  // becomes 2) and throws OverflowException for an Int64 beyond int range.
                  int i = Convert.ToInt32( value );
                  if ( ( i >= Convert.ToInt32( Spin.MinValue ) ) && ( i <= Convert.ToInt32( Spin.MaxValue ) ) )
                  {
                     Spin.Value = i;
                     if ( Slider.Visible ) Slider.Current = i;
                  } // if
               } // if 
               else
               {
                  // The range check uses the unrounded value, and rounding comes after. Math.Round
                  // rounds to even, so 3.14159 becomes 3.14 and 2.345 becomes 2.34.
                  decimal d = Convert.ToDecimal( value ) ;
                  if ( ( d >= Convert.ToDecimal( Spin.MinValue ) ) && ( d <= Convert.ToDecimal( Spin.MaxValue ) ) )
                  {
                     d = Math.Round( d , 2 );
                     Spin.Value = d; 
                  } // if 
               } // else
            } // if 

			} // set
		} // Value

		public bool Checked
		{
			get
			{
				return ( m_Checked );
			}
			set
			{
            // Without a check box this setter does nothing, so Checked keeps returning false. The
            // handler is called directly so that Spin, Slider and m_Checked follow the new state.
            if ( m_UseCheck )
            {
				   m_Checked = value;
				   CheckBox.Checked = value;
				   CheckBox_CheckedChanged( CheckBox , null );
            } // if
			} // set
		} // Checked 

		public Color ColorLabelText
		{
			set
			{
				Label.ForeColor = value;
				Label2.ForeColor = value;
			} // set
		} // ColorLabelText
      		
		/// <summary>
		/// Kept so that ColorElementBack can reapply it when it is given Color.Empty.
		/// </summary>
		Color m_ColorElementBorder = Color.White;
		public Color	ColorElementBorder
		{
			set
			{
				m_ColorElementBorder = value;
				Spin.MainColor = value;
				Spin.BorderColor = value;
				Spin.Properties.Appearance.BorderColor = value;
				Spin.Properties.AppearanceFocused.BorderColor = value;
				Spin.Properties.AppearanceDisabled.BorderColor = value;
				// Translucent tints of the border color: alpha 180 for the slider thumb, 40 for
				// the bar and 50 for the check box gray.
				Slider.ColorSlider = Color.FromArgb( 180 , value.R , value.G , value.B );
				Slider.ColorBar = Color.FromArgb( 40 , value.R , value.G , value.B );
            CheckBox.SelColor = value;
            CheckBox.MarkColor = value;
            CheckBox.RectColor = value;
            CheckBox.GrayColor = Color.FromArgb( 50 , value.R , value.G , value.B );
			} // set
		} // ColorElementBorder

		public Color	ColorElementText
		{
			set
			{
				Spin.ForeColor = value;
				Spin.Properties.Appearance.ForeColor = value;
				Spin.Properties.AppearanceFocused.ForeColor = value;
				Spin.Properties.AppearanceDisabled.ForeColor = value;
				Slider.ColorText = value;
            CheckBox.ForeColor = value;
			} // set
		} // ColorElementText

		Color m_ColorBack = Color.White;
		public Color	ColorBack
		{
			set
			{
				m_ColorBack = value;
				BackColor = value;
				CheckBox.BackColor = value;
			} // set
		} // ColorBack

		Color m_ColorElementDisabledBack = Color.White;
		public Color	ColorElementDisabledBack
		{
			set
			{
				m_ColorElementDisabledBack = value;
				Spin.DisabledBackColor = value;
				Spin.Properties.AppearanceDisabled.BackColor = value;
            CheckBox.DisabledColor = value;
			} // set
		} // ColorElementDisabledBack

		public Color	ColorElementBack
		{
			set
			{
            // Color.Empty means reset. The recursive call with White repaints the element
            // backgrounds and overwrites the slider and check box colors, so the stored back,
            // disabled and border colors are reapplied afterwards.
            if ( value != Color.Empty )
            {
               Spin.BackColor = value;
               Spin.Properties.Appearance.Options.UseBackColor = true;
               Spin.Properties.Appearance.BackColor = value;
               Spin.Properties.AppearanceDisabled.Options.UseBackColor = true;
               Spin.Properties.AppearanceDisabled.BackColor = value;
               // Half brightness at alpha 128: (200,100,50) gives (128,100,50,25).
               Color colsl = Color.FromArgb( 128, (int)( value.R * 0.5f ), (int)( value.G * 0.5f ), (int)( value.B * 0.5f ) );
               Slider.ColorSlider = colsl;
               Slider.ColorBar = value;
               CheckBox.BackColor = value;
            }
            else
            {
               ColorElementBack = Color.White;
               ColorBack = m_ColorBack;
               ColorElementDisabledBack = m_ColorElementDisabledBack;
               ColorElementBorder = m_ColorElementBorder;
            } // else
			} // set
		} // ColorElementBack

		public Control MainControl
		{
			get
			{
            return ( Spin );
			}
		} // MainControl

		public SpinSetting( string caption1 , string caption2 , string caption3 , bool usecheck , bool ischecked , object val , bool locateunderlabel , int offset , int width , int minvalue , int maxvalue , bool canedit , int increment , bool isfloat , bool usespin , bool useslider )
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

         SetStyle( ControlStyles.Selectable , true );
         SetStyle( ControlStyles.UserMouse , true );

			Spin.Height = 19;
			Slider.Height = 32;

         m_UseCheck = usecheck;

         int margintop = 0;
         if ( useslider && !locateunderlabel ) margintop = 13;
         Slider.Visible = useslider;
         Spin.Visible = usespin;
         if ( useslider )
         {
            if ( locateunderlabel ) Slider.MinLabelText = "";
         } // if 

         if ( !usecheck ) CheckBox.Visible = false;
         else
         {
            // The handler runs here so that Spin's enabled state matches the initial check. No
            // OnModified handler can be attached yet, so nothing is raised.
            CheckBox.Checked = ischecked;
            CheckBox_CheckedChanged( CheckBox , null );
         } // if 

			Spin.MinValue = minvalue;
			Spin.MaxValue = maxvalue;
			Spin.Properties.TextEditStyle = canedit?TextEditStyles.Standard:TextEditStyles.DisableTextEditor;
			Spin.Increment = increment;
			Spin.IsFloatValue = isfloat;
			if ( useslider )
			{
				Slider.Min = minvalue;
				Slider.Max = maxvalue;
			} // if 

			Label.Text = caption1;
			Label2.Text = caption2;
			if ( caption2 == string.Empty ) Label2.Visible = false;

         Control contspin = Spin;

         // This width bounds the caption measurement: 800 for caption-above, 300 with no offset,
         // otherwise the space left of the offset minus 36 with a check box or 6 without. For
         // example, offset 200 with a check box gives 164.
         int lblwidth = 300;
         if (locateunderlabel) lblwidth = 800;
         else if (offset == -1) lblwidth = 300;
         else if ( usecheck ) lblwidth = offset - 36;  
         else lblwidth = offset - 6;

         Graphics tmpgraphics = Graphics.FromHwnd( Label.Handle );
         StringFormat sfmt = ClientStatic.SF_NearNear; 

         int charfitted , linesfilled;
         // The caption is measured in a lblwidth by 28 box, and linesfilled greater than 1 means
         // it wraps.
         SizeF sz = tmpgraphics.MeasureString( caption1 , Label.Font , new SizeF( lblwidth , 28 ) , sfmt , out charfitted , out linesfilled );
         tmpgraphics.Dispose();

         Label.Width = (int)sz.Width + 1;
         if ( caption2 != string.Empty ) Label2.AutoSize = true;

			// For a wrapped caption the label is 26 px tall and the spin sits 3 px lower. For one
			// line the label sits 3 px below the spin and the row is 20 px plus the margin. For
			// caption-above, Top 0 plus Height 16 plus 4 puts the spin at 20, and with a spin
			// height of 19 the row is 39.
			if ( ( linesfilled > 1 ) && ( !locateunderlabel ) )
			{
				Label.Top = margintop;
				Label.Height = 26; 
				contspin.Top = margintop + 3;
				Height = margintop + 26;
			} // if 
			else if ( !locateunderlabel )
			{
				Label.Top = margintop + 3;
            Label.Height = 16;
				contspin.Top = margintop;
				Height = margintop + 20;
			} // if 
			else
			{
				Label.Top = 0;
            Label.Height = 16;
				contspin.Top = Label.Top + Label.Height + 4;
				Height = contspin.Top + contspin.Height;
			} // if 
			Label2.Top = contspin.Top + 3;
			CheckBox.Top = contspin.Top;
			Slider.Top = contspin.Top - 13;
    
			if ( locateunderlabel )
			{
				contspin.Left = ( offset == -1 )?Label.Left:offset;
				if ( usecheck )
				{
					// The check box sits 6 px left of the spin. If that puts it left of the label,
					// both are shifted right by the overlap.
					CheckBox.Left = contspin.Left - CheckBox.Width - 6;
               if ( CheckBox.Left < Label.Left )
               {
						int delta = Label.Left - CheckBox.Left;
						CheckBox.Left = CheckBox.Left + delta;
						contspin.Left = contspin.Left + delta;
               }// if 
				} // if 
			} // if 
			else
			{
				// The spin goes 4 px after the measured label, or at the label's left when the
				// caption is empty. For example, with correctpos 107 and an offset of 112, the 20
				// px box would land at 86, so delta 21 moves the box to 107 and the spin to 133.
				int correctpos = Label.Left + Label.Width + 4;
				if ( Label.Text == string.Empty ) correctpos = Label.Left;
				contspin.Left = ( offset == -1 )?correctpos:offset;
				if ( usecheck )
				{
					CheckBox.Left = contspin.Left - CheckBox.Width - 6;
               if ( CheckBox.Left < correctpos )
					{
						int delta = correctpos - CheckBox.Left;
						CheckBox.Left = CheckBox.Left + delta;
						contspin.Left = contspin.Left + delta;
               }// if 
				} // if 
			} // else

         if ( useslider )
         {
            if ( usespin )
            {
               // With both spin and slider, the spin defaults to 100 px so that the slider gets
               // the remaining width.
               if ( width == -1 ) width = 100;
            } // if 
         } // if 

   		if ( width == -1 )
   		{
   			// The spin stretches across the row, less the left margin and the second caption's
   			// width plus 6, and is anchored right so that it grows with the control.
   			contspin.Width = Width - contspin.Left - Label.Left - ( ( caption2 != string.Empty )?6 + Label2.Width : 0 );
   			contspin.Anchor |= AnchorStyles.Right;
   			Slider.Left = usespin?contspin.Left + contspin.Width + 6 : contspin.Left;
   			Slider.Width = contspin.Width;
   			Slider.Anchor |= AnchorStyles.Right;
   			Label2.Left = Slider.Left + Slider.Width + 6;
   			Label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
   		} // if 
   		else
   		{
   			Slider.Left = usespin?contspin.Left + contspin.Width + 6 : contspin.Left;
   			if ( usespin )
   			{
   				contspin.Width = width;
   				Slider.Left = contspin.Left + contspin.Width + 6;
   				// The slider fills the space after the fixed-width spin and stretches with the
   				// control.
   				Slider.Width = Width - Slider.Left - Label.Left - ( ( caption2 != string.Empty )?6 + Label2.Width : 0 );
   				Slider.Anchor |= AnchorStyles.Right;
   			} // if usespin
   			else
   			{
   				Slider.Width = width;
   			} // else
   			Label2.Left = ( useslider )?Slider.Left + Slider.Width + 6 : contspin.Left + contspin.Width + 6;
   			Label2.Anchor = ( usespin && useslider )?AnchorStyles.Top | AnchorStyles.Right : AnchorStyles.Top | AnchorStyles.Left;
   		} // else
    
			// Seeding to the minimum means an out-of-range or unsupported val leaves the spin at
			// its minimum instead of the designer's 0.
			Spin.Value = Spin.MinValue;
			Value = val;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		} // Dispose

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         this.Label2 = new lanvariaLabel();
         this.CheckBox = new lanvariaCheckBox();
         this.Spin = new lanvariaSpinEdit2();
         this.Slider = new lanvariaSlider();
         this.Label = new lanvariaLabel();
         this.SuspendLayout();
         // 
         // Label2
         // 
			this.Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
         this.Label2.Location = new System.Drawing.Point(376, 17);
         this.Label2.Name = "Label2";
         this.Label2.Size = new System.Drawing.Size(100, 16);
         this.Label2.TabIndex = 1;
         this.Label2.Text = "Label2";
         // 
         // CheckBox
         // 
         this.CheckBox.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
         this.CheckBox.BlockCheckBoxes = false;
         this.CheckBox.CheckByRow = false;
         this.CheckBox.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.CheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
         this.CheckBox.Gray = false;
         this.CheckBox.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
         this.CheckBox.GrayText = "";
         this.CheckBox.LeftMargin = 0;
			this.CheckBox.Location = new System.Drawing.Point(64, 13);
         this.CheckBox.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
         this.CheckBox.Name = "CheckBox";
         this.CheckBox.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
         this.CheckBox.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
         this.CheckBox.RectSize = 15;
         this.CheckBox.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
         this.CheckBox.Selected = false;
         this.CheckBox.ShowUpDown = false;
         this.CheckBox.Size = new System.Drawing.Size(20, 20);
         this.CheckBox.TabIndex = 2;
         this.CheckBox.TopMargin = 2;
         this.CheckBox.WordWrap = false;
         this.CheckBox.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
         // 
         // Spin
         // 
			this.Spin.ColorGroup = EColorGroup.cgOffice;
			this.Spin.EditValue = 0;
			this.Spin.Location = new System.Drawing.Point(112, 13);
			this.Spin.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
         this.Spin.Name = "Spin";
         this.Spin.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.Spin.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
         this.Spin.Properties.Appearance.ForeColor = System.Drawing.Color.Black;
         this.Spin.Properties.Appearance.Options.UseBorderColor = true;
         this.Spin.Properties.Appearance.Options.UseFont = true;
         this.Spin.Properties.Appearance.Options.UseForeColor = true;
         this.Spin.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.Green;
         this.Spin.Properties.AppearanceDisabled.ForeColor = System.Drawing.Color.Black;
         this.Spin.Properties.AppearanceDisabled.Options.UseBorderColor = true;
         this.Spin.Properties.AppearanceDisabled.Options.UseForeColor = true;
         this.Spin.Properties.AppearanceFocused.BorderColor = System.Drawing.Color.Green;
         this.Spin.Properties.AppearanceFocused.ForeColor = System.Drawing.Color.Black;
         this.Spin.Properties.AppearanceFocused.Options.UseBorderColor = true;
         this.Spin.Properties.AppearanceFocused.Options.UseForeColor = true;
			this.Spin.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Spin.TabIndex = 3;
         this.Spin.UseColorGroup = false;
         this.Spin.EditValueChanged += new System.EventHandler(this.Spin_EditValueChanged);
         this.Spin.EditValueChanging += new lanvaria.UI.EditValueChangingEventHandler(this.Spin_EditValueChanging);
         // 
         // Slider
         // 
         this.Slider.ColorBar = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(238)))), ((int)(((byte)(243)))));
         this.Slider.ColorSlider = System.Drawing.Color.FromArgb(((int)(((byte)(163)))), ((int)(((byte)(171)))), ((int)(((byte)(180)))));
         this.Slider.ColorText = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
         this.Slider.Current = 50;
         this.Slider.CurrentLabelText = null;
         this.Slider.Enable = true;
			this.Slider.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Slider.Location = new System.Drawing.Point(216, 0);
         this.Slider.Max = 100;
         this.Slider.MaxLabelText = null;
         this.Slider.Min = 0;
         this.Slider.MinLabelText = null;
         this.Slider.Name = "Slider";
			this.Slider.Size = new System.Drawing.Size(112, 33);
         this.Slider.Soft = true;
         this.Slider.TabIndex = 4;
         this.Slider.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Slider_MouseMove);
         this.Slider.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Slider_MouseDown);
         this.Slider.ValueChanged += new Lanvaria.Common.Utils.MethodInvokerInt(this.Slider_ValueChanged);
         // 
         // Label
         // 
			this.Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
         this.Label.Location = new System.Drawing.Point(7, 16); 
         this.Label.Name = "Label";
         this.Label.Size = new System.Drawing.Size(100, 16);
         this.Label.TabIndex = 5;
         this.Label.Text = "Label";
         // 
         // SpinSetting
         // 
         this.Controls.Add(this.Label);
         this.Controls.Add(this.Slider);
         this.Controls.Add(this.Spin);
         this.Controls.Add(this.CheckBox);
         this.Controls.Add(this.Label2);
         this.Name = "SpinSetting";
			this.Size = new System.Drawing.Size(792, 40);
         this.ResumeLayout(false);

		}
		#endregion

      private void CheckBox_CheckedChanged(object sender, EventArgs e)
      {
         if ( CheckBox.Checked )
         {
            Spin.Enabled = true;
         } // if 
         else
         {
            Spin.Enabled = false;
         } // if 
         // The slider follows the spin's enabled state. m_Checked is synced here too, so both the
         // Checked setter and user clicks end up in the same state.
         Slider.Enable = Spin.Enabled;
         this.m_Checked = CheckBox.Checked;
         ModifiedCheck( m_Checked );
      }
      private void Slider_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
         // Only left-button drags copy the position. Slider_MouseDown reuses this method, so a
         // single click moves the spin at once.
         if (e.Button == MouseButtons.Left)
         {
            spindontchange = true;
            Spin.Value = Slider.Current;
            spindontchange = false;
         } // if
      } // Slider_MouseMove

      private void Slider_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
      {
         this.Slider_MouseMove( sender , e );
      }
      private void Slider_ValueChanged(int iparam)
      {
         // Raises OnModified on every slider change, including the ones caused by
         // Spin_EditValueChanged setting Slider.Current.
         ModifiedVal( iparam );
      }

      private void Spin_EditValueChanged(object sender, System.EventArgs e)
      {
         if ( !spindontchange )
         {
            // The slider only takes integer positions, so the spin value is cast to int before it
            // is mirrored.
            int value = (int)Spin.Value;
            Slider.Current = value;
            ModifiedVal( value );
         } // if 
      }

      private void Spin_EditValueChanging(object sender, EditValueChangingEventArgs e)
      {
         if ( !spindontchange ) Slider.Current = (int)Spin.Value;
      }

      private void ModifiedCheck( bool now )
      {
         // OnModified carries no value, so listeners read Value or Checked themselves.
         if ( OnModified != null ) OnModified();
      } // ModifiedCheck

      private void ModifiedVal( object now )
      {
         if ( OnModified != null ) OnModified();
      } // ModifiedVal
	} // SpinSetting
} // galriTra.Controls
