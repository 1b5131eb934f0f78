/*
 * Shows and edits the properties of objects selected in a web form designer. Script, form data,
 * colour group and form data refresh are all delegated to the WebDesigner passed to the
 * constructor, and edits are pushed back to it through DataSync and its modified flag.
 * ShowObjectParams reads the designer's selection info and, for one object, hands it to the base
 * grid filler. For several objects it keeps only the attributed properties that all of them share
 * and shows the first object's values. Each display is wrapped in BeginUpdate/EndUpdate, and
 * errors are logged rather than rethrown.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

using System.Collections.Generic;

using lanvaria.Service.ScriptLogicSpace;

using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;

using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;

using lanvaria;
using galriTra.WebFormDesigner.Classes;

using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;


namespace galriTra.WebFormDesigner
{
	/// <summary>
	/// Класс окна инспектора объектов для рабочего пространства дизайнера
	/// </summary>
	public class ObjectInspector : AbstractObjectInspector
    {
        /// <summary>
        /// Target of every overridden property here, so it must be assigned before Init runs and
        /// anything reads Script or FormData.
        /// </summary>
        private WebDesigner m_Designer;

        private String m_LangPrefComp = "cli.modules.admin.scripts.webformobjects.";

        public override CScriptHandle Script 
        {
            get
            { 
                // Read through the designer's WebForm on each access rather than cached, so it
                // follows the form the designer currently holds.
                return m_Designer.WebForm.Script;
            }
        }

        public override CFormData FormData
        {
            get
            {
                return m_Designer.FormData;
            }
        }

        public override void FormDataRefresh()
        {
            m_Designer.RefreshFormData();
        }

        public override EColorGroup ColorGroup
        {
            get
            { 
                return m_Designer.WebForm.ColorGroup;
            }
        }

        #region Конструкторы

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="Designer">Дизайнер</param>
        public ObjectInspector(WebDesigner Designer)
        {
            m_Designer = Designer;
            // The execution mode is taken from the designer before Init so that initialisation
            // already sees it.
            m_eExecuterMode = Designer.ExecuterMode;
            // Called only after m_Designer is set, because overridden members such as Script and
            // ColorGroup dereference it.
            Init();
        }

        /// <summary>
        ///  Конструктор класса
        /// </summary>
        /// <param name="Designer">Дизайнер</param>
        /// <param name="SelectedCollection">Коллекция выделенных элементов</param>
        public ObjectInspector( WebDesigner Designer, IList SelectedCollection) :
            this(Designer)
        {
            // The chained constructor has already run Init, so the grid exists before the initial
            // selection is shown.
            ShowObjectParams( SelectedCollection );
        }

        #endregion

        protected override String LangPrefComp
        {
            get
            {
                return m_LangPrefComp;
            }
        }

        protected override void ShowObjectParams( IList SelectedCollection, Boolean bIsRefresh )
        {
            try
            {
                // Stored before any early return, so even an empty or non-designer selection is
                // remembered as current.
                this.SelectedCollection = SelectedCollection;
                // Удаляем все аттрибуты
                Attrs.Clear();

                gridInspector.CloseEditor();

                // Paired with EndUpdate in the finally block, which also runs on the early return
                // for an empty selection.
                gridInspector.BeginUpdate();

                // On a refresh the existing rows are kept and bIsRefresh is passed down to the
                // fill methods; only a fresh display starts from an empty grid.
                if (!bIsRefresh)
                {
                    gridInspector.Rows.Clear();
                }

                ESelectType SelectType = m_Designer.SelectionInfo.m_eSelectType;

                // Nothing is shown when there is no selection type, the selection is not in the
                // designer, or the list is empty.
                if (SelectType == ESelectType.None || !m_Designer.SelectionInfo.IsDesigner || SelectedCollection.Count == 0)
                {
                    LabelNotSelected.Visible = true;
                    return;
                }
                else
                {
                    LabelNotSelected.Visible = false;
                }

                LabelNoProperties.Visible = false;
                LabelEmpty.Visible = false;

                if (ESelectType.Single == SelectType)
                {
                    // The "as" cast passes null to the single-object filler if the first element
                    // is not an IDataObject.
                    FillPropertyGrid(SelectedCollection[0] as IDataObject, bIsRefresh);
                }
                else if (ESelectType.Multiple == SelectType)
                {
                    FillPropertyGrid(SelectedCollection, bIsRefresh);
                }

                UpdateVisibilityRows2();
            }
            catch (Exception exc)
            {
                // Failures are logged under "Designer" and swallowed, leaving the grid in whatever
                // state it reached.
                ClientStatic.Log("Designer", exc);
            }
            finally
            {
                gridInspector.EndUpdate();
            }

        }

        /// <summary>
        /// Builds Attrs from the first object's properties that allow multiple editing, then drops
        /// every key missing from a later object. For example, first object A, B, C and second
        /// object A, C leave A and C.
        /// </summary>
        private void FillPropertyGrid(IList SelectedCollection, Boolean bIsRefresh)
        {
            ArrayList alFirstObjectProperty = new ArrayList();
            ArrayList alForDelete = new ArrayList();

            foreach (IDataObject Obj in SelectedCollection)
            {
                Type refType = Obj.GetType();
                PropertyInfo[] props = refType.GetProperties();

                // Stays 0 for objects that are not AbstractDataWebObject and is stamped onto the
                // attributes below.
                int typeObj = 0;
                AbstractDataWebObject objTmp = Obj as AbstractDataWebObject;
                if (objTmp != null)
                {
                    typeObj = (int)objTmp.m_Type;
                }

                foreach (PropertyInfo pInfo in props)
                {
                    // Для первых объектов в списке
                    if (SelectedCollection.IndexOf(Obj) == 0)
                    {
                        // The first object is recognised by IndexOf returning 0, so only its
                        // attributes are collected.
                        object[] arrAttributes = pInfo.GetCustomAttributes(typeof(PropertyParams), false);
                        object[] arrRelationsAttributes = pInfo.GetCustomAttributes(typeof(Items), false);

                        // Slot 0 holds PropertyParams and slot 1 holds Items; slot 2 is not set
                        // here and stays null.
                        System.Attribute[] atrParams = new System.Attribute[3];
                        
                        if (arrAttributes.Length > 0)
                        {
                            PropertyParams attr = (PropertyParams)arrAttributes[0];
                            // The attribute instance is given the object type and owning property,
                            // so later grid code can reach the property through it.
                            attr.ObjectType = typeObj;
                            attr.ParentPropertyInfo = pInfo;

                            atrParams[0] = attr;
                        }
                        
                        if (arrRelationsAttributes.Length > 0)
                        {
                            Items attribute = (Items)arrRelationsAttributes[0];
                            attribute.ObjectType = typeObj;
                            attribute.ParentPropertyInfo = pInfo;

                            atrParams[1] = attribute;
                        }

                        // Only a property whose chosen attribute exists and has m_bIsMutiple set
                        // becomes a candidate.
                        BasePropertyParams pp = SelectAttributeParams(atrParams);

                        // Добавляем только то, что есть у первых объектов
                        if (pp != null && pp.m_bIsMutiple)
                        {
                            Attrs.Add(pInfo.Name, atrParams);
                        }
                    }
                    else
                    {
                        // Проверяем, есть ли данный атрибут
                        object[] arrAttributes = pInfo.GetCustomAttributes(typeof(BasePropertyParams), false);
                        // Найден - запоминаем это свойство
                        if (arrAttributes.Length > 0)
                        {
                            // Names collected for the current non-first object are the properties
                            // carrying a BasePropertyParams attribute.
                            alFirstObjectProperty.Add(pInfo.Name);
                        }
                    }
                }

                // Если это уже не первый объект
                if (SelectedCollection.IndexOf(Obj) > 0)
                {
                    // Проходим по атрибутам и смотрим, есть ли в этом объекте свойства с тем же именем
                    foreach (String strKey in Attrs.Keys)
                    {
                        // Если нет такого свойства, в списке для удаления запоминаем
                        if (!alFirstObjectProperty.Contains(strKey))
                        {
                            // Keys are gathered into a separate list because removing from Attrs
                            // while enumerating its Keys would break the enumeration.
                            alForDelete.Add(strKey);
                        }
                    }
                    // Удаляем все что нужно
                    foreach (String strKey in alForDelete)
                    {
                        Attrs.Remove(strKey);
                    }
                    // Очищаем списки
                    alFirstObjectProperty.Clear();
                    // Both lists are cleared so that each later object is compared against Attrs
                    // on its own.
                    alForDelete.Clear();
                }
            }

            // Теперь только свойства присутствующие в Attrs
            if (SelectedCollection[0] as IForm != null && (SelectedCollection[0] as IForm).Data != null)
            {
                // Rows are filled only if the first selected object is an IForm with non-null
                // Data, and values are read from that Data alone.
                AbstractDataObject firstObj = (SelectedCollection[0] as IForm).Data as AbstractDataObject;
                PropertyInfo[] props = firstObj.GetType().GetProperties();

                foreach (PropertyInfo prop in props)
                {
                    if (Attrs.ContainsKey(prop.Name))
                    {
                        Object oVal = prop.GetValue(firstObj, null);
                        // The stored attribute array goes into the row, and bIsRefresh decides
                        // whether the row is new or updated.
                        FillGridRow(prop, Attrs[prop.Name] as System.Attribute[], oVal, bIsRefresh);
                    }
                }
            }
        }

        protected override int WriteValueToProperty(EEditorType eEditorType, out object oRetValue)
        {
            // The base class writes the value first; designer synchronisation happens only
            // afterwards.
            int nRefreshMode = base.WriteValueToProperty(eEditorType, out oRetValue);

            try
            {
                //Синхронизируем ShowInfo
                m_Designer.DataSync();
            }
            // Ошибка ввода значения свойства
            catch (InvalidPropertyValueException InvalidPropertyValueException)
            {
                // A rejected value is reported to the user, and the grid is refreshed so it shows
                // the property values again.
                ClientStatic.Notify.ShowError(InvalidPropertyValueException.Message);
                //Перезапрашиваем свойства
                RefreshGrid();
            }
            catch (Exception genericException)
            {
                // Other synchronisation errors are only logged, and the base refresh mode is
                // returned in every case.
                ClientStatic.Log("Web Designer,Ошибка синхронизации ", genericException);
            }

            return nRefreshMode;
        }
        protected override void SetModifiedFlag()
        {
            // Marks the designer's document as changed rather than keeping any flag in the
            // inspector.
            m_Designer.SetModifierFlag();
        }
	}
}
