using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for LabelSetting.
	/// </summary>
	public class LabelSetting : System.Windows.Forms.UserControl, ISettingItem
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public event MethodInvoker OnModified;
		private lanvariaLabel Label;

		/// <summary>
		/// The value is the caption text. Null shows an empty caption, and any other object shows
		/// its ToString().
		/// </summary>
		public object Value
		{
			get
			{
				return (Label.Text);
			}
			set
			{
				if ( value != null ) Label.Text = value.ToString();
				else Label.Text = "";
			} // set
		} // Value

		/// <summary>
		/// A caption row has no checkbox, so Checked always reads false and writes are ignored.
		/// </summary>
		public bool Checked
		{
			get
			{
				return false;
			}
			set
			{
			} // set
		} // Checked 

		public Color ColorLabelText
		{
			set
			{
				Label.ForeColor = value;
			} // set
		} // ColorLabelText
      		
		/// <summary>
		/// The row has no edit element, so the element colours are accepted and dropped to satisfy
		/// ISettingItem.
		/// </summary>
		public Color	ColorElementBorder
		{
			set
			{
			} // set
		} // ColorElementBorder

		public Color	ColorElementText
		{
			set
			{
			} // set
		} // ColorElementText

		Color m_ColorBack = Color.White;
		public Color	ColorBack
		{
			set
			{
				m_ColorBack = value;
				BackColor = value;
			} // set
		} // ColorBack

		public Color	ColorElementDisabledBack
		{
			set
			{
			} // set
		} // ColorElementDisabledBack

		public Color	ColorElementBack
		{
			set
			{
			} // set
		} // ColorElementBack

		public Control MainControl
		{
			get
			{
				return ( Label );
			}
		} // MainControl

		/// <summary>
		/// An offset or width of -1 keeps the caption's designer left of 7 and its designer width.
		/// </summary>
		public LabelSetting( string caption , int offset , int width )
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			SetStyle( ControlStyles.Selectable , true );
			SetStyle( ControlStyles.UserMouse , true );

			// The row is 20 high. The caption is 16 high at top 3, so it ends at 19.
			Height = 20;

			Label.Text = caption;
			Label.Top = 3;
			Label.Height = 16;

			if ( width != -1 ) Label.Width = width;
			if ( offset != -1 ) Label.Left = offset;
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
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Label = new lanvariaLabel();
			this.SuspendLayout();
			// 
			// Label
			// 
			this.Label.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Label.Location = new System.Drawing.Point(7, 4);
			this.Label.Name = "Label";
			this.Label.Size = new System.Drawing.Size(593, 12);
			this.Label.TabIndex = 0;
			this.Label.Text = "Образ";
			// 
			// LabelSetting
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.Label);
			this.Name = "LabelSetting";
			this.Size = new System.Drawing.Size(608, 24);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
