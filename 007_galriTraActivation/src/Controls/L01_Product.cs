/*
 * A wizard page that shows one radio button for each entry in SubProductsInfo. It keeps the
 * buttons mutually exclusive and shows the chosen product's description below a divider. Choosing
 * a product stores it in SelectedProduct and raises OnTypeSelected with an args object whose
 * CanProceed is true. The heading text comes from Lang.Get, using a key built on m_LangPref.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Summary description for L01_Product.
	/// </summary>
	public class L01_Product : UserControl
	{
		#region events
		/// <summary>
		/// True может перейти дальше
		/// False остаться на месте
		/// </summary>
		public event EventHandler OnTypeSelected;
		#endregion

		#region Поля
		private OLabel lblH1;
		
		private OBevel bvl1;
		private OLabel lblDescr;
		private System.ComponentModel.Container components;
		#endregion

		#region Локализация

		/// <summary>
		/// Prefix joined to the key passed to Lang.Get.
		/// </summary>
		string m_LangPref = "activation.";

		#endregion

		#region конструктор
		public L01_Product()
		{
			InitializeComponent();
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9, FontStyle.Bold);
			lblH1.ForeColor = Color.Black;
			lblDescr.ForeColor = Color.Gray;
			bvl1.LineColor = Color.LightGray;

		}
		#endregion
		#region Windows.Forms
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
            this.lblH1 = new galriTra.Activation.Components.OLabel();
            this.bvl1 = new galriTra.Activation.Components.OBevel();
            this.lblDescr = new galriTra.Activation.Components.OLabel();
            this.SuspendLayout();
            // 
            // lblH1
            // 
            this.lblH1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblH1.Location = new System.Drawing.Point(8, 24);
            this.lblH1.Name = "lblH1";
            this.lblH1.Size = new System.Drawing.Size(304, 16);
            this.lblH1.TabIndex = 19;
            this.lblH1.Text = "#Тип лицензии:";
            // 
            // bvl1
            // 
            this.bvl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bvl1.BevelType = galriTra.Activation.Components.EBevelType.LineBottom;
            this.bvl1.ForeColor = System.Drawing.Color.Gray;
            this.bvl1.LineColor = System.Drawing.Color.DarkGray;
            this.bvl1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.bvl1.LineMargin = 0;
            this.bvl1.Location = new System.Drawing.Point(8, 128);
            this.bvl1.Name = "bvl1";
            this.bvl1.Size = new System.Drawing.Size(304, 8);
            this.bvl1.TabIndex = 20;
            // 
            // lblDescr
            // 
            this.lblDescr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDescr.ForeColor = System.Drawing.Color.Gray;
            this.lblDescr.Location = new System.Drawing.Point(8, 160);
            this.lblDescr.Name = "lblDescr";
            this.lblDescr.Size = new System.Drawing.Size(304, 192);
            this.lblDescr.TabIndex = 19;
            // 
            // L01_Product
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.bvl1);
            this.Controls.Add(this.lblH1);
            this.Controls.Add(this.lblDescr);
            this.Name = "L01_Product";
            this.Size = new System.Drawing.Size(336, 368);
            this.ResumeLayout(false);

		}
		#endregion
		#endregion
		private void SetLanguage()
		{
            lblH1.Text = Lang.Get(m_LangPref + "label.l01.header", "Выбор варианта лицензирования");
		}


		AProductInfo[] m_SubProductsInfo;
		public AProductInfo[] SubProductsInfo
		{
			get
			{
				return m_SubProductsInfo;
			}
			set
			{
				m_SubProductsInfo = value;

				// Removes the radio buttons from any earlier assignment. The i-- keeps the index
				// on the slot that the next control shifted into after the removal.
				for (int i = 0; i < Controls.Count; i++)
				{
					ORadioButton rb = Controls[i] as ORadioButton;
					if (rb != null)
					{
						Controls.RemoveAt(i);
						i--;
					}
				}

				// A null value leaves the page with no radio buttons, and the divider and
				// description stay where they were.
				if (value == null) return;
				for (int i = 0; i < value.Length; i++)
				{
					AProductInfo info = value[i];
					ORadioButton rb = new ORadioButton();
					rb.ButtonColor = CGraphicA.ColorMain;
					rb.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
					rb.Font = CGraphicA.GetFont(8.25f);
					rb.ForeColor = CGraphicA.ColorFore;
					rb.ButtonColor = CGraphicA.ColorBorder;
					rb.DisabledColor = Color.Gray;
					rb.Location = new Point(10, 48 + 24 * i);
					// Names such as "r00" and "r01" hold the array index, which r_CheckedChanged
					// parses back to find the product.
					rb.Name = "r" + i.ToString("00");
					rb.Size = new System.Drawing.Size(this.Width - 24, 24);
					rb.TabIndex = 100 + i;
					rb.CheckedChanged += new EventHandler(r_CheckedChanged);
					rb.Text = info.Name;
					rb.HintText = info.Hint;
					Controls.Add(rb);
				}
				// With three products the buttons sit at y=48, 72 and 96. The divider is then at
				// 48+72+8=128 and the description at 128+8+16=152, with height 368-152-16=200 at
				// the default size.
				bvl1.Top = (48 + value.Length * 24) + 8;
				lblDescr.Top = bvl1.Top + bvl1.Height + 16;
				lblDescr.Height = this.Height - lblDescr.Top - 16;
			}
		}

		AProductInfo m_SelectedProduct;
		public AProductInfo SelectedProduct
		{
			get
			{
				return m_SelectedProduct;
			}
		}

		bool m_IsSelfChange = false;
		private void r_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking the other buttons raises their CheckedChanged again, and this flag makes
			// those nested calls return at once.
			if (m_IsSelfChange) return;

			m_IsSelfChange = true;
			#region выделить нажатый
			ORadioButton rb = sender as ORadioButton;
			for (int i = 0; i < Controls.Count; i++)
			{
				ORadioButton rbc = Controls[i] as ORadioButton;
				if (rbc != null && rbc != rb)
				{
					rbc.Checked = false;
				}
			}
			#endregion
			m_IsSelfChange = false;

			// Strips the leading "r" and parses the index back into m_SubProductsInfo, so the
			// array must still be the one the buttons were built from.
			string number = rb.Name.Remove(0, 1);
			int idx = int.Parse(number);
			AProductInfo info = m_SubProductsInfo[idx];
			m_SelectedProduct = info;
			lblDescr.Text = info.Descr;

			if (OnTypeSelected != null)
			{
				EventArgsCanProceed e1 = new EventArgsCanProceed();
				e1.CanProceed = true;
				OnTypeSelected(this, e1);
			}
		}
	}
}
