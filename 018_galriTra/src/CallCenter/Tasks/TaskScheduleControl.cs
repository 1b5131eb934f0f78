/*
 * Shows a titled, minute-resolution timetable as an ISettingItem. Value reads and writes the
 * timetable's first set of periods. Some colour setters forward to the timetable, and the others
 * do nothing. OnModified subscribers are combined into the dl delegate.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
	public class TaskScheduleControl : System.Windows.Forms.UserControl, ISettingItem
	{
		private galriTra.Controls.lanvariaLabel lblTitle;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.PreciseTimetableControl Timetable;
		/// <summary>
		/// Multicast delegate that holds the OnModified subscribers.
		/// </summary>
		private MethodInvoker dl;
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		private string m_LangPref = "cli.modules.cc.tasks.";
		public TaskScheduleControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			SetLanguage();
			// Overrides the designer values: the second fill is turned off, and the colour group
			// decides the timetable colours.
			Timetable.UseFill2 = false;
			Timetable.Fill2In1 = false;
			Timetable.UseColorGroup = true;
			Timetable.ColorGroup = m_ColorGroup;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblTitle = new galriTra.Controls.lanvariaLabel();
			this.Timetable = new galriTra.Controls.PreciseTimetableControl();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblTitle.ForeColor = System.Drawing.Color.DimGray;
			this.lblTitle.Location = new System.Drawing.Point(8, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(116, 13);
			this.lblTitle.TabIndex = 1;
			this.lblTitle.Text = "#Расписание задачи:";
			// 
			// Timetable
			// 
			this.Timetable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.Timetable.ColorBack = System.Drawing.Color.White;
			this.Timetable.ColorDisabledBack = System.Drawing.Color.White;
			this.Timetable.ColorFill1 = System.Drawing.Color.Teal;
			this.Timetable.ColorFill2 = System.Drawing.Color.Yellow;
			this.Timetable.ColorGrid = System.Drawing.Color.LightSteelBlue;
			this.Timetable.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.Timetable.ColorHeader = System.Drawing.Color.Azure;
			this.Timetable.ColorMain = System.Drawing.Color.SteelBlue;
			this.Timetable.ColorText = System.Drawing.Color.Gray;
			this.Timetable.Fill2In1 = true;
			this.Timetable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Timetable.Location = new System.Drawing.Point(8, 16);
			this.Timetable.Name = "Timetable";
			this.Timetable.Size = new System.Drawing.Size(616, 180);
			this.Timetable.TabIndex = 2;
			this.Timetable.Tag = "";
			this.Timetable.UseColorGroup = false;
			this.Timetable.UseFill2 = false;
			this.Timetable.WithMinutes = true;
			// 
			// TaskScheduleControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.Timetable);
			this.Controls.Add(this.lblTitle);
			this.Name = "TaskScheduleControl";
			this.Size = new System.Drawing.Size(632, 200);
			this.Tag = "";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void SetLanguage()
		{
			lblTitle.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.timetable", "Расписание задачи:");
		}

        #region ISETTINGITEM
        public event MethodInvoker OnModified
        {
            // Delegate.Combine on a null dl returns the new handler, and removing the last handler
            // sets dl back to null.
            add { dl = (MethodInvoker)Delegate.Combine(dl, value); }
            remove { dl = (MethodInvoker)Delegate.Remove(dl, value); }
        }

		public Color ColorLabelText
		{
			set
			{
			}
		}

		public Color ColorElementDisabledBack
		{
			set
			{
				Timetable.ColorDisabledBack = value;
			}
		}

		public object Value
		{
			get
			{
				// Returns the timetable's first period set from GetPeriods1.
				return Timetable.GetPeriods1();
			}
			set
			{
				// Values that are not CTimePeriods, null among them, are silently ignored. A valid
				// set is stored and then redrawn so that it shows at once.
				if (value is CTimePeriods)
				{
					Timetable.SetPeriods1((CTimePeriods) value);
					Timetable.Redraw();
				}
			}
		}

		public Control MainControl
		{
			get
			{
				// The timetable, not this whole control, is exposed as the main control.
				return Timetable;
			}
		}

		public Color ColorBack
		{
			set
			{
			}
		}

		public bool Checked
		{
			get
			{
				// Always false, and the setter discards its value.
				return false;
			}
			set
			{
			}
		}

		public Color ColorElementBorder
		{
			set
			{
				// The border colour is mapped onto the timetable's main colour.
				Timetable.ColorMain = value;
			}
		}

		public Color ColorElementText
		{
			set
			{
			}
		}

		public Color ColorElementBack
		{
			set
			{
			}
		}
        #endregion
	}
}
