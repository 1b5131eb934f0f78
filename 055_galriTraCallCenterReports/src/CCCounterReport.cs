/*
 * Shows call-center counter values as a circle diagram, either as shares of their sum or relative
 * to a chosen base counter. The user checks counters in cbxCounters, whose ids go into m_Ids when
 * the popup closes, and can pick a base counter in cbxBaseCounter. ShowDiagram then reads a fresh
 * snapshot from ClientStatic.CP, adds the chosen counters as diagram items, and adds either a
 * remainder slice or percent-of-base captions. m_Counters holds the latest snapshot: both popups
 * and ShowDiagram replace it, and the timer and print handler read it. A 5-second timer, started
 * by ClientShow and stopped by ClientHide, redraws when a selected counter's value changes, and
 * Ctrl+P prints the diagram with a counter list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Reports
{
	public class CCCounterReport : UserControl, IClientKeyDown, IClientControl
	{
		private string m_LangPref = "cli.modules.cc.reports.";

		private System.Drawing.Color	m_Color;

		/// <summary>
		/// Latest counter snapshot. The refresh timer compares new values against it, and printing
		/// iterates it, so it must be filled before either runs.
		/// </summary>
		private CounterCollection	m_Counters;

		#region	Components definition

		private System.Windows.Forms.Panel pnlFilter;

		private galriTra.Controls.lanvariaCircleDiagramm	diagram;

		private galriTra.Controls.lanvariaButtonBar			lanvariaButtonBar1;

		private galriTra.Controls.lanvariaComboBox2			cbxBaseCounter;

		private System.Drawing.Printing.PrintDocument			printDiagram;

		/// <summary>
		/// Ids of the counters checked in cbxCounters. While it is empty the diagram gets no items
		/// and the refresh timer does nothing.
		/// </summary>
		private System.Collections.ArrayList					m_Ids = new System.Collections.ArrayList();
		private galriTra.Controls.lanvariaComboCheckSet		cbxCounters;
		private System.Windows.Forms.Timer						refreshTimer;
		private galriTra.Controls.lanvariaButton				btnShow;
		private galriTra.Controls.lanvariaLabel				lblBase;
		private galriTra.Controls.lanvariaLabel				lblCounters;

		private System.ComponentModel.IContainer components;
		#endregion	Components definition


		public CCCounterReport()
		{
			InitializeComponent();
			SetLanguage();
				
			#region	Define Colors

			// Every themed color is looked up by indexing the ClientColors tables with this one
			// color group.
			galriTra.Controls.EColorGroup cg = BaseReportControl.ColorGroup;
			m_Color = ClientColors.c_MainColor[(int)cg];

			cbxBaseCounter.UseColorGroup = true;
			cbxBaseCounter.ColorGroup = cg;
			cbxCounters.ColorGroup = cg;
			pnlFilter.BackColor = ClientColors.c_FilterPanel[(int)cg];

			btnShow.UseColorGroup = true;
			btnShow.ColorGroup = cg;

			diagram.ColorMain = ClientColors.c_MainColor[(int)cg];
			#endregion

			string printStr = lanvaria.Objects.Lang.Get("cli.buttons.print", "Печать");
			// The last argument is the tag that lanvariaButtonBar1_OnButtonPressed switches on; 1
			// selects printing.
			lanvariaButtonBar1.RightButtons.Add(new galriTra.Controls.ButtonProperty(printStr, "Ctrl+P", Keys.P | Keys.Control , 1));

			// Fills the base-counter list and m_Counters at construction. The handler ignores its
			// sender and arguments, so passing nulls is fine.
			cbxBaseCounter_QueryPopUp(null, null);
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

		#region UI

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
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
			this.cbxBaseCounter.AutoSize = false;
			this.cbxBaseCounter.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
			this.cbxBaseCounter.EditValue = "333";
			this.cbxBaseCounter.ForeColor = System.Drawing.Color.Black;
			this.cbxBaseCounter.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(220)), ((System.Byte)(183)));
			this.cbxBaseCounter.Location = new System.Drawing.Point(360, 10);
			this.cbxBaseCounter.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
			this.cbxBaseCounter.Name = "cbxBaseCounter";
			this.cbxBaseCounter.ReadOnly = true;
			this.cbxBaseCounter.SelectedIndex = -1;
			this.cbxBaseCounter.SelectedItem = null;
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
			this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			this.btnShow.TabIndex = 20;
			this.btnShow.Text = "#Показать";
			this.btnShow.UseColorGroup = false;
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// cbxCounters
			// 
			this.cbxCounters.AutoHeight = true;
			this.cbxCounters.AutoHeightMinS2 = false;
			this.cbxCounters.AutoSize = false;
			this.cbxCounters.AutoWidth = true;
			this.cbxCounters.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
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
			this.cbxCounters.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
			this.cbxCounters.ViewOnly = true;
			this.cbxCounters.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxCounters_QueryPopUp);
			this.cbxCounters.OnCloseUp += new galriTra.Controls.ClosedEventHandler(this.cbxCounters_OnCloseUp);
			// 
			// lblCounters
			// 
			this.lblCounters.AutoSize = true;
			this.lblCounters.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblCounters.Location = new System.Drawing.Point(8, 13);
			this.lblCounters.Name = "lblCounters";
			this.lblCounters.Size = new System.Drawing.Size(64, 16);
			this.lblCounters.TabIndex = 3;
			this.lblCounters.Text = "#Счетчики:";
			// 
			// lblBase
			// 
			this.lblBase.AutoSize = true;
			this.lblBase.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblBase.Location = new System.Drawing.Point(248, 13);
			this.lblBase.Name = "lblBase";
			this.lblBase.Size = new System.Drawing.Size(104, 16);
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
			this.diagram.Size = new System.Drawing.Size(608, 352);
			this.diagram.StartAngle = 20F;
			this.diagram.TabIndex = 1;
			this.diagram.Z_Angle = 55F;
			// 
			// lanvariaButtonBar1
			// 
			this.lanvariaButtonBar1.BackColor = System.Drawing.Color.White;
			this.lanvariaButtonBar1.ButtonHeight = 24;
			this.lanvariaButtonBar1.ColorGroup = galriTra.Controls.EColorGroup.Grey;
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
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		private void SetLanguage()
		{
			btnShow.Text			= lanvaria.Objects.Lang.Get("cli.buttons.show", "Показать");
			lblBase.Text			= lanvaria.Objects.Lang.Get(m_LangPref + "label.basecounter", "Базовый счетчик:");
			lblCounters.Text		= lanvaria.Objects.Lang.Get(m_LangPref + "label.counters", "Счетчики:");
			diagram.CaptionText		= lanvaria.Objects.Lang.Get(m_LangPref + "label.diagramcounters", "Счетчики");
		}

		private void ShowDiagram()
		{
			diagram.Items.Clear();
			// Index 0 is the "not selected" entry, so only an index above 0 means a real base
			// counter.
			bool isBase = cbxBaseCounter.SelectedIndex > 0;
			int baseVal = 0;
			int counters = 0;

			if (m_Ids != null)
			{
			try
			{
				m_Counters = ClientStatic.CP.CallCenter_Counters_GetAll();
				
				if (isBase)
				{
					// The base value is read from the fresh snapshot, not from the combo item. A
					// counter that no longer exists gives 0.
					CCounter c = m_Counters.GetById((cbxBaseCounter.SelectedItem as CCounter).Id);
					baseVal = c == null ? 0 : c.Value;
				}
				
				foreach (CCounter counter in m_Counters)
				{
					if (m_Ids.Contains(counter.Id))
					{
						counters += counter.Value;
						diagram.Items.Add(new galriTra.Controls.lanvariaCircleDiagrammItem(counter.Name, counter.Value));
					}
				}

				if (isBase)
				{
					// Example with selected values 30 and 20 (sum 50) and base 80: an "other"
					// slice of 30 is added and the diagram shows its own percents. With base 40,
					// each caption gets a percent of the base instead: 30 becomes 75% and 20
					// becomes 50%.
					if (counters < baseVal)
					{
						string other = lanvaria.Objects.Lang.Get(m_LangPref + "label.diagramother", "Прочее");
						diagram.Items.Add(new galriTra.Controls.lanvariaCircleDiagrammItem(other, baseVal - counters));
					}
					else if (baseVal != 0)
					{
						foreach (galriTra.Controls.lanvariaCircleDiagrammItem item in diagram.Items)
						{
							string caption		= item.Caption.Name;
							caption			   += " (" + (item.Value * 100f / baseVal).ToString("0.##") + "%)";
							item.Caption		= new CGuidString(item.Caption.Id, caption);
						}
					}
				}


			}
			catch (Exception ex)
			{
				ClientStatic.Log("CountersReport", ex);
			}
			}

			// This is set outside the try, so it still applies when fetching fails. It is true
			// without a base or when an "other" slice was added.
			diagram.ShowPercents	= !isBase || counters < baseVal;
			diagram.RefreshControl();

		}

		private void btnShow_Click(object sender, System.EventArgs e)
		{
			ShowDiagram();
		}

		#region	Print region

		/// <summary>
		/// Fits the diagram image into the page margins. A narrower image keeps its size and is
		/// centered horizontally. A wider one is scaled to the margin width with height in
		/// proportion: an 800x400 image in a 600-wide margin prints 600x300. Then one line per
		/// selected counter is written below it, spaced 1.2 line heights apart.
		/// </summary>
		private void printDiagram_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			Rectangle rect	= e.MarginBounds;

			if (diagram.Image.Width < rect.Width)
			{
				rect.X		+= (rect.Width - diagram.Image.Width) / 2;
				rect.Width	= diagram.Image.Width;
				rect.Height = diagram.Image.Height;
			}
			else
			{
				rect.Height = diagram.Image.Height * rect.Width/diagram.Image.Width;
			}
			e.Graphics.DrawImage(diagram.Image, rect);

			//---	Выводим таблицу
			int num = 0;
			Font f = CGraphic.GetFont(8.0f);
			SizeF s = e.Graphics.MeasureString("|", f);
			CCounter baseCounter = cbxBaseCounter.SelectedIndex > 0 ? cbxBaseCounter.SelectedItem as CCounter : null;
			bool baseIsPrinted = false;
			
			foreach (CCounter c in m_Counters)
			{
				if (m_Ids.Contains(c.Id))
				{
					string counter = c.Name + " - " + c.Description;
					// The selected base counter is marked as taken for 100%.
					if (baseCounter != null && baseCounter.Id.Equals(c.Id))
					{
						string accept = " " + lanvaria.Objects.Lang.Get(m_LangPref + "counteracceptedas100", "принят за 100%");
						counter += accept;
						baseIsPrinted = true;
					}
					e.Graphics.DrawString(counter, f, Brushes.Black, e.MarginBounds.Left, (rect.Bottom + 10 + (s.Height * 1.2f * num)));
					num++;
				}
			}
			// A base counter that is not among the selected counters still gets its own marked
			// line at the end.
			if (baseCounter != null && !baseIsPrinted)
			{
				string accept	= " " + lanvaria.Objects.Lang.Get(m_LangPref + "counteracceptedas100", "принят за 100%");
				string counter	= baseCounter.Name + " - " + baseCounter.Description + accept;
				e.Graphics.DrawString(counter, f, Brushes.Black, e.MarginBounds.Left, (rect.Bottom + 10 + (s.Height * 1.2f * num)));
			}

		}

		private void btnPrint_Click(object sender, System.EventArgs e)
		{
			// Nothing is printed until ShowDiagram has produced items.
			if (diagram.Items.Count > 0)
				printDiagram.Print();
		}

		#endregion

		private void lanvariaButtonBar1_OnButtonPressed(object Tag)
		{
			// The tag is the number given when the button was added; only 1 (print) is handled.
			int index =(int)Tag;
			switch(index)
			{
				case 1:
					btnPrint_Click(null, null);
					break;
			}
		}
		#region IClientKeyDown Members
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Forwards keys to the button bar so its shortcut, Ctrl+P, works.
			lanvariaButtonBar1.KeyDownFromMainForm(e);
		}
		#endregion
		
		/// <summary>
		/// Rebuilds the base-counter list from a fresh snapshot. The placeholder stays at index 0,
		/// so the i-th counter lands at index i. The counter whose name matches the current text is
		/// reselected; with no match the placeholder is chosen. EndUpdate runs in finally even if
		/// fetching fails.
		/// </summary>
		private void cbxBaseCounter_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			cbxBaseCounter.Properties.BeginUpdate();

			try
			{
				cbxBaseCounter.Properties.Items.Clear();
				m_Counters = ClientStatic.CP.CallCenter_Counters_GetAll();
			
				string noCounter = lanvaria.Objects.Lang.Get(m_LangPref + "basecounternotselected", "<не выбран>");
				cbxBaseCounter.Properties.Items.Add(noCounter);
				int select = 0;
				int i = 0;
				foreach (CCounter c in m_Counters)
				{
					i++;
					cbxBaseCounter.Properties.Items.Add(c);
					if (c.Name == cbxBaseCounter.Text)
						select = i;
				}
				cbxBaseCounter.SelectedIndex = select;
			}
			catch (Exception ex)
			{
				ClientStatic.Log("CountersReport", ex);
			}
			finally
			{
				cbxBaseCounter.Properties.EndUpdate();
			}
		}

		/// <summary>
		/// Rebuilds m_Ids from the checked items; each item's Tag holds its counter Id.
		/// </summary>
		private void cbxCounters_OnCloseUp(object sender, System.EventArgs e)
		{
			m_Ids.Clear();
			foreach (galriTra.Controls.TreeSimpleItemInfo item in cbxCounters.Items)
				if (item.Checked)
					m_Ids.Add(item.Tag);
		}

		/// <summary>
		/// Rebuilds the check list from a fresh snapshot. Check marks are restored from m_Ids, so
		/// the user's selection survives the refill.
		/// </summary>
		private void cbxCounters_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{

			m_Counters = ClientStatic.CP.CallCenter_Counters_GetAll();
			cbxCounters.Items.Clear();
			(cbxCounters.Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
			galriTra.Controls.TreeSimpleItemInfo item;
			foreach (CCounter c in m_Counters)
			{
				item			= new galriTra.Controls.TreeSimpleItemInfo();
				item.Text		= c.Name;
				item.Checked	= m_Ids.Contains(c.Id);
				item.Tag		= c.Id;
				cbxCounters.Items.Add(item);
			}
			cbxCounters.UpdatePopupHeight();
			(cbxCounters.Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
			cbxCounters.UpdateText();
		}

		/// <summary>
		/// Compares a new snapshot with m_Counters id by id. The first selected counter whose value
		/// changed triggers ShowDiagram, which fetches again, and the loop stops. Counters missing
		/// from m_Counters are skipped.
		/// </summary>
		private void refreshTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				if (m_Ids.Count > 0)
				{
					CounterCollection counters = ClientStatic.CP.CallCenter_Counters_GetAll();
					CCounter newCounter = null;

					foreach (CCounter counter in counters)
					{
						if (m_Ids.Contains(counter.Id))
						{
							CCounter oldCounter	= m_Counters.GetById(counter.Id);
							newCounter			= oldCounter;
							if (oldCounter != null && newCounter.Value != counter.Value)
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

		private void pnlFilter_Resize(object sender, System.EventArgs e)
		{
			// Splits the width left after 160 pixels and both labels equally between the two
			// combos. For example, with panel width 608, lblBase 104 and lblCounters 64: spaceLeft
			// is 280 and each combo gets 137.
			int spaceLeft	= pnlFilter.Width - 160 - lblBase.Width - lblCounters.Width;
			int center		= (spaceLeft / 2) - 3;

			cbxCounters.Left= lblCounters.Right + 8;
			cbxCounters.Width = center;
			lblBase.Left= cbxCounters.Right + 24;

			cbxBaseCounter.Left = lblBase.Right + 8;
			cbxBaseCounter.Width = center;
		}

	}
}
