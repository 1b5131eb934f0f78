namespace galriTra.CallCenter.Tasks
{
    partial class TaskScheduleControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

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
            this.lblTitle.Size = new System.Drawing.Size(117, 16);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "#Расписание задачи:";
            // 
            // Timetable
            // 
            this.Timetable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Timetable.ColorBack = System.Drawing.Color.White;
            this.Timetable.ColorDisabledBack = System.Drawing.Color.White;
            this.Timetable.ColorFill1 = System.Drawing.Color.Teal;
            this.Timetable.ColorFill2 = System.Drawing.Color.Yellow;
            this.Timetable.ColorGrid = System.Drawing.Color.LightSteelBlue;
            this.Timetable.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.Timetable.ColorHeader = System.Drawing.Color.Azure;
            this.Timetable.ColorMain = System.Drawing.Color.SteelBlue;
            this.Timetable.ColorText = System.Drawing.Color.Gray;
            this.Timetable.Fill2In1 = true;
            this.Timetable.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Timetable.Location = new System.Drawing.Point(8, 16);
            this.Timetable.Name = "Timetable";
            this.Timetable.Size = new System.Drawing.Size(616, 176);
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

        }

        #endregion

        private Controls.lanvariaLabel lblTitle;
        private Controls.PreciseTimetableControl Timetable;

    }
}
