/*
 * Edits a SQL-based call-center event. Running the query through ClientStatic.CP yields its result
 * columns, and each column becomes a grid row where the user assigns a role. On Accept, the SQL
 * text and the index of each assigned column are written into a CCESQL. btnRunSQL_Click rebuilds
 * the rows from the query result and keeps a user's earlier choice for any column with the same
 * name. ApplyChanges reads the rows in list order, so a row's position is its column index.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using lanvaria;
using galriTra.Controls;
using lanvaria.Service.ControlEvents;
using lanvaria.UI;





namespace galriTra.CallCenter.Events.Controls
{
	#region Свойства работы с данными

	/// <summary>
	/// Свойства работы с данными
	/// </summary>	
	public partial class PropsData : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		#region служебные методы

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			switch ((EButtons)Tag)
			{
				case EButtons.Accept:
					// ApplyChanges returns false when CtrlEvent is not a CCESQL, and SaveClick is
					// then not raised.
					if (ApplyChanges() != true) return;
					if (SaveClick != null)
						SaveClick(this, null);
					break;
				case EButtons.Cancel:
					if (CancelClick != null)
						CancelClick(null, null);
					break;
			}
		}

		/// <summary>
		/// применить все изменения
		/// </summary>
		private bool ApplyChanges()
		{
			if (CtrlEvent == null)
			{
				// With no event yet, a new CCESQL gets a fresh Id, so saving from an empty control
				// creates an event.
				CtrlEvent = new CCESQL();
				CtrlEvent.Id = Guid.NewGuid();
			}

			CCESQL sqlEvent = CtrlEvent as CCESQL;
			if (sqlEvent == null) return (false);

			// содержимое sql-запроса
			sqlEvent.SQLText = mmeSQL.MultilineText;

			//индексы назначенных столбцов
			grdMapping.CloseEditor();

			// All four indexes are reset first, so any role no row holds ends up as -1.
			sqlEvent.TaskColumnIndex = -1;
			sqlEvent.OperatorColumnIndex = -1;
			sqlEvent.ValueColumnIndex = -1;
			sqlEvent.DescriptionColumnIndex = -1;
			int ind = 0;
			// For example, if the third row is set to Task, then TaskColumnIndex becomes 2. If two
			// rows hold the same role, the later row wins.
			foreach (CMappingRow row in (grdMapping.DataSource as IList))
			{
				switch (row.MappingType.MappingType)
				{
					case (int)EMappingType.Task:
						sqlEvent.TaskColumnIndex = ind;
						break;
					case (int)EMappingType.Operator:
						sqlEvent.OperatorColumnIndex = ind;
						break;
					case (int)EMappingType.Value:
						sqlEvent.ValueColumnIndex = ind;
						break;
					case (int)EMappingType.Description:
						sqlEvent.DescriptionColumnIndex = ind;
						break;
				}
				ind++;
			}
			return (true);
		}

		#endregion




		#region события стандартные

		/// <summary>
		/// выполнить sql-запрос
		/// </summary>
		private void btnRunSQL_Click(object sender, EventArgs e)
		{
			string sql = mmeSQL.MultilineText.Trim();
			DataTable dt;
			Exception ex;

			// On error a warning is shown and the method returns early: the grid keeps its old
			// rows and the editor is not marked compiled.
			ClientStatic.CP.CallCenter_EventSQL_Check(sql, out dt, out ex);
			if (ex != null)
			{
				ClientStatic.Notify.ShowWarning(ex.ToString());
				return;
			}
			if (dt == null)
				dt = new DataTable();

			grdMapping.BeginUpdate();
			try
			{
				IList lstMaps = grdMapping.DataSource as IList;
				ArrayList lstOldMaps = new ArrayList();
				if (lstMaps != null)
				{
					// The old rows are copied out before the list is cleared, because the same
					// list object is refilled and reassigned as the new data source.
					foreach (CMappingRow map in lstMaps)
						lstOldMaps.Add(map);
					lstMaps.Clear();
				}

				grdMapping.DataSource = null;

				if (lstMaps == null)
					lstMaps = new ArrayList();

				CCESQL cesql = CtrlEvent as CCESQL;

				for (int i = 0; i < dt.Columns.Count; i++)
				{
					CMappingRow row = new CMappingRow();
					row.FieldName = dt.Columns[i].ColumnName;

					if (cesql != null)
					{
						// A stored index is used once and then set to -1. Later runs get no role
						// from stale positions and depend only on the name match below. The
						// else-if chain gives each column at most one role.
						if (i == cesql.TaskColumnIndex)
						{
							row.MappingType.MappingType = (int)EMappingType.Task;
							cesql.TaskColumnIndex = -1;
						}
						else if (i == cesql.OperatorColumnIndex)
						{
							row.MappingType.MappingType = (int)EMappingType.Operator;
							cesql.OperatorColumnIndex = -1;
						}
						else if (i == cesql.ValueColumnIndex)
						{
							row.MappingType.MappingType = (int)EMappingType.Value;
							cesql.ValueColumnIndex = -1;
						}
						else if (i == cesql.DescriptionColumnIndex)
						{
							row.MappingType.MappingType = (int)EMappingType.Description;
							cesql.DescriptionColumnIndex = -1;
						}
					}
					foreach (CMappingRow m in lstOldMaps)
					{
						// A previous row whose name matches, ignoring case, replaces the new row.
						// It keeps its role even if the column moved, and this overrides the role
						// set from the index.
						if (row.FieldName.ToLower().Equals(m.FieldName.ToLower()))
						{
							row = m;
							break;
						}
					}
					lstMaps.Add(row);
				}
				lstOldMaps.Clear();
				grdMapping.DataSource = lstMaps;
			}
			finally
			{
				grdMapping.EndUpdate();
			}
			// The tint marks the grid as matching the current SQL; any edit clears it through
			// mmeSQL_EditValueChanged.
			SetCompiled(true);
		}

		private void mmeSQL_EditValueChanged(object sender, EventArgs e)
		{
			SetCompiled(false);
		}

		private void grvMapping_ShownEditor(object sender, EventArgs e)
		{
		}

		private void cbxViewType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Closing the editor commits the chosen item to the row.
			grdMapping.CloseEditor();
		}

		void grdMapping_ShownEditor(object sender, EventArgs e)
		{
			if (grdMapping.FocusedColumn != colViewType)
				return;

			if ((e is ShownEditorEventArgs) == false)
				return;
			ShownEditorEventArgs args = e as ShownEditorEventArgs;
			if (args == null)
				return;

			if ((args.Editor is ORepositoryItemComboBox) == false)
				return;
			ORepositoryItemComboBox combo = args.Editor as ORepositoryItemComboBox;
			if (combo == null)
				return;

			combo.Properties.Items.BeginUpdate();
			try
			{
				combo.Properties.Items.Clear();
				combo.Properties.Items.Add(new CMappingType((int)EMappingType.NotSet));

				IList lstMaps = grdMapping.DataSource as IList;
				if (lstMaps != null)
				{
					// Values 1 through 4 are offered only when no row, the focused one included,
					// already holds that value. NotSet is always offered.
					for (int i = 1; i < 5; i++)
					{
						bool exists = false;
						foreach (CMappingRow row in lstMaps)
						{
							if (row.MappingType.MappingType.Equals(i))
							{
								exists = true;
								break;
							}
						}

						if (exists == false)
							combo.Properties.Items.Add(new CMappingType(i));
					}
				}
			}
			finally
			{
				combo.Properties.EndUpdate();
			}
		}
		#endregion


	}
	#endregion
}
