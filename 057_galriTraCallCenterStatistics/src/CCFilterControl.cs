/*
 * Builds a two-column form of editors from the items of a report filter and writes the edited
 * values back into those items. Setting ReportFilter runs BuildFilter, which detaches the previous
 * editors, creates or reuses an editor for each item and places the first half of the rows in the
 * left panel and the rest in the right one. A date or time range is one row: its end item shares
 * the editor made for the matching begin item through a stack. The show button or ApplyFilter
 * walks the items in the same order as m_FilterControls, stores each editor's value in
 * FilterElement and then raises ShowButtonClick. Lookup lists for operators, tasks, projects,
 * states and results are loaded in the constructor, and Combo_QueryPopUp reloads some of them when
 * a tagged combo opens.
 */
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Controls.CProperties;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
namespace galriTra.CallCenter.Statistics
{
	public class CCFilterControl : UserControl
	{
		/// <summary>
		/// pnlL1 and pnlL2 are two-pixel vertical strips at the right edge of the left and right
		/// panels. They take the group's main color, and BuildFilter sets their height to the
		/// height of the rows.
		/// </summary>
		private Panel pnlL2;
		private Panel pnlL1;
		private lanvariaButton btnShow;
		private Panel pnlLeft;
		private Panel pnlRight;
		private Container components = null;
		/// <summary>
		/// Prefix joined to the short keys passed to Lang.Get, so "operatornotselected1" is looked
		/// up under this prefix plus that suffix.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.stat.";
		private CCubeReportFilter m_ReportFilter = null;
		/// <summary>
		/// Holds one editor per visible row, in item order with range end items skipped.
		/// btnShow_Click depends on this order to pair each item with its editor.
		/// </summary>
		private ArrayList m_FilterControls = new ArrayList();
		/// <summary>
		/// Holds editors detached by the previous BuildFilter. GetControl takes one of the exact
		/// requested type from here before it creates a new instance, so rebuilding does not pile
		/// up new controls.
		/// </summary>
		private ArrayList m_ControlCache = new ArrayList();
		private EColorGroup m_ColorGroup = EColorGroup.ofline;
		/// <summary>
		/// These lookup collections are filled by LoadFilterData. They stay null in design mode or
		/// when ClientStatic.CP is null.
		/// </summary>
		private ArrayList tasks = null;
		private ArrayList operators = null;
		private ArrayList projects = null;
		private ArrayList operatorStates = null;
		private ArrayList taskResults = null;
		/// <summary>
		/// Holds the x offset of the editors in each column, as computed by the last BuildFilter
		/// that had items. It stays 0 until then.
		/// </summary>
		private int m_LeftMargin = 0;
		/// <summary>
		/// One delegate instance. GetControl subscribes it only to newly created combos, and cached
		/// combos keep that subscription, so the handler is never attached twice to the same combo.
		/// </summary>
		private CancelEventHandler queryPopup = null;
		/// <summary>
		/// InitializeComponent must run first because SetLanguage and SetColors touch the button
		/// and the panels. The lookup lists are loaded before any ReportFilter can be assigned,
		/// because BuildFilter reads them. The popup delegate is needed only by GetControl, which
		/// runs from BuildFilter, so creating it last is enough.
		/// </summary>
		public CCFilterControl()
		{
			// Repaints the whole control whenever it is resized instead of only the newly exposed
			// area.
			base.SetStyle(ControlStyles.ResizeRedraw, true);
			this.InitializeComponent();
			this.SetLanguage();
			this.SetColors();
			this.LoadFilterData();
			this.queryPopup = new CancelEventHandler(this.Combo_QueryPopUp);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Sets the designer layout: two 256-pixel panels docked left, each holding a divider strip
		/// anchored to its right edge, and the button anchored bottom-right. OnResize and SetColors
		/// later replace these sizes and colors.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlLeft = new Panel();
			this.pnlL1 = new Panel();
			this.pnlRight = new Panel();
			this.pnlL2 = new Panel();
			this.btnShow = new lanvariaButton();
			this.pnlLeft.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.SuspendLayout();
			this.pnlLeft.Controls.Add(this.pnlL1);
			this.pnlLeft.Dock = DockStyle.Left;
			this.pnlLeft.Location = new Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new Size(256, 72);
			this.pnlLeft.TabIndex = 0;
			this.pnlL1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
			this.pnlL1.BackColor = Color.Orange;
			this.pnlL1.Location = new Point(254, 4);
			this.pnlL1.Name = "pnlL1";
			this.pnlL1.Size = new Size(2, 62);
			this.pnlL1.TabIndex = 0;
			this.pnlRight.Controls.Add(this.pnlL2);
			this.pnlRight.Dock = DockStyle.Left;
			this.pnlRight.Location = new Point(256, 0);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new Size(256, 72);
			this.pnlRight.TabIndex = 1;
			this.pnlL2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
			this.pnlL2.BackColor = Color.Orange;
			this.pnlL2.Location = new Point(254, 4);
			this.pnlL2.Name = "pnlL2";
			this.pnlL2.Size = new Size(2, 62);
			this.pnlL2.TabIndex = 0;
			this.btnShow.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnShow.BackColor2 = Color.FromArgb(250, 240, 220);
			this.btnShow.BackColor3 = Color.FromArgb(250, 240, 220);
			this.btnShow.BorderColor = Color.FromArgb(152, 192, 109);
			this.btnShow.ColorGroup = EColorGroup.online;
			this.btnShow.DialogResult = DialogResult.None;
			this.btnShow.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
			this.btnShow.Image = null;
			this.btnShow.Location = new Point(521, 42);
			this.btnShow.Name = "btnShow";
			this.btnShow.Size = new Size(110, 24);
			this.btnShow.TabIndex = 2;
			this.btnShow.Text = "#Показать";
			this.btnShow.UseColorGroup = false;
			this.btnShow.Click += new EventHandler(this.btnShow_Click);
			base.Controls.Add(this.btnShow);
			base.Controls.Add(this.pnlRight);
			base.Controls.Add(this.pnlLeft);
			base.Name = "CCFilterControl";
			base.Size = new Size(640, 72);
			this.pnlLeft.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		private void SetLanguage()
		{
			// Replaces the placeholder button caption with the localized string, with "Показать"
			// as the fallback.
			this.btnShow.Text = Lang.Get("cli.buttons.show", "Показать");
		}
		public CCubeReportFilter ReportFilter
		{
			get
			{
				return this.m_ReportFilter;
			}
			set
			{
				// A null value passes even when the field is already null, so assigning null
				// always rebuilds, which clears the editors and collapses the control to zero
				// height. Assigning the same non-null instance again does not rebuild.
				if (this.m_ReportFilter != value || value == null)
				{
					this.m_ReportFilter = value;
					this.BuildFilter();
				}
			}
		}
		public event EventHandler ShowButtonClick;
		public EColorGroup ColorGroup
		{
			get
			{
				return this.m_ColorGroup;
			}
			set
			{
				// Only the panels and the button are recolored here. Editors that already exist
				// keep the colors BuildFilter gave them until the next rebuild.
				this.m_ColorGroup = value;
				this.SetColors();
			}
		}
		/// <summary>
		/// Equals labelWidth + 16 from the last build. For example, a longest caption of 60 pixels
		/// gives 70 + 16 = 86.
		/// </summary>
		public int ControlLeftMargin
		{
			get
			{
				return this.m_LeftMargin;
			}
		}
		/// <summary>
		/// Rebuilds every row from m_ReportFilter. It measures the captions to size the label
		/// column, creates one editor per row and one label per non-checkbox row, splits the rows
		/// across the two panels, and finally sets the control height from the row count. Any
		/// exception is logged and swallowed, and controls already placed stay where they are.
		/// </summary>
		private void BuildFilter()
		{
			try
			{
				// The loop runs backwards so that RemoveAt does not shift entries that have not
				// been visited yet. Panels are skipped so the divider strip survives. Labels are
				// disposed because every build creates new ones, while editors go to the cache for
				// reuse.
				for (int i = this.pnlLeft.Controls.Count - 1; i >= 0; i--)
				{
					Control control = this.pnlLeft.Controls[i];
					if (!(control is Panel))
					{
						this.pnlLeft.Controls.RemoveAt(i);
						if (!(control is lanvariaLabel))
						{
							this.m_ControlCache.Add(control);
						}
						else
						{
							control.Dispose();
						}
					}
				}
				for (int i = this.pnlRight.Controls.Count - 1; i >= 0; i--)
				{
					Control control = this.pnlRight.Controls[i];
					if (!(control is Panel))
					{
						this.pnlRight.Controls.RemoveAt(i);
						if (!(control is lanvariaLabel))
						{
							this.m_ControlCache.Add(control);
						}
						else
						{
							control.Dispose();
						}
					}
				}
				// A null filter hides the control by giving it zero height. The editors were
				// already removed above.
				if (this.m_ReportFilter == null)
				{
					base.Height = 0;
				}
				else
				{
					// The divider is shown only when there is more than one item, since a single
					// item never reaches the right column.
					this.pnlL1.Visible = (this.m_ReportFilter.Items.Count > 1);
					if (this.m_ReportFilter.Items.Count > 0)
					{
						// Reading Handle creates the window handle if it does not exist yet, so
						// measuring works before the control is first shown.
						Graphics graphics = Graphics.FromHwnd(base.Handle);
						int labelWidth = 40;
						// Checkbox captions are not measured: a checkbox shows its caption as its
						// own text and spans the label column instead of using it.
						foreach (CCubeReportFilterItem measured in this.m_ReportFilter.Items)
						{
							if (measured.FilterType != EFilterType.Ch_NotUsed && measured.FilterType != EFilterType.Ch_Used)
							{
								SizeF sizeF = graphics.MeasureString(measured.Caption, this.Font);
								if ((int)sizeF.Width > labelWidth)
								{
									labelWidth = (int)sizeF.Width;
								}
							}
						}
						// The label column is at least 40 pixels, at most half the left panel,
						// plus 10 pixels of padding. For example, a 150-pixel caption on a
						// 256-pixel panel is capped to 128, giving labelWidth 138, controlLeft 154
						// and controlWidth 256 - 8 - 154 = 94.
						if (labelWidth > this.pnlLeft.Width / 2)
						{
							labelWidth = this.pnlLeft.Width / 2;
						}
						labelWidth += 10;
						graphics.Dispose();
						this.m_FilterControls.Clear();
						int controlLeft = labelWidth + 16;
						int controlWidth = this.pnlLeft.Width - 8 - controlLeft;
						int top = 10;
						this.m_LeftMargin = controlLeft;
						Control control = null;
						Control parent = this.pnlLeft;
						bool rightColumn = false;
						Stack rangeStack = new Stack();
						// End items reuse the row of their begin item, so they are subtracted from
						// the count of rows to lay out.
						int rowCount = this.m_ReportFilter.Items.Count;
						for (int j = 0; j < this.m_ReportFilter.Items.Count; j++)
						{
							CCubeReportFilterItem item = this.m_ReportFilter.Items[j];
							if (item.FilterType == EFilterType.DateEnd || item.FilterType == EFilterType.TimeEnd)
							{
								rowCount--;
							}
						}
						// position counts rows, not items. End items undo their increment, so they
						// do not push later rows down or affect the column split.
						int position = -1;
						for (int j = 0; j < this.m_ReportFilter.Items.Count; j++)
						{
							position++;
							// The left column takes ceil(rowCount / 2) rows. For example, 5 rows
							// put 3 on the left and 2 on the right, with top reset to 10 for the
							// first right-hand row.
							if (position >= (rowCount / 2 + rowCount % 2) && !rightColumn)
							{
								parent = this.pnlRight;
								top = 10;
								rightColumn = true;
							}
							CCubeReportFilterItem item = this.m_ReportFilter.Items[j];
							switch (item.FilterType)
							{
							case EFilterType.Date:
								control = this.GetCalendarComboBox();
								(control as lanvariaCalendarComboBox).CalendarType = ECalendarType.Date;
								(control as lanvariaCalendarComboBox).MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								if (item.FilterElement is DateTime)
								{
									(control as lanvariaCalendarComboBox).DateStart = (DateTime)item.FilterElement;
								}
								(control as lanvariaCalendarComboBox).SetText();
								break;
							case EFilterType.DateBegin:
								control = this.GetCalendarComboBox();
								(control as lanvariaCalendarComboBox).CalendarType = ECalendarType.DateBegin;
								(control as lanvariaCalendarComboBox).MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								if (item.FilterElement is DateTime)
								{
									DateTime dateStart = (DateTime)item.FilterElement;
									(control as lanvariaCalendarComboBox).DateStart = dateStart;
								}
								(control as lanvariaCalendarComboBox).SetText();
								// The begin editor is pushed so that the following matching end
								// item can set the stop value on the same control. Nested ranges
								// pair last-in, first-out.
								rangeStack.Push(control);
								break;
							// An end item gets no editor, label or row. continue skips layout and
							// the m_FilterControls entry. The stack is popped only when a DateTime
							// stop value is present.
							case EFilterType.DateEnd:
								if (item.FilterElement is DateTime)
								{
									DateTime dateStop = (DateTime)item.FilterElement;
									control = (rangeStack.Pop() as lanvariaCalendarComboBox);
									(control as lanvariaCalendarComboBox).DateStop = dateStop;
								}
								position--;
								continue;
							case EFilterType.Time:
								control = this.GetTimeComboBox();
								(control as lanvariaTimeComboBox).CalendarType = ECalendarType.Date;
								(control as lanvariaTimeComboBox).MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								if (item.FilterElement is DateTime)
								{
									(control as lanvariaTimeComboBox).TimeStart = (DateTime)item.FilterElement;
								}
								(control as lanvariaTimeComboBox).SetText();
								break;
							case EFilterType.TimeBegin:
								control = this.GetTimeComboBox();
								(control as lanvariaTimeComboBox).CalendarType = ECalendarType.DateBegin;
								(control as lanvariaTimeComboBox).MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								if (item.FilterElement is DateTime)
								{
									DateTime timeStart = (DateTime)item.FilterElement;
									(control as lanvariaTimeComboBox).TimeStart = timeStart;
								}
								(control as lanvariaTimeComboBox).SetText();
								rangeStack.Push(control);
								break;
							case EFilterType.TimeEnd:
								if (item.FilterElement is DateTime)
								{
									DateTime timeStop = (DateTime)item.FilterElement;
									control = (rangeStack.Pop() as lanvariaTimeComboBox);
									(control as lanvariaTimeComboBox).TimeStop = timeStop;
								}
								position--;
								continue;
							case EFilterType.SimpleText:
							case EFilterType.SimpleInt:
							case EFilterType.SimpleDouble:
								control = this.GetTextEdit();
								(control as lanvariaTextEdit2).Properties.AutoHeight = false;
								(control as lanvariaTextEdit2).Height = 19;
								(control as lanvariaTextEdit2).Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								// Numeric fields start at "0". A stored string, int or double then
								// overrides that default, or the empty text for SimpleText.
								if (item.FilterType != EFilterType.SimpleText)
								{
									(control as lanvariaTextEdit2).Text = "0";
								}
								if (item.FilterElement is string || item.FilterElement is int || item.FilterElement is double)
								{
									(control as lanvariaTextEdit2).Text = item.FilterElement.ToString();
								}
								break;
							case EFilterType.Ch_NotUsed:
								control = this.GetCheckBox();
								(control as lanvariaCheckBox).RectColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								(control as lanvariaCheckBox).MarkColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								(control as lanvariaCheckBox).CheckByRow = true;
								if (item.FilterElement is bool)
								{
									(control as lanvariaCheckBox).Checked = (bool)item.FilterElement;
								}
								break;
							case EFilterType.Ch_Used:
								control = this.GetCheckBox();
								(control as lanvariaCheckBox).RectColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								(control as lanvariaCheckBox).MarkColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								(control as lanvariaCheckBox).CheckByRow = true;
								(control as lanvariaCheckBox).ThreeState = true;
								if (item.FilterElement is int)
								{
									(control as lanvariaCheckBox).CheckState = (CheckState)((int)item.FilterElement);
								}
								break;
							case EFilterType.Operator_Local:
							{
								control = this.GetComboBox();
								// The Tag tells Combo_QueryPopUp which list to reload when the
								// popup opens. GetComboBox clears it, so only the three Local
								// combos that set it get refreshed.
								control.Tag = EFilterType.Operator_Local;
								lanvariaComboBox2 comboBox = control as lanvariaComboBox2;
								comboBox.Height = 19;
								comboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
								comboBox.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								Guid guid = Guid.Empty;
								if (item.FilterElement is Guid)
								{
									guid = (Guid)item.FilterElement;
								}
								comboBox.Properties.Items.BeginUpdate();
								comboBox.Properties.Items.Clear();
								// A "not selected" entry carrying Guid.Empty is added first. If
								// the stored Guid matches no operator, the selection stays on this
								// entry, and btnShow_Click reads it back as Guid.Empty.
								CDateTimeGuidStringIntFloat emptyItem = new CDateTimeGuidStringIntFloat();
								emptyItem.GuidParam = Guid.Empty;
								emptyItem.StringParam = Lang.Get(this.m_LangPref + "operatornotselected1", "<не выбран>");
								comboBox.Properties.Items.Add(emptyItem);
								int selected = 0;
								object selectedItem = emptyItem;
								foreach (CDateTimeGuidStringIntFloat entry in this.operators)
								{
									int index = comboBox.Properties.Items.Add(entry);
									if (entry.GuidParam == guid)
									{
										selected = index;
										selectedItem = entry;
									}
								}
								// Sorting is switched on after filling. The selection is then set
								// by object reference rather than by index, so the re-sort cannot
								// move it to another entry.
								comboBox.Properties.Sorted = true;
								comboBox.SelectedItem = selectedItem;
								comboBox.Properties.Items.EndUpdate();
								break;
							}
							case EFilterType.OperatorList_Local:
							{
								control = this.GetComboCheckSet();
								control.Tag = EFilterType.OperatorList_Local;
								(control as lanvariaComboCheckSet).ColorGroup = this.m_ColorGroup;
								// Only a Guid[] value preselects entries. Any other value leaves
								// every operator unchecked.
								ArrayList selectedIds = new ArrayList();
								if (item.FilterElement is Guid[])
								{
									Guid[] ids = (Guid[])item.FilterElement;
									for (int k = 0; k < ids.Length; k++)
									{
										Guid value = ids[k];
										selectedIds.Add(value);
									}
								}
								(control as lanvariaComboCheckSet).Items.Clear();
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								foreach (CDateTimeGuidStringIntFloat entry in this.operators)
								{
									TreeSimpleItemInfo treeItem = new TreeSimpleItemInfo();
									treeItem.Text = entry.StringParam;
									treeItem.Tag = entry.GuidParam;
									treeItem.Checked = selectedIds.Contains(entry.GuidParam);
									(control as lanvariaComboCheckSet).Items.Add(treeItem);
								}
								(control as lanvariaComboCheckSet).SortByName();
								(control as lanvariaComboCheckSet).Redraw();
								(control as lanvariaComboCheckSet).UpdateText();
								break;
							}
							case EFilterType.Task_Local:
							{
								control = this.GetComboBox();
								control.Tag = EFilterType.Task_Local;
								lanvariaComboBox2 comboBox = control as lanvariaComboBox2;
								comboBox.Height = 19;
								comboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
								comboBox.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								Guid guid = Guid.Empty;
								if (item.FilterElement is Guid)
								{
									guid = (Guid)item.FilterElement;
								}
								comboBox.Properties.Items.BeginUpdate();
								comboBox.Properties.Items.Clear();
								CDateTimeGuidStringIntFloat emptyItem = new CDateTimeGuidStringIntFloat();
								emptyItem.GuidParam = Guid.Empty;
								emptyItem.StringParam = Lang.Get(this.m_LangPref + "tasknotselected1", "<не выбрана>");
								comboBox.Properties.Items.Add(emptyItem);
								comboBox.QueryPopUp += new CancelEventHandler(this.TaskCombo_QueryPopUp);
								int selected = 0;
								object selectedItem = emptyItem;
								foreach (CDateTimeGuidStringIntFloat entry in this.tasks)
								{
									int index = comboBox.Properties.Items.Add(entry);
									if (guid == entry.GuidParam)
									{
										selected = index;
										selectedItem = entry;
									}
								}
								comboBox.Properties.Sorted = true;
								comboBox.SelectedItem = selectedItem;
								comboBox.Properties.Items.EndUpdate();
								break;
							}
							case EFilterType.TaskList_Local:
							{
								control = this.GetComboCheckSet();
								control.Tag = EFilterType.TaskList_Local;
								(control as lanvariaComboCheckSet).ColorGroup = this.m_ColorGroup;
								ArrayList selectedIds = new ArrayList();
								if (item.FilterElement is Guid[])
								{
									Guid[] ids = (Guid[])item.FilterElement;
									for (int k = 0; k < ids.Length; k++)
									{
										Guid value = ids[k];
										selectedIds.Add(value);
									}
								}
								(control as lanvariaComboCheckSet).Items.Clear();
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								foreach (CDateTimeGuidStringIntFloat entry in this.tasks)
								{
									TreeSimpleItemInfo treeItem = new TreeSimpleItemInfo();
									treeItem.Text = entry.StringParam;
									treeItem.Tag = entry.GuidParam;
									treeItem.Checked = selectedIds.Contains(entry.GuidParam);
									(control as lanvariaComboCheckSet).Items.Add(treeItem);
								}
								(control as lanvariaComboCheckSet).SortByName();
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								(control as lanvariaComboCheckSet).UpdateText();
								(control as lanvariaComboCheckSet).QueryPopUp += new CancelEventHandler(this.TaskSetCombo_QueryPopUp);
								break;
							}
							case EFilterType.Project_Local:
							{
								control = this.GetComboBox();
								control.Tag = EFilterType.Project_Local;
								lanvariaComboBox2 comboBox = control as lanvariaComboBox2;
								comboBox.Height = 19;
								comboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
								comboBox.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								Guid guid = Guid.Empty;
								if (item.FilterElement is Guid)
								{
									guid = (Guid)item.FilterElement;
								}
								comboBox.Properties.Items.BeginUpdate();
								comboBox.Properties.Items.Clear();
								CDateTimeGuidStringIntFloat emptyItem = new CDateTimeGuidStringIntFloat();
								emptyItem.GuidParam = Guid.Empty;
								emptyItem.StringParam = Lang.Get(this.m_LangPref + "projectnotselected1", "<не выбран>");
								comboBox.Properties.Items.Add(emptyItem);
								int selected = 0;
								object selectedItem = emptyItem;
								foreach (CDateTimeGuidStringIntFloat entry in this.projects)
								{
									int index = comboBox.Properties.Items.Add(entry);
									if (guid == entry.GuidParam)
									{
										selected = index;
										selectedItem = entry;
									}
								}
								comboBox.Properties.Sorted = true;
								comboBox.SelectedItem = selectedItem;
								comboBox.Properties.Items.EndUpdate();
								break;
							}
							case EFilterType.ProjectList_Local:
							{
								control = this.GetComboCheckSet();
								control.Tag = EFilterType.ProjectList_Local;
								(control as lanvariaComboCheckSet).ColorGroup = this.m_ColorGroup;
								ArrayList selectedIds = new ArrayList();
								if (item.FilterElement is Guid[])
								{
									Guid[] ids = (Guid[])item.FilterElement;
									for (int k = 0; k < ids.Length; k++)
									{
										Guid value = ids[k];
										selectedIds.Add(value);
									}
								}
								(control as lanvariaComboCheckSet).Items.Clear();
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								foreach (CDateTimeGuidStringIntFloat entry in this.projects)
								{
									TreeSimpleItemInfo treeItem = new TreeSimpleItemInfo();
									treeItem.Text = entry.StringParam;
									treeItem.Tag = entry.GuidParam;
									treeItem.Checked = selectedIds.Contains(entry.GuidParam);
									(control as lanvariaComboCheckSet).Items.Add(treeItem);
								}
								(control as lanvariaComboCheckSet).SortByName();
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								(control as lanvariaComboCheckSet).UpdateText();
								break;
							}
							case EFilterType.OperatorState_Local:
							{
								control = this.GetComboBox();
								// No Tag is set here, so Combo_QueryPopUp leaves the state and
								// result lists as they were loaded.
								lanvariaComboBox2 comboBox = control as lanvariaComboBox2;
								comboBox.Height = 19;
								comboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
								comboBox.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								int stateId = 0;
								if (item.FilterElement is int)
								{
									stateId = (int)item.FilterElement;
								}
								// Unlike the Guid combos, this list has no empty entry. An int
								// that is not found leaves SelectedIndex at -1, which
								// btnShow_Click stores back as -1.
								int selectedIndex = -1;
								comboBox.Properties.Items.BeginUpdate();
								foreach (CDateTimeGuidStringIntFloat entry in this.operatorStates)
								{
									int index = comboBox.Properties.Items.Add(entry);
									if (entry.IntParam == stateId)
									{
										selectedIndex = index;
									}
								}
								comboBox.SelectedIndex = selectedIndex;
								comboBox.Properties.Items.EndUpdate();
								break;
							}
							case EFilterType.OperatorStateList_Local:
							{
								control = this.GetComboCheckSet();
								(control as lanvariaComboCheckSet).ColorGroup = this.m_ColorGroup;
								ArrayList selectedIds = new ArrayList();
								if (item.FilterElement is int[])
								{
									int[] ids = (int[])item.FilterElement;
									for (int k = 0; k < ids.Length; k++)
									{
										int value = ids[k];
										selectedIds.Add(value);
									}
								}
								foreach (CDateTimeGuidStringIntFloat entry in this.operatorStates)
								{
									TreeSimpleItemInfo treeItem = new TreeSimpleItemInfo();
									treeItem.Text = entry.StringParam;
									treeItem.Tag = entry.IntParam;
									treeItem.Checked = selectedIds.Contains(entry.IntParam);
									(control as lanvariaComboCheckSet).Items.Add(treeItem);
								}
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								(control as lanvariaComboCheckSet).UpdateText();
								break;
							}
							case EFilterType.TaskResult_Local:
							{
								control = this.GetComboBox();
								lanvariaComboBox2 comboBox = control as lanvariaComboBox2;
								comboBox.Height = 19;
								comboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
								comboBox.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								int resultId = 0;
								if (item.FilterElement is int)
								{
									resultId = (int)item.FilterElement;
								}
								int selectedIndex = -1;
								comboBox.Properties.Items.BeginUpdate();
								foreach (CDateTimeGuidStringIntFloat entry in this.taskResults)
								{
									int index = comboBox.Properties.Items.Add(entry);
									if (entry.IntParam == resultId)
									{
										selectedIndex = index;
									}
								}
								comboBox.SelectedIndex = selectedIndex;
								comboBox.Properties.Items.EndUpdate();
								break;
							}
							case EFilterType.TaskResultList_Local:
							{
								control = this.GetComboCheckSet();
								(control as lanvariaComboCheckSet).ColorGroup = this.m_ColorGroup;
								ArrayList selectedIds = new ArrayList();
								if (item.FilterElement is int[])
								{
									int[] ids = (int[])item.FilterElement;
									for (int k = 0; k < ids.Length; k++)
									{
										int value = ids[k];
										selectedIds.Add(value);
									}
								}
								foreach (CDateTimeGuidStringIntFloat entry in this.taskResults)
								{
									TreeSimpleItemInfo treeItem = new TreeSimpleItemInfo();
									treeItem.Text = entry.StringParam;
									treeItem.Tag = entry.IntParam;
									treeItem.Checked = selectedIds.Contains(entry.IntParam);
									(control as lanvariaComboCheckSet).Items.Add(treeItem);
								}
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								(control as lanvariaComboCheckSet).UpdateText();
								break;
							}
							case EFilterType.VList:
							{
								control = this.GetComboBox();
								lanvariaComboBox2 comboBox = control as lanvariaComboBox2;
								comboBox.Height = 19;
								comboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
								comboBox.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
								// btnShow_Click stores a VList value as [key type or null, key].
								// This unwraps that pair, but a bare key stored by other code is
								// also accepted.
								object filterElement = item.FilterElement;
								object[] pair = filterElement as object[];
								if (pair != null && pair.Length == 2 && (pair[0] == null || pair[0] is Type))
								{
									filterElement = pair[1];
								}
								int selectedIndex = -1;
								// The options come from running the item's own query on every
								// build. Rows need at least two columns: column 0 is the key and
								// column 1 the caption, and rows with a null or DBNull key or
								// caption are dropped.
								ArrayList filterData = ClientStatic.CP.CallCenter_ReportSQL_GetUserFilterData(item.SqlQueryObtain);
								ArrayList options = new ArrayList();
								for (int r = 0; r < filterData.Count; r++)
								{
									object[] row = filterData[r] as object[];
									if (row.Length >= 2)
									{
										if (row[0] != null && !(row[0] is DBNull))
										{
											if (row[1] != null && !(row[1] is DBNull))
											{
												object objIndex = row[0];
												string caption = row[1].ToString();
												options.Add(new CObjectString(objIndex, caption));
											}
										}
									}
								}
								comboBox.Properties.Items.BeginUpdate();
								// Sorting is switched off so the options keep the order the query
								// returned.
								comboBox.Properties.Sorted = false;
								for (int r = 0; r < options.Count; r++)
								{
									CObjectString option = options[r] as CObjectString;
									int index = comboBox.Properties.Items.Add(option);
									// The match uses object.Equals on boxed keys, so the types
									// must agree: an int 5 does not equal a long 5. An unwrapped
									// DBNull matches no key and leaves nothing selected.
									if (option.ObjIndex.Equals(filterElement))
									{
										selectedIndex = index;
									}
								}
								comboBox.SelectedIndex = selectedIndex;
								comboBox.Properties.Items.EndUpdate();
								break;
							}
							case EFilterType.VListList:
							{
								control = this.GetComboCheckSet();
								(control as lanvariaComboCheckSet).ColorGroup = this.m_ColorGroup;
								ArrayList selectedIds = new ArrayList();
								if (item.FilterElement is object[])
								{
									object[] ids = (object[])item.FilterElement;
									// This unwraps the [Type or null, object[] or null] pair
									// written by btnShow_Click. A null inner array means nothing
									// is checked.
									if (ids.Length == 2 && (ids[0] == null || ids[0] is Type) && (ids[1] == null || ids[1] is object[]))
									{
										ids = (ids[1] as object[]) ?? new object[0];
									}
									for (int k = 0; k < ids.Length; k++)
									{
										object value = ids[k];
										selectedIds.Add(value);
									}
								}
								ArrayList filterData = ClientStatic.CP.CallCenter_ReportSQL_GetUserFilterData(item.SqlQueryObtain);
								ArrayList options = new ArrayList();
								for (int r = 0; r < filterData.Count; r++)
								{
									object[] row = filterData[r] as object[];
									if (row.Length >= 2)
									{
										if (row[0] != null && !(row[0] is DBNull))
										{
											if (row[1] != null && !(row[1] is DBNull))
											{
												object objIndex = row[0];
												string caption = row[1].ToString();
												options.Add(new CObjectString(objIndex, caption));
											}
										}
									}
								}
								for (int r = 0; r < options.Count; r++)
								{
									CObjectString option = options[r] as CObjectString;
									TreeSimpleItemInfo treeItem = new TreeSimpleItemInfo();
									treeItem.Text = option.Caption;
									treeItem.Tag = option.ObjIndex;
									treeItem.Checked = selectedIds.Contains(option.ObjIndex);
									(control as lanvariaComboCheckSet).Items.Add(treeItem);
								}
								((control as lanvariaComboCheckSet).Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
								(control as lanvariaComboCheckSet).UpdateText();
								break;
							}
							}
							// A labelled row puts its label at x = 8 and its editor at
							// controlLeft. The editor sits 3 pixels higher so that its taller box
							// lines up with the 16-pixel label.
							if (item.FilterType != EFilterType.Ch_NotUsed && item.FilterType != EFilterType.Ch_Used)
							{
								lanvariaLabel label = new lanvariaLabel();
								label.Location = new Point(8, top);
								label.Size = new Size(labelWidth, 16);
								label.NoWrap = true;
								label.Text = ((item.Caption == string.Empty) ? string.Empty : (item.Caption + ":"));
								label.Parent = parent;
								// Right anchoring makes each editor stretch when OnResize widens
								// its panel.
								control.Anchor |= AnchorStyles.Right;
								control.Location = new Point(controlLeft, top - 3);
								control.Width = controlWidth - 8;
								control.Parent = parent;
							}
							else
							{
								control.Text = item.Caption;
								control.Anchor |= AnchorStyles.Right;
								// A checkbox starts at x = 6 and covers both the label column and
								// the editor column, giving width controlWidth + labelWidth.
								control.Location = new Point(6, top - 3);
								control.Width = controlWidth + labelWidth;
								control.Parent = parent;
							}
							// This order must match the item order that btnShow_Click walks when
							// it reads the values back.
							this.m_FilterControls.Add(control);
							if (control is lanvariaComboBox2)
							{
								(control as lanvariaComboBox2).Properties.DropDownRows = 20;
							}
							else
							{
								if (control is lanvariaComboCheckSet)
								{
									(control as lanvariaComboCheckSet).PopupWindowHeight = 300;
								}
							}
							// Rows are 24 pixels apart, starting 10 pixels from the top of each
							// column.
							top += 24;
						}
						int count = position + 1;
						// The height fits the taller left column. For example, 5 rows give 24 * 3
						// + 10 = 82, and the dividers are 72 tall.
						base.Height = 24 * (count / 2 + count % 2) + 10;
						this.pnlL1.Height = base.Height - 10;
						this.pnlL2.Height = base.Height - 10;
					}
					else
					{
						base.Height = 0;
					}
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}
		private void LoadFilterData()
		{
			// In the designer, or without a client connection, the lists stay null and nothing is
			// fetched.
			if (base.DesignMode || ClientStatic.CP == null)
			{
				return;
			}
			this.tasks = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Task);
			this.operators = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operator);
			this.projects = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Project);
			this.operatorStates = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.OperatorState);
			this.taskResults = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.TaskResult);
		}
		/// <summary>
		/// Writes each editor's current value into its filter item and then raises ShowButtonClick.
		/// Each item takes the next editor from m_FilterControls, and end items hand their slot
		/// back. For example, with items [DateBegin, DateEnd, SimpleText] and editors [calendar,
		/// text], the second item briefly takes the text editor, pops the calendar instead and
		/// decrements the index, so the third item gets the text editor again.
		/// </summary>
		private void btnShow_Click(object sender, EventArgs e)
		{
			int controlIndex = 0;
			int itemIndex = 0;
			Control control = null;
			Stack rangeStack = new Stack();
			foreach (CCubeReportFilterItem item in this.m_ReportFilter.Items)
			{
				itemIndex++;
				// When the editors run out, which happens when the last item is an end item,
				// control keeps the previous editor. End items replace it by popping the stack
				// anyway.
				if (this.m_FilterControls.Count > controlIndex)
				{
					control = (this.m_FilterControls[controlIndex] as Control);
					controlIndex++;
				}
				switch (item.FilterType)
				{
				case EFilterType.SimpleInt:
				{
					double parsed = 0.0;
					if (!control.Text.Trim().Equals(string.Empty))
					{
						// The text is parsed as a double using the integer style in the current
						// culture and then cast to int. For example, "42" gives 42, while "4.2"
						// fails that style and TryParse leaves 0.
						double.TryParse(control.Text, NumberStyles.Integer, null, out parsed);
					}
					item.FilterElement = (int)parsed;
					break;
				}
				case EFilterType.SimpleText:
				{
					item.FilterElement = control.Text;
					break;
				}
				case EFilterType.SimpleDouble:
				{
					double parsed = 0.0;
					if (!control.Text.Trim().Equals(string.Empty))
					{
						// NumberStyles.Any accepts thousands separators, decimals and currency
						// signs in the current culture. Text that fails to parse stores 0.0.
						double.TryParse(control.Text, NumberStyles.Any, null, out parsed);
					}
					item.FilterElement = parsed;
					break;
				}
				default:
					switch (item.FilterType)
					{
					case EFilterType.Task_Local:
					case EFilterType.Operator_Local:
					case EFilterType.Project_Local:
						// The empty entry added by BuildFilter carries Guid.Empty, so "not
						// selected" is stored as Guid.Empty.
						item.FilterElement = ((control as lanvariaComboBox2).SelectedItem as CDateTimeGuidStringIntFloat).GuidParam;
						break;
					case EFilterType.Ch_NotUsed:
						item.FilterElement = (control as lanvariaCheckBox).Checked;
						break;
					case EFilterType.Ch_Used:
						item.FilterElement = (int)(control as lanvariaCheckBox).CheckState;
						break;
					case EFilterType.Date:
						item.FilterElement = (control as lanvariaCalendarComboBox).DateStart;
						break;
					case EFilterType.Time:
					{
						DateTime dateTime = (control as lanvariaTimeComboBox).TimeStart;
						// Only hour and minute are kept, placed on 1900-01-01. For example,
						// 14:37:52 becomes 1900-01-01 14:37:00. That date lies inside the
						// SqlDateTime range, and passing it through SqlDateTime applies the SQL
						// Server time precision.
						dateTime = new DateTime(1900, 1, 1, dateTime.Hour, dateTime.Minute, 0);
						SqlDateTime sqlDateTime = new SqlDateTime(dateTime);
						item.FilterElement = sqlDateTime.Value;
						break;
					}
					case EFilterType.DateBegin:
						item.FilterElement = (control as lanvariaCalendarComboBox).DateStart;
						rangeStack.Push(control as lanvariaCalendarComboBox);
						break;
					case EFilterType.DateEnd:
						try
						{
							// The begin editor is popped to read its stop date. controlIndex is
							// decremented because this item has no editor of its own. If the stack
							// is empty, Pop throws InvalidOperationException, which is caught and
							// shown as an error, and the index is not given back.
							control = (rangeStack.Pop() as lanvariaCalendarComboBox);
							item.FilterElement = (control as lanvariaCalendarComboBox).DateStop;
							controlIndex--;
						}
						catch
						{
							string arg = "Не найдено поле фильтра «Интервал дат (конец)»";
							arg = Lang.Get(this.m_LangPref + "notify.dateendnotfound", arg);
							ClientStatic.Notify.ShowError(arg);
						}
						break;
					case EFilterType.TimeBegin:
					{
						// Stored in the same 1900-01-01 form as Time, and pushed for the following
						// TimeEnd item.
						DateTime dateTime = (control as lanvariaTimeComboBox).TimeStart;
						dateTime = new DateTime(1900, 1, 1, dateTime.Hour, dateTime.Minute, 0);
						SqlDateTime sqlDateTime = new SqlDateTime(dateTime);
						item.FilterElement = sqlDateTime.Value;
						rangeStack.Push(control as lanvariaTimeComboBox);
						break;
					}
					case EFilterType.TimeEnd:
						try
						{
							// As with DateEnd, the stop time is read from the begin editor and the
							// editor slot is handed back to the next item.
							control = (rangeStack.Pop() as lanvariaTimeComboBox);
							DateTime dateTime = (control as lanvariaTimeComboBox).TimeStop;
							dateTime = new DateTime(1900, 1, 1, dateTime.Hour, dateTime.Minute, 0);
							SqlDateTime sqlDateTime = new SqlDateTime(dateTime);
							item.FilterElement = sqlDateTime.Value;
							controlIndex--;
						}
						catch
						{
							string arg = "Не найдено поле фильтра «Временной интервал (конец)»";
							arg = Lang.Get(this.m_LangPref + "notify.timeendnotfound", arg);
							ClientStatic.Notify.ShowError(arg);
						}
						break;
					case EFilterType.OperatorList_Local:
					case EFilterType.TaskList_Local:
					case EFilterType.ProjectList_Local:
					{
						ArrayList checkedIds = new ArrayList();
						foreach (TreeSimpleItemInfo treeItem in (control as lanvariaComboCheckSet).Items)
						{
							if (treeItem.Checked)
							{
								checkedIds.Add(treeItem.Tag);
							}
						}
						// When nothing is checked, null is stored rather than an empty array.
						Guid[] guids = null;
						if (checkedIds.Count > 0)
						{
							guids = new Guid[checkedIds.Count];
							for (int i = 0; i < checkedIds.Count; i++)
							{
								guids[i] = (Guid)checkedIds[i];
							}
						}
						item.FilterElement = guids;
						break;
					}
					case EFilterType.OperatorState_Local:
					case EFilterType.TaskResult_Local:
					{
						if ((control as lanvariaComboBox2).SelectedItem is CDateTimeGuidStringIntFloat)
						{
							item.FilterElement = ((control as lanvariaComboBox2).SelectedItem as CDateTimeGuidStringIntFloat).IntParam;
						}
						else
						{
							// -1 stands for no selection, which happens when the stored value
							// matched nothing in BuildFilter.
							item.FilterElement = -1;
						}
						break;
					}
					case EFilterType.OperatorStateList_Local:
					case EFilterType.TaskResultList_Local:
					{
						ArrayList checkedIds = new ArrayList();
						foreach (TreeSimpleItemInfo treeItem in (control as lanvariaComboCheckSet).Items)
						{
							if (treeItem.Checked)
							{
								checkedIds.Add(treeItem.Tag);
							}
						}
						int[] ids = null;
						if (checkedIds.Count > 0)
						{
							ids = new int[checkedIds.Count];
							for (int j = 0; j < checkedIds.Count; j++)
							{
								ids[j] = (int)checkedIds[j];
							}
						}
						item.FilterElement = ids;
						break;
					}
					case EFilterType.VList:
					{
						if ((control as lanvariaComboBox2).SelectedItem is CObjectString)
						{
							object objIndex = ((control as lanvariaComboBox2).SelectedItem as CObjectString).ObjIndex;
							// The key is stored with its runtime type as [Type, key], so the type
							// is kept even when the value is DBNull. BuildFilter unwraps this pair
							// on the next build.
							item.FilterElement = new object[]
							{
								objIndex.GetType(),
								objIndex
							};
							break;
						}
						// With no selection, the type comes from the first option's key and the
						// value is DBNull. The type is null when the list is empty.
						Type indexType = null;
						if ((control as lanvariaComboBox2).Properties.Items.Count > 0 && (control as lanvariaComboBox2).Properties.Items[0] is CObjectString && ((control as lanvariaComboBox2).Properties.Items[0] as CObjectString).ObjIndex != null)
						{
							indexType = ((control as lanvariaComboBox2).Properties.Items[0] as CObjectString).ObjIndex.GetType();
						}
						item.FilterElement = new object[]
						{
							indexType,
							DBNull.Value
						};
						break;
					}
					case EFilterType.VListList:
					{
						ArrayList checkedIds = new ArrayList();
						// The key type is taken from the first non-null tag even when nothing is
						// checked. The value list is null when no box is checked.
						Type tagType = null;
						foreach (TreeSimpleItemInfo treeItem in (control as lanvariaComboCheckSet).Items)
						{
							if (tagType == null && treeItem.Tag != null)
							{
								tagType = treeItem.Tag.GetType();
							}
							if (treeItem.Checked)
							{
								checkedIds.Add(treeItem.Tag);
							}
						}
						object[] values = null;
						if (checkedIds.Count > 0)
						{
							values = new object[checkedIds.Count];
							for (int k = 0; k < checkedIds.Count; k++)
							{
								values[k] = checkedIds[k];
							}
						}
						item.FilterElement = new object[]
						{
							tagType,
							values
						};
						break;
					}
					}
					break;
				}
			}
			// Subscribers run only after every item has been updated, so they see the new
			// FilterElement values.
			if (this.ShowButtonClick != null)
			{
				this.ShowButtonClick(sender, e);
			}
		}
		/// <summary>
		/// The button is fixed at 96 pixels, 10 pixels from the right edge, and the two panels
		/// share the rest. For example, at width 640 the button's Left is 534 and each panel is
		/// (640 - 96 - 20 + 2) / 2 = 263 pixels wide.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (base.Width > 0 && base.Height > 0)
			{
				base.SuspendLayout();
				int margin = 10;
				this.btnShow.Width = 96;
				this.btnShow.Left = base.Width - this.btnShow.Width - margin;
				int width = (base.Width - this.btnShow.Width - margin * 2 + 2) / 2;
				try
				{
					this.pnlLeft.Width = width;
					this.pnlRight.Width = width;
				}
				finally
				{
					base.ResumeLayout();
				}
			}
		}
		private void SetColors()
		{
			// The enum value indexes every ClientColors table, so each group needs an entry in all
			// of them. base.BackColor is assigned directly because this class's BackColor setter
			// ignores values.
			int group = (int)this.m_ColorGroup;
			base.BackColor = (this.pnlLeft.BackColor = (this.pnlRight.BackColor = ClientColors.c_FilterPanel[group]));
			this.pnlL1.BackColor = (this.pnlL2.BackColor = ClientColors.c_MainColor[group]);
			this.btnShow.BorderColor = ClientColors.c_MainColor[group];
			this.btnShow.BackColor = ClientColors.c_ButtonBackColor[group];
			this.btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[group];
			this.btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[group];
		}
		/// <summary>
		/// Runs the same write-back and event as a click. ReportFilter must be non-null, because
		/// btnShow_Click iterates its Items.
		/// </summary>
		public void ApplyFilter()
		{
			this.btnShow_Click(this.btnShow, EventArgs.Empty);
		}
		/// <summary>
		/// A cached control is reused only when its runtime type equals t exactly, not when it
		/// derives from t. Only newly created combos and check sets get the popup handler. Cached
		/// ones already carry it from when they were created.
		/// </summary>
		private object GetControl(Type t)
		{
			object obj = null;
			for (int i = 0; i < this.m_ControlCache.Count; i++)
			{
				if (this.m_ControlCache[i].GetType().Equals(t))
				{
					obj = this.m_ControlCache[i];
					this.m_ControlCache.RemoveAt(i);
					break;
				}
			}
			if (obj == null)
			{
				obj = Activator.CreateInstance(t);
				if (obj is lanvariaComboBox2)
				{
					(obj as lanvariaComboBox2).QueryPopUp += this.queryPopup;
				}
				else
				{
					if (obj is lanvariaComboCheckSet)
					{
						(obj as lanvariaComboCheckSet).QueryPopUp += this.queryPopup;
					}
				}
			}
			return obj;
		}
		private lanvariaComboBox2 GetComboBox()
		{
			lanvariaComboBox2 comboBox = this.GetControl(typeof(lanvariaComboBox2)) as lanvariaComboBox2;
			// The Tag is cleared so a reused combo does not carry an old EFilterType into
			// Combo_QueryPopUp. The items are emptied so it starts with no entries.
			comboBox.Tag = null;
			comboBox.Properties.Items.BeginUpdate();
			comboBox.Properties.Items.Clear();
			comboBox.Properties.Items.EndUpdate();
			comboBox.Properties.DropDownRows = 20;
			return comboBox;
		}
		private lanvariaCheckBox GetCheckBox()
		{
			lanvariaCheckBox checkBox = this.GetControl(typeof(lanvariaCheckBox)) as lanvariaCheckBox;
			// Both checkbox kinds share one type, so the check state and three-state mode are
			// reset before BuildFilter configures the box again.
			checkBox.Checked = false;
			checkBox.ThreeState = false;
			return checkBox;
		}
		private lanvariaCalendarComboBox GetCalendarComboBox()
		{
			// Calendar and time combos are returned as they are. BuildFilter sets their calendar
			// type, color, start value and text on each build.
			return this.GetControl(typeof(lanvariaCalendarComboBox)) as lanvariaCalendarComboBox;
		}
		private lanvariaTimeComboBox GetTimeComboBox()
		{
			return this.GetControl(typeof(lanvariaTimeComboBox)) as lanvariaTimeComboBox;
		}
		private lanvariaComboCheckSet GetComboCheckSet()
		{
			lanvariaComboCheckSet comboCheckSet = this.GetControl(typeof(lanvariaComboCheckSet)) as lanvariaComboCheckSet;
			// The Tag is cleared and the popup tree emptied so a reused check set starts without
			// its previous role or entries.
			comboCheckSet.Tag = null;
			(comboCheckSet.Properties.PopupControl as ComboCheckContainer).TreeCheck.Items.Clear();
			(comboCheckSet.Properties.PopupControl as ComboCheckContainer).TreeCheck.Redraw();
			return comboCheckSet;
		}
		private lanvariaTextEdit2 GetTextEdit()
		{
			lanvariaTextEdit2 textEdit = this.GetControl(typeof(lanvariaTextEdit2)) as lanvariaTextEdit2;
			textEdit.Text = "";
			return textEdit;
		}
		/// <summary>
		/// Runs before a combo's popup opens. For combos tagged Operator, Task or Project, it
		/// reloads that list from the server, replaces the shared field and refills the combo. The
		/// selection is restored by matching the previously selected Guid against the reloaded
		/// entries; if none matches, the old index number is reused. Combos without a Tag are left
		/// as they are.
		/// </summary>
		private void Combo_QueryPopUp(object sender, CancelEventArgs e)
		{
			if (sender is lanvariaComboBox2)
			{
				lanvariaComboBox2 comboBox = sender as lanvariaComboBox2;
				if (comboBox.Tag != null && comboBox.Tag is EFilterType)
				{
					EFilterType filterType = (EFilterType)comboBox.Tag;
					if (filterType == EFilterType.Operator_Local)
					{
						this.operators = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operator);
						Guid selectedGuid = Guid.Empty;
						int selected = comboBox.SelectedIndex;
						if (selected > -1)
						{
							selectedGuid = ((comboBox.Properties.Items[selected] as CDateTimeGuidStringIntFloat).GuidParam);
						}
						comboBox.Properties.Items.BeginUpdate();
						comboBox.Properties.Items.Clear();
						// Sorted is switched on before the entries are added, so the index
						// returned by Add is the slot the entry sorted into.
						comboBox.Properties.Sorted = true;
						CDateTimeGuidStringIntFloat emptyItem = new CDateTimeGuidStringIntFloat();
						emptyItem.GuidParam = Guid.Empty;
						emptyItem.StringParam = Lang.Get(this.m_LangPref + "operatornotselected1", "<не выбран>");
						comboBox.Properties.Items.Add(emptyItem);
						foreach (CDateTimeGuidStringIntFloat entry in this.operators)
						{
							int index = comboBox.Properties.Items.Add(entry);
							if (entry.GuidParam == selectedGuid)
							{
								selected = index;
							}
						}
						comboBox.SelectedIndex = selected;
						comboBox.Properties.Items.EndUpdate();
						return;
					}
					if (filterType == EFilterType.Task_Local)
					{
						this.tasks = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Task);
						Guid selectedGuid = Guid.Empty;
						int selected = comboBox.SelectedIndex;
						if (selected > -1)
						{
							selectedGuid = ((comboBox.Properties.Items[selected] as CDateTimeGuidStringIntFloat).GuidParam);
						}
						comboBox.Properties.Items.BeginUpdate();
						comboBox.Properties.Items.Clear();
						comboBox.Properties.Sorted = true;
						CDateTimeGuidStringIntFloat emptyItem = new CDateTimeGuidStringIntFloat();
						emptyItem.GuidParam = Guid.Empty;
						emptyItem.StringParam = Lang.Get(this.m_LangPref + "tasknotselected1", "<не выбрана>");
						comboBox.Properties.Items.Add(emptyItem);
						foreach (CDateTimeGuidStringIntFloat entry in this.tasks)
						{
							int index = comboBox.Properties.Items.Add(entry);
							if (selectedGuid == entry.GuidParam)
							{
								selected = index;
							}
						}
						comboBox.SelectedIndex = selected;
						comboBox.Properties.Items.EndUpdate();
						return;
					}
					if (filterType == EFilterType.Project_Local)
					{
						this.projects = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Project);
						Guid selectedGuid = Guid.Empty;
						int selected = comboBox.SelectedIndex;
						if (selected > -1)
						{
							selectedGuid = ((comboBox.Properties.Items[selected] as CDateTimeGuidStringIntFloat).GuidParam);
						}
						comboBox.Properties.Items.BeginUpdate();
						comboBox.Properties.Items.Clear();
						comboBox.Properties.Sorted = true;
						CDateTimeGuidStringIntFloat emptyItem = new CDateTimeGuidStringIntFloat();
						emptyItem.GuidParam = Guid.Empty;
						emptyItem.StringParam = Lang.Get(this.m_LangPref + "projectnotselected1", "<не выбран>");
						comboBox.Properties.Items.Add(emptyItem);
						foreach (CDateTimeGuidStringIntFloat entry in this.projects)
						{
							int index = comboBox.Properties.Items.Add(entry);
							if (selectedGuid == entry.GuidParam)
							{
								selected = index;
							}
						}
						comboBox.SelectedIndex = selected;
						comboBox.Properties.Items.EndUpdate();
						return;
					}
				}
			}
			else
			{
				if (sender is lanvariaComboCheckSet)
				{
					lanvariaComboCheckSet comboCheckSet = sender as lanvariaComboCheckSet;
					if (comboCheckSet.Tag != null && comboCheckSet.Tag is EFilterType)
					{
						EFilterType filterType = (EFilterType)comboCheckSet.Tag;
						if (filterType == EFilterType.OperatorList_Local)
						{
							this.operators = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operator);
							ArrayList checkedIds = new ArrayList();
							foreach (TreeSimpleItemInfo treeItem in comboCheckSet.Items)
							{
								// Only checked items with Guid tags are remembered, so their
								// checks can be carried over to the reloaded entries by Guid.
								if (treeItem.Checked && treeItem.Tag is Guid)
								{
									checkedIds.Add(treeItem.Tag);
								}
							}
							// The old items are discarded and rebuilt from the fresh list. Entries
							// that no longer exist lose their check, and new ones start unchecked.
							comboCheckSet.Items.Clear();
							comboCheckSet.Redraw();
							foreach (CDateTimeGuidStringIntFloat entry in this.operators)
							{
								TreeSimpleItemInfo newItem = new TreeSimpleItemInfo();
								newItem.Text = entry.StringParam;
								newItem.Tag = entry.GuidParam;
								newItem.Checked = checkedIds.Contains(entry.GuidParam);
								comboCheckSet.Items.Add(newItem);
							}
							comboCheckSet.SortByName();
							comboCheckSet.RedrawFull();
							comboCheckSet.UpdateText();
							return;
						}
						if (filterType == EFilterType.TaskList_Local)
						{
							this.tasks = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Task);
							ArrayList checkedIds = new ArrayList();
							foreach (TreeSimpleItemInfo treeItem in comboCheckSet.Items)
							{
								if (treeItem.Checked && treeItem.Tag is Guid)
								{
									checkedIds.Add(treeItem.Tag);
								}
							}
							comboCheckSet.Items.Clear();
							comboCheckSet.Redraw();
							foreach (CDateTimeGuidStringIntFloat entry in this.tasks)
							{
								TreeSimpleItemInfo newItem = new TreeSimpleItemInfo();
								newItem.Text = entry.StringParam;
								newItem.Tag = entry.GuidParam;
								newItem.Checked = checkedIds.Contains(entry.GuidParam);
								comboCheckSet.Items.Add(newItem);
							}
							comboCheckSet.SortByName();
							comboCheckSet.RedrawFull();
							comboCheckSet.UpdateText();
							return;
						}
						if (filterType == EFilterType.ProjectList_Local)
						{
							this.projects = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Project);
							ArrayList checkedIds = new ArrayList();
							foreach (TreeSimpleItemInfo treeItem in comboCheckSet.Items)
							{
								if (treeItem.Checked && treeItem.Tag is Guid)
								{
									checkedIds.Add(treeItem.Tag);
								}
							}
							comboCheckSet.Items.Clear();
							comboCheckSet.Redraw();
							foreach (CDateTimeGuidStringIntFloat entry in this.projects)
							{
								TreeSimpleItemInfo newItem = new TreeSimpleItemInfo();
								newItem.Text = entry.StringParam;
								newItem.Tag = entry.GuidParam;
								newItem.Checked = checkedIds.Contains(entry.GuidParam);
								comboCheckSet.Items.Add(newItem);
							}
							comboCheckSet.SortByName();
							comboCheckSet.RedrawFull();
							comboCheckSet.UpdateText();
						}
					}
				}
			}
		}
		/// <summary>
		/// The setter ignores every value, so the background follows only ColorGroup through
		/// SetColors, which writes base.BackColor directly.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
			}
		}
		private void TaskCombo_QueryPopUp(object sender, CancelEventArgs e)
		{
		}
		private void TaskSetCombo_QueryPopUp(object sender, CancelEventArgs e)
		{
		}
	}
}
