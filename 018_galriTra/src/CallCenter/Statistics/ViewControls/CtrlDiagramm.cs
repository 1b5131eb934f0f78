/*
 * Fills a circle diagram from a report's result table and can save it as a JPEG with a caption
 * strip. The caller sets Report and Table, then calls RefreshView, which makes one slice per row
 * from the first value field. Export then copies the diagram's current image. The color group
 * passed to the constructor picks the border and main colors from a shared color table.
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

	public class CtrlDiagramm : UserControl, ILanvariaCallCenterViewCtrl
	{
		private lanvaria.Objects.CCubeReport m_Report=null;
		private System.Data.DataTable m_DataTable=null;
		private EColorGroup m_ColorGroup;
		private string m_LangPref = "cli.modules.cc.stat.";

		#region Controls
		private lanvariaCircleDiagramm Dia;
		private System.ComponentModel.Container components = null;
		#endregion

		#region Создание
		public CtrlDiagramm(EColorGroup cg)
		{
			this.InitializeComponent();
			SetLanguage();

			this.m_ColorGroup = cg;

            // These lines replace the colors set in InitializeComponent. The group's integer value
            // is the index into ClientColors.c_MainColor.
            this.Dia.ColorBorder = Color.Empty;
            this.Dia.ColorBoxBorder = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.Dia.ColorMain = ClientColors.c_MainColor[(int)this.m_ColorGroup];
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
            this.Dia = new galriTra.Controls.lanvariaCircleDiagramm();
            this.SuspendLayout();
            // 
            // Dia
            // 
            this.Dia.BackColor = System.Drawing.Color.White;
            this.Dia.CaptionText = "";
            this.Dia.ColorBorder = System.Drawing.Color.Black;
            this.Dia.ColorBoxBorder = System.Drawing.Color.DarkGray;
            this.Dia.ColorMain = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.Dia.ColorText = System.Drawing.Color.Gray;
            this.Dia.DiscWidthCoef = 0.06F;
            this.Dia.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Dia.Location = new System.Drawing.Point(0, 0);
            this.Dia.Name = "Dia";
            this.Dia.RadiusCoef = 0.6F;
            this.Dia.Size = new System.Drawing.Size(360, 248);
            this.Dia.StartAngle = 20F;
            this.Dia.TabIndex = 0;
            this.Dia.Z_Angle = 55F;
            // 
            // CtrlDiagramm
            // 
            this.Controls.Add(this.Dia);
            this.Name = "CtrlDiagramm";
            this.Size = new System.Drawing.Size(360, 248);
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
		public Control Ctrl
		{
			get{return (this.Dia);}
		}
		public lanvariaCircleDiagramm Diagramm
		{
			get{return (this.Dia);}
		}
		#endregion Свойства

		#region Обновление
		/// <summary>
		/// Slices are cleared first, so a null report leaves an empty diagram. Only the two
		/// SQL-based report types add slices, but any non-null report still sets the caption. The
		/// early returns below also skip the caption and RefreshControl.
		/// </summary>
		public void RefreshView()
		{
			this.Dia.Items.Clear();
			this.Dia.ShowLegend = true;
		
			if(this.m_Report !=null)
			{
				switch(this.m_Report.Type)
				{
					case ECubeReportType.SQL:
					case ECubeReportType.Statistic:
						lanvaria.Objects.CCubeReportSQL RepSQL=this.m_Report.Parameters as lanvaria.Objects.CCubeReportSQL;
						if(RepSQL == null)return;
						if(RepSQL.ValueFields.Count == 0)return;
						// Table must be set for these report types. Each row's label joins its
						// group field values with "/", so the values "North" and "5" give
						// "North/5".
						for(int Row=0;Row < this.m_DataTable.Rows.Count;Row++)
						{
							DataRow DR = this.m_DataTable.Rows[Row];
							string Legend = "";
							for(int f=0;f < RepSQL.GroupFields1.Count;f++)
							{
								object V = DR[RepSQL.GroupFields1[f]];
								Legend = Legend + (f==0?"":"/") + V.ToString();
							}
							// A row with no value in the first value field is skipped rather than
							// drawn as zero.
							if(Convert.IsDBNull(DR[RepSQL.ValueFields[0]]))continue;
							float Number = (float)Convert.ToDouble(DR[RepSQL.ValueFields[0]]);
							string StrNumber = "";
							// ValueStrings[0] is first tried as a column whose text becomes the
							// caption. If there is no such column, it is used as a format string
							// when it contains "{0", and otherwise as a suffix, so 12.5 with "
							// min" gives "12.5 min". Any exception here leaves the caption empty.
							try
							{
								string FieldNumberString = RepSQL.ValueStrings[0];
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
							}
							catch
							{
							}
							lanvariaCircleDiagrammItem Item = new lanvariaCircleDiagrammItem(Legend,Number,StrNumber);

							this.Dia.Items.Add(Item);
						}
						break;
				}

				this.Dia.CaptionText = m_Report.Name;
			}

			this.Dia.RefreshControl();
		}

		public void Export(string fileName)
		{
			// The bitmap is 20 pixels taller than the diagram so the localized caption fits in a
			// white strip under it, drawn from x = 10. The file is written as JPEG whatever its
			// extension.
			System.Drawing.Image img=new System.Drawing.Bitmap(this.Dia.Image.Width,this.Dia.Image.Height + 20);
			Graphics g = Graphics.FromImage(img);
			g.FillRectangle(System.Drawing.Brushes.White,0,0,img.Width,img.Height);
			g.DrawImage(this.Dia.Image,0,0);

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
