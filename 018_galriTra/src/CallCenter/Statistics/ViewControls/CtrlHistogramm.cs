/*
 * Fills a bar histogram from a report's result table, with one bar group per row and one value per
 * value field, and can save it as a JPEG with a caption strip. The caller sets Report and Table
 * and then calls RefreshView. Type and JoinedScale pass straight through to the inner histogram,
 * but RefreshView resets JoinedScale from the report. The constructor replaces the designer colors
 * with the group's border color and five fixed series colors.
 */
namespace galriTra.CallCenter.Statistics.ViewControls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Data;

	using lanvaria.Objects;
	using galriTra.Controls;

	public class CtrlHistogramm : UserControl, ILanvariaCallCenterViewCtrl
	{
		private lanvaria.Objects.CCubeReport m_Report=null;
		private System.Data.DataTable m_DataTable=null;
		private EColorGroup m_ColorGroup;
		private EHistogrammType m_Type=galriTra.Controls.EHistogrammType.Vertical;
		private string m_LangPref = "cli.modules.cc.stat.";

		#region Controls
		private lanvariaHistogramm Histo;
		private System.ComponentModel.Container components = null;
		#endregion

		#region Создание
		public CtrlHistogramm(EColorGroup cg)
		{
			this.InitializeComponent();
			SetLanguage();

			this.m_ColorGroup = cg;

            this.Histo.ColorBorder = Color.Empty;
            this.Histo.ColorBoxBorder = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.Histo.ColorCoordinatesLine = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.Histo.ColorMain = Color.FromArgb(196, 221, 146);
            this.Histo.ColorMain2 = Color.FromArgb(250, 249, 135);
            this.Histo.ColorMain3 = Color.FromArgb(152, 194, 225);
            this.Histo.ColorMain4 = Color.FromArgb(230, 127, 122);
            this.Histo.ColorMain5 = Color.FromArgb(209, 227, 222);

		}
		#endregion Создание

		#region Dispose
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
		#endregion Dispose

		#region Код, автоматически созданный конструктором компонентов
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Histo = new galriTra.Controls.lanvariaHistogramm();
            this.SuspendLayout();
            // 
            // Histo
            // 
            this.Histo.BackColor = System.Drawing.Color.White;
            this.Histo.BottomOffset = 60F;
            this.Histo.CaptionText = "";
            this.Histo.ColorBorder = System.Drawing.Color.Black;
            this.Histo.ColorBoxBorder = System.Drawing.Color.DarkGray;
            this.Histo.ColorCoordinatesLine = System.Drawing.Color.Green;
            this.Histo.ColorGrid = System.Drawing.Color.LightGray;
            this.Histo.ColorMain = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.Histo.ColorMain2 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.Histo.ColorMain3 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.Histo.ColorMain4 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.Histo.ColorMain5 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.Histo.ColorText = System.Drawing.Color.Gray;
            this.Histo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Histo.LeftRightFieldCoef = 2F;
            this.Histo.LighterPercent = 20;
            this.Histo.Location = new System.Drawing.Point(0, 0);
            this.Histo.Name = "Histo";
            this.Histo.Size = new System.Drawing.Size(336, 232);
            this.Histo.TabIndex = 0;
            this.Histo.Type = galriTra.Controls.EHistogrammType.Vertical;
            this.Histo.WidthEmptyToBoxCoef = 1.3F;
            // 
            // CtrlHistogramm
            // 
            this.Controls.Add(this.Histo);
            this.Name = "CtrlHistogramm";
            this.Size = new System.Drawing.Size(336, 232);
            this.ResumeLayout(false);
		}
		#endregion

		#region Language
		private void SetLanguage()
		{
		}
		#endregion Language

		#region Свойства

		public CCubeReport Report
		{
			get{return (this.m_Report);}
			set
			{
				this.m_Report = value;
			}
		}
		public System.Data.DataTable Table
		{
			get{return (this.m_DataTable);}
			set
			{
				this.m_DataTable = value;
			}
		}

		/// <summary>
		/// The orientation is applied to the inner histogram at once, without waiting for
		/// RefreshView.
		/// </summary>
		public galriTra.Controls.EHistogrammType Type
		{
			get{return (this.m_Type);}
			set
			{
				this.m_Type = value;
				this.Histo.Type = this.m_Type;
			}
		}
		public bool JoinedScale
		{
			get{ return (this.Histo.JoinedScale);}
			set
			{
				this.Histo.JoinedScale = value;
			}
		}
		public Control Ctrl
		{
			get{return (this.Histo);}
		}
		public lanvariaHistogramm Histogramm
		{
			get{return (this.Histo);}
		}
		#endregion Свойства

		#region Обновление
		/// <summary>
		/// Both Items and Legend are cleared, so a null report leaves an empty histogram. The early
		/// returns below also skip the scale, caption and redraw steps.
		/// </summary>
		public void RefreshView()
		{
			this.Histo.Items.Clear();
			this.Histo.Legend.Clear();
			if(this.m_Report !=null)
			{
				switch(this.m_Report.Type)
				{
					case ECubeReportType.SQL:
					case ECubeReportType.Statistic:
						lanvaria.Objects.CCubeReportSQL RepSQL=this.m_Report.Parameters as lanvaria.Objects.CCubeReportSQL;
						if(RepSQL == null)return;
						if(RepSQL.ValueFields.Count == 0)return;
						// Only the first group description becomes the axis description. A missing
						// or empty list clears it.
						if(RepSQL.GroupDescriptions1 != null && RepSQL.GroupDescriptions1.Count > 0)
						{
							this.Histo.Description = RepSQL.GroupDescriptions1[0];
						}
						else
						{
							this.Histo.Description = "";
						}
						// The counter numbers only the unnamed indicators. Descriptions "",
						// "Calls", "" give the default name with 1, then "Calls", then the default
						// name with 2.
						int ColumnN=1;
						for(int L=0;L < RepSQL.ValueDescriptions.Count;L++)
						{
							string str = RepSQL.ValueDescriptions[L];

							string defIndName = Lang.Get(this.m_LangPref + "legendindicator","Показатель");
							this.Histo.Legend.Add(str == String.Empty?(defIndName + " " + ColumnN++):str);
						}

						for(int Row=0;Row < this.m_DataTable.Rows.Count;Row++)
						{
							DataRow DR = this.m_DataTable.Rows[Row];
							string Legend = "";
							// Each row's label joins its group field values with "/", as in the
							// circle diagram.
							for(int f=0;f < RepSQL.GroupFields1.Count;f++)
							{
								object V = DR[RepSQL.GroupFields1[f]];
								Legend = Legend + (f==0?"":"/") + V.ToString();
							}
							lanvariaHistogrammItem HItem = new lanvariaHistogrammItem(Legend);

							// Unlike the circle diagram, this loop has no DBNull check and no
							// try/catch, so a conversion or formatting exception reaches the
							// caller. ValueStrings[K] is read as a column name, a format string or
							// a suffix, by the same rule as the diagram.
							for(int K=0;K < RepSQL.ValueFields.Count;K++)
							{
								float Number = (float)Convert.ToDouble(DR[RepSQL.ValueFields[K]]);
								HItem.Values.Add(Number);
								string StrNumber = "";
								string FieldNumberString = RepSQL.ValueStrings[K];
								if(this.m_DataTable.Columns.Contains(FieldNumberString))
								{
									StrNumber = DR[FieldNumberString].ToString();
								}
								else
								{
									if(FieldNumberString.IndexOf("{0") >= 0)
									{
										StrNumber = String.Format(FieldNumberString,Number);
									}
									else
									{
										StrNumber = String.Format("{0}{1}",Number,FieldNumberString);
									}
								}
								HItem.ViewCaptions.Add(StrNumber);

							}
							this.Histo.Items.Add(HItem);
						}
						break;
				}

				// ViewTag 1 selects a shared scale and any other value selects separate scales.
				// This overrides anything set earlier through JoinedScale.
				this.Histo.JoinedScale = this.m_Report.ViewTag == 1;
				this.Histo.CaptionText = m_Report.Name;
			}

			this.Histo.RefreshControl();
		}


		/// <summary>
		/// The histogram's image is copied above a 20 pixel white strip that holds the localized
		/// caption, and the result is saved as JPEG.
		/// </summary>
		public void Export(string fileName)
		{
			System.Drawing.Image img=new System.Drawing.Bitmap(this.Histo.Image.Width,this.Histo.Image.Height + 20);
			Graphics g = Graphics.FromImage(img);
			g.FillRectangle(System.Drawing.Brushes.White,0,0,img.Width,img.Height);
			g.DrawImage(this.Histo.Image,0,0);

			g.TextRenderingHint = CGraphic.TextRenderingHint;
			string str = Lang.Get(this.m_LangPref + "FormedByLanvaria","Сформировано системой LANVARIA");
			System.Drawing.Rectangle rect = new Rectangle(10,img.Height - 20, img.Width, 20);
			g.DrawString(str,this.Font,System.Drawing.Brushes.Gray,rect);

			g.Dispose();
			img.Save(fileName,System.Drawing.Imaging.ImageFormat.Jpeg);

		}

		#endregion Обновление
	}
}
