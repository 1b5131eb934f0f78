/*
 * Feeds a report's result table into a vertical chart as one series per value field, and can save
 * the chart as a JPEG with a caption strip. RefreshView rebuilds the series and the row labels,
 * then invalidates the chart so it repaints. Export asks the chart for a fresh image. Unlike the
 * histogram control, the scale is fixed as joined and no colors are taken from the color group.
 */
namespace galriTra.CallCenter.Statistics.ViewControls
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Data;

	using lanvaria.Objects;
	using galriTra.Controls;

	public class CtrlHistogrammV : UserControl, ILanvariaCallCenterViewCtrl
	{
		private lanvaria.Objects.CCubeReport m_Report=null;
		private System.Data.DataTable m_DataTable=null;
		private EColorGroup m_ColorGroup;
		private EHistogrammType m_Type=galriTra.Controls.EHistogrammType.Vertical;
		private string m_LangPref = "cli.modules.cc.stat.";

		#region Controls
		private CVerticalChart Histo;
		private System.ComponentModel.Container components = null;
		#endregion

		#region Создание
		public CtrlHistogrammV(EColorGroup cg)
		{
			this.InitializeComponent();
			SetLanguage();

			this.m_ColorGroup = cg;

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
			this.Histo = new galriTra.Controls.CVerticalChart();
			this.SuspendLayout();
			// 
			// Histo
			// 
			this.Histo.BackColor = System.Drawing.Color.White;
			this.Histo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Histo.Location = new System.Drawing.Point(0, 0);
			this.Histo.Name = "Histo";
			this.Histo.Size = new System.Drawing.Size(336, 232);
			this.Histo.TabIndex = 0;
			// 
			// CtrlHistogrammV
			// 
			this.Controls.Add(this.Histo);
			this.Name = "CtrlHistogrammV";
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
		/// Always reports a joined scale, and any assigned value is discarded.
		/// </summary>
		public bool JoinedScale
		{
			get{ return (true);}
			set
			{
			}
		}
		public Control Ctrl
		{
			get{return (this.Histo);}
		}
		public CVerticalChart Histogramm
		{
			get{return (this.Histo);}
		}
		#endregion Свойства

		#region Обновление
		/// <summary>
		/// Series and labels are cleared first. A null report still reaches Invalidate, but the
		/// early returns below skip it.
		/// </summary>
		public void RefreshView()
		{
			this.Histo.Graphics.Clear();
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
						// One series is created per value field before any row is read, so
						// Graphics[K] exists for every K used below.
						for(int L=0;L < RepSQL.ValueFields.Count;L++)
						{
							// Графики
							this.Histo.Graphics.Add(new CVerticalChart.Graphic());
						}

						for(int Row=0;Row < this.m_DataTable.Rows.Count;Row++)
						{
							DataRow DR = this.m_DataTable.Rows[Row];
							string Legend = "";
							for(int f=0;f < RepSQL.GroupFields1.Count;f++)
							{
								object V = DR[RepSQL.GroupFields1[f]];
								Legend = Legend + (f==0?"":"/") + V.ToString();
							}
							// Each row adds one label, and its K-th value goes to series K, so
							// point i of every series belongs to label i.
							this.Histo.Legend.Add(Legend);
							lanvariaHistogrammItem HItem = new lanvariaHistogrammItem(Legend);

							for(int K=0;K < RepSQL.ValueFields.Count;K++)
							{
								// Nothing here checks for DBNull or catches exceptions, so a
								// failed conversion or format reaches the caller. ValueStrings[K]
								// is a column name, a format string or a suffix, as in the other
								// view controls.
								float Number = (float)Convert.ToDouble(DR[RepSQL.ValueFields[K]]);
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
								this.Histo.Graphics[K].Add(new CVerticalChart.GraphicItem(Number,StrNumber));
							}
						}
						break;
				}
			}

			this.Histo.Invalidate();
		}

		/// <summary>
		/// GetImage can return null, and then no file is written. Otherwise both images are
		/// disposed after the JPEG is saved.
		/// </summary>
		public void Export(string fileName)
		{
			System.Drawing.Image img=this.Histo.GetImage();
			if(img == null)
			{
				return;
			}

			// The 20 extra pixels hold the localized caption on white below the chart, drawn from
			// x = 10.
			System.Drawing.Image BackGrimg=new System.Drawing.Bitmap(img.Width,img.Height + 20);
			Graphics g = Graphics.FromImage(BackGrimg);
			g.FillRectangle(System.Drawing.Brushes.White,0,0,BackGrimg.Width,BackGrimg.Height);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = CGraphic.TextRenderingHint;

			g.DrawImage(img,0,0);

			string str = Lang.Get(this.m_LangPref + "FormedByLanvaria","Сформировано системой LANVARIA");
			System.Drawing.Rectangle rect = new Rectangle(10,BackGrimg.Height - 20, BackGrimg.Width, 20);
			g.DrawString(str,this.Font,System.Drawing.Brushes.Gray,rect);

			g.Dispose();
			BackGrimg.Save(fileName,System.Drawing.Imaging.ImageFormat.Jpeg);

			BackGrimg.Dispose();
			img.Dispose();
		}

		#endregion Обновление
	}
}
