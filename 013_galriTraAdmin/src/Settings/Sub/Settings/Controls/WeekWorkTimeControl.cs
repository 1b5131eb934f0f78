/*
 * Shows a weekly work-time grid with minute precision above a holidays editor, as one settings
 * item whose value combines both. The constructor builds the child controls, localizes the
 * caption, then applies the caller's color group to both children. Value moves data between the
 * settings panel and the children. The getter packs the grid's periods as XML plus the holidays
 * object into a two-item list, and the setter expects that same list layout back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class WeekWorkTimeControl : UserControl, ISettingItem
	{
		readonly private static String m_LangPref = "cli.modules.admin.settings.worksheet.";

		#region [v]

		private PreciseTimetableControl TimeTable;
		private lanvariaLabel lblCaption;
		private HolidaysControl HControl;

		private Container components = null;

		#endregion [v]

		#region [STARTUP]

		/// <summary>
		/// SetLanguage must follow InitializeComponent because it writes into lblCaption, which
		/// exists only after that call. The designer turns group coloring off and gives the two
		/// children different groups; here the grid switches to group coloring and both children
		/// get the passed group.
		/// </summary>
		public WeekWorkTimeControl(EColorGroup cg)
		{
			InitializeComponent();
			SetLanguage();
			TimeTable.UseColorGroup = true;
			TimeTable.ColorGroup = cg;
			HControl.ColorGroup = cg;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) { if (components != null) { components.Dispose(); } }
			base.Dispose(disposing);
		}

		#endregion [STARTUP]

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeekWorkTimeControl));
			this.TimeTable = new galriTra.Controls.PreciseTimetableControl();
			this.lblCaption = new galriTra.Controls.lanvariaLabel();
			this.HControl = new HolidaysControl();
			this.SuspendLayout();
			// 
			// TimeTable
			// 
			this.TimeTable.Anchor = (AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.TimeTable.ColorBack = System.Drawing.Color.White;
			this.TimeTable.ColorDisabledBack = System.Drawing.Color.White;
			this.TimeTable.ColorFill1 = System.Drawing.Color.Teal;
			this.TimeTable.ColorFill2 = System.Drawing.Color.Yellow;
			this.TimeTable.ColorGrid = System.Drawing.Color.LightSteelBlue;
			this.TimeTable.ColorGroup = galriTra.Controls.EColorGroup.Background;
			this.TimeTable.ColorHeader = System.Drawing.Color.Azure;
			this.TimeTable.ColorMain = System.Drawing.Color.SteelBlue;
			this.TimeTable.ColorText = System.Drawing.Color.Gray;
			this.TimeTable.Fill2In1 = true;
			this.TimeTable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.TimeTable.Location = new System.Drawing.Point(8, 26);
			this.TimeTable.Name = "TimeTable";
			this.TimeTable.Size = new System.Drawing.Size(568, 200);
			this.TimeTable.TabIndex = 0;
			this.TimeTable.UseColorGroup = false;
			this.TimeTable.UseFill2 = false;
			this.TimeTable.WithMinutes = true;
			// 
			// lblCaption
			// 
			this.lblCaption.AutoSize = true;
			this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblCaption.ForeColor = System.Drawing.Color.Gray;
			this.lblCaption.Location = new System.Drawing.Point(7, 6);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(161, 13);
			this.lblCaption.TabIndex = 1;
			this.lblCaption.Text = "#Рабочее время сотрудников:";
			// 
			// HControl
			// 
			this.HControl.Anchor = (AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.HControl.ColorGroup = galriTra.Controls.EColorGroup.Safety;
			this.HControl.Location = new System.Drawing.Point(0, 243);
			this.HControl.Name = "HControl";
			this.HControl.Size = new System.Drawing.Size(584, 221);
			this.HControl.Source = ((lanvaria.Objects.CHolidaysObject)(resources.GetObject("HControl.Source")));
			this.HControl.TabIndex = 2;
			// 
			// WeekWorkTimeControl
			// 
			this.Controls.Add(this.HControl);
			this.Controls.Add(this.lblCaption);
			this.Controls.Add(this.TimeTable);
			this.Name = "WeekWorkTimeControl";
			this.Size = new System.Drawing.Size(584, 464);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region [METHODS]

		/// <summary>
		/// Replaces the designer caption with the text stored under the prefix plus "time", falling
		/// back to the built-in text.
		/// </summary>
		private void SetLanguage()
		{
			lblCaption.Text = Lang.Get(m_LangPref + "time", "Рабочее время сотрудников:");
		}

		#endregion [METHODS]

		#region ISettingItem - реализация интерфейса

		//событие - сигнал об изменении настройки
		public event MethodInvoker OnModified;

		//цвет, примененный к тексту настройки
		public Color ColorLabelText { set { lblCaption.ForeColor = value; } }

		//цвет, примененный к неактивной области настройки
		public Color ColorElementDisabledBack { set{} }

		//ссылка на "главную" активную контрол (или на панель с активными контролами) - применяется для назначения правильного табстопа в панели с настройками
		public Control MainControl { get { return TimeTable; } }

		//значение, заключенное в настройке (значение напрямую зависит от конфигурации настройки)
		public object Value
		{
			get
			{
				// Index 0 holds the periods serialized with ToXml and index 1 holds HControl's
				// holidays object, the order the setter reads them back in.
				ArrayList r = new ArrayList();
				r.Add(TimeTable.GetPeriods1().ToXml());
				r.Add(HControl.Source);
				return r;
			}
			set
			{
				// Requires an ArrayList with a string at index 0 and a CHolidaysObject at index 1,
				// as the getter builds; any other shape fails on these casts. The XML is parsed
				// into a fresh CTimePeriods before it reaches the grid.
				ArrayList p = (ArrayList)value;
				CTimePeriods tp = new CTimePeriods();
				tp.FromXml((String)p[0]);
				TimeTable.SetPeriods1(tp);
				TimeTable.Redraw();
				HControl.Source = (CHolidaysObject)p[1];
			}
		}

		//цвет фона панели с настройкой
		public Color ColorBack { set { this.BackColor = value; } }

		public bool Checked { get { return false; } set { } }

		public Color ColorElementBorder { set { } }

		public Color ColorElementText { set { } }

		public Color ColorElementBack { set { } }

		#endregion ISettingItem - реализация интерфейса
	}
}
