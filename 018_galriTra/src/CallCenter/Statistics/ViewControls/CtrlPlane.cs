/*
 * Shows a cube report as a shaded cross-tab in a vertical grid. RefreshView pivots the rows of
 * Table so that the first group fields pick the row and the second group fields pick the column.
 * Each cell holds the first value field, packed as "#value&text", and the value range is recorded
 * while pivoting. CustomDrawCell later unpacks the text and turns each value into a background
 * alpha within that range, and Export strips the packing so the CSV gets the bare number. Report
 * and Table must be set before RefreshView is called, since setting them does not redraw.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Data;
using lanvaria.Objects;
using galriTra.Controls;


namespace galriTra.CallCenter.Statistics.ViewControls
{
	public class CtrlPlane : System.Windows.Forms.UserControl, ILanvariaCallCenterViewCtrl
	{

		#region BaseControl members

		private CCubeReport m_Report=null;

		private DataTable m_DataTable=null;

		private EColorGroup m_ColorGroup;

		/// <summary>
		/// These are the bounds of the first value field as read by RefreshView, and CustomDrawCell
		/// scales shading between them. RefreshView resets them to 0 and then only widens them.
		/// </summary>
		private float min_value;

		private float max_value;

		private galriTra.Controls.OVerticalGrid gridTable;

		private System.ComponentModel.Container components = null;


		private string m_LangPref="cli.modules.cc.stat.";

        /// <summary>
        /// InitializeComponent must run first because InitializeGridControl and the color
        /// assignment both use gridTable, which it creates.
        /// </summary>
        public CtrlPlane(EColorGroup cg)
		{
			InitializeComponent();
			
			InitializeGridControl();

			SetLanguage();
            m_ColorGroup = cg;

            gridTable.ColorGroup = m_ColorGroup;
		}
		
		private void InitializeGridControl()
		{
			gridTable.HeaderColumnWidth=120;
			gridTable.HeaderRowHeight=40;
			
			// The Paint handler draws the outline because DrawBorder is turned off in
			// InitializeComponent.
			this.gridTable.Paint += new PaintEventHandler(gridTable_Paint);
			this.gridTable.CustomDrawCell += new OVerticalGrid.CustomDrawHandler(gridTable_CustomDrawCell);

		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		private void InitializeComponent()
		{
			this.gridTable = new galriTra.Controls.OVerticalGrid();
			this.SuspendLayout();
			// 
			// gridTable
			// 
			this.gridTable.DrawBorder = false;
			this.gridTable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridTable.Location = new System.Drawing.Point(0, 0);
			this.gridTable.Name = "gridTable";
			this.gridTable.ColumnWidth = 80;
			this.gridTable.Size = new System.Drawing.Size(368, 264);
			this.gridTable.TabIndex = 6;
			// 
			// CtrlPlane
			// 
			this.Controls.Add(this.gridTable);
			this.Name = "CtrlPlane";
			this.Size = new System.Drawing.Size(368, 264);
			this.ResumeLayout(false);

		}
		#endregion

		#region Methods

		private void SetLanguage()
		{
		}

		#endregion

		#region Properties
		public CCubeReport Report
		{
			get{return m_Report;}
			set{m_Report=value;}
		}
		public DataTable Table
		{
			get{return m_DataTable;}
			set{m_DataTable=value;}
		}
		public Control Ctrl
		{
			get{return null;}
		}

		/// <summary>
		/// Base color of the cell shading. The default Color.Empty has zero red, green and blue, so
		/// cells shade toward black until MaxColor is set.
		/// </summary>
		private System.Drawing.Color maxColor=System.Drawing.Color.Empty;

		public System.Drawing.Color MaxColor
		{
			get
			{
				return maxColor;
			}
			set
			{
				maxColor = value;
			}
		}
		#endregion
		
		public void RefreshView()
		{
			gridTable.BeginUpdate();
			try
			{
				// Clearing first means a null report, another report type or an early return below
				// leaves an empty grid instead of the previous result.
				gridTable.Columns=null;
				gridTable.DataSource=null;
				min_value=0;
				max_value=0;
				if(m_Report!=null)
				{
					switch(m_Report.Type)
					{
						case ECubeReportType.FreeSQL:
						case ECubeReportType.ReportSQL:
						{
							CCubeReportSQL cubesql=m_Report.Parameters as CCubeReportSQL;
							if(cubesql==null)
								return;
							if(cubesql.ValueFields.Count==0)
								return;
							// Caption of the header column, with the column-axis descriptions
							// before the backslash and the row-axis ones after it. For example,
							// GroupDescriptions2 [Day] and GroupDescriptions1 [Operator, Queue]
							// give "Day \ Operator/Queue".
							StringBuilder sb=new StringBuilder();
							for(int i=0;i<cubesql.GroupDescriptions2.Count;i++)
							{
								if(i!=0)
									sb.Append("/");
								sb.Append(cubesql.GroupDescriptions2[i]);
							}
							sb.Append(" \\ ");
							for(int i=0;i<cubesql.GroupDescriptions1.Count;i++)
							{
								if(i!=0)
									sb.Append("/");
								sb.Append(cubesql.GroupDescriptions1[i]);
							}
							string firstcolname=sb.ToString();
							DataTable resultTable=new DataTable();
							DataColumn mainColumn=resultTable.Columns.Add(firstcolname,typeof(string));
							Hashtable columnnames=new Hashtable();
							Hashtable rownames=new Hashtable();

							// Each source row fills one cell, and a later row with the same row
							// and column keys overwrites the earlier cell.
							for(int i=0;i<m_DataTable.Rows.Count;i++)
							{
								DataRow drow=m_DataTable.Rows[i];
								StringBuilder gB1=new StringBuilder();
								for(int j=0;j<cubesql.GroupFields1.Count;j++)
								{
									object value=drow[cubesql.GroupFields1[j]];
									if(j!=0)
										gB1.Append("/");
									gB1.Append(value.ToString());

								}
								string gn1=gB1.ToString();
								StringBuilder gB2=new StringBuilder();
								for(int j=0;j<cubesql.GroupFields2.Count;j++)
								{
									object value=drow[cubesql.GroupFields2[j]];
									if(j!=0)
										gB2.Append("/");
									gB2.Append(value.ToString());
								}
								string gn2=gB2.ToString();
								object val=null;
							
								// Only ValueFields[0] is read, and a DBNull leaves val null
								// without touching the range. Because the range starts at 0,
								// min_value stays at most 0 and max_value at least 0, so values 5
								// and 30 give a range of 0..30.
								object defobj=drow[cubesql.ValueFields[0]];
								if(defobj!=null && !(defobj is DBNull))
								{
									float defvalue=(float)Convert.ToDouble(defobj);
									val=defvalue;
									if(min_value>defvalue)
										min_value=defvalue;
									if(max_value<defvalue)
										max_value=defvalue;
								}
								// rownames and columnnames map each distinct key to its index in
								// resultTable, so a key seen again reuses the same row or column.
								if(!rownames.Contains(gn1))
								{
									DataRow newrow=resultTable.NewRow();
									newrow[mainColumn]=gn1;
									resultTable.Rows.Add(newrow);
									rownames.Add(gn1,resultTable.Rows.Count-1);
								}
								if(!columnnames.Contains(gn2))
								{
									int colindex=resultTable.Columns.Count;
									resultTable.Columns.Add(gn2);
									columnnames.Add(gn2,colindex);
								}
								int rowi=(int)rownames[gn1];
								int coli=(int)columnnames[gn2];
								// ValueStrings[0] is either the name of a source column, whose
								// value becomes the text, or a template. A template containing
								// "{0" formats val ("{0:F1} s" gives "12.0 s"); any other template
								// is appended ("%" gives "12%"). Any exception here leaves text
								// empty.
								string text="";
								try
								{
									string tpl=cubesql.ValueStrings[0];
									if(m_DataTable.Columns.Contains(tpl))
									{
										text=drow[tpl].ToString();
									}else
									{
										if(val!=null)
										{
											if(tpl.IndexOf("{0")>=0)
											{
												text=string.Format(tpl,val);
											}else
											{
												text=string.Format("{0}{1}",val,tpl);
											}
										}
									}
								}catch
								{
								}
								// Cells are packed as "#value&text", e.g. "#12&12%", and both
								// CustomDrawCell and grdExport_CustomColumnDisplayText split them
								// on the first '&'.
								if(val!=null || text!="")
									resultTable.Rows[rowi][coli]=String.Format("#{0}&{1}",val,text);
							}
							gridTable.DataSource=resultTable;
							gridTable.PopulateColumns();
							// The first populated column holds the row names, so it becomes the
							// header column and its caption becomes the grid caption.
							if(gridTable.Columns.Length>0)
							{
								gridTable.HeaderColumn = gridTable.Columns[0];
								if(resultTable.Columns.Count>0)
									gridTable.Caption=resultTable.Columns[0].Caption;
							}
							gridTable.RefreshDataSource();

							
						}
							break;
					}
				}
				// Rows are stretched to share the control height, but only when that share exceeds
				// the current row height, and the result is clamped to 18..40. For example, height
				// 264 with 4 columns gives 66, which is clamped to 40.
				if(gridTable.Columns.Length>0)
				{
					int controlheight=gridTable.Height;
					int RowHeight=gridTable.Columns[0].RowHeight;
					int RowCount=gridTable.Columns.Length;
					int newRowheight=controlheight/RowCount;
					if(newRowheight>RowHeight)
					{
						newRowheight=Math.Max(Math.Min(newRowheight,40),18);
						for(int i=0;i<gridTable.Columns.Length;i++)
						{
							OVerticalGrid.CDataColumn gc=gridTable.Columns[i];
							gc.RowHeight=newRowheight;
						}
					}
				}
			}finally
			{
				// EndUpdate also runs after the early returns above.
				gridTable.EndUpdate();
			}
		}


		/// <summary>
		/// Exports through a temporary OGrid2 bound to the same pivot table, so that its
		/// display-text handler can turn packed cells back into plain numbers. The grid is disposed
		/// after the file is written.
		/// </summary>
		public void Export(string fileName)
		{
			OGrid2 grdExport = new OGrid2();
			grdExport.CustomColumnDisplayText += new OGrid2.CustomColumnDisplayTextEventHandler(this.grdExport_CustomColumnDisplayText);
			grdExport.DataSource = this.gridTable.DataSource;
			grdExport.PopulateColumns();
			grdExport.ExportToCsv(fileName);
			grdExport.Dispose();
		}

		/// <summary>
		/// Cuts "#12&amp;12%" down to "12". Values without the leading '#', such as row names, are
		/// written unchanged.
		/// </summary>
		private void grdExport_CustomColumnDisplayText(object sender, OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			if (e.Value!=null)
			{
				string valueText=e.Value.ToString();
				if (valueText.StartsWith("#"))
				{
					valueText=valueText.TrimStart('#');
					int pos=valueText.IndexOf("&");
					valueText=valueText.Substring(0,pos);
				}
				e.DisplayText = valueText;			}
		}



		private void gridTable_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// Any drawing error is logged and swallowed instead of propagating out of Paint.
				Pen p = gridTable.Cache.GetPen(ClientColors.c_MainColor[(int)m_ColorGroup],1);
				e.Graphics.DrawRectangle(p,0,0, gridTable.Width-1, gridTable.Height-1);//рисует границу вокруг грида
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		private void gridTable_CustomDrawCell(object sender, OVerticalGrid.CustomDrawEventArgs e)
		{

            // Header row cells keep default drawing. Header column cells (the row names) are
            // underlined, and their text starts 8 pixels further right, since Inflate trims 4 from
            // each side and Offset then moves it 4 right.
            if (e.IsHeaderRowCell)
                return;
			if (e.IsHeaderColumnCell)
			{
				e.Font=gridTable.Cache.GetFont(gridTable.Font,FontStyle.Underline);
				e.TextBounds.Inflate(-4,0);
                e.TextBounds.Offset(4,0);
				return;
			}
            
			if (e!=null)
			{
				if (e.CellValue!=null)
				{
					// Empty and zero cells are drawn blank on white, with no shading.
					if(e.DisplayText=="0" || e.DisplayText=="")
                    {
                        e.DisplayText = "";
                        e.BackColor=System.Drawing.Color.White;
						return;
                    }
					string tmps=e.CellValue.ToString();
					string text_tmps=e.DisplayText;                    
					byte colorvalue=0;
					// Equal bounds give full alpha 255; otherwise d maps linearly into 20..255.
					// With a range of 0..100, d = 50 gives 50/100*235+20 = 137.5, which rounds to
					// 138. Negative values are lifted to 0 first, and text that does not parse
					// gives alpha 0.
					if(min_value==max_value)
					{
						colorvalue=255;
					}else
					{
						try
						{
							if(tmps.StartsWith("#"))
							{
								tmps=tmps.TrimStart('#');
								int pos=tmps.IndexOf("&");
								text_tmps=tmps.Remove(0,pos+1);
								tmps=tmps.Substring(0,pos);
							}
							double d=Convert.ToDouble(tmps.ToString());
							if(d<0)
								d=0;
							colorvalue=Convert.ToByte((d-min_value)*1.0/(max_value-min_value)*235+20);
						}catch
						{
							colorvalue=0;
						}
					}
					// The shown text is the part after '&', so "#12&12%" displays "12%". Cells
					// without a leading '#' keep their display text.
					e.DisplayText=text_tmps;
					e.BackColor= System.Drawing.Color.FromArgb(colorvalue, maxColor);
					e.StringFormat=ClientStatic.SF_CenterCenter_dots;
				}
			}
		}
	}
}
