/*
 * Shows a caller's photo, decoded from a byte array, in a picture box, and sizes the control to
 * the photo's aspect ratio. The control's height is capped at 288 pixels. UpdateMode sets
 * m_AllowClose, which gates both the painting and the clicking of a small close cross. The cross
 * is drawn at the top right only while the mouse hovers. pBox_Paint stores the cross rectangle in
 * m_rCross, and pBox_MouseUp tests clicks against it. OnCloseClicked fires only when both the
 * press and the release land on the cross.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Text;

using System.IO;

namespace galriTra.Controls.PhoneSubcontrols
{
	/// <summary>
	/// Фотография абонента, который звонит
	/// </summary>
	public class Photo : UserControl
	{
		/// <summary>
		/// Перечисление возможных показов фотографии
		/// </summary>
		public enum EMode
		{	
			/// <summary>
			/// Телефон звонит
			/// </summary>
			Ringing=1,	
			/// <summary>
			/// Идет разговор
			/// </summary>
			Commutated=2,
		}

		/// <summary>
		/// Делегат для события закрытия фотокарточки
		/// </summary>
		public event MethodInvoker OnCloseClicked;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.PictureBox pBox;

		string m_LangPref="cli.modules.phone.photo.";

		/// <summary>
		/// Hit area of the close cross. It stays empty until pBox_Paint draws the cross, so no
		/// click can match before that.
		/// </summary>
		Rectangle m_rCross=new Rectangle(0,0,0,0);
		/// <summary>
		/// Press state is set in pBox_MouseDown, consumed and cleared in pBox_MouseUp, and reset by
		/// Start.
		/// </summary>
		bool m_IsMouseDown=false;
		bool m_IsMouseHover=false;
		Point m_PtMouseDown=new Point(0,0);

		/// <summary>
		/// False in Ringing mode and true in Commutated mode. It disables both the cross drawing
		/// and the click handling.
		/// </summary>
		bool m_AllowClose=false;

		public Photo()
		{
			InitializeComponent();
			SetLanguage();
			this.BackColor=Color.White;
			pBox.BackColor=Color.White;
		}		

		protected override void Dispose(bool disposing)
		{
			if(disposing && components!=null)	
			{
				components.Dispose();				
			}
			base.Dispose(disposing);			
		}

		#region Component Designer generated code
		void InitializeComponent()
		{
			this.pBox = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// pBox
			// 			
			this.pBox.BackColor = System.Drawing.Color.WhiteSmoke;
			this.pBox.Location = new System.Drawing.Point(24, 16);
			this.pBox.Name = "pBox";
			this.pBox.Size = new System.Drawing.Size(272, 176);
			this.pBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pBox.TabIndex = 0;
			this.pBox.TabStop = false;
			this.pBox.Paint+=new System.Windows.Forms.PaintEventHandler(this.pBox_Paint);
			this.pBox.MouseUp +=new MouseEventHandler(this.pBox_MouseUp);
			this.pBox.MouseMove +=new MouseEventHandler(this.pBox_MouseMove);
			this.pBox.MouseLeave +=new System.EventHandler(this.pBox_MouseLeave);
			this.pBox.MouseDown+=new MouseEventHandler(pBox_MouseDown);
			// 
			// Photo
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pBox);
			this.Name = "Photo";
			this.Size = new System.Drawing.Size(328, 216);
			this.SizeChanged +=new System.EventHandler(this.Photo_SizeChanged);
			this.ResumeLayout(false);

		}

		#endregion
		#region Методы для смены параметров компонента		
		void SetLanguage()
		{
		}

		/// <summary>
		/// Color.Empty leaves the colours as they are. Both the control and the picture box get the
		/// colour, so margins beside a narrowed picture match it.
		/// </summary>
		public void SetColors(Color back)
		{
			if(back!=Color.Empty)
			{
				this.BackColor=back;
				pBox.BackColor=back;
			}
		}
		#endregion

		#region Методы для вызова контролом его функций

		public void Start()
		{					
			// Drops any pending press, so a later release cannot complete a stale click.
			m_IsMouseDown=false;
			m_PtMouseDown=new Point(0,0);
		}

		public void UpdateMode(EMode mode)
		{
			switch(mode)
			{				
				case EMode.Ringing: m_AllowClose=false; break;
				case EMode.Commutated: m_AllowClose=true; break;
            }
		}

		/// <summary>
		/// Установить фотографию
		/// </summary>
		public void SetImage(byte[] imagedata)
		{
			// The old bitmap is disposed before being replaced. Null data leaves the box empty and
			// does not call SetHeight, so the control keeps its height.
			if(pBox.Image!=null) pBox.Image.Dispose();
			pBox.Image=null;

			if(imagedata==null) return;

			//Выдоить размер по соотношению фоографического материала
			Stream stream=new MemoryStream(imagedata);
			Bitmap img=new Bitmap(stream);				
			pBox.Image=img;
			SetHeight(img);			
		}

		#endregion
		#region Методы, для обработки событий

		/// <summary>
		/// Любая перерисовка
		/// </summary>
		private void pBox_Paint(object sender,PaintEventArgs e)
		{
			try
			{
				// The cross is drawn twice: first a wide translucent white stroke, then a thin
				// black stroke over it, so it shows on both dark and light photos.
				if(m_IsMouseHover && m_AllowClose)
				{
					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

					Pen pen1=new Pen(Color.FromArgb(180,255,255,255),5f);
					pen1.EndCap=System.Drawing.Drawing2D.LineCap.Round;
					pen1.StartCap=System.Drawing.Drawing2D.LineCap.Round;

					Pen pen2=new Pen(Color.Black,1.8f);	
					pen2.EndCap=System.Drawing.Drawing2D.LineCap.Round;
					pen2.StartCap=System.Drawing.Drawing2D.LineCap.Round;

					// A 10×10 box sits 8 px from the top and 20 px from the right edge. For a
					// width of 272 it spans x 252–262, and Inflate(-1,-1) shrinks the strokes to
					// 253–261.
					m_rCross=new Rectangle(pBox.Width-20,8,10,10);
					Rectangle rect1=m_rCross; rect1.Inflate(-1,-1);
					e.Graphics.DrawLine(pen1,rect1.Left,rect1.Top,rect1.Right,rect1.Bottom);
					e.Graphics.DrawLine(pen1,rect1.Left,rect1.Bottom,rect1.Right,rect1.Top);

					rect1=m_rCross; rect1.Inflate(-1,-1);
					e.Graphics.DrawLine(pen2,rect1.Left,rect1.Top,rect1.Right,rect1.Bottom);
					e.Graphics.DrawLine(pen2,rect1.Left,rect1.Bottom,rect1.Right,rect1.Top);

					pen1.Dispose();
					pen2.Dispose();
				}
			}
			catch(Exception exc)
			{
				// Paint errors are logged, not rethrown.
				ClientStatic.Log(exc.ToString());
			}
		}		

		private void pBox_MouseDown(object sender, MouseEventArgs e)
		{
			if (!m_AllowClose) return;

			m_PtMouseDown=new Point(e.X,e.Y);
			m_IsMouseDown=true;
		}

		private void pBox_MouseUp(object sender, MouseEventArgs e)
		{
			if(!m_AllowClose) return;

			if(!m_IsMouseDown) return;

			// The 1×1 rectangle grows by 5 on each side to 11×11 around the release point.
			// Example: a press at (255,12) and a release at (258,14) fall within 5 px of each
			// other and both inside the cross, so OnCloseClicked fires.
			Rectangle rectMouseUp=new Rectangle(e.X,e.Y,1,1);
			rectMouseUp.Inflate(5,5);

			if(	rectMouseUp.Contains(m_PtMouseDown) && 
				m_rCross.Contains(m_PtMouseDown) && 
				m_rCross.Contains(new Point(e.X,e.Y)) &&
				OnCloseClicked!=null)
			{
				OnCloseClicked();
			}

			// Cleared after every release, whether or not it was a click.
			m_IsMouseDown=false;
		}

		private void pBox_MouseMove(object sender, MouseEventArgs e)
		{
			// Only a change in hover state triggers a repaint, not every mouse move.
			if(m_IsMouseHover) return;
			m_IsMouseHover=true;
			pBox.Refresh();
		}

		private void pBox_MouseLeave(object sender, EventArgs e)
		{
			if(!m_IsMouseHover) return;
			m_IsMouseHover=false;
			pBox.Refresh();
		}

		/// <summary>
		/// With no image, the handler does nothing. Otherwise it stretches the picture box over the
		/// control and lets SetHeight recompute. SetHeight's height change raises this event again,
		/// and it settles because the same width gives the same height.
		/// </summary>
		private void Photo_SizeChanged(object sender, EventArgs e)
		{
			//В случае, когда размер изменился - надо все пересчитать
			if(pBox.Image==null) return;

			this.SuspendLayout();
			pBox.Left=0;
			pBox.Width=this.Width;
			pBox.Top=0;
			pBox.Height=this.Height;			
			SetHeight(pBox.Image);		
			this.ResumeLayout();
		}
		#endregion

		/// <summary>
		/// Height is width × imageHeight / imageWidth, using integer division. Example: a 328-wide
		/// control and a 400×300 image give 246. A 300×400 image gives 437, which is clamped to
		/// 288; the width becomes 288×300/400 = 216, centred at left (328−216)/2 = 56. A null image
		/// collapses the control to height 0.
		/// </summary>
		private void SetHeight(Image bmp)
		{
			if(bmp==null)
			{
				this.Height=0;
				return;
			}

			int bmpWidth=bmp.Width;
			int bmpHeight=bmp.Height;
			int ctrlWidth=this.Width;					

			int nHeight=(ctrlWidth*bmpHeight)/bmpWidth;

			if(nHeight>288)
			{
				nHeight=288;
				ctrlWidth=(nHeight*bmpWidth)/bmpHeight;				
			}			

			pBox.Left=(this.Width-ctrlWidth)/2;
			pBox.Width=ctrlWidth;
			pBox.Top=0;
			pBox.Height=this.Height;

			// Changing Height raises SizeChanged, whose handler resizes the picture box to the new
			// control height.
			this.Height=nHeight;
		}
	}
}
