/*
 * Draws one value as a box filled from the bottom, with fill height and opacity scaled by where
 * Value lies between MinValue and MaxValue. The fill colour comes from the low, normal or high
 * alarm thresholds. The value text, with SubText appended, is sized to the box width. It goes
 * inside the fill when the fill passes half the range, otherwise in the empty part above. Most
 * setters repaint at once; setting Reference does not.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// Summary description for lanvariaBoxDiagramm.
	/// </summary>
	public class lanvariaBoxDiagramm : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;
		private float _MinValue;
		private Color _NormalColor = Color.FromArgb(152, 192, 109);
		private Color _HighColor = Color.FromArgb(224, 7, 7);
		private Color _LowColor = Color.FromArgb(236, 224, 106);
		private Color _BorderColor = Color.FromArgb(131, 130, 129);
		private Color _TextColorDark = Color.FromArgb(20, 21, 22);
		private Color _TextColorLight = Color.FromArgb(255, 255, 255);
		private float _MaxValue = 100;
		private float _HighAlarmValue = 80;
		private float _LowAlarmValue = 20;
		private float _Value;
		private string _SubText;
		private float _FontSize;
		private bool _ShowText = true;
		/// <summary>
		/// Painting does not read this, and setting it does not repaint.
		/// </summary>
		private object _Reference;

		public lanvariaBoxDiagramm()
		{
			SetStyle(ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer, true);
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "lanvariaBoxDiagramm";
			this.Size = new System.Drawing.Size(56, 56);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.lanvariaBoxDiagramm_Paint);
		}
		#endregion

		#region Public members
		public Color NormalColor
		{
			get
			{
				return this._NormalColor;
			}
			set
			{
				this._NormalColor = value;
				this.Refresh();
			}
		}
		public Color HighColor
		{
			get
			{
				return this._HighColor;
			}
			set
			{
				this._HighColor = value;
				this.Refresh();
			}
		}
		public Color LowColor
		{
			get
			{
				return this._LowColor;
			}
			set
			{
				this._LowColor = value;
				this.Refresh();
			}
		}
		public Color BorderColor
		{
			get
			{
				return this._BorderColor;
			}
			set
			{
				this._BorderColor = value;
				this.Refresh();
			}
		}
		public Color TextColorDark
		{
			get
			{
				return this._TextColorDark;
			}
			set
			{
				this._TextColorDark = value;
				this.Refresh();
			}
		}
		public Color TextColorLight
		{
			get
			{
				return this._TextColorLight;
			}
			set
			{
				this._TextColorLight = value;
				this.Refresh();
			}
		}
		public float MaxValue
		{
			get
			{
				return this._MaxValue;
			}
			set
			{
				this._MaxValue = value;
				this.Refresh();
			}
		}
		public float MinValue
		{
			get
			{
				return this._MinValue;
			}
			set
			{
				this._MinValue = value;
				this.Refresh();
			}
		}
		public float HighAlarmValue
		{
			get
			{
				return this._HighAlarmValue;
			}
			set
			{
				this._HighAlarmValue = value;
				this.Refresh();
			}
		}
		public float LowAlarmValue
		{
			get
			{
				return this._LowAlarmValue;
			}
			set
			{
				this._LowAlarmValue = value;
				this.Refresh();
			}
		}
		public float Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				this._Value = value;
				this.Refresh();
			}
		}
		public string SubText
		{
			get
			{
				return this._SubText;
			}
			set
			{
				this._SubText = value;
				this.Refresh();
			}
		}
		public float FontSize
		{
			get
			{
				return this._FontSize;
			}
			set
			{
				this._FontSize = value;
				this.Refresh();
			}
		}
		public bool ShowText
		{
			get
			{
				return this._ShowText;
			}
			set
			{
				this._ShowText = value;
				this.Refresh();
			}
		}
		public object Reference
		{
			get
			{
				return this._Reference;
			}
			set
			{
				this._Reference = value;
			}
		}
		#endregion

		#region Private memebers

		void UpdateView()
		{
			this.Refresh();
		}

		private void lanvariaBoxDiagramm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle r = this.ClientRectangle;

			Brush b = new SolidBrush(this.BackColor);
			g.FillRectangle(b, r);
			b.Dispose();

			// Percent of range per unit of value; float division does not throw, so MaxValue equal
			// to MinValue makes d infinite.
			float d = 100 / (this._MaxValue - this._MinValue);
			// One pixel is left for the border at top and bottom, so h is pixels per percent of
			// the inner height: 56 pixels give 0.54.
			float h = (r.Height - 2) / 100f;

			Color thiscolor = this._NormalColor;
			e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
			Font mfont = CGraphic.GetFont(10);

			if (this._Value <= this._LowAlarmValue)
			{
				thiscolor = this._LowColor;
			}
			// Tested after the low threshold, so the high colour wins if both match.
			if (this._Value >= this._HighAlarmValue)
			{
				thiscolor = this._HighColor;
			}
			// Two alpha units per percent of range, clamped to 0–255, so 30% of range gives 60.
			int alpha = (int)((this._Value - this._MinValue) * d * 2);
			if (alpha < 0)
				alpha = 0;
			if (alpha > 255)
				alpha = 255;
			Color c = Color.FromArgb(alpha, thiscolor);
			b = new SolidBrush(c);
			// Fill height: 30% on the default 56-pixel box is 30 * 0.54 = 16.2 pixels, drawn up
			// from the bottom border.
			float bh = (float)((this._Value - this._MinValue) * d * h);
			g.FillRectangle(b, 0, r.Height - 1 - bh, r.Width, bh);

			if (this._ShowText)
			{
				string val = this._Value.ToString() + this._SubText;

				// Measures the text at size 10 and scales the size so the text would span 70% of
				// the width, assuming width grows with size. A 56-pixel box and text 20 pixels
				// wide gives 10 * 39.2 / 20 = 19.6, capped to 18.
				float asize = (float)(10 * (r.Width * 0.7) / g.MeasureString(val, mfont).Width);
				// Below size 5 no text is drawn; a nonzero FontSize replaces the computed size
				// only after this test passes.
				if (asize >= 5)
				{
					if (asize > 18)
						asize = 18;
					if (this._FontSize != 0)
						asize = this._FontSize;
					mfont = CGraphic.GetFont(asize);
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					Brush txtbrush;
					System.Drawing.RectangleF rf;
					// Past half the range the text is centred in the filled part in the light
					// colour, otherwise in the empty part above in the dark colour.
					if ((this._Value - this._MinValue) * d > 50)
					{
						txtbrush = new SolidBrush(this._TextColorLight);
						rf = new System.Drawing.RectangleF(0, r.Height - bh, r.Width, bh);
					}
					else
					{
						txtbrush = new SolidBrush(this._TextColorDark);
						rf = new System.Drawing.RectangleF(0, 1, r.Width, r.Height - bh);
					}


					g.DrawString(val, mfont, txtbrush, rf, format);


					txtbrush.Dispose();
					format.Dispose();
				}
			}
			// The border is drawn after the fill and text, so it sits over their edges.
			Pen pen = new Pen(this._BorderColor, 1);
			g.DrawRectangle(pen, 0, 0, r.Width - 1, r.Height - 1);


			mfont.Dispose();
			pen.Dispose();
			b.Dispose();
		}
		#endregion
	}
}
