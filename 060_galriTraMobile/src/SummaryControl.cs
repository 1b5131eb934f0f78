/*
 * Shows a per-employee summary of mobile call journal records in a grid. ShowSummary fetches the
 * journal for a filter through ClientStatic.CP and folds records with the same UserName into one
 * SumInfo, which holds total minutes and a per-minute price. It then binds the shared m_Sum list
 * to the grid. The grid columns read SumInfo's UserName, TotalLength and Sum properties by name.
 */
namespace galriTra.Mobile
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Windows.Forms;
	using lanvaria.Objects;
	using galriTra;
	using galriTra.Controls;
	using lanvaria.Service;
	using static galriTra.Controls.OGrid2;

	public class SummaryControl : System.Windows.Forms.UserControl
	{
		#region EmbeddedVariables
		private galriTra.Controls.lanvariaLabel lblHeader;
		private galriTra.Controls.lanvariaButton PrintButton;
		private galriTra.Controls.lanvariaGridUI SummaryGridControl;
		#endregion

		private int ColorSheme=3; //  3 - зеленый цвет

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Reused across calls to ShowSummary: it is cleared, refilled and then bound again as the
		/// grid's data source.
		/// </summary>
		private System.Collections.ArrayList m_Sum=new ArrayList();

		/// <summary>
		/// The second argument is the SumInfo property each column reads; SetLanguage fills in the
		/// empty caption.
		/// </summary>
		CDataColumn SotrudnikGridColumn=new CDataColumn("","UserName");
		CDataColumn LengthGridColumn=new CDataColumn("","TotalLength");
		CDataColumn SummaGridColumn=new CDataColumn("","Sum");

		private string m_LangPref="cli.modules.admin.mobile.";


		public SummaryControl()
		{
			// Must run before SetLanguage and the styling below, because they write to lblHeader,
			// PrintButton and the grid that it creates.
			this.InitializeComponent();
			this.SetLanguage();

			this.SummaryGridControl.ColorGroup=EColorGroup.Green;

			// Replaces the designer colours with the palette entries picked by ColorSheme.
			PrintButton.BackColor=ClientColors.c_ButtonBackColor[ColorSheme];
			PrintButton.BackColor2=ClientColors.c_ButtonBackTopColor[ColorSheme];
			PrintButton.BackColor3=ClientColors.c_ButtonBackTopDownColor[ColorSheme];
			PrintButton.BorderColor=ClientColors.c_ButtonBorderColor[ColorSheme];


			this.LengthGridColumn.DisplayFormat.FormatString ="c";
			this.LengthGridColumn.DisplayFormat.FormatType=galriTra.Controls.EFormatType.None;

			this.SummaGridColumn.Alignment=StringAlignment.Far;

			this.SummaryGridControl.Columns = new CDataColumn[]
				{
					this.SotrudnikGridColumn,
					this.LengthGridColumn,
					this.SummaGridColumn
				};

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Код, автоматически созданный конструктором компонентов

		private void InitializeComponent()
		{
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.PrintButton = new galriTra.Controls.lanvariaButton();
			this.SummaryGridControl = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// lblHeader
			// 
			this.lblHeader.AutoSize = true;
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.Location = new System.Drawing.Point(8, 8);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(132, 16);
			this.lblHeader.TabIndex = 1;
			this.lblHeader.Text = "#Отчет по сотрудникам:";
			// 
			// PrintButton
			// 
			this.PrintButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.PrintButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(244)), ((System.Byte)(233)));
			this.PrintButton.BackColor2 = System.Drawing.Color.White;
			this.PrintButton.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.PrintButton.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.PrintButton.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.PrintButton.BackColorPressedTop = System.Drawing.Color.Empty;
			this.PrintButton.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.PrintButton.ColorGroup = default(galriTra.Controls.EColorGroup);
			this.PrintButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.PrintButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.PrintButton.Image = null;
			this.PrintButton.Location = new System.Drawing.Point(554, 476);
			this.PrintButton.Name = "PrintButton";
			this.PrintButton.ShowFocusRect = true;
			this.PrintButton.Size = new System.Drawing.Size(110, 24);
			this.PrintButton.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.PrintButton.TabIndex = 25;
			this.PrintButton.Text = "#Печать";
			this.PrintButton.UseColorGroup = false;
			this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
			// 
			// SummaryGridControl
			// 
			this.SummaryGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.SummaryGridControl.BackColor = System.Drawing.Color.White;
			this.SummaryGridControl.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.SummaryGridControl.BorderWidth = 1;
			this.SummaryGridControl.ColorGroup = default(galriTra.Controls.EColorGroup);
			this.SummaryGridControl.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.SummaryGridControl.DataSource = null;
			this.SummaryGridControl.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.SummaryGridControl.HeaderHeight = 22;
			this.SummaryGridControl.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.SummaryGridControl.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.SummaryGridControl.LoadColumnWidthFromRegistry = true;
			this.SummaryGridControl.Location = new System.Drawing.Point(0, 24);
			this.SummaryGridControl.Name = "SummaryGridControl";
			this.SummaryGridControl.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.SummaryGridControl.Size = new System.Drawing.Size(656, 416);
			this.SummaryGridControl.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.SummaryGridControl.TabIndex = 26;
			this.SummaryGridControl.Text = "oGrid1";
			// 
			// SummaryControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.PrintButton);
			this.Controls.Add(this.lblHeader);
			this.Controls.Add(this.SummaryGridControl);
			this.Name = "SummaryControl";
			this.Size = new System.Drawing.Size(672, 504);
			this.ResumeLayout(false);

		}
		#endregion

		#region SetLanguage
		private void SetLanguage()
		{
			// Each Lang.Get call takes a key under m_LangPref and the text to use as a fallback.
			this.lblHeader.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.reportheader","Отчет по сотрудникам:");

			this.SotrudnikGridColumn.Caption=lanvaria.Objects.Lang.Get(m_LangPref+"table.ruser","Сотрудник");
			this.LengthGridColumn.Caption=lanvaria.Objects.Lang.Get(m_LangPref+"table.rtotalduration","Общая продолжительность");
			this.SummaGridColumn.Caption=lanvaria.Objects.Lang.Get(m_LangPref+"table.rtotalcost","Итого рублей");

			this.PrintButton.Text=lanvaria.Objects.Lang.Get("cli.buttons.print","Печать");

		}
		#endregion



		#region ShowSummary
		public void ShowSummary(Guid g,DateTime startDate,DateTime finishDate,DateTime startTime, DateTime finishTime,string abonentnumber)
		{
			try
			{

				if(ClientStatic.CP != null)
				{
					ClientStatic.MergeSettings();

					CMobileControlFilter filter=new CMobileControlFilter(startDate,finishDate,startTime,finishTime,abonentnumber,g);
					lanvaria.Objects.MobileJournalRecordCollection journal=ClientStatic.CP.MobileControl_Journal_Get(filter);

					this.m_Sum.Clear();

					// Journal Length is scaled by 24*60, so it is treated as days and turned into
					// minutes: 0.0625 becomes 90. A record whose UserName is already in m_Sum adds
					// its minutes to that entry. Otherwise a new entry is made with the current
					// ServiceSettings.d_PriceMobile as its per-minute price. Lookup is a linear
					// scan, so cost grows with records times users.
					for (int i=0;i<journal.Count;i++)
					{
						bool AddSum=true;
						// The loop stops as soon as a match sets AddSum to false.
						for (int j=0;j<this.m_Sum.Count && AddSum!=false ;j++)
						{
							if( ((SumInfo)this.m_Sum[j]).UserName==journal[i].UserName )
							{
								AddSum=false;
								((SumInfo)this.m_Sum[j]).Length+=(float)journal[i].Length*24*60;
							}
						}
						if(AddSum)
						{
							this.m_Sum.Add(
								new SumInfo(journal[i].UserName,(float)(journal[i].Length*24.0*60.0),(float)ServiceSettings.d_PriceMobile)
								);
						}

					
					}

					// Setting null first means the next assignment is a change, even though m_Sum
					// is the same list instance as before.
					this.SummaryGridControl.DataSource=null;
					this.SummaryGridControl.DataSource=m_Sum;
					this.SummaryGridControl.Refresh();

				}
			}
			catch(Exception err)
			{
				// Errors are logged and not rethrown, so the caller never sees them.
				ClientStatic.Log(err);
			}
		}
		#endregion

		#region PrintButton_Click
		private void PrintButton_Click(object sender, System.EventArgs e)
		{

		}
		#endregion
	}

	/// <summary>
	/// One row of the summary: a user's total minutes and the price per minute.
	/// </summary>
	public class SumInfo
	{
		private string m_UserName;
		private float m_Length;

		private float m_MinuteCost;

		public string UserName
		{
			set{m_UserName=value;}
			get{return m_UserName;}
		}
		public float Length
		{
			set{m_Length=value;}
			get{return m_Length;}
		}
		public TimeSpan TotalLength
		{
			get
			{
				// m_Length is in minutes and one minute is 600,000,000 ticks, so 90.5 minutes
				// gives 54,300,000,000 ticks and shows as 01:30:30 (26 hours as 1.02:00:00).
				TimeSpan ts=new TimeSpan((long)(m_Length*600000000f));
				// Rebuilding from days, hours, minutes and seconds drops any fraction of a second
				// left over from the float conversion.
				return new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
			}
		}
		public float Sum
		{
			get
			{
				// For example, 90 minutes at 2.5 per minute gives 225.
				return m_Length*m_MinuteCost;
			}
		}
		public SumInfo(string name,float len,float mincost)
		{
			m_UserName=name;
			m_Length=len;

			m_MinuteCost=mincost;

		}
	}
}
