/*
 * Shows the current user's call-redirect rules in a grid, with a button bar to toggle, add, edit
 * and delete rules and drag-and-drop to change a rule's priority. RefreshData loads the rules from
 * ClientStatic.CP, keeps them in m_RedirectRules and binds that list as the grid's data source,
 * then puts the focus back on the same rule by its Id. Add and edit only pass a rule to the
 * ModifyRedirectRule subscriber, while toggle, delete and drop call CP directly and then reload.
 * Dragging uses state shared across handlers: MouseDown records the hit row, MouseMove starts the
 * drag, and DragOver and DragDrop read the payload through GetDragObject.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using galriTra;
using galriTra.Controls;
using lanvaria.Objects;
using static galriTra.Controls.OGrid2;

namespace galriTra.Office.Redirection
{
	public class UserRedirectionView : System.Windows.Forms.UserControl, IClientKeyDown
	{
		/// <summary>
		/// Replaced, not refilled, on each RefreshData; grid row handles are turned into indexes
		/// into this list with GetDataSourceRowIndex, since sorting can make handle and index
		/// differ.
		/// </summary>
		private ArrayList m_RedirectRules = new ArrayList();
		private lanvariaButtonBar buttonBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Receives a new, unsaved rule on Add and the focused rule on Edit; when nothing is
		/// subscribed, both buttons do nothing.
		/// </summary>
		public RedirectRuleEventHandler ModifyRedirectRule;
		#region DEINIT
		private lanvariaLabel lblList;
		private lanvariaGridUI ogrdRedirect;
		/// <summary>
		/// InitializeGridControl assigns fresh instances to all six column fields, and those
		/// instances are the ones the grid and SetLanguage use.
		/// </summary>
		private CDataColumn ogridColumnStatus = new CDataColumn("", "CurrentState");
		private CDataColumn ogridColumnPriority = new CDataColumn("", "Priority");
		private CDataColumn ogridColumnName = new CDataColumn("", "Caption");
		private CDataColumn ogridColumnNumber = new CDataColumn("", "NumberDestination");
		private CDataColumn ogridColumnDescription = new CDataColumn("", "Description");
		private CDataColumn ogridColumnId = new CDataColumn("", "Id");



		public UserRedirectionView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must come after InitializeComponent, which creates ogrdRedirect, and before
			// SetLanguage, which sets captions on the columns built here.
			this.InitializeGridControl();

			SetLanguage();

			String s = "";
			s = Lang.Get("cli.modules.office.redirect.buttons.changestate", "Изменить статус");
			// The Buttons value given as the last argument comes back as the Tag in
			// buttonBar_OnButtonPressed.
			buttonBar.LeftButtons.Add(new ButtonProperty(s, "Ctrl+A", Keys.A | Keys.Control, Buttons.ID_CHANGE_STATE));
			s = Lang.Get("cli.buttons.add", "Добавить");
			buttonBar.RightButtons.Add(new ButtonProperty(s, "Ctrl+N", (Keys.N | Keys.Control), Buttons.ID_ADD));
			s = Lang.Get("cli.buttons.edit", "Редактировать");
			buttonBar.RightButtons.Add(new ButtonProperty(s, "Ctrl+E", (Keys.E | Keys.Control), Buttons.ID_EDIT));
			s = Lang.Get("cli.buttons.delete", "Удалить");
			buttonBar.RightButtons.Add(new ButtonProperty(s, "Ctrl+Del", (Keys.Delete | Keys.Control), Buttons.ID_DELETE));

			this.ogrdRedirect.ColorGroup = EColorGroup.Green;
			// With the designer sizes the result is 480 - 32 - 59 - 8 = 381, the same height
			// InitializeComponent sets.
			this.ogrdRedirect.Height = this.Height - ogrdRedirect.Top - this.buttonBar.Height - 8;
		}

		private void InitializeGridControl()
		{
			ogridColumnId = new CDataColumn("", "Id");
			// The Id column is hidden but still needed, because RefreshData finds the rule to
			// refocus by searching this column.
			ogridColumnId.Visible = false;
			ogridColumnStatus = new CDataColumn("", "CurrentState");
			ogridColumnStatus.Width = 15;
			ogridColumnPriority = new CDataColumn("", "Priority");
			ogridColumnPriority.Width = 57;
			ogridColumnName = new CDataColumn("", "Caption");
			ogridColumnName.HighLighted = true;
			ogridColumnName.Width = 138;
			ogridColumnNumber = new CDataColumn("", "NumberDestination");
			ogridColumnNumber.Width = 90;
			ogridColumnDescription = new CDataColumn("", "Description");
			ogridColumnDescription.Width = 168;
			this.ogrdRedirect.Columns = new CDataColumn[] {
				ogridColumnId, ogridColumnStatus, ogridColumnPriority,
				ogridColumnName, ogridColumnNumber, ogridColumnDescription
			};
			this.ogrdRedirect.SortColumn(this.ogridColumnPriority, true);
			this.ogrdRedirect.CustomDrawCell += new CustomDrawHandler(this.ogrdRedirect_CustomDrawCell);
			this.ogrdRedirect.DoubleClick += new EventHandler(this.ogrdRedirect_DoubleClick);
			this.ogrdRedirect.MouseMove += new MouseEventHandler(this.ogrdRedirect_MouseMove);
			this.ogrdRedirect.MouseDown += new MouseEventHandler(this.ogrdRedirect_MouseDown);
			// AllowDrop must be true for the DragOver and DragDrop handlers below to be raised.
			this.ogrdRedirect.AllowDrop = true;
			this.ogrdRedirect.DragOver += new DragEventHandler(this.ogrdRedirect_DragOver);
			this.ogrdRedirect.DragDrop += new DragEventHandler(this.ogrdRedirect_DragDrop);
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.lblList = new galriTra.Controls.lanvariaLabel();
			this.ogrdRedirect = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			//
			// buttonBar
			//
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 0;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			//
			// lblList
			//
			this.lblList.AutoSize = true;
			this.lblList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblList.Location = new System.Drawing.Point(16, 16);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(174, 13);
			this.lblList.TabIndex = 1;
			this.lblList.Text = "#Список правил переадресации:";
			//
			// ogrdRedirect
			//
			this.ogrdRedirect.AllowColumnResize = true;
			this.ogrdRedirect.AllowSort = true;
			this.ogrdRedirect.AllowToolTip = false;
			this.ogrdRedirect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right));
			this.ogrdRedirect.BackColor = System.Drawing.Color.White;
			this.ogrdRedirect.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.ogrdRedirect.BorderWidth = 1;
			this.ogrdRedirect.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.ogrdRedirect.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.ogrdRedirect.DataSource = null;
			this.ogrdRedirect.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.ogrdRedirect.DisabledForeColor = System.Drawing.Color.Gray;
			this.ogrdRedirect.DrawLines = false;
			this.ogrdRedirect.FocusedColumn = null;
			this.ogrdRedirect.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.ogrdRedirect.HeaderHeight = 22;
			this.ogrdRedirect.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.ogrdRedirect.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.ogrdRedirect.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.ogrdRedirect.LoadColumnWidthFromRegistry = true;
			this.ogrdRedirect.Location = new System.Drawing.Point(16, 32);
			this.ogrdRedirect.MultiSelect = false;
			this.ogrdRedirect.Name = "ogrdRedirect";
			this.ogrdRedirect.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.ogrdRedirect.Size = new System.Drawing.Size(608, 381);
			this.ogrdRedirect.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.ogrdRedirect.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.ogrdRedirect.TabIndex = 5;
			this.ogrdRedirect.Text = "oGrid1";
			this.ogrdRedirect.TopPixel = 0;
			this.ogrdRedirect.TopRowIndex = 0;
			//
			// UserRedirectionView
			//
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.ogrdRedirect);
			this.Controls.Add(this.lblList);
			this.Name = "UserRedirectionView";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		private void SetLanguage()
		{
			ogridColumnPriority.Caption = Lang.Get("cli.modules.office.redirect.table.priority", "Приоритет");
			ogridColumnName.Caption = Lang.Get("cli.modules.office.redirect.table.name2", "Название");
			ogridColumnNumber.Caption = Lang.Get("cli.modules.office.redirect.table.onnumber", "На номер");
			ogridColumnDescription.Caption = Lang.Get("cli.modules.office.redirect.table.description", "Описание");
			lblList.Text = Lang.Get("cli.modules.office.redirect.labels.list", "Список правил переадресации:");

		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((Buttons)Tag)
			{

				case Buttons.ID_CHANGE_STATE:
					// Выполняем смену статуса выбранной записи;
					int iRowHandle = this.ogrdRedirect.FocusedRowHandle;
					// A negative handle means no row has focus.
					if (iRowHandle < 0)
						break;
					int i = this.ogrdRedirect.GetDataSourceRowIndex(iRowHandle);
					if (i < 0 || i >= m_RedirectRules.Count)
						break;
					CRedirectRule rule = m_RedirectRules[i] as CRedirectRule;
					// The flag is flipped locally and sent to the server, and then RefreshData
					// reloads the list so the grid shows the server's state.
					rule.Enabled = !rule.Enabled;
					ClientStatic.CP.Redirect_SetEnabled(rule.Id, rule.Enabled);
					RefreshData();
					break;

				case Buttons.ID_ADD: //Create
					string sMsg = "";
					if (!ClientStatic.User.RightIsSet("OfficeRedirect_Create"))
					{
						sMsg = "Недостаточно прав для выполнения действия.";
						sMsg = Lang.Get("cli.notify.deniedbyrole", sMsg);
						ClientStatic.Notify.ShowWarning(sMsg);
						break;
					}
					CRedirectRule objNew = new CRedirectRule();
					objNew.Id = Guid.NewGuid();
					objNew.UserId = ClientStatic.User.ID;
					// Puts the new rule after the existing ones: with 3 rules loaded it gets
					// priority 4.
					objNew.Priority = m_RedirectRules.Count + 1;
					objNew.Caption = Lang.Get("cli.modules.office.redirect.newrule", "<новое правило>");
					objNew.CurrentState = ERedirectState.Enabled;
					objNew.OnlyForRedirectState = true;
					objNew.Enabled = true;
					objNew.TimePeriods = new CTimePeriods();
					// Nothing is saved here, so storing the new rule is left to the subscriber.
					if (ModifyRedirectRule != null)
						ModifyRedirectRule.Invoke(objNew);
					break;

				case Buttons.ID_EDIT: //Edit
					if (!ClientStatic.User.RightIsSet("OfficeRedirect_Edit"))
					{
						string msg1 = "Недостаточно прав для выполнения действия.";
						msg1 = Lang.Get("cli.notify.deniedbyrole", msg1);
						ClientStatic.Notify.ShowWarning(msg1);
						break;
					}
					if (ModifyRedirectRule != null && this.ogrdRedirect.FocusedRowHandle >= 0)
						ModifyRedirectRule.Invoke(this.ogrdRedirect.GetRow(this.ogrdRedirect.FocusedRowHandle) as CRedirectRule);
					break;

				case Buttons.ID_DELETE://Del
					if (!ClientStatic.User.RightIsSet("OfficeRedirect_Delete"))
					{
						string msg1 = "Недостаточно прав для выполнения действия.";
						msg1 = Lang.Get("cli.notify.deniedbyrole", msg1);
						ClientStatic.Notify.ShowWarning(msg1);
						break;
					}
					// The focused handle is remembered so focus can be put back near the same
					// place after the reload.
					int position = this.ogrdRedirect.FocusedRowHandle;
					int[] handles = this.ogrdRedirect.GetSelectedRows();
					if (handles != null && handles.Length > 0)
					{
						ArrayList selectedRules = new ArrayList();
						try
						{
							for (int j = 0; j < handles.Length; j++)
							{
								int index = this.ogrdRedirect.GetDataSourceRowIndex(handles[j]);
								// Each selected handle is mapped to a list index, and only the
								// rule Ids are sent for deletion.
								CRedirectRule rule1 = m_RedirectRules[index] as CRedirectRule;
								selectedRules.Add(rule1.Id);
							}
							ClientStatic.CP.Redirect_DeleteRules(selectedRules);
							RefreshData();
							// When the remembered handle no longer exists after the reload, focus
							// moves up one: with 3 rows and handle 2 deleted, handle 2 is invalid,
							// so focus goes to 1.
							this.ogrdRedirect.FocusedRowHandle = this.ogrdRedirect.IsValidRowHandle(position) ? position : position - 1;
						}
						catch (Exception x)
						{
							// Failures are only logged, and the user sees no message.
							ClientStatic.Log("RedirectView", x);
						}
					}
					break;
			}
		}
		#region Реализация IClientKeyDown
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Passes keys from the main form to the button bar so the Ctrl shortcuts work while
			// this view is shown.
			this.buttonBar.KeyDownFromMainForm(e);
		}
		#endregion

		public void RefreshData()
		{
			// Does nothing in the designer or before the CP connection object exists.
			if (ClientStatic.CP == null || this.DesignMode)
				return;
			int position = this.ogrdRedirect.FocusedRowHandle;
			Guid focusedRuleId = Guid.Empty;
			// The focused rule's Id is read before the list is replaced, because after the reload
			// the same handle may point at a different rule.
			if (position >= 0)
			{
				int index = this.ogrdRedirect.GetDataSourceRowIndex(position);
				focusedRuleId = (m_RedirectRules[index] as CRedirectRule).Id;
			}
			this.ogrdRedirect.BeginDataUpdate();
			try
			{
				m_RedirectRules.Clear();
				m_RedirectRules = ClientStatic.CP.Redirect_GetAll();
				this.ogrdRedirect.DataSource = m_RedirectRules;
			}
			catch (Exception x)
			{
				ClientStatic.Log("RedirectView", x);
			}
			finally 
			{
				// This runs in finally so EndDataUpdate always matches BeginDataUpdate even when
				// loading throws; refocusing is skipped when no row had focus.
				if (!focusedRuleId.Equals(Guid.Empty))
				this.ogrdRedirect.FocusedRowHandle = this.ogrdRedirect.LocateByValue(0, this.ogridColumnId, focusedRuleId);
				this.ogrdRedirect.EndDataUpdate();
			}
		}

		/// <summary>
		/// Returns -2 when the data is not an object array or the sender is not this grid, -1 when
		/// its first element is not an int, and otherwise the row handle stored by MouseMove.
		/// </summary>
		private int GetDragObject(Object sender, System.Windows.Forms.IDataObject data)
		{
			object[] o = data.GetData(typeof(object[])) as object[];
			if (o == null || !sender.Equals(this.ogrdRedirect))
				return -2;
			if (o[0] is int)
				return (int)o[0];
			else
				return -1;
		}

		private void ogrdRedirect_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			System.Drawing.Point point = ogrdRedirect.PointToClient(new Point(e.X, e.Y));
			GridHitInfo hitInfo = ogrdRedirect.CalcHitInfo(point);

			int handle = this.GetDragObject(sender, e.Data);
			// Because && binds tighter than ||, Move is allowed either over a different row with a
			// valid dragged handle, or at any point where the hit row handle equals
			// InvalidRowHandle.
			if (hitInfo.InRow && handle >= 0 && handle != hitInfo.RowHandle ||
				hitInfo.RowHandle == OGrid2.InvalidRowHandle)
			{
				e.Effect = DragDropEffects.Move;
				return;
			}
			e.Effect = System.Windows.Forms.DragDropEffects.None;
		}

		private void ogrdRedirect_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			System.Drawing.Point point = ogrdRedirect.PointToClient(new Point(e.X, e.Y));
			GridHitInfo hitInfo = ogrdRedirect.CalcHitInfo(point);

			int handle = this.GetDragObject(sender, e.Data);
			if (handle < 0)
				return;

			if (hitInfo.InRow || hitInfo.RowHandle == OGrid2.InvalidRowHandle)
			{
				// A drop outside all rows targets the last row, index Count - 1.
				int newPosition = this.m_RedirectRules.Count - 1;
				if (hitInfo.InRow)
					newPosition = hitInfo.RowHandle;

				if (newPosition != handle)
				{
					CRedirectRule sourceRow = this.m_RedirectRules[this.ogrdRedirect.GetDataSourceRowIndex(newPosition)] as CRedirectRule;
					CRedirectRule draggedRow = this.m_RedirectRules[this.ogrdRedirect.GetDataSourceRowIndex(handle)] as CRedirectRule;
					// Only the dragged rule changes, taking the target's priority: dropping a
					// priority-5 rule on a priority-2 row saves it with 2, and the other rules
					// keep their priorities.
					draggedRow.Priority = sourceRow.Priority;

					ClientStatic.CP.Redirect_SaveRule(draggedRow);
					RefreshData();		
				}
			}
		}

		#region Custom Draw
		private void ogrdRedirect_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
		{
			try
			{
				// Only status cells with a value are drawn here, and the value is cast to int to
				// compare with ERedirectState.
				if (e.Column == this.ogridColumnStatus && e.CellValue != null)
				{
					switch ((int)e.CellValue)
					{
						case (int)ERedirectState.Disabled:
							CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_gray"),
								new Rectangle(e.Bounds.X + e.Bounds.Width / 2 - 4, e.Bounds.Y + e.Bounds.Height / 2 - 4, 8, 8));
							break;
						case (int)ERedirectState.Active:
							CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_red"),
								new Rectangle(e.Bounds.X + e.Bounds.Width / 2 - 4, e.Bounds.Y + e.Bounds.Height / 2 - 4, 8, 8));
							break;
						case (int)ERedirectState.Enabled:
							CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_green"),
								new Rectangle(e.Bounds.X + e.Bounds.Width / 2 - 4, e.Bounds.Y + e.Bounds.Height / 2 - 4, 8, 8));
							break;
					}
					// Handled is set for any non-null status value, including one that matches
					// none of the cases and so gets no icon.
					e.Handled = true;
				}
			}
			catch (Exception x)
			{
				ClientStatic.Log(x);
			}
		}
		#endregion

		#region Doubleclick
		private void ogrdRedirect_DoubleClick(object sender, EventArgs e)
		{
			// The EventArgs is cast to MouseEventArgs, and only left-button double clicks go on.
			if ((e as MouseEventArgs).Button != MouseButtons.Left)
				return;
			Point point = this.ogrdRedirect.PointToClient(Control.MousePosition);
			GridHitInfo hitInfo = this.ogrdRedirect.CalcHitInfo(point);
			if (hitInfo.InRow)
			{
				int i = this.ogrdRedirect.GetDataSourceRowIndex(hitInfo.RowHandle);
				// This goes through the Edit button path, so the same right check and
				// ModifyRedirectRule call apply.
				if (i > -1 && i < m_RedirectRules.Count)
					this.buttonBar_OnButtonPressed((int)Buttons.ID_EDIT);
			}
		}
		#endregion
		#region Drag & drop

		/// <summary>
		/// Set by a left MouseDown on a row and null otherwise; MouseMove uses it to decide whether
		/// a drag starts.
		/// </summary>
		private GridHitInfo hitInfo;
		private void ogrdRedirect_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.hitInfo == null)
				return;
			if (e.Button != MouseButtons.Left)
				return;
			Rectangle dragRect = new Rectangle(new System.Drawing.Point(
				this.hitInfo.HitPoint.X - SystemInformation.DragSize.Width / 2,
				this.hitInfo.HitPoint.Y - SystemInformation.DragSize.Height / 2),
				SystemInformation.DragSize);
			// The drag starts only once the pointer leaves a DragSize box centred on the press
			// point: with a 4x4 DragSize, the box starts 2 px left of and above the press point.
			if (!dragRect.Contains(new Point(e.X, e.Y)))
				if (this.hitInfo.InRow)
					this.ogrdRedirect.DoDragDrop(new object[] { this.hitInfo.RowHandle, this.ogrdRedirect }, DragDropEffects.Copy | DragDropEffects.Move);
		}

		private void ogrdRedirect_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Point point = this.ogrdRedirect.PointToClient(Control.MousePosition);
				// Hit-testing uses Control.MousePosition converted to grid coordinates, and a
				// press outside any row clears the drag start.
				this.hitInfo = this.ogrdRedirect.CalcHitInfo(point);
				if (!this.hitInfo.InRow)
					this.hitInfo = null;
			}
		}

		#endregion
	}
}
