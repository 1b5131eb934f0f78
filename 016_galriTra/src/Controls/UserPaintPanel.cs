using System.Windows.Forms;
using System.ComponentModel;

namespace galriTra.Controls
{
	/// <summary>
	/// A panel that paints everything in WM_PAINT through a double buffer and redraws on resize,
	/// which avoids flicker. It can also take focus.
	/// </summary>
	public class UserPaintPanel : Panel
	{
        private System.ComponentModel.Container components;

		public UserPaintPanel()
            : base()
		{
			InitializeComponent();
            this.Font = CGraphic.UpdateFont(this.Font, CGraphic.DefaultFontSize);
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion
  }
}
