/*
 * Builds a call-center counter report: the user checks counters in one drop-down and may pick a
 * base counter in another, and the chosen counters are drawn as a circle diagram. Both drop-down
 * popup handlers reload all counters from the server into m_Counters. The checked-counter popup
 * records the checked counter Ids into m_Ids when it closes, and ShowDiagram, printing and the
 * refresh timer all read m_Ids. The timer runs only between ClientShow and ClientHide, and redraws
 * when a selected counter's value changes. Ctrl+P reaches the print handler through the button
 * bar.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Reports
{
	public class CCCounterReport : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
        #region Components

        private System.Windows.Forms.Panel pnlFilter;
        private lanvariaCircleDiagramm diagram;
        private lanvariaButtonBar lanvariaButtonBar1;
        private lanvariaComboBox2 cbxBaseCounter;
        private PrintDocument printDiagram;
        private lanvariaComboCheckSet cbxCounters;
        private Timer refreshTimer;
        private lanvariaButton btnShow;
        private lanvariaLabel lblBase;
        private lanvariaLabel lblCounters;
		private System.ComponentModel.IContainer components;

        #endregion

        /// <summary>
        /// Main color of the active color group, taken in the constructor.
        /// </summary>
        private Color m_Color;
        /// <summary>
        /// Last counter list loaded from the server; it is replaced by each popup handler and by
        /// ShowDiagram, and printing and the timer compare against it.
        /// </summary>
        private CounterCollection m_Counters;
		private string m_LangPref = "cli.modules.cc.reports.";
        /// <summary>
        /// Ids of the counters checked in cbxCounters; it is rebuilt on popup close and never set
        /// to null.
        /// </summary>
        private ArrayList m_Ids = new ArrayList();

		public CCCounterReport()
		{
			// Controls must exist before the language texts and colors below are applied to them.
			InitializeComponent();
			SetLanguage();

			// расскраска итем по группе
			EColorGroup USEGROUP = BaseReportControl.ColorGroup;

            #region ColorGroup Init
            m_Color = ClientColors.c_MainColor[(int)USEGROUP];
            cbxBaseCounter.UseColorGroup = true;
			cbxBaseCounter.ColorGroup = USEGROUP;
			cbxCounters.ColorGroup = USEGROUP;
            pnlFilter.BackColor = ClientColors.c_FilterPanel[(int)USEGROUP];
            btnShow.UseColorGroup = true;
			btnShow.ColorGroup = USEGROUP;
			diagram.ColorMain = ClientColors.c_MainColor[(int)USEGROUP];
            #endregion

            string s1 = Lang.Get("cli.buttons.print", "Печать");
			// Tag 1 is what lanvariaButtonBar1_OnButtonPressed maps to printing.
			lanvariaButtonBar1.RightButtons.Add(new ButtonProperty(s1, "Ctrl+P", Keys.P | Keys.Control, 1));

            // Fills the base-counter list once at startup so SelectedIndex is valid before the
            // first popup.
            cbxBaseCounter_QueryPopUp(null, null);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Designer Generated Code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CCCounterReport));
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.cbxBaseCounter = new galriTra.Controls.lanvariaComboBox2();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.cbxCounters = new galriTra.Controls.lanvariaComboCheckSet();
            this.lblCounters = new galriTra.Controls.lanvariaLabel();
            this.lblBase = new galriTra.Controls.lanvariaLabel();
            this.diagram = new galriTra.Controls.lanvariaCircleDiagramm();
            this.lanvariaButtonBar1 = new galriTra.Controls.lanvariaButtonBar();
            this.printDiagram = new System.Drawing.Printing.PrintDocument();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.pnlFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlFilter
            // 
            this.pnlFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlFilter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(242)), ((System.Byte)(228)));
            this.pnlFilter.Controls.Add(this.cbxBaseCounter);
            this.pnlFilter.Controls.Add(this.btnShow);
            this.pnlFilter.Controls.Add(this.cbxCounters);
            this.pnlFilter.Controls.Add(this.lblCounters);
            this.pnlFilter.Controls.Add(this.lblBase);
            this.pnlFilter.Location = new System.Drawing.Point(16, 8);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(608, 40);
            this.pnlFilter.TabIndex = 0;
            this.pnlFilter.Resize += new System.EventHandler(this.pnlFilter_Resize);
            // 
            // cbxBaseCounter
            // 
            this.cbxBaseCounter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxBaseCounter.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.cbxBaseCounter.ButtonRight = controlButton1;
            this.cbxBaseCounter.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxBaseCounter.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxBaseCounter.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxBaseCounter.EditValue = "333";
            this.cbxBaseCounter.ForeColor = System.Drawing.Color.Black;
            this.cbxBaseCounter.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(220)), ((System.Byte)(183)));
            this.cbxBaseCounter.Location = new System.Drawing.Point(360, 10);
            this.cbxBaseCounter.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxBaseCounter.Name = "cbxBaseCounter";
            this.cbxBaseCounter.ReadOnly = true;
            this.cbxBaseCounter.SelectedIndex = -1;
            this.cbxBaseCounter.SelectedItem = "333";
            this.cbxBaseCounter.SelectedText = "";
            this.cbxBaseCounter.SelectionLength = 0;
            this.cbxBaseCounter.SelectionStart = 0;
            this.cbxBaseCounter.Size = new System.Drawing.Size(136, 19);
            this.cbxBaseCounter.TabIndex = 4;
            this.cbxBaseCounter.Text = "333";
            this.cbxBaseCounter.UseLeftDots = false;
            this.cbxBaseCounter.ViewOnly = true;
            this.cbxBaseCounter.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxBaseCounter_QueryPopUp);
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(228)), ((System.Byte)(231)), ((System.Byte)(210)));
            this.btnShow.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
            this.btnShow.BackColor3 = System.Drawing.Color.White;
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(506, 8);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(92, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnShow.TabIndex = 20;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // cbxCounters
            // 
            this.cbxCounters.AutoHeight = true;
            this.cbxCounters.AutoHeightMinS2 = false;
            this.cbxCounters.AutoWidth = true;
            this.cbxCounters.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 18;
            this.cbxCounters.ButtonRight = controlButton2;
            this.cbxCounters.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxCounters.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxCounters.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxCounters.EditValue = "";
            this.cbxCounters.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxCounters.ForeColor = System.Drawing.Color.Black;
            this.cbxCounters.Location = new System.Drawing.Point(72, 10);
            this.cbxCounters.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxCounters.Name = "cbxCounters";
            this.cbxCounters.PopupWindowHeight = 150;
            this.cbxCounters.ReadOnly = true;
            this.cbxCounters.SelectionLength = 0;
            this.cbxCounters.SelectionStart = 0;
            this.cbxCounters.ShouldUpdateText = true;
            this.cbxCounters.Size = new System.Drawing.Size(160, 19);
            this.cbxCounters.TabIndex = 7;
            this.cbxCounters.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxCounters.ViewOnly = true;
            this.cbxCounters.OnCloseUp += new galriTra.Controls.ClosedEventHandler(this.cbxCounters_OnCloseUp);
            this.cbxCounters.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxCounters_QueryPopUp);
            // 
            // lblCounters
            // 
            this.lblCounters.AutoSize = true;
            this.lblCounters.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblCounters.Location = new System.Drawing.Point(8, 13);
            this.lblCounters.Name = "lblCounters";
            this.lblCounters.Size = new System.Drawing.Size(63, 13);
            this.lblCounters.TabIndex = 3;
            this.lblCounters.Text = "#Счетчики:";
            // 
            // lblBase
            // 
            this.lblBase.AutoSize = true;
            this.lblBase.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblBase.Location = new System.Drawing.Point(248, 13);
            this.lblBase.Name = "lblBase";
            this.lblBase.Size = new System.Drawing.Size(104, 13);
            this.lblBase.TabIndex = 6;
            this.lblBase.Text = "#Базовый счетчик:";
            // 
            // diagram
            // 
            this.diagram.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.diagram.BackColor = System.Drawing.Color.White;
            this.diagram.CaptionText = "#Счетчики";
            this.diagram.ColorBorder = System.Drawing.Color.Black;
            this.diagram.ColorBoxBorder = System.Drawing.Color.DimGray;
            this.diagram.ColorMain = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.diagram.ColorText = System.Drawing.Color.Gray;
            this.diagram.DiscWidthCoef = 0.06F;
            this.diagram.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.diagram.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.diagram.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.diagram.Location = new System.Drawing.Point(16, 56);
            this.diagram.Name = "diagram";
            this.diagram.RadiusCoef = 0.6F;
            this.diagram.ShowCaption = true;
            this.diagram.ShowLegend = true;
            this.diagram.ShowPercents = false;
            this.diagram.ShowSignatures = true;
            this.diagram.Size = new System.Drawing.Size(608, 357);
            this.diagram.StartAngle = 20F;
            this.diagram.TabIndex = 1;
            this.diagram.Z_Angle = 55F;
            // 
            // lanvariaButtonBar1
            // 
            this.lanvariaButtonBar1.BackColor = System.Drawing.Color.White;
            this.lanvariaButtonBar1.ButtonHeight = 24;
            this.lanvariaButtonBar1.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.lanvariaButtonBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lanvariaButtonBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaButtonBar1.Location = new System.Drawing.Point(0, 421);
            this.lanvariaButtonBar1.MaxWidth = 110;
            this.lanvariaButtonBar1.Name = "lanvariaButtonBar1";
            this.lanvariaButtonBar1.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lanvariaButtonBar1.Size = new System.Drawing.Size(640, 59);
            this.lanvariaButtonBar1.TabIndex = 2;
            this.lanvariaButtonBar1.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.lanvariaButtonBar1_OnButtonPressed);
            // 
            // printDiagram
            // 
            this.printDiagram.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDiagram_PrintPage);
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 5000;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // CCCounterReport
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lanvariaButtonBar1);
            this.Controls.Add(this.diagram);
            this.Controls.Add(this.pnlFilter);
            this.Name = "CCCounterReport";
            this.Size = new System.Drawing.Size(640, 480);
            this.pnlFilter.ResumeLayout(false);
            this.pnlFilter.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		private void SetLanguage()
		{
            btnShow.Text = Lang.Get("cli.buttons.show", "Показать");
			lblBase.Text = Lang.Get(m_LangPref + "label.basecounter", "Базовый счетчик:");
			lblCounters.Text = Lang.Get(m_LangPref + "label.counters", "Счетчики:");
			diagram.CaptionText = Lang.Get(m_LangPref + "label.diagramcounters", "Счетчики");
		}

		/// <summary>
		/// Вывод диаграммы
		/// </summary>
		private void ShowDiagram()
		{
            diagram.Items.Clear();

            // Index 0 of the base combo is the "not selected" placeholder, so only an index above
            // 0 means a base counter is chosen.
            bool bbase = cbxBaseCounter.SelectedIndex > 0;
            int base_value = 0;
            int others_value = 0;
            if (m_Ids != null)
            {
                try
                {
                    m_Counters =
                        ClientStatic.CP.CallCenter_Counters_GetAll();

                    CCounter tmp;

                    // Значение базового счетчика
                    if (bbase)
                    {
                        // The base counter's value is taken from the freshly loaded list, not from
                        // the combo item, and it counts as 0 if that Id is no longer present.
                        tmp = m_Counters.GetById((cbxBaseCounter.SelectedItem as CCounter).Id);
                        base_value = (tmp == null ? 0 : tmp.Value);
                    }

                    // Идем по всем счетчикам и выбираем только нужные
                    foreach (CCounter cc in m_Counters)
                    {
                        if (m_Ids.Contains(cc.Id))
                        {
                            others_value += cc.Value;
                            diagram.Items.Add(new lanvariaCircleDiagrammItem(cc.Name, cc.Value));
                        }
                    }
                    // Если базовый в % , считаем "прочее" если это необходимо:
                    if (bbase)
                    {
                        // Выводим значение "прочего" если base_value > others_value
                        if (others_value < base_value)
                        {
                            string other_name = Lang.Get(m_LangPref + "label.diagramother", "Прочее");                            
                            diagram.Items.Add(new lanvariaCircleDiagrammItem(other_name, base_value - others_value));
                        }
                        else
                        {
                            // Процентные отношения
                            if (base_value != 0)
                            {
                                foreach (lanvariaCircleDiagrammItem di in diagram.Items)
                                {
                                    string s = di.Caption.Name;
                                    s += " (" + ((float)(di.Value * 100.0f / base_value)).ToString("0.##") + "%)";
                                    di.Caption = new CGuidString(di.Caption.Id, s);
                                }
                            }                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("CountersReport", ex);
                }
            }
            
			// The diagram's own percentages are shown only when no base is chosen or an "other"
			// slice was added. Otherwise the captions already hold the percentages of the base.
			diagram.ShowPercents = !bbase || others_value < base_value;
            diagram.RefreshControl();
		}

		#region Control Events
        //
		// Вывод диаграммы
		//
		private void btnShow_Click(object sender, System.EventArgs e)
		{
			ShowDiagram();
		}
        //
        // Печать
        //
        private void printDiagram_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Rectangle r = e.MarginBounds;
            // An image narrower than the margins is centered at its natural size. Otherwise it is
            // scaled to the margin width with its aspect kept, e.g. margin width 600 and image
            // 800x400 give height 300.
            if (diagram.Image.Width < r.Width)
            {
                r.X = r.X + (r.Width - diagram.Image.Width) / 2;
                r.Width = diagram.Image.Width;
                r.Height = diagram.Image.Height;
            }
            else
            {
                r.Height = diagram.Image.Height * r.Width / diagram.Image.Width;
            }

            e.Graphics.DrawImage(diagram.Image, r);

            // Печать легенды

            int n = 0;
            Font f = CGraphic.GetFont(8);
            SizeF sf = e.Graphics.MeasureString("|", f);

            CCounter base_count = cbxBaseCounter.SelectedIndex > 0
                                                    ? (cbxBaseCounter.SelectedItem as CCounter)
                                                    : null;
            bool printed = false;

            CCounter cc;
            string str;
            // Legend lines start 10 units below the image and are spaced 1.2 line heights apart.
            // The counter that matches the base is marked as 100%.
            for (int i = 0; i < m_Counters.Count; i++)
            {
                cc = m_Counters[i];
                if (m_Ids.Contains(cc.Id))
                {
                    str = cc.Name + " - " + cc.Description;
                    if (base_count != null)
                    {
                        if (base_count.Id.Equals(cc.Id))
                        {
                            string _1 = " " + Lang.Get(m_LangPref + "counteracceptedas100", "принят за 100%");
                            str += _1;
                            printed = true;
                        }
                    }
                    e.Graphics.DrawString(str, f, Brushes.Black, e.MarginBounds.Left, r.Bottom + 10 + sf.Height * 1.2f * n);
                    n++;
                }
            }
            // Не было выведено (работает только когда выбран не хотя бы один счетчик, но не было выведено)            
            if (base_count != null && printed == false)
            {
                string _1 = " " + Lang.Get(m_LangPref + "counteracceptedas100", "принят за 100%");
                str = base_count.Name + " - " + base_count.Description + _1;
                e.Graphics.DrawString(str, f, Brushes.Black, e.MarginBounds.Left, r.Bottom + 10 + sf.Height * 1.2f * n);
            }

        }
		private void btnPrint_Click(object sender, System.EventArgs e)
		{
			// Nothing is printed until a diagram with items has been shown.
			if (diagram.Items.Count>0)
				printDiagram.Print();
		}

		private void lanvariaButtonBar1_OnButtonPressed(object Tag)
		{
            // Tags come from the buttons added in the constructor; only 1 (print) is handled.
            int t = (int)Tag;

            switch (t)
            {
                case 1:
                    btnPrint_Click(null, null);
                break;            
            }
        }

        private void cbxBaseCounter_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            cbxBaseCounter.Properties.BeginUpdate();
            try
            {
                cbxBaseCounter.Properties.Items.Clear();
                m_Counters = ClientStatic.CP.CallCenter_Counters_GetAll();

                string not_sel = Lang.Get(m_LangPref + "basecounternotselected", "<не выбран>");
                cbxBaseCounter.Properties.Items.Add(not_sel);

                // Selection is restored by matching the combo's current text against counter
                // names, offset by one for the placeholder. With duplicate names the last match
                // wins, and with no match the placeholder is selected.
                int selected_index = 0;
                int index = 0;
                foreach (CCounter cc in m_Counters)
                {
                    index++;
                    cbxBaseCounter.Properties.Items.Add(cc);
                    if (cc.Name == cbxBaseCounter.Text)
                        selected_index = index;
                }

                cbxBaseCounter.SelectedIndex = selected_index;
            }
            catch (Exception ex)
            {
                ClientStatic.Log("CountersReport", ex);
                // On failure the list may hold only the placeholder and part of the counters, and
                // the selection is not restored.
                return;
            }
            finally
            {
                // EndUpdate runs even after the early return in the catch block.
                cbxBaseCounter.Properties.EndUpdate();
            }

        }

        private void cbxCounters_OnCloseUp(object sender, EventArgs e)
        {
            // Tags hold counter Ids, so m_Ids keeps the checks by Id across popups.
            m_Ids.Clear();
            foreach (TreeSimpleItemInfo tii in cbxCounters.Items)
                if (tii.Checked)
                    m_Ids.Add(tii.Tag);
        }

        private void cbxCounters_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_Counters = ClientStatic.CP.CallCenter_Counters_GetAll();
            cbxCounters.Items.Clear();

            (cbxCounters.Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();

            TreeSimpleItemInfo si;
            foreach (CCounter cc in m_Counters)
            {
                si = new TreeSimpleItemInfo();
                si.Text = cc.Name;
                // Checks are restored from m_Ids, so counters that no longer exist drop out of the
                // checked set at the next close.
                si.Checked = m_Ids.Contains(cc.Id);
                si.Tag = cc.Id;
                cbxCounters.Items.Add(si);
            }
            cbxCounters.UpdatePopupHeight();

            (cbxCounters.Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();

            cbxCounters.UpdateText();
        }

        private void refreshTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Polls every 5000 ms, and only if some counter is checked.
                if (m_Ids.Count > 0)
                {
                    CounterCollection cc = ClientStatic.CP.CallCenter_Counters_GetAll();
                    CCounter _oldc = null;
                    CCounter _newc = null;
                    
                    // Идем по новому списку и смотрим что значения изменились :)
                    foreach (CCounter cc2 in cc)
                    {
                        if (m_Ids.Contains(cc2.Id))
                        {
                            // Each value is compared with the one last loaded into m_Counters.
                            // Counters missing from that list are skipped, and ShowDiagram reloads
                            // m_Counters, so one change triggers one redraw.
                            _newc = m_Counters.GetById(cc2.Id);
                            _oldc = _newc;
                            if (_newc != null && _oldc.Value != cc2.Value)
                            {
                                ShowDiagram();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("CountersReport", ex);
            }
        }

        #endregion

        #region IClientControl Members

        public void ClientShow()
        {
            refreshTimer.Start();
        }

        public void ClientHide()
        {
            refreshTimer.Stop();
        }

        #endregion

        #region IClientKeyDown Members

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            lanvariaButtonBar1.KeyDownFromMainForm(e);
        }

        #endregion

        private void pnlFilter_Resize(object sender, System.EventArgs e)
        {
            // The panel width minus 160 and both label widths is split equally between the two
            // combos. Example: 608, 104 and 63 give (608-160-104-63)/2-3 = 137 with integer
            // division.
            int w = (pnlFilter.Width - 160 - lblBase.Width - lblCounters.Width) / 2 - 3;
            cbxCounters.Left = lblCounters.Right + 8;
            cbxCounters.Width = w;

            lblBase.Left = cbxCounters.Right + 24;
            cbxBaseCounter.Left = lblBase.Right + 8;
            cbxBaseCounter.Width = w;
        }
    }
}
