/*
 * Shows a cube report's result table in a flat grid, choosing its columns by the report's view
 * type. Diagram views show only fields that have a description: group fields as wide highlighted
 * columns and value fields as narrow ones. m_ModifiedColumns records the value fields so
 * Grid_CustomDrawCell can rewrite their text with the matching ValueStrings entry. Table views
 * show every column whose name does not start with "_", captioned by its own name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using lanvaria.Objects;
using galriTra.Controls;


namespace galriTra.CallCenter.Statistics.ViewControls
{
	public class CtrlTable : System.Windows.Forms.UserControl, ILanvariaCallCenterViewCtrl
	{

		#region BaseControl members

		private CCubeReport m_Report=null;

		private DataTable m_DataTable=null;

		private EColorGroup m_ColorGroup;

		private galriTra.Controls.lanvariaGridUI Grid;

		private System.ComponentModel.Container components = null;


		private string m_LangPref="cli.modules.cc.stat.";

		/// <summary>
		/// Maps each value field name to its index in ValueFields and ValueStrings. It stays empty
		/// outside Diagram views, which turns off the text rewriting in Grid_CustomDrawCell.
		/// </summary>
		private Hashtable m_ModifiedColumns=new Hashtable();

		public CtrlTable(EColorGroup cg)
		{
			InitializeComponent();
			
			InitializeGridControl();

			SetLanguage();

			m_ColorGroup = cg;
			Grid.ColorGroup = m_ColorGroup;
		}
		
		private void InitializeGridControl()
		{
		
			Grid.CustomDrawCell += new OGrid2.CustomDrawHandler(Grid_CustomDrawCell);
			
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
			this.Grid = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// Grid
			// 
			this.Grid.BackColor = System.Drawing.Color.White;
			this.Grid.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.Grid.BorderWidth = 1;
			this.Grid.ColorGroup = default(galriTra.Controls.EColorGroup);
			this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.Grid.DataSource = null;
			this.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Grid.HeaderColor = System.Drawing.Color.FromArgb(15, 152, 192, 109);
			this.Grid.HeaderHeight = 22;
			this.Grid.HighLightColor = System.Drawing.Color.FromArgb(248, 251, 245);
			this.Grid.HoverColor = System.Drawing.Color.FromArgb(40, 152, 192, 109);
			this.Grid.LoadColumnWidthFromRegistry = true;
			this.Grid.Location = new System.Drawing.Point(0, 0);
			this.Grid.Name = "Grid";
			this.Grid.SelectColor = System.Drawing.Color.FromArgb(229, 239, 218);
			this.Grid.Size = new System.Drawing.Size(376, 248);
			this.Grid.SplitterColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			this.Grid.TabIndex = 19;
			this.Grid.Text = "oGrid1";
			// 
			// CtrlTable
			// 
			this.Controls.Add(this.Grid);
			this.Name = "CtrlTable";
			this.Size = new System.Drawing.Size(376, 248);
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
		#endregion

		public void RefreshView()
		{
			Grid.BeginUpdate();
			try
			{
				m_ModifiedColumns.Clear();
				if(m_Report!=null)
				{
					switch(m_Report.Type)
					{
						case ECubeReportType.FreeSQL:
						case ECubeReportType.ReportSQL:
						{
							switch(m_Report.ViewType)
							{
								case EReportViewType.Diagram:
								{
									CCubeReportSQL cubesql=m_Report.Parameters as CCubeReportSQL;
									if(cubesql==null)
										return;
									if(cubesql.ValueFields.Count==0)
										return;
									// hashG marks the group fields, and hashDesc maps group and
									// value fields to their descriptions. GroupDescriptions1 and
									// ValueDescriptions are read in step with their field lists by
									// index.
									Hashtable hashG=new Hashtable();
									for(int i=0;i<cubesql.GroupFields1.Count;i++)
									{
										hashG[cubesql.GroupFields1[i]]=1;
									}
									Hashtable hashDesc=new Hashtable();
									for(int i=0;i<cubesql.GroupFields1.Count;i++)
									{
										hashDesc[cubesql.GroupFields1[i]]=cubesql.GroupDescriptions1[i];
									}
									for(int i=0;i<cubesql.ValueFields.Count;i++)
									{
										hashDesc[cubesql.ValueFields[i]]=cubesql.ValueDescriptions[i];
									}

									m_ModifiedColumns.Clear();
									for(int i=0;i<cubesql.ValueFields.Count;i++)
									{
										m_ModifiedColumns[cubesql.ValueFields[i]]=i;
									}
									int valuesCount=1;
									int axisCount=1;
									ArrayList columns=new ArrayList();
									// Source columns with no entry in hashDesc get no grid column
									// and stay hidden. An empty description falls back to a
									// localized caption plus a counter, and each counter advances
									// only on fallback, so two unnamed axes are numbered 1 and 2.
									for(int i=0;i<m_DataTable.Columns.Count;i++)
									{
										string sFieldName=m_DataTable.Columns[i].ColumnName;
										string sCaption=hashDesc[sFieldName] as string;
										if (sCaption!=null)
										{
											OGrid2.CDataColumn gridcol=new OGrid2.CDataColumn();
											gridcol.FieldName=sFieldName;
											columns.Add(gridcol);
											if(hashG.Contains(gridcol.FieldName))
											{
												string legendaxis=lanvaria.Objects.Lang.Get(m_LangPref+"legendaxis","Ось");
												gridcol.Caption=sCaption!=string.Empty?sCaption:legendaxis+" "+axisCount++;
												gridcol.HighLighted=true;
												gridcol.Width=150;
											}else
											{
												string legendvalue=lanvaria.Objects.Lang.Get(m_LangPref+"legendvalue","Значение");
												gridcol.Caption=sCaption!=string.Empty?sCaption:legendvalue+" "+valuesCount++;
												gridcol.Tag=0;
												gridcol.Width=50;
											}
										}
									}
									Grid.Columns=(OGrid2.CDataColumn[])columns.ToArray(typeof(OGrid2.CDataColumn));
								}
									break;
								case EReportViewType.Table:
								{
									CCubeReportSQL cubesql=m_Report.Parameters as CCubeReportSQL;
									if(cubesql==null)
										return;
									ArrayList gridcolumns=new ArrayList();
									for(int i=0;i<m_DataTable.Columns.Count;i++)
									{
										OGrid2.CDataColumn gridcol=new OGrid2.CDataColumn();
										gridcol.FieldName=m_DataTable.Columns[i].ColumnName;
										gridcol.Caption=gridcol.FieldName;
										gridcol.Width=50;
										// Columns whose names start with "_" are hidden in the
										// table view.
										if (!CheckColumnNameForSysSymbols(gridcol.FieldName))
											gridcolumns.Add(gridcol);
									}
									Grid.Columns=(OGrid2.CDataColumn[])gridcolumns.ToArray(typeof(OGrid2.CDataColumn));
								}
									break;
							}
						}
							break;
					}
				}
				// The table is bound after the columns are set. The early returns above skip this,
				// so the previous data source stays bound.
				Grid.DataSource=m_DataTable;
			}
			finally
			{
				Grid.EndUpdate();
			}
		}
		
		public void Export(string fileName)
		{
			Grid.ExportToCsv(fileName);
		}

		/// <summary>
		/// Проверяет не является ли колонка системной с точки зрения отображения. (Все кто начинается на "_")
		/// </summary>
		/// <param name="sColumnName">Наименование колонки</param>
		/// <returns>true только в том случае если название начинается на "_"</returns>
		private bool CheckColumnNameForSysSymbols(string sColumnName)
		{
			return sColumnName.StartsWith("_");
		}

		private void Grid_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
		{
			// Only value columns of a Diagram view are rewritten. The cast of Parameters below
			// matches the one RefreshView made before filling m_ModifiedColumns.
			if(m_ModifiedColumns.Contains(e.Column.FieldName))
			{
				object oVal=e.CellValue;
				CCubeReportSQL cubesql=m_Report.Parameters as CCubeReportSQL;
				int index=(int)m_ModifiedColumns[e.Column.FieldName];
				string text="";
				string templ= cubesql.ValueStrings[index];
				// A template that names a table column shows that row's value from it. Otherwise a
				// "{0" template formats the cell value and any other template is appended, so 7
				// with " s" gives "7 s".
				if(m_DataTable.Columns.Contains(templ))
				{
					DataRow drow=Grid.GetDataRow(e.RowHandle);
					text=drow[templ].ToString();
				}else
				{
					if(templ.IndexOf("{0")>=0)
					{
						text=string.Format(templ,oVal);
					}else
					{
						text=string.Format("{0}{1}",oVal,templ);
					}
				}
				e.DisplayText=text;
			}
		}
        

	}
}
