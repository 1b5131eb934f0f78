/*
 * Implements the view-control interface with no visible output: there is no child control and
 * Export writes nothing. RefreshView walks the report's rows the same way the other view controls
 * do, building labels and converting values. It can therefore still throw on bad data, but it
 * changes no state.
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

	public class CtrlIndicator : UserControl, ILanvariaCallCenterViewCtrl
	{
		private lanvaria.Objects.CCubeReport m_Report=null;
		private System.Data.DataTable m_DataTable=null;
		private EColorGroup m_ColorGroup;
		private System.ComponentModel.Container components = null;
		private string m_LangPref = "cli.modules.cc.stat.";

		#region Создание
		public CtrlIndicator(EColorGroup cg)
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
			// 
			// CtrlIndicator
			// 
			this.Name = "CtrlIndicator";
			this.Size = new System.Drawing.Size(392, 264);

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
		/// Always null, because this control creates no inner control.
		/// </summary>
		public Control Ctrl
		{
			get{return (null);}
		}
		#endregion Свойства

		#region Обновление
		/// <summary>
		/// Nothing is displayed or kept. Each row's values are only converted; a DBNull cell
		/// counts as 0.
		/// </summary>
		public void RefreshView()
		{
			if(this.m_Report !=null)
			{
				switch(this.m_Report.Type)
				{
					case ECubeReportType.SQL:
					case ECubeReportType.Statistic:
						lanvaria.Objects.CCubeReportSQL RepSQL=this.m_Report.Parameters as lanvaria.Objects.CCubeReportSQL;
						if(RepSQL == null)return;
						if(RepSQL.ValueFields.Count == 0)return;

						// Table must be set when the report is one of these two types, because
						// Rows is read without a null check.
						for(int Row=0;Row < this.m_DataTable.Rows.Count;Row++)
						{
							DataRow DR = this.m_DataTable.Rows[Row];
							string Legend = "";
							for(int f=0;f < RepSQL.GroupFields1.Count;f++)
							{
								object V = DR[RepSQL.GroupFields1[f]];
								Legend = Legend + (f==0?"":"/") + V.ToString();
							}
							float Number = DR[RepSQL.ValueFields[0]] is DBNull ? 0 : (float)Convert.ToDouble(DR[RepSQL.ValueFields[0]]);
							for(int r=1;r < RepSQL.ValueFields.Count;r++)
							{
								Number = DR[RepSQL.ValueFields[r]] is DBNull ? 0 : (float)Convert.ToDouble(DR[RepSQL.ValueFields[r]]);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Writes no file for any name.
		/// </summary>
		public void Export(string fileName)
		{
		}

		#endregion Обновление
	}
}
