/*
 * Loads two user pictures from designer resources into a hidden control and exposes them as static
 * bitmaps, each built on first read with a margin around the picture.
 */
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// Holds the placeholder user images for the video conference.
	/// </summary>
	public class VideoConfResources : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// A single hidden instance, created by the first property read and never reset. It exists
		/// only to reach its PictureBox images.
		/// </summary>
		private static VideoConfResources res = null;

		private System.Windows.Forms.PictureBox pUserWhite;
		private System.Windows.Forms.PictureBox pUserBlack;
		private static Bitmap m_UserBlack = null;
		private static Bitmap m_UserWhite = null;

		public VideoConfResources()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(VideoConfResources));
			this.pUserBlack = new System.Windows.Forms.PictureBox();
			this.pUserWhite = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// pUserBlack
			// 
			this.pUserBlack.BackColor = System.Drawing.Color.WhiteSmoke;
			this.pUserBlack.Image = ((System.Drawing.Image)(resources.GetObject("pUserBlack.Image")));
			this.pUserBlack.Location = new System.Drawing.Point(8, 8);
			this.pUserBlack.Name = "pUserBlack";
			this.pUserBlack.Size = new System.Drawing.Size(40, 40);
			this.pUserBlack.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pUserBlack.TabIndex = 4;
			this.pUserBlack.TabStop = false;
			this.pUserBlack.Visible = false;
			// 
			// pUserWhite
			pUserWhite.BackColor = System.Drawing.Color.WhiteSmoke;
			pUserWhite.Image = ((System.Drawing.Image)(resources.GetObject("pUserWhite.Image")));
			pUserWhite.Location = new System.Drawing.Point(55, 8);
			pUserWhite.Name = "pUserWhite";
			pUserWhite.Size = new System.Drawing.Size(40, 40);
			pUserWhite.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			pUserWhite.TabIndex = 5;
			pUserWhite.TabStop = false;
			pUserWhite.Visible = false;
			//
			// VideoConfResources
			//
			this.Controls.Add(pUserWhite);
			this.Controls.Add(pUserBlack);
			this.Name = "VideoConfResources";
			this.ResumeLayout(false);

		}
		#endregion

		public static Bitmap UserBlack
		{
			get
			{
				if(res == null)
					res = new VideoConfResources();
				if(m_UserBlack == null)
				{
					// The canvas is 80 pixels larger in each dimension, and the picture is drawn
					// at its own size at (44, 40). For a 64×64 picture that gives 144×144 with
					// margins of 44 left, 36 right, 40 top and 40 bottom. The bitmap is built once
					// and then cached.
					m_UserBlack = new Bitmap(res.pUserBlack.Image.Width+80, res.pUserBlack.Image.Height+80);
					Graphics g = Graphics.FromImage(m_UserBlack);
					g.DrawImage(res.pUserBlack.Image, 44, 40, res.pUserBlack.Image.Width, res.pUserBlack.Image.Height);
					g.Dispose();
				}
				return m_UserBlack;
			}
		}

		public static Bitmap UserWhite
		{
			get
			{
				if(res == null)
					res = new VideoConfResources();
				if(m_UserWhite == null)
				{
					m_UserWhite = new Bitmap(res.pUserWhite.Image.Width+80, res.pUserWhite.Image.Height+80);
					Graphics g = Graphics.FromImage(m_UserWhite);
					g.DrawImage(res.pUserWhite.Image, 44, 40, res.pUserWhite.Image.Width, res.pUserWhite.Image.Height);
					g.Dispose();
				}
				return m_UserWhite;
			}
		}
	}
}
