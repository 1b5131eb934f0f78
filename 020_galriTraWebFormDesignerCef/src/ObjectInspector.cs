/*
 * Fills the inherited property-grid inspector with the properties of what is selected in a
 * WebDesigner and pushes edits back to it. ShowObjectParams reads the designer's SelectionInfo to
 * choose between the not-selected label, the single-object path and the multi-object path.
 * FillPropertyGrid keeps only properties shared by all selected objects that allow multiple
 * selection, then reads the row values from the first item's form data. After the base class
 * writes an edit, WriteValueToProperty resyncs the designer and reloads the grid if the value is
 * rejected. Script, form data, colour group and the modified flag come from or go to the designer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Resources;

using System.Windows.Forms;

using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;

using galriTra;
using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;
using galriTra.WebFormDesignerCef.Classes;

using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;

namespace galriTra.WebFormDesignerCef
{
    public class ObjectInspector : AbstractObjectInspector
    {
        private WebDesigner m_Designer;

        public override CScriptHandle Script { get { return m_Designer.WebForm.Script; } }
        public override CFormData FormData { get { return m_Designer.FormData; } }
        public override void FormDataRefresh() { m_Designer.RefreshFormData(); }
        public override galriTra.Controls.EColorGroup ColorGroup { get { return m_Designer.WebForm.ColorGroup; } }

        private string m_LangPrefComp = "cli.modules.admin.scripts.webformobjects.";


        /// <summary>
        /// Takes the executer mode from the designer before Init runs.
        /// </summary>
        public ObjectInspector(WebDesigner Designer)
        {
            this.m_Designer = Designer;
            m_eExecuterMode = Designer.ExecuterMode;
            Init();
        }
        /// <summary>
        /// Builds the inspector, then shows the given selection straight away.
        /// </summary>
        public ObjectInspector(WebDesigner Designer, IList SelectedCollection)
            : this(Designer)
        {
            ShowObjectParams(SelectedCollection);
        }

        protected override string LangPrefComp { get { return m_LangPrefComp; } }

        /// <summary>
        /// With bIsRefresh true the existing rows are not cleared, and the flag is passed on to the
        /// fill methods.
        /// </summary>
        protected override void ShowObjectParams(IList SelectedCollection, bool bIsRefresh)
        {
            try
            {
                this.SelectedCollection = SelectedCollection;
                Attrs.Clear();
                gridInspector.CloseEditor();
                gridInspector.BeginUpdate();
                if (bIsRefresh == false)
                    gridInspector.Rows.Clear();

                ESelectType enumSelectType = m_Designer.SelectionInfo.m_eSelectType;

                // Shows the not-selected label when the select type is Null, the selection is
                // outside the Designer area, or the list is empty. The finally block still ends
                // the grid update.
                if (enumSelectType.Equals(ESelectType.Null) || m_Designer.SelectionInfo.IsDesigner == false || SelectedCollection.Count == 0)
                {
                    LabelNotSelected.Visible = true;
                    return;
                }

                LabelNotSelected.Visible = false;
                LabelNoProperties.Visible = false;
                LabelEmpty.Visible = false;

                // A single selection uses only the first item. If that item is not an IDataObject,
                // null is passed on.
                if (ESelectType.Single == enumSelectType)
                    FillPropertyGrid(SelectedCollection[0] as IDataObject, bIsRefresh);

                else if (ESelectType.Multiple == enumSelectType)
                    FillPropertyGrid(SelectedCollection, bIsRefresh);

                UpdateVisibilityRows2();
            }
            catch (Exception ex) { ClientStatic.Log("Designer", ex); }
            finally
            {
                gridInspector.EndUpdate();
            }
        }

        /// <summary>
        /// Keeps only property names shared by the selection. The first object supplies the
        /// candidates: properties with PropertyParams or Items attributes whose selected params
        /// allow multiple selection. Each later object removes from Attrs any candidate for which
        /// it has no BasePropertyParams attribute.
        /// </summary>
        private void FillPropertyGrid(IList SelectedCollection, bool bIsRefresh)
        {
            ArrayList arrCommonProp = new ArrayList();
            ArrayList arrExtraProp = new ArrayList();

            PropertyInfo[] properties;
            foreach (IDataObject obj in SelectedCollection)
            {
                Type objType = obj.GetType();
                properties = objType.GetProperties();

                // Stays 0 when the object is not an AbstractDataWebObject. The value is stored on
                // the attribute instances before they are kept.
                int objectType = 0;
                AbstractDataWebObject webObj = obj as AbstractDataWebObject;
                if (webObj != null)
                {
                    objectType = (int)webObj.m_Type;
                }

                foreach (PropertyInfo property in properties)
                {
                    if (SelectedCollection.IndexOf(obj) == 0)
                    {
                        object[] attrsMeta = property.GetCustomAttributes(typeof(PropertyParams), false);
                        object[] attrsItems = property.GetCustomAttributes(typeof(Items), false);

                        // Try get the attribute value for this property
                        Attribute[] attrs = new Attribute[3];
                        if (attrsMeta.Length > 0)
                        {
                            PropertyParams pam = (PropertyParams)attrsMeta[0];
                            pam.ObjectType = objectType;
                            pam.ParentPropertyInfo = property;
                            attrs[0] = pam;
                        }
                        if (attrsItems.Length > 0)
                        {
                            Items items = (Items)attrsItems[0];
                            items.ObjectType = objectType;
                            items.ParentPropertyInfo = property;
                            attrs[1] = items;
                        }

                        // If any of the params attributes is meta and allows multiple selection then add to display list
                        BasePropertyParams pamAttr = SelectAttributeParams(attrs);
                        if (pamAttr != null && pamAttr.m_bIsMutiple)
                            Attrs.Add(property.Name, attrs);

                    } // Common properties collecting

                    else
                    {
                        object[] attrsMeta = property.GetCustomAttributes(typeof(BasePropertyParams), false);

                        if (attrsMeta.Length > 0)
                        {
                            arrCommonProp.Add(property.Name);
                        }
                    }
                }

                // Example: the first object yields A, B and C, and the second has attributes on B,
                // C and D. A is then removed, leaving B and C. The temporary lists are emptied for
                // each object.
                if (SelectedCollection.IndexOf(obj) > 0)
                {
                    foreach (String propname in Attrs.Keys)
                    {
                        if (arrCommonProp.Contains(propname) == false)
                            arrExtraProp.Add(propname);
                    }
                    foreach (String propName in arrExtraProp)
                        Attrs.Remove(propName);

                    arrCommonProp.Clear();
                    arrExtraProp.Clear();
                }
            }

            // Get information for each gridded property.
            {
                // Row values come from the Data of the first selected item, which must be an IForm
                // whose Data is an AbstractDataObject. Each of its properties whose name survived
                // in Attrs gets one grid row.
                AbstractDataObject formData = (SelectedCollection[0] as IForm).Data as AbstractDataObject;
                properties = formData.GetType().GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    if (Attrs.ContainsKey(property.Name))
                    {
                        object spv = property.GetValue(formData, null);
                        FillGridRow(property, Attrs[property.Name] as Attribute[], spv, bIsRefresh);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the base class write the edited value, then syncs the designer. A rejected value
        /// shows its message and reloads the grid, other errors are only logged, and the base
        /// result is returned either way.
        /// </summary>
        protected override int WriteValueToProperty(EEditorType eEditorType, out object oRetValue)
        {
            int nRetResult = base.WriteValueToProperty(eEditorType, out oRetValue);

            try
            {
                m_Designer.DataSync();
            }
            catch (InvalidPropertyValueException e)
            {
                ClientStatic.Notify.ShowError(e.Message);
                RefreshGrid();
            }
            catch (Exception ex)
            {
                ClientStatic.Log("Web Designer,Ошибка синхронизации ", ex);
            }

            return nRetResult;
        }

        /// <summary>
        /// Forwards the modified flag to the designer.
        /// </summary>
        protected override void SetModifiedFlag()
        {
            m_Designer.SetModifierFlag();
        }
    }
}
