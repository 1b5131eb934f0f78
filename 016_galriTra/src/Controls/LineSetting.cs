using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for LineSetting.
	/// </summary>
	public class LineSetting : System.Windows.Forms.UserControl, ISettingItem
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public event MethodInvoker OnModified;
		private lanvariaBevel bevel;

		/// <summary>
		/// A separator holds no value, so Value always reads false and writes are ignored.
		/// </summary>
		public object Value
		{
			get
			{
				return ( false );
			}
			set
			{
			} // set
		} // Value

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
			} // set
		} // ColorLabelText
      		
		public Color	ColorElementBorder
		{
			set
			{
			} // set
		} // ColorElementBorder

		/// <summary>
		/// Only this colour reaches the line, as the bevel's ForeColor. LineColor stays at the
		/// designer's gray.
		/// </summary>
		public Color	ColorElementText
		{
			set
			{
				bevel.ForeColor = value;
			} // set
		} // ColorElementText

		public Color	ColorBack
		{
			set
			{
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
				return ( bevel );
			}
		} // MainControl

		/// <summary>
		/// There are no layout parameters. The dotted line keeps the designer left of 7, and its
		/// right anchor stretches it with the row.
		/// </summary>
		public LineSetting( )
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			SetStyle( ControlStyles.Selectable , true );
			SetStyle( ControlStyles.UserMouse , true );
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
			this.bevel = new lanvariaBevel();
			this.SuspendLayout();
			// 
			// bevel
			// 
			this.bevel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			this.bevel.BevelType = galriTra.Controls.EBevelType.LineTop;
			this.bevel.ForeColor = System.Drawing.Color.Gray;
			this.bevel.LineColor = System.Drawing.Color.Gray;
			this.bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bevel.LineMargin = 0;
			this.bevel.Location = new System.Drawing.Point(7, 4);
			this.bevel.Name = "bevel";
			this.bevel.Size = new System.Drawing.Size(513, 4);
			this.bevel.TabIndex = 0;
			this.Controls.Add(this.bevel);
			this.Name = "LineSetting";
			this.Size = new System.Drawing.Size(528, 8);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
