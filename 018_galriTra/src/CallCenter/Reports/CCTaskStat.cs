/*
 * Shows how answers to one call task's talk script are spread, one script object at a time.
 * ClientShow calls RefreshData, which looks up the task by TaskID and loads its talk script into a
 * select-only script redactor. Picking a radio, check or text object in that script and picking it
 * again loads its results from ClientStatic.CP into a circle diagram, a histogram or a text grid.
 * The results are narrowed by the filter set through ICCTaskFilter. Double-clicking a chart item
 * raises DiagramDblClick, and the bottom bar's buttons switch views, follow a transfer to the next
 * object, or export.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Management.ScriptRedactors;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk;

namespace galriTra.CallCenter.Reports
{
    /// <summary>
    /// Summary description for TaskStatPanel.
    /// </summary>
    public class CCTaskStat : UserControl, IClientKeyDown, ICCTaskFilter, IClientControl
    {
        private System.Windows.Forms.Panel pnlTop;
        private galriTra.Controls.lanvariaButtonBar pnlBottom;
        private System.Windows.Forms.Panel pnlFill;
        private galriTra.Controls.lanvariaLabel lblAnswers;
        private System.Windows.Forms.Panel pnlQuestion;
        private System.Windows.Forms.Panel pnlContainer;
        /// <summary>
        /// Required designer variable.
        /// </summary> 
        private System.ComponentModel.Container components;
        private galriTra.Controls.lanvariaLabel lblQuest;
       
		/// <summary>
		/// Circle diagram for radio-dialog results; it starts hidden and is shown only through
		/// ChangeFrameVisibility.
		/// </summary>
		private lanvariaHistogramm histogram;
		private lanvariaCircleDiagramm circDiag;
		
        /// <summary>
        /// Task whose script and results are shown; every server query in this class uses it.
        /// </summary>
        private Guid m_taskID = Guid.Empty;
       
        /// <summary>
        /// Rows bound to grdText; LoadTextTable clears and refills this list each time rather than
        /// creating a new one.
        /// </summary>
        private ArrayList alTextTable = new ArrayList();
        private galriTra.Controls.lanvariaLabel lblQuestCaption;
        /// <summary>
        /// View that was visible when the script redactor was opened; btnSelect_Click restores it
        /// when the redactor is closed again.
        /// </summary>
        private ECCTaskStatFrame lastVisibleFrame;
        private galriTra.Management.ScriptRedactors.ScriptRedactor talkScript;
        private System.Windows.Forms.Panel pnlDiagram;
        /// <summary>
        /// TableId of the object whose results were loaded last; it is sent as the card id in
        /// DiagramDblClick.
        /// </summary>
        private Guid m_CardID = Guid.Empty;
        
        public Guid TaskID
        {
            get{ return m_taskID; }
            // A new task flags a reload of the script, but setting the same id again leaves the
            // flag untouched.
            set 
            {   NeedRefresh = (m_taskID != value);
                m_taskID = value; 
            }
        }

        /// <summary>
        /// Starts true so the first RefreshData loads the script; RefreshData clears it at the end
        /// of each pass, whatever the outcome.
        /// </summary>
        private bool NeedRefresh = true;
        /// <summary>
        /// Prefix joined to every screen-specific language key, e.g. "cli.modules.cc.reports." +
        /// "notselected".
        /// </summary>
        private string m_LangPref = "cli.modules.cc.reports.";
        /// <summary>
        /// Object picked once in the script and waiting for a second pick to load its results; it
        /// is reset to null after results load.
        /// </summary>
        private lanvaria.Service.ScriptLogicSpace.CObjectH lastSelectedObject;
        /// <summary>
        /// Object whose results are on screen; Next follows its Transfer, and ApplyFilter reloads
        /// it.
        /// </summary>
        private lanvaria.Service.ScriptLogicSpace.CObjectH prevSelectedObject;
        
        /// <summary>
        /// Raised with CDetailCardData(card id, item index, 1 for the circle diagram or 2 for the
        /// histogram).
        /// </summary>
        public event TaskStatDetailEventHandler DiagramDblClick;
        
        public CCTaskStat()
		{
			// Order matters: InitializeGridControl needs grdText from InitializeComponent, and
			// SetLanguage writes the caption of the column InitializeGridControl creates.
			InitializeComponent();
			InitializeGridControl();
            SetLanguage();
            string strName = "";
            
            // Tags 11 (Back), 12 (Choice), 13 (Next) and 1 (Export) are the values
            // pnlBottom_OnButtonPressed switches on; ChangeButtonName and ChangeButtonEnable use
            // the same numbers.
            strName = lanvaria.Objects.Lang.Get("cli.buttons.back", "Назад");
            pnlBottom.LeftButtons.Add(new ButtonProperty(strName, "", System.Windows.Forms.Keys.None, 11));
            
            strName = lanvaria.Objects.Lang.Get("cli.buttons.choice", "Выбор");
            pnlBottom.LeftButtons.Add(new ButtonProperty(strName, "", System.Windows.Forms.Keys.None, 12));
            
            strName = lanvaria.Objects.Lang.Get("cli.buttons.next", "Далее");
            pnlBottom.LeftButtons.Add(new ButtonProperty(strName, "", System.Windows.Forms.Keys.None, 13));
            
            strName = lanvaria.Objects.Lang.Get("cli.buttons.export", "Экспорт");
            pnlBottom.RightButtons.Add(new ButtonProperty(strName, "F10", System.Windows.Forms.Keys.F10, 1));
            
            // The script redactor is built in code, not in InitializeComponent, then added to
            // pnlContainer hidden; it is shown only when Choice is pressed.
            talkScript = new galriTra.Management.ScriptRedactors.ScriptRedactor(galriTra.Controls.EColorGroup.Green);
            talkScript.ActiveUserName = lanvaria.Objects.Lang.Get(m_LangPref + "defaultusername", "Администратор");
            talkScript.BackColor = System.Drawing.Color.White;
            talkScript.ColorBack = System.Drawing.Color.White;
            talkScript.ColorBackObjGrad1 = System.Drawing.Color.White;
            talkScript.ColorBackObjGrad2 = System.Drawing.Color.LightSteelBlue;
            talkScript.ColorLineDefault = System.Drawing.Color.Gray;
            talkScript.ColorLineFalse = System.Drawing.Color.DarkRed;
            talkScript.ColorLineMenu = System.Drawing.Color.Gray;
            talkScript.ColorLineNormal = System.Drawing.Color.Gray;
            talkScript.ColorLineSign = System.Drawing.Color.Black;
            talkScript.ColorLineSignBack = System.Drawing.Color.LightYellow;
            talkScript.ColorLineSignFont = System.Drawing.Color.Black;
            talkScript.ColorLineTrue = System.Drawing.Color.DarkGreen;
            talkScript.ColorMovingObjectBorder = System.Drawing.Color.FromArgb(0, 255, 255, 127);
            talkScript.ColorMovingTransferNo = System.Drawing.Color.FromArgb(0, 0, 255, 255);
            talkScript.ColorMovingTransferYes = System.Drawing.Color.FromArgb(0, 255, 127, 255);
            talkScript.ColorObjectBorder = System.Drawing.Color.Black;
            talkScript.ColorSelectedObjectBorder = System.Drawing.Color.Black;
            talkScript.ColorSelectionDashedRect = System.Drawing.Color.Black;
            talkScript.ColorTitleFont = System.Drawing.Color.Black;
            talkScript.DefaultLineType = lanvaria.Objects.ETransferLineType.Straight;
            talkScript.LineSignFont = new System.Drawing.Font("Arial", 7F);
            talkScript.Location = new System.Drawing.Point(312, 8);
            talkScript.MaxTitleWidth = 150;
            talkScript.ModifiedFlag = false;
            talkScript.Name = "talkScript";
            talkScript.ObjectSizeX = 32;
            talkScript.ObjectSizeY = 32;
            talkScript.ScriptType = lanvaria.Service.ScriptLogicSpace.EScriptType.SCRIPT_TALK;
            talkScript.SchemaMaxHeight = 350;
            talkScript.SchemaMaxWidth = 350;
            talkScript.ScriptH = null;
            talkScript.ScrollAdd = 100;
            talkScript.ScrollPixel = 1;
            talkScript.ScrollSmall = 20;
            talkScript.Size = new System.Drawing.Size(112, 104);
            talkScript.TabIndex = 2;
            talkScript.TitleFont = new System.Drawing.Font("Arial", 8F);
            talkScript.Visible = false;
            // The redactor's selection-change event is routed to talkScript_OnClickedObject, which
            // decides whether a pick only shows the question or loads its results.
            talkScript.OnChangeSelection += new ChangeSelection_handler(this.talkScript_OnClickedObject);
            pnlContainer.Controls.Add(talkScript);
            // The question panel's colour is looked up from the shared report colour group,
            // indexed by the enum value, and the button bar uses the same group.
            EColorGroup cg = BaseReportControl.ColorGroup;
            pnlQuestion.BackColor = ClientColors.c_FilterPanelLevel2[(int)cg];
            pnlBottom.ColorGroup = cg;
		}
        /// <summary>
        /// Set when the radio results hold a row with variant -1; the circle diagram's double-click
        /// handler then shifts item indexes down by one.
        /// </summary>
        private bool not_selected = false;
        
        private galriTra.Controls.lanvariaGridUI grdText;
        private galriTra.Controls.OGrid2.CDataColumn gridColumnText;
        /// <summary>
        /// Sets up the grid's single column, bound to CTextTableRow.Text, and turns sorting off so
        /// rows keep the order the server returned.
        /// </summary>
        private void InitializeGridControl()
        {
            this.gridColumnText = new galriTra.Controls.OGrid2.CDataColumn("", "Text");
            grdText.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { gridColumnText };
            grdText.AllowSort = false;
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
        /// <summary>
        /// Designer layout: the circle diagram, histogram and grid are all stacked in pnlContainer
        /// and start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CCTaskStat));
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlQuestion = new System.Windows.Forms.Panel();
            this.lblQuest = new galriTra.Controls.lanvariaLabel();
            this.lblQuestCaption = new galriTra.Controls.lanvariaLabel();
            this.pnlBottom = new galriTra.Controls.lanvariaButtonBar();
            this.pnlFill = new System.Windows.Forms.Panel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.circDiag = new galriTra.Controls.lanvariaCircleDiagramm();
            this.histogram = new galriTra.Controls.lanvariaHistogramm();
            this.grdText = new galriTra.Controls.lanvariaGridUI();
            this.lblAnswers = new galriTra.Controls.lanvariaLabel();
            this.pnlTop.SuspendLayout();
            this.pnlQuestion.SuspendLayout();
            this.pnlFill.SuspendLayout();
            this.pnlContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.pnlQuestion);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(640, 88);
            this.pnlTop.TabIndex = 0;
            // 
            // pnlQuestion
            // 
            this.pnlQuestion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlQuestion.BackColor = System.Drawing.Color.FromArgb(((byte)(242)), ((byte)(242)), ((byte)(228)));
            this.pnlQuestion.Controls.Add(this.lblQuest);
            this.pnlQuestion.Controls.Add(this.lblQuestCaption);
            this.pnlQuestion.Location = new System.Drawing.Point(16, 8);
            this.pnlQuestion.Name = "pnlQuestion";
            this.pnlQuestion.Size = new System.Drawing.Size(608, 80);
            this.pnlQuestion.TabIndex = 0;
            // 
            // lblQuest
            // 
            this.lblQuest.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblQuest.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblQuest.ForeColor = System.Drawing.Color.DimGray;
            this.lblQuest.Location = new System.Drawing.Point(24, 24);
            this.lblQuest.Name = "lblQuest";
            this.lblQuest.Size = new System.Drawing.Size(568, 56);
            this.lblQuest.TabIndex = 1;
            // 
            // lblQuestCaption
            // 
            this.lblQuestCaption.AutoSize = true;
            this.lblQuestCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblQuestCaption.Location = new System.Drawing.Point(8, 8);
            this.lblQuestCaption.Name = "lblQuestCaption";
            this.lblQuestCaption.Size = new System.Drawing.Size(101, 13);
            this.lblQuestCaption.TabIndex = 0;
            this.lblQuestCaption.Text = "#Текущий вопрос:";
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackColor = System.Drawing.Color.White;
            this.pnlBottom.ButtonHeight = 24;
            this.pnlBottom.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlBottom.Location = new System.Drawing.Point(0, 421);
            this.pnlBottom.MaxWidth = 110;
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlBottom.Size = new System.Drawing.Size(640, 59);
            this.pnlBottom.TabIndex = 1;
            this.pnlBottom.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.pnlBottom_OnButtonPressed);
            // 
            // pnlFill
            // 
            this.pnlFill.Controls.Add(this.pnlContainer);
            this.pnlFill.Controls.Add(this.lblAnswers);
            this.pnlFill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFill.Location = new System.Drawing.Point(0, 88);
            this.pnlFill.Name = "pnlFill";
            this.pnlFill.Size = new System.Drawing.Size(640, 333);
            this.pnlFill.TabIndex = 2;
            // 
            // pnlContainer
            // 
            this.pnlContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlContainer.Controls.Add(this.circDiag);
            this.pnlContainer.Controls.Add(this.histogram);
            this.pnlContainer.Controls.Add(this.grdText);
            this.pnlContainer.Location = new System.Drawing.Point(16, 28);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(608, 301);
            this.pnlContainer.TabIndex = 1;
            // 
            // circDiag
            // 
            this.circDiag.BackColor = System.Drawing.Color.White;
            this.circDiag.CaptionText = "";
            this.circDiag.ColorBorder = System.Drawing.Color.White;
            this.circDiag.ColorBoxBorder = System.Drawing.Color.DimGray;
            this.circDiag.ColorMain = System.Drawing.Color.FromArgb(((byte)(191)), ((byte)(186)), ((byte)(111)));
            this.circDiag.ColorText = System.Drawing.Color.Gray;
            this.circDiag.DiscWidthCoef = 0.06F;
            this.circDiag.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.circDiag.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.circDiag.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.circDiag.Location = new System.Drawing.Point(32, 24);
            this.circDiag.Name = "circDiag";
            this.circDiag.RadiusCoef = 0.6F;
            this.circDiag.ShowCaption = true;
            this.circDiag.ShowLegend = true;
            this.circDiag.ShowSignatures = true;
            this.circDiag.Size = new System.Drawing.Size(96, 88);
            this.circDiag.StartAngle = 20F;
            this.circDiag.TabIndex = 1;
            this.circDiag.Visible = false;
            this.circDiag.Z_Angle = 0F;
            this.circDiag.OnItemDblClicked += new galriTra.Controls.ItemSelected_handler(this.circDiag_OnItemDblClicked);
            // 
            // histogram
            // 
            this.histogram.BackColor = System.Drawing.Color.White;
            this.histogram.BottomOffset = 60F;
            this.histogram.CaptionText = "";
            this.histogram.ColorBorder = System.Drawing.Color.White;
            this.histogram.ColorBoxBorder = System.Drawing.Color.DimGray;
            this.histogram.ColorCoordinatesLine = System.Drawing.Color.FromArgb(((byte)(191)), ((byte)(186)), ((byte)(111)));
            this.histogram.ColorGrid = System.Drawing.Color.LightGray;
            this.histogram.ColorMain = System.Drawing.Color.FromArgb(((byte)(191)), ((byte)(186)), ((byte)(111)));
            this.histogram.ColorMain2 = System.Drawing.Color.FromArgb(((byte)(175)), ((byte)(206)), ((byte)(143)));
            this.histogram.ColorMain3 = System.Drawing.Color.FromArgb(((byte)(175)), ((byte)(206)), ((byte)(143)));
            this.histogram.ColorMain4 = System.Drawing.Color.FromArgb(((byte)(175)), ((byte)(206)), ((byte)(143)));
            this.histogram.ColorMain5 = System.Drawing.Color.FromArgb(((byte)(175)), ((byte)(206)), ((byte)(143)));
            this.histogram.ColorText = System.Drawing.Color.Gray;
            this.histogram.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.histogram.FontCoord = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.histogram.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.histogram.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.histogram.JoinedScale = true;
            this.histogram.LeftRightFieldCoef = 2F;
            this.histogram.Legend = ((System.Collections.Specialized.StringCollection)(resources.GetObject("histogram.Legend")));
            this.histogram.LighterPercent = 20;
            this.histogram.Location = new System.Drawing.Point(160, 16);
            this.histogram.Name = "histogram";
            this.histogram.ShowCaption = true;
            this.histogram.Size = new System.Drawing.Size(136, 88);
            this.histogram.TabIndex = 0;
            this.histogram.Type = galriTra.Controls.EHistogrammType.BarsHorizontal;
            this.histogram.Visible = false;
            this.histogram.WidthEmptyToBoxCoef = 1.3F;
            this.histogram.OnItemDblClicked += new galriTra.Controls.ItemSelectedHistogramm_handler(this.histogram_OnItemDblClicked);
            // 
            // grdText
            // 
            this.grdText.AllowColumnResize = true;
            this.grdText.AllowSort = true;
            this.grdText.AllowToolTip = false;
            this.grdText.BackColor = System.Drawing.Color.White;
            this.grdText.BorderColor = System.Drawing.Color.FromArgb(((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.grdText.BorderWidth = 1;
            this.grdText.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.grdText.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdText.DataSource = null;
            this.grdText.DisabledBackColor = System.Drawing.Color.FromArgb(((byte)(235)), ((byte)(240)), ((byte)(220)));
            this.grdText.DisabledForeColor = System.Drawing.Color.Gray;
            this.grdText.DrawLines = false;
            this.grdText.FocusedColumn = null;
            this.grdText.HeaderColor = System.Drawing.Color.FromArgb(((byte)(15)), ((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.grdText.HeaderHeight = 22;
            this.grdText.HighLightColor = System.Drawing.Color.FromArgb(((byte)(248)), ((byte)(251)), ((byte)(245)));
            this.grdText.HoverColor = System.Drawing.Color.FromArgb(((byte)(40)), ((byte)(152)), ((byte)(192)), ((byte)(109)));
            this.grdText.LineColor = System.Drawing.Color.FromArgb(((byte)(235)), ((byte)(240)), ((byte)(220)));
            this.grdText.LoadColumnWidthFromRegistry = true;
            this.grdText.Location = new System.Drawing.Point(248, 96);
            this.grdText.MultiSelect = false;
            this.grdText.Name = "grdText";
            this.grdText.SelectColor = System.Drawing.Color.FromArgb(((byte)(229)), ((byte)(239)), ((byte)(218)));
            this.grdText.Size = new System.Drawing.Size(336, 160);
            this.grdText.SplitterColor = System.Drawing.Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)), ((byte)(0)));
            this.grdText.SplitterDownColor = System.Drawing.Color.FromArgb(((byte)(51)), ((byte)(0)), ((byte)(0)), ((byte)(0)));
            this.grdText.TabIndex = 8;
            this.grdText.Text = "grdText";
            this.grdText.TopPixel = 0;
            this.grdText.TopRowIndex = 0;
            this.grdText.Visible = false;
            // 
            // lblAnswers
            // 
            this.lblAnswers.AutoSize = true;
            this.lblAnswers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblAnswers.Location = new System.Drawing.Point(16, 8);
            this.lblAnswers.Name = "lblAnswers";
            this.lblAnswers.Size = new System.Drawing.Size(139, 13);
            this.lblAnswers.TabIndex = 0;
            this.lblAnswers.Text = "#Распределение ответов:";
            // 
            // CCTaskStat
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlFill);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlTop);
            this.Name = "CCTaskStat";
            this.Size = new System.Drawing.Size(640, 480);
            this.pnlTop.ResumeLayout(false);
            this.pnlQuestion.ResumeLayout(false);
            this.pnlQuestion.PerformLayout();
            this.pnlFill.ResumeLayout(false);
            this.pnlFill.PerformLayout();
            this.pnlContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#region Language

		/// <summary>
		/// Установка языка для визуальных компонентов
		/// </summary>
		private void SetLanguage()
		{
            // Replaces the designer's placeholder captions with localized text, with the Russian
            // strings as fallbacks when a key is missing.
            lblQuestCaption.Text = Lang.Get(m_LangPref + "label.currentquestion", "Текущий вопрос:");
            this.gridColumnText.Caption = Lang.Get(m_LangPref + "table.text", "Текст");
            lblAnswers.Text = Lang.Get(m_LangPref + "label.answers", "Распределение ответов:");
		}
		#endregion Language


        /// <summary>
        /// Reloads the script only when the task changed since the last pass. Buttons are enabled
        /// only when the task names a talk script.
        /// </summary>
        private void RefreshData()
        {
            // Without a client connection nothing is loaded, but NeedRefresh is still cleared
            // below.
            if (ClientStatic.CP != null)
            {
                try
                {
                    // After a diagram double-click the next refresh is skipped once, so the chart
                    // on screen stays as it was.
                    if (!m_FromDiagram)
                    {
                        Task talkTask = ClientStatic.CP.CallTask_Get(m_taskID);
                        if (talkTask != null)
                        {
                            // Reloading the script hides and clears every view, so this runs only
                            // for a new task and not on every show.
                            if (NeedRefresh)
                                 LoadScript(talkTask.Parameters.TalkScript, talkTask.IdProject);
                            // An empty script name, or an unknown task in the else branch,
                            // disables Back, Choice and Next.
                            ChangeButtonsEnable(talkTask.Parameters.TalkScript != string.Empty);
                        }
                        else ChangeButtonsEnable(false);
                    }
                    // Reset here, so only the one refresh after a double-click is skipped.
                    m_FromDiagram = false;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("lanvariaCallCenter",ex);                    
                }
            }
            // Cleared after each pass, even when the connection was missing or the load threw.
            NeedRefresh = false;
        }

        /// <summary>
        /// Clears all result views and puts the new script into the redactor in selection-only
        /// mode. It also resets the Choice button caption, since the redactor ends up hidden.
        /// </summary>
        private void LoadScript(String talkScriptName, Guid projectId)
		{
            talkScript.Hide();
            // The redactor is kept hidden while it loads and stays hidden until Choice toggles it
            // on.
            talkScript.InitSelfForSelectingOnly(EScriptType.SCRIPT_TALK, talkScriptName, projectId);
 			histogram.Items.Clear();
			circDiag.Items.Clear();
			histogram.Hide();
			circDiag.Hide();
            grdText.Hide();            
			string buttonName = Lang.Get("cli.buttons.choice", "Выбор");
            this.pnlBottom.ChangeButtonName(12, buttonName);
		}

        /// <summary>
        /// Each server row is {variant index, count}. An index of -1 becomes a "not selected"
        /// slice, and any other index picks the label of that radio pair. E.g. rows {-1,3},{0,5}
        /// give slices "Не выбран"=3 and the first pair's label=5.
        /// </summary>
        private void LoadDiagram(lanvaria.Service.ScriptLogicSpace.CObjectHDlgRadio obj)
        {
            try
            {
                // Results are queried for this task and this object's table, narrowed by the
                // current filter; m_Filter may still be null if no filter was applied.
                ArrayList local_table = ClientStatic.CP.CallCenter_GetTalkCardResult_Simple(TaskID, obj.TableId, EObjectH.OH_DlgRadio, m_Filter);
                m_CardID = obj.TableId;
                circDiag.Items.Clear();
                lanvariaCircleDiagrammItem newItem = null;
                // Reset per load so a leftover flag from a previous object cannot shift indexes
                // for this one.
                not_selected = false;
                foreach (object[] arr in local_table)
                {
                    int var = (int)arr[0];
                    int count = (int)arr[1];
                    if (var == -1) not_selected = true;
                    string notSelect = Lang.Get(m_LangPref + "notselected", "Не выбран");
                    // The count slot arr[1] is cast again here; the local count is not used.
                    newItem = new lanvariaCircleDiagrammItem(
                       var == -1?notSelect : ((CRadioPair)obj.RadioPairs.Arr[var]).RadioLabel,
                       (int)arr[1]
                   );
                    circDiag.Items.Add(newItem);
                }
                // The question text is set only when the whole load succeeds; on an exception the
                // old text and any slices added so far stay on screen.
                lblQuest.Text = obj.StaticMessage;
            }
            catch (Exception ex)
            {
                ClientStatic.Log("TaskStatPanel.LoadDiagram", ex);
            }
        }
        /// <summary>
        /// Same as LoadDiagram but for check dialogs. Every variant index must fall inside
        /// CheckVariants, because no -1 row is handled here and a bad index ends the load through
        /// the catch.
        /// </summary>
        private void LoadHistogram(lanvaria.Service.ScriptLogicSpace.CObjectHDlgCheck obj)
        {
            try
            {
                ArrayList local_table = ClientStatic.CP.CallCenter_GetTalkCardResult_Simple(TaskID, obj.TableId, EObjectH.OH_DlgCheck, m_Filter);
                m_CardID = obj.TableId;
                histogram.Items.Clear();
                lanvariaHistogrammItem newItem = null;
                foreach (object[] arr in local_table)
                {
                    int var = (int)arr[0];
                    int count = (int)arr[1];
                    newItem = new lanvariaHistogrammItem(
                       ((CCheckString)obj.CheckVariants.Arr[var]).CheckLabel,
                       (int)arr[1]
                   );
                    histogram.Items.Add(newItem);
                }
                lblQuest.Text = obj.StaticMessage;
            }
            catch (Exception ex)
            {
                ClientStatic.Log("TaskStatPanel.LoadHistogram", ex);                
            }
        }
        /// <summary>
        /// Each row {tag, text} is shown as one line "[tag]  text"; e.g. {"a","b"} becomes "[a]
        /// b".
        /// </summary>
        private void LoadTextTable(lanvaria.Service.ScriptLogicSpace.CObjectHDlgText obj)
        {
            // Begin and end data update bracket the reload, and the end call is in finally so the
            // grid leaves update mode even when the query throws.
            grdText.BeginDataUpdate();
            try
            {
                alTextTable.Clear();
                grdText.DataSource = null;
                // The data source is detached before the server call, so on failure the grid is
                // left empty, not bound to a half-cleared list.
                ArrayList local_table = ClientStatic.CP.CallCenter_GetTalkCardResult_Simple(TaskID, obj.TableId, EObjectH.OH_DlgText, m_Filter);
                m_CardID = obj.TableId;
                for (int i = 0; i < local_table.Count; i++)
                {
                    object[] t = (object[])local_table[i];
                    alTextTable.Add(new CTextTableRow("[" + ((string)t[0]) + "]  " + ((string)t[1])));
                }

                // The grid is bound again only after the list is completely filled.
                this.grdText.DataSource = alTextTable;
                this.lblQuest.Text = obj.StaticMessage;
                

            }
            catch (Exception ex)
            {
                ClientStatic.Log("TaskStatPanel.LoadLoadTextTable", ex);
            }
            finally
            {
                grdText.EndDataUpdate();
            }
        }

        /// <summary>
        /// Toggles between the script redactor and the last result view, and swaps the Choice
        /// button's caption between "Hide" and "Choice" to match.
        /// </summary>
        private void btnSelect_Click()
        {
            string buttonName;
            if (!talkScript.Visible)
            {
                ChangeFrameVisibility(ECCTaskStatFrame.TalkRedactor);
                buttonName = Lang.Get("cli.buttons.hide", "Скрыть");
                this.pnlBottom.ChangeButtonName(12, buttonName);
            }
            else
            {
                // If no result view was visible when the redactor opened, lastVisibleFrame is None
                // and closing the redactor hides everything.
                ChangeFrameVisibility(this.lastVisibleFrame);
                buttonName = Lang.Get("cli.buttons.choice", "Выбор");
                this.pnlBottom.ChangeButtonName(12, buttonName);
            }
        }
        /// <summary>
        /// Reads the Transfer property of the object on screen through reflection, because the
        /// shown code gives it only as a CObjectH. If Transfer holds another object, that object's
        /// results are loaded and the redactor scrolls to it. Otherwise the redactor is toggled
        /// open so the user can pick one. With nothing shown yet, nothing happens.
        /// </summary>
        private void btnNext_Click()
        {
            if (prevSelectedObject != null)
            {
                Type t = prevSelectedObject.GetType();
                PropertyInfo trans = t.GetProperty("Transfer");
                if (trans != null)
                {
                    object transfered = trans.GetValue(prevSelectedObject, null);
                    // A null or non-object Transfer falls to btnSelect_Click; Next is disabled
                    // while the redactor is visible, so that toggle opens it.
                    if (transfered is lanvaria.Service.ScriptLogicSpace.CObjectH)
                    {
                        talkScript_OnChangeSelection(transfered as lanvaria.Service.ScriptLogicSpace.CObjectH);
                        talkScript.Locate(transfered as lanvaria.Service.ScriptLogicSpace.CObjectH);
                    }
                    else
                        btnSelect_Click();
                }
                else btnSelect_Click();
            }
        }

        /// <summary>
        /// Dispatches the bottom bar's button tags. Back (11) is accepted but does nothing in this
        /// control.
        /// </summary>
        private void pnlBottom_OnButtonPressed(object Tag)
        {
            switch((int)Tag)
            {
                case 1:
                    DoExport();
                    break;
                case 12:
                    btnSelect_Click();
                    break;
                case 13:
                    btnNext_Click();
                    break;
                case 11:
                    break;
            }
        }

		#region Framework

		#region Question changed

        private void statPanel_TalkQuestionChange(string question)
		{
			lblQuest.Text = question;
		}

		#endregion Question changed

		#region Visibility changes

        /// <summary>
        /// Shows one frame docked to fill the container and hides the rest. It first re-enables
        /// Back, Choice and Next; only the redactor frame disables Back and Next again.
        /// </summary>
        private void ChangeFrameVisibility(ECCTaskStatFrame frame)
		{
            this.pnlBottom.ChangeButtonEnable(11, true);
            this.pnlBottom.ChangeButtonEnable(12, true);
            this.pnlBottom.ChangeButtonEnable(13, true);
            
            switch (frame)
			{
                case ECCTaskStatFrame.circleDiagramm:
					circDiag.Dock = DockStyle.Fill;
					circDiag.Show();
					circDiag.RefreshControl();
					histogram.Hide();
                    this.talkScript.Hide();
                    this.grdText.Hide();
					break;
                case ECCTaskStatFrame.histogramm:
					histogram.Dock = DockStyle.Fill;
					histogram.Show();
					histogram.RefreshControl();
					circDiag.Hide();
                    this.talkScript.Hide();
                    this.grdText.Hide();
					break;
                // The frame to return to is computed before the other views are hidden; after
                // hiding, all three checks would read false and yield None.
                case ECCTaskStatFrame.TalkRedactor:
					talkScript.Dock = DockStyle.Fill;
					talkScript.Show();
                    lastVisibleFrame = (circDiag.Visible) ? ECCTaskStatFrame.circleDiagramm :
                        ((histogram.Visible) ? ECCTaskStatFrame.histogramm:
                        ((grdText.Visible) ? ECCTaskStatFrame.TextTable : ECCTaskStatFrame.None));

					circDiag.Hide();
					histogram.Hide();
                    grdText.Hide();
                    // Back and Next stay disabled while the script is shown, so navigation works
                    // only from a result view.
                    this.pnlBottom.ChangeButtonEnable(11, false);
                    this.pnlBottom.ChangeButtonEnable(13, false);

                    break;                
                case ECCTaskStatFrame.TextTable:
                    grdText.Dock = DockStyle.Fill;
                    grdText.Show();
                    circDiag.Hide();
                    histogram.Hide();
                    this.talkScript.Hide();				
                    break;
                case ECCTaskStatFrame.None:
					grdText.Hide();
					circDiag.Hide();
					histogram.Hide();
                    this.talkScript.Hide();
                    break;
			}
		}
       
        /// <summary>
        /// Loads and shows the results for a radio, check or text object and resets the Choice
        /// caption. A null object does nothing, so ApplyFilter before any pick has no effect.
        /// </summary>
        private void talkScript_OnChangeSelection(CObject obj)
        {
            // For any other object type the question text is cleared, but it still becomes the
            // object Next follows.
            if (obj != null)
            {                
                if (obj is CObjectHDlgRadio)
                {
                    LoadDiagram(obj as CObjectHDlgRadio);
                    ChangeFrameVisibility(ECCTaskStatFrame.circleDiagramm);
                    string btnTransTxt = Lang.Get("cli.buttons.choice", "Выбор");
                    this.pnlBottom.ChangeButtonName(12, btnTransTxt);
                }
                else
                    if (obj is CObjectHDlgCheck)
                    {
                        LoadHistogram(obj as CObjectHDlgCheck);
                        ChangeFrameVisibility(ECCTaskStatFrame.histogramm);
                        string btnTransTxt = Lang.Get("cli.buttons.choice", "Выбор");
                        this.pnlBottom.ChangeButtonName(12, btnTransTxt);
                    }
                    else
                        if (obj is CObjectHDlgText)
                        {
                            LoadTextTable(obj as CObjectHDlgText);
                            ChangeFrameVisibility(ECCTaskStatFrame.TextTable);
                            string btnTransTxt = Lang.Get("cli.buttons.choice", "Выбор");
                            this.pnlBottom.ChangeButtonName(12, btnTransTxt);
                        }
                        else
                            lblQuest.Text = "";
                // Clearing the pending pick means the next click on the same object is treated as
                // a first pick again.
                lastSelectedObject = null;
                // Null when obj is not a CObjectH, and then Next does nothing.
                prevSelectedObject = obj as CObjectH;
            }
        }


        /// <summary>
        /// Set by the diagram double-click handlers and read once by RefreshData.
        /// </summary>
        private bool m_FromDiagram= false;

        #endregion Visibility changes

        #region Stat changes

         /// <summary>
         /// Passed unchanged with every results query; set through the property or
         /// ICCTaskFilter.ApplyFilter, and only the latter reloads the view.
         /// </summary>
         private CTaskStatData m_Filter;
         public CTaskStatData TaskStatFilter
         {
             get { return m_Filter; }
             set { m_Filter = value; }
         }
      

        #endregion Stat changes

		#endregion Framework

        #region Redactor form events

        /// <summary>
        /// Enables or disables Back, Choice and Next together; Export (1) is left alone.
        /// </summary>
        private void ChangeButtonsEnable(bool enabled)
        {
            this.pnlBottom.ChangeButtonEnable(11, enabled);
            this.pnlBottom.ChangeButtonEnable(12, enabled);
            this.pnlBottom.ChangeButtonEnable(13, enabled);
        }
        /// <summary>
        /// A first click on a question object only shows its text and remembers it; clicking the
        /// same object again loads its results. Simple dialog objects never load results: every
        /// click just shows their message under a "Message:" caption.
        /// </summary>
        private void talkScript_OnClickedObject(lanvaria.Objects.CObject obj)
        {
            if (obj == null) return;
            // The caption is reset on each click because the simple-dialog branch changes it to
            // "Message:".
            lblQuestCaption.Text =
                Lang.Get(m_LangPref + "label.currentquestion", "Текущий вопрос:");
            // Repeat click on the pending object. The same object reference is needed, not an
            // equal one.
            if (lastSelectedObject == obj && !(lastSelectedObject is CObjectHDlgSimple))
                talkScript_OnChangeSelection(obj);
            else
                if (obj is lanvaria.Service.ScriptLogicSpace.CObjectHDlgCheck)
                {
                    lblQuest.Text = (obj as lanvaria.Service.ScriptLogicSpace.CObjectHDlgCheck).StaticMessage;
                    lastSelectedObject = obj as lanvaria.Service.ScriptLogicSpace.CObjectH;
                    return;
                }
                else
                    if (obj is lanvaria.Service.ScriptLogicSpace.CObjectHDlgRadio)
                    {
                        lblQuest.Text = (obj as lanvaria.Service.ScriptLogicSpace.CObjectHDlgRadio).StaticMessage;
                        lastSelectedObject = obj as lanvaria.Service.ScriptLogicSpace.CObjectH;
                        return;
                    }
                    else
                        if (obj is lanvaria.Service.ScriptLogicSpace.CObjectHDlgText)
                        {
                            lblQuest.Text = (obj as lanvaria.Service.ScriptLogicSpace.CObjectHDlgText).StaticMessage;
                            lastSelectedObject = obj as lanvaria.Service.ScriptLogicSpace.CObjectH;
                            return;
                        }
                        else
                            if (obj is CObjectHDlgSimple)
                            {
                                // Only this branch uses the "Message:" caption, since a simple
                                // dialog shows text but collects no answers.
                                lblQuestCaption.Text =
                                    Lang.Get(m_LangPref + "label.message", "Сообщение:");
                                lblQuest.Text = (obj as lanvaria.Service.ScriptLogicSpace.CObjectHDlgSimple).StaticMessage;
                                lastSelectedObject = obj as lanvaria.Service.ScriptLogicSpace.CObjectH;
                                return;
                            }
                            else
                            {
                                // Other objects are still remembered, so a second click on one
                                // reaches talkScript_OnChangeSelection, which clears the text
                                // again.
                                lblQuest.Text = "";
                                lastSelectedObject = obj as lanvaria.Service.ScriptLogicSpace.CObjectH;
                            }
        }




        /// <summary>
        /// Maps a slice index back to a radio variant index. When the "not selected" slice came
        /// first in the server rows, slice 1 becomes variant 0 and that slice itself becomes -1.
        /// The event fires only when someone is subscribed.
        /// </summary>
        private void circDiag_OnItemDblClicked(lanvariaCircleDiagrammItem ACDI, int index)
        {
            if (DiagramDblClick!=null)
            {
                m_FromDiagram = true;
                // The statement under the if is only the decrement; the Invoke below runs in both
                // cases.
                if (not_selected) index--;
                    DiagramDblClick.Invoke(new CDetailCardData(m_CardID, index, 1));
            }
        }

        /// <summary>
        /// Histogram items map one to one onto check variants, so the index is passed unchanged,
        /// with type 2.
        /// </summary>
        private void histogram_OnItemDblClicked(lanvariaHistogrammItem hi, int index)
        {
            if (DiagramDblClick != null)
            {
                m_FromDiagram = true;
                DiagramDblClick.Invoke(new CDetailCardData(m_CardID, index, 2));
            }
        }

        #endregion


        #region Внутренние классы

        /// <summary>
        /// Views that ChangeFrameVisibility can show; None hides all of them.
        /// </summary>
        private enum ECCTaskStatFrame
        {
            None,
            circleDiagramm,
            histogramm,
            TalkRedactor,
            TextTable
        }

        /// <summary>
        /// Read-only row type for grdText; its Text property is what the grid's "Text" column binds
        /// to.
        /// </summary>
        private class CTextTableRow
        {
            public string Text{ get{ return m_Text;} }
            private string m_Text = "";

            public CTextTableRow(string text)
            {
                m_Text = text;
            }
        }
        #endregion



        #region Implement public Methods for IClientKeyDown

        /// <summary>
        /// Forwards main-form key presses to the button bar, which holds the F10 key registered for
        /// Export.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            this.pnlBottom.KeyDownFromMainForm(e);
        }

        #endregion

        #region Implement public Methods for ICCTaskFilter
        /// <summary>
        /// Stores the new filter and reloads the object on screen so its chart or table reflects
        /// the filter at once.
        /// </summary>
        void ICCTaskFilter.ApplyFilter(CTaskStatData filter)
        {
            m_Filter = filter;
            talkScript_OnChangeSelection(prevSelectedObject);
        }
        #endregion

        #region Реализация обработчиков вызова методов ClientShow и ClientHide из MainForm

		/// <summary>
		/// этот код будет выполнен после показа панели. служит для первоначального обновления статуса
		/// </summary>
		public void ClientShow() 
		{
			// Each time the panel is shown it re-checks the task, but the script is reloaded only
			// when TaskID changed.
			RefreshData();
		}
		/// <summary>
		/// Метод вызывается после того, как панель не центральная
		/// </summary>
		public void ClientHide() 
		{
		}
        #endregion


        /// <summary>
        /// Exports the visible view: the text grid as CSV, or the visible chart's image as JPEG.
        /// The grid is checked first. When only the script redactor is shown, ex stays empty and
        /// nothing happens.
        /// </summary>
        private void DoExport()
        {
            string s = "";
            string ex = "";
            if(grdText.Visible)
            {           
                s = Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
                ex="."+"csv";
            }
            else
                if(circDiag.Visible || histogram.Visible)
                {    s = "JPEG"; 
                    ex ="."+"jpg";
                
                }
            if (ex != "")
            {
                SaveFileDialog saveWindow = new SaveFileDialog();
                saveWindow.Title = Lang.Get(m_LangPref + "sfdheader", "Сохранить как");
                // E.g. "JPEG (*.jpg)|*.jpg": one description|pattern pair, which is why
                // FilterIndex is 1.
                saveWindow.Filter = s + " (*" + ex + ")|*" + ex;
                saveWindow.FilterIndex = 1;
                saveWindow.RestoreDirectory = false;
                saveWindow.CheckFileExists = false;
                saveWindow.CheckPathExists = true;
                // Drops the leading dot: ".csv" gives "csv" and ".jpg" gives "jpg".
                saveWindow.DefaultExt = ex.Substring(1, 3);

                if (saveWindow.ShowDialog() == DialogResult.OK)
                {
                    // Visibility is checked again to choose between the circle diagram's image and
                    // the histogram's.
                    if (ex == ".jpg")
                    {
                        Image img ;
                        if(circDiag.Visible)
                            img=circDiag.Image;
                        else
                            img=histogram.Image;
                        img.Save(saveWindow.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        
                    }
                    else
                        grdText.ExportToCsv(saveWindow.FileName);
                }
                // The dialog is disposed here whether or not the user confirmed, but only on the
                // normal path.
                saveWindow.Dispose();
            }
        }
     
    }
}
