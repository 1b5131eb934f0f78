/*
 * Lavender panel that paints its own Text string, centred horizontally in a 16-pixel-high band at
 * y = 24. Setting Text or resizing the panel forces an immediate repaint. SetColors changes only
 * the background, and SetLanguage and SecondTick do nothing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Text;

namespace galriTra.Controls.PhoneSubcontrols
{
	public class Temp : System.Windows.Forms.UserControl
	{
		#region Конструктор

		private System.ComponentModel.Container components = null;

		string m_LangPref="cli.modules.phone.";		
		/// <summary>
		/// Backing field for the Text property declared below. Painting reads this field, not the
		/// base control text.
		/// </summary>
		string m_Text="";

		public Temp()
		{
			InitializeComponent();
			SetLanguage();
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
		void InitializeComponent()
		{
			// 
			// Temp
			// 			
			this.BackColor = System.Drawing.Color.Lavender;
			this.Name = "Temp";
			this.Size = new System.Drawing.Size(304, 80);
			this.SizeChanged +=new System.EventHandler(this.Temp_SizeChanged);
			this.Paint +=new PaintEventHandler(this.Temp_Paint);

		}

		#endregion
		#region Методы для смены параметров компонента		
		void SetLanguage()
		{

		}

		public void SetColors(Color back)
		{
			if(back!=Color.Empty)
			{
				this.BackColor=back;
			}
		}
		#endregion
		#endregion

        public string Text
        {
            get { return m_Text; }
            set
            {
                m_Text = value;
                // Refresh repaints synchronously, so the new text shows before the setter returns.
                this.Refresh();
            }
        }

		#region Обработка файловых сообщений

		public void SecondTick()
		{
		}
		#endregion
		#region Методы, для обработки событий

		/// <summary>
		/// Любая перерисовка
		/// </summary>
		private void Temp_Paint(object sender,PaintEventArgs e)
		{
			try
			{
				e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

				// Measured with the control width as the limit. The +1 makes up for truncating the
				// float width. Example: width 304 and a measured 120.4 give sWidth 121 and left
				// (304−121)/2 = 91.
				SizeF sf=e.Graphics.MeasureString(m_Text,this.Font,this.Width,ClientStatic.SF_NearCenter_dots);
				int sWidth=(int)(sf.Width)+1;
				Rectangle rText=new Rectangle((this.Width-sWidth)/2,24,sWidth,16);
				
				e.Graphics.DrawString(m_Text,this.Font,Brushes.Black,rText,ClientStatic.SF_NearCenter_dots);
			}
			catch(Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		private void Temp_SizeChanged(object sender, EventArgs e)
		{		
			// Repaints after a size change so the centred text follows the new width.
			this.Invalidate();			
			this.Refresh();
		}
		#endregion
	}
}
