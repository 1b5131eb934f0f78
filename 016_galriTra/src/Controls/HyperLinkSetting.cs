/*
 * Shows one clickable link as a settings row, with an optional short horizontal dash drawn to its
 * left. The constructor sets the caption, id, width and left offset of the link, shifting it right
 * by DashOffset when the dash is drawn. Clicks on the link are passed to whatever handler was
 * assigned to LinkClicked. Value reads and writes the link text, Checked is always false, and most
 * color setters do nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;



namespace galriTra.Controls
{
	public class HyperLinkSetting: System.Windows.Forms.UserControl, ISettingItem
	{
        /// <summary>
        /// Used as the row height, the label's extra shift and the dash position: with 20, the dash
        /// runs at y=7 from x=12 to x=21.
        /// </summary>
        private const int DashOffset = 20;
        
        public event MethodInvoker OnModified;
        private lanvariaLinkLabel Label;

        public Object Id
		{
			get { return Label.Tag; }
			set { Label.Tag = value; }
		}

		public Object Value
		{
			get { return Label.Text; }
            // A null value clears the text instead of throwing.
            set { if (value != null) Label.Text = value.ToString(); else Label.Text = ""; }
		}

        public bool Checked
		{
			get { return false; }
			set {  }
		}
        
        public System.Drawing.Color ColorLabelText
		{ 
			set { Label.ForeColor = value; }
		}
        public System.Drawing.Color ColorElementBorder 
		{ 
			set {}
		}
        public System.Drawing.Color ColorElementText 
		{ 
			set {}
		}
        private System.Drawing.Color m_ColorBack = System.Drawing.Color.White;
        public System.Drawing.Color ColorBack 
		{ 
			set 
			{ 
				m_ColorBack = value; 
				BackColor = value;  
			}
		}
        public System.Drawing.Color ColorElementDisabledBack 
		{ 
			set {}
		}
        public System.Drawing.Color ColorElementBack 
		{ 
			set {}
		}

		public Control MainControl
		{
			get { return Label; }
		}

        /// <summary>
        /// Holds a single handler rather than an event, so assigning a new one replaces the
        /// previous one.
        /// </summary>
        public LinkLabelLinkClickedEventHandler LinkClicked
        {
            get { return m_LinkClicked; }
            set { m_LinkClicked = value; }
        }
        #region Constructors and Destructors

        private System.ComponentModel.Container components;
        private bool m_bDrawMDash;
        private LinkLabelLinkClickedEventHandler m_LinkClicked;

        public HyperLinkSetting(string caption, int offset, int width, Object oId, bool bDrawMDash)
		{
			InitializeComponent();
            SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);

            Height = DashOffset;
            m_bDrawMDash = bDrawMDash;

			Label.Tag = oId;
            // The link spans the whole caption and carries oId as its link data; caption must not
            // be null, since its length is read here.
            Label.Links.Add(0, caption.Length, oId);

			Label.Text = caption;

			// A value of -1 keeps the designer's default; for example, offset 10 with a dash gives
			// Left = 30.
			if (width != -1)
				Label.Width = width;
			if (offset != -1)
				Label.Left = offset + (m_bDrawMDash ? DashOffset : 0);

			Label.Top = 3;
			Label.Height = 16;
		}

		protected override void Dispose(bool disposing)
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

		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.Label = new lanvariaLinkLabel();
			this.SuspendLayout();
			// 
			// Label
			// 
			this.Label.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			this.Label.Location = new Point(DashOffset, 0);
			this.Label.Name = "Label";
			this.Label.Size = new Size(593, 13);
			this.Label.TabIndex = 0;
			this.Label.TabStop = true;
			this.Label.Text = "Text1";
			Label.LinkClicked += new LinkLabelLinkClickedEventHandler(Label_LinkClicked);
			
			// 
			// HyperLinkSetting
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.Label);
			this.Name = "HyperLinkSetting";
			this.Size = new Size(608, 15);
			Paint += HyperLinkSetting_Paint;
			this.ResumeLayout(false);
		}
        #endregion

        private void Label_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // With no handler assigned, clicks have no effect.
            if (m_LinkClicked != null)
                m_LinkClicked(sender, e);
        }
        

        private void HyperLinkSetting_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (m_bDrawMDash)
            {
                Graphics g = e.Graphics;

                g.SmoothingMode = SmoothingMode.AntiAlias;


                Color c = Color.Black;
                Brush b = new SolidBrush(c);
                var p = new Pen(b);
                p.DashStyle = DashStyle.Solid;
                g.DrawLine(p, new Point(12, DashOffset - 13), new Point(21, DashOffset - 13));
            }
        }
    }
}
