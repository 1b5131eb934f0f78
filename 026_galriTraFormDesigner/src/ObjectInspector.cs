/*
 * Shows and edits the properties of the forms selected in a Designer, delegating form data,
 * refresh, script, colour group and the modified flag to that designer. ShowObjectParams resets
 * the grid, then picks a path by the designer's selection type. A single form goes to the base
 * FillPropertyGrid. Several forms go to the private FillPropertyGrid, which keeps only the
 * properties that every selected form shares. The shared Attrs map, keyed by property name, holds
 * the attribute arrays that decide which rows are built.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;

using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;


using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;
using galriTra.FormDesigner.Classes;
using galriTra.FormDesigner.Controls;

namespace galriTra.FormDesigner {
	/// <summary>
	/// Инспектор свойств объекта
	/// </summary>
	public class ObjectInspector : AbstractObjectInspector {
		#region Поля
		/// <summary>
		/// Ссылка на дизайнер форм
		/// </summary>
		private Designer m_Designer = null;
		#endregion

		#region Методы
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="Designer">Дизайнер форм</param>
		public ObjectInspector(Designer Designer) {
			m_Designer = Designer;
			// The execution mode is copied before Init runs, so Init already sees the designer's
			// mode.
			m_eExecuterMode = Designer.ExecuterMode;

			Init();
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="Designer">Дизайнер форм</param>
		/// <param name="SelectedCollection">Выбранные объекты</param>
		public ObjectInspector(Designer Designer, IFormControlCollection SelectedCollection)
			: this(Designer) {
			// Runs after the chained constructor, so the designer and Init are already set up.
			base.ShowObjectParams(SelectedCollection);
		}

		public override galriTra.Controls.CFormData FormData
		{
			get { return m_Designer.FormData; } 
        }

		public override void FormDataRefresh()
		{
			m_Designer.RefreshFormData();
		}

		/// <summary>
		/// BeginUpdate is always paired with the EndUpdate in finally, even on the early returns
		/// below.
		/// </summary>
		protected override void ShowObjectParams(IList SelectedCollection, bool bIsRefresh) {
			try {
				this.SelectedCollection = SelectedCollection;
				// Attrs is rebuilt on every call, so no attributes carry over from an earlier
				// selection.
				Attrs.Clear();
				gridInspector.CloseEditor();

				gridInspector.BeginUpdate();
				if (!bIsRefresh) {
					// On a refresh the existing rows are kept, so they can be updated in place.
					gridInspector.Rows.Clear();
				}

				ESelectType eSelectType = m_Designer.SelectionInfo.m_eSelectType;
				// An empty selection, a None selection type or a selection outside the designer
				// shows only the "not selected" label.
				if (eSelectType == ESelectType.None || !m_Designer.SelectionInfo.IsDesigner || SelectedCollection.Count == 0) {
					LabelNotSelected.Visible = true;
					return;
				}

				LabelNotSelected.Visible = false;
				LabelNoProperties.Visible = false;
				LabelEmpty.Visible = false;

				switch (eSelectType) {
					case ESelectType.Single:
						// A FormRow has no editable properties, so only the "no properties" label
						// is shown.
						if (SelectedCollection[0] is FormRow) {
							LabelNoProperties.Visible = true;
							return;
						}

						base.FillPropertyGrid(((IForm)SelectedCollection[0]).Data, bIsRefresh);
						break;
					case ESelectType.Multiple:
						FillPropertyGrid(SelectedCollection, bIsRefresh);
						break;

				}


				// Runs only when the switch falls through to break, never after the label-only
				// returns.
				UpdateVisibilityRows2();
			} catch (Exception ex) {
				ClientStatic.Log("Designer", ex);
			} finally {
				gridInspector.EndUpdate();
			}



		}

		/// <summary>
		/// The designer's SetModifierFlag records that its form was changed.
		/// </summary>
		protected override void SetModifiedFlag() {
			m_Designer.SetModifierFlag();
		}

		/// <summary>
		/// Заполнение таблицы свойств
		/// </summary>
		/// <param name="SelectedCollection"></param>
		/// <param name="bIsRefresh"></param>
		private void FillPropertyGrid(IList SelectedCollection, bool bIsRefresh) {
			ArrayList AllRows = new ArrayList();
			ArrayList RowsToRemove = new ArrayList();
			foreach (IForm frmOne in SelectedCollection) {
				// A single FormRow anywhere in the selection shows the "empty" label and stops, so
				// no rows are filled.
				if (frmOne is FormRow) {
					LabelEmpty.Visible = true;
					return;
				}

				lanvaria.Service.ScriptLogicSpace.Talk.Form.AbstractDataObject oFormDataObject = frmOne.Data as lanvaria.Service.ScriptLogicSpace.Talk.Form.AbstractDataObject;
				Type formType = oFormDataObject.GetType();

				PropertyInfo[] PropertyInfos = formType.GetProperties();
				int FormType = 0;
				lanvaria.Service.ScriptLogicSpace.Talk.Form.AbstractDataObject oVar = oFormDataObject;
				if (oVar != null) {
					FormType = (int)oVar.m_Type;
				}

				foreach (PropertyInfo PropertyInfo in PropertyInfos) {
					#region Первая форма

					// Only the first form decides which properties can appear, and each must be
					// marked as multiple-editable.
					if (SelectedCollection.IndexOf(frmOne) == 0) {
						object[] oAttrsTmp = PropertyInfo.GetCustomAttributes(typeof(lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.PropertyParams), false);
						object[] oListTmp = PropertyInfo.GetCustomAttributes(typeof(lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.Items), false);

						// Slot 0 holds PropertyParams and slot 1 holds Items; slot 2 is left null.
						Attribute[] oAttrs = new Attribute[3];
						if (oAttrsTmp.Length > 0) {
							lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.PropertyParams oTmp = (lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.PropertyParams)oAttrsTmp[0];
							oTmp.ObjectType = FormType;
							oTmp.ParentPropertyInfo = PropertyInfo;
							oAttrs[0] = oTmp;
						}
						if (oListTmp.Length > 0) {
							lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.Items oTmp = (lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.Items)oListTmp[0];
							oTmp.ObjectType = FormType;
							oTmp.ParentPropertyInfo = PropertyInfo;
							oAttrs[1] = oTmp;
						}

						lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.BasePropertyParams ItemAttribute = SelectAttributeParams(oAttrs);
						if (ItemAttribute != null && ItemAttribute.m_bIsMutiple) {
							Attrs.Add(PropertyInfo.Name, oAttrs);
						}
					} else {

						// Matches any attribute derived from BasePropertyParams, so both
						// PropertyParams and Items count.
						object[] Attributes = PropertyInfo.GetCustomAttributes(typeof(lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.BasePropertyParams), false);
						if (Attributes.Length != 0) {
							AllRows.Add(PropertyInfo.Name);
						}
					}
					#endregion
				}

				#region Проверка пересечений
				// Drops names the current form lacks; for example, if the first form yields Width
				// and Color and the second only Width, Color is removed.
				if (SelectedCollection.IndexOf(frmOne) > 0) {
					foreach (string sKey in Attrs.Keys) {
						if (!AllRows.Contains(sKey)) {
							RowsToRemove.Add(sKey);
						}
					}
					foreach (string sRemove in RowsToRemove) {
						Attrs.Remove(sRemove);
					}
					AllRows.Clear();
					RowsToRemove.Clear();
				}
				#endregion
			}

			#region Заполнение
			// Rows show the first form's values, even when the other forms hold different ones.
			lanvaria.Service.ScriptLogicSpace.Talk.Form.AbstractDataObject oFormDataObjectFirst = (SelectedCollection[0] as IForm).Data as lanvaria.Service.ScriptLogicSpace.Talk.Form.AbstractDataObject;
			PropertyInfo[] PropertyInfosOneEdit = oFormDataObjectFirst.GetType().GetProperties();

			foreach (PropertyInfo Property in PropertyInfosOneEdit) {
				if (Attrs.ContainsKey(Property.Name)) {
					object PropertValue = Property.GetValue(oFormDataObjectFirst, null);
					FillGridRow(Property, Attrs[Property.Name] as Attribute[], PropertValue, bIsRefresh);
				}
			}
			#endregion
		}
		#endregion

		#region Свойства
		/// <summary>
		/// The script and the colour group below both come from the designer's current form.
		/// </summary>
		public override CScriptHandle Script
		{
			get { return m_Designer.Form.Script; }
			
		}

		public override EColorGroup ColorGroup
		{
			get { return m_Designer.Form.ColorGroup; }
		}

		protected override string LangPrefComp
		{
			get { return this.m_LangPrefComp; }
		}

		/// <summary>
		/// Fixed prefix string returned through LangPrefComp.
		/// </summary>
		private string m_LangPrefComp = "cli.modules.admin.scripts.formobjects.";
		#endregion
	}
}
