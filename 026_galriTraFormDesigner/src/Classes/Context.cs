/*
 * Tracks what is selected in a form designer. Groups and controls are held in separate selection
 * collections, and a CSelectionInfo records the kind, area and mode of the last selection. The
 * SetSelection overloads replace the whole selection: the one without a control acts only for the
 * Panel area, the other only for the Designer area. SetMultipleSelection toggles one item and
 * keeps groups and controls from being selected together. The removal helpers keep each item's
 * Selected flag in step with its place in a collection.
 */
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra.FormDesigner.Controls;
using galriTra.FormDesigner.Controls.Collections;
using System;

namespace galriTra.FormDesigner.Classes
{
    public class Context : IDisposable
    {
        public FormGroupCollection m_GroupCollection = null;
        public FormGroupPlacesCollection m_GroupPlacesCollection = null;
        /// <summary>
        /// Holds the selected items that are not groups; every method here that empties it first
        /// resets the Selected flag of its items.
        /// </summary>
        public SelectedControlCollection m_SelectedControls = null;
        public SelectedGroupsCollection m_SelectedGroups = null;
        /// <summary>
        /// Kind, area and single-or-multiple mode of the last selection; reset when a multiple
        /// selection is toggled down to nothing.
        /// </summary>
        public CSelectionInfo m_LastSelectionInfo = null;

        /// <summary>
        /// Every collection is given the same parent form.
        /// </summary>
        public Context(FormCtrl ParentForm)
        {
            m_LastSelectionInfo = new CSelectionInfo();
            m_GroupCollection = new FormGroupCollection(ParentForm);
            m_GroupPlacesCollection = new FormGroupPlacesCollection(ParentForm);

            m_SelectedGroups = new SelectedGroupsCollection(ParentForm);
            m_SelectedControls = new SelectedControlCollection(ParentForm);
        }

        /// <summary>
        /// Clicking the empty panel clears every selected control and group and records a Single
        /// selection with no item; any other area leaves the state untouched.
        /// </summary>
        public void SetSelection(EFormObject eControlType, EDesignArea eSelectedLocation)
        {
            try
            {
                // Если location не panel то выходит.
                if (eSelectedLocation != EDesignArea.Panel)
                    return;

                // Убирает выделение всех вообще компонентов.
                RemoveAllSelectedUIControls();
                RemoveAllSelectedGroups();
                m_LastSelectionInfo.InitSelection(eControlType, eSelectedLocation, ESelectType.Single);
            }
            catch (Exception e)
            {
                ClientStatic.Log("_Designer, SetSelection", e);
            }
        }
        // Do single selection
        public void SetSelection(EFormObject eControlType, EDesignArea eSelectedLocation, ISelectable SelectableControl)
        {
            // Any exception in the steps below is caught and logged, so a failure part way can
            // leave the collections partly cleared.
            try
            {
                if (eSelectedLocation != EDesignArea.Designer)
                    return;

                // Выставляем последнее выделение как single
                m_LastSelectionInfo.m_eControlType = eControlType;
                m_LastSelectionInfo.m_eSelectedLocation = eSelectedLocation;
                m_LastSelectionInfo.m_eSelectType = ESelectType.Single;

                IFormControlCollection _oCollection = null;
                // Groups go to the group collection, everything else to the control collection.
                if ((int)EFormObject.Group == (int)eControlType)
                    _oCollection = m_SelectedGroups;
                else
                    _oCollection = m_SelectedControls;

                bool _selectedControl = SelectableControl.Selected;
                int _iCount = _oCollection.Count;

                // Убирает выделение всех вообще компонентов.
                RemoveAllSelectedUIControls();
                RemoveAllSelectedGroups();
                // Both collections were just emptied, so afterwards the clicked item is the only
                // selected item, whatever was selected before.
                _oCollection.Add(SelectableControl);
                SelectableControl.Selected = true;
                m_LastSelectionInfo.InitSelection(eControlType, eSelectedLocation, ESelectType.Single);
            }
            catch (Exception e)
            {
                ClientStatic.Log("_Designer, SetSelection", e);
            }
        }
        // Do multiple selection
        public void SetMultipleSelection(EFormObject eControlType, EDesignArea eSelectedLocation, ISelectable SelectableControl)
        {
            try
            {
                if (eSelectedLocation != EDesignArea.Designer)
                    return;

                // Определяем коллекцию выделенных компонентов
                IFormControlCollection _oCollection = null;
                // Choosing the target collection also empties the other one, so a multiple
                // selection never mixes groups and controls; for example, ctrl-clicking a group
                // while two controls are selected deselects both controls first.
                if ((int)EFormObject.Group == (int)eControlType)
                {
                    RemoveAllSelectedUIControls();
                    _oCollection = m_SelectedGroups;
                }
                else
                {
                    RemoveAllSelectedGroups();
                    _oCollection = m_SelectedControls;
                }

                // The item's current flag decides the toggle: an unselected item is added, a
                // selected one removed. Example: with A and B selected, toggling B removes it and
                // leaves A, and the last selection info is kept because the count is 1.
                if (!SelectableControl.Selected)
                {
                    _oCollection.Add(SelectableControl);
                    m_LastSelectionInfo.InitSelection(eControlType, eSelectedLocation, ESelectType.Multiple);
                }
                else
                {
                    _oCollection.Remove(SelectableControl);
                    if (_oCollection.Count == 0)
                        m_LastSelectionInfo.Clear();
                }
                // Flipped only after the collection update, because the branch above reads the old
                // value.
                SelectableControl.Selected = !SelectableControl.Selected;
            }
            catch (Exception e)
            {
                ClientStatic.Log("_Designer,SetMultipleSelection", e);
            }
        }

        // Сбрасывает сведения о последнем выделении
        public void ClearLastSelection()
        {
            m_LastSelectionInfo.Clear();
        }
        // Если выделен ControlObject на Designere или Rendere то уберает его с выделения
        public void RemoveSelection(ISelectable SelectedControl)
        {
            // Both collections are checked, so the item is deselected whichever kind it is; an
            // item in neither is left as it is.
            if (m_SelectedControls.Exists(SelectedControl))
            {
                SelectedControl.Selected = false;
                m_SelectedControls.Remove(SelectedControl);
            }

            if (m_SelectedGroups.Exists(SelectedControl))
            {
                SelectedControl.Selected = false;
                m_SelectedGroups.Remove(SelectedControl);
            }
        }

        internal void RemoveAllSelectedUIControls()
        {
            // Flags are reset before Clear, since afterwards the collection no longer holds the
            // items to reset.
            foreach (ISelectable _oControl in m_SelectedControls)
                if (_oControl.Selected)
                    _oControl.Selected = false;

            m_SelectedControls.Clear();
        }
        internal void RemoveAllSelectedGroups()
        {
            foreach (ISelectable _oGroup in m_SelectedGroups)
                if (_oGroup.Selected)
                    _oGroup.Selected = false;

            m_SelectedGroups.Clear();
        }

        /// <summary>
        /// Empties all four collections; the Selected flags of their items are not changed here.
        /// </summary>
        public void Dispose()
        {
            m_GroupCollection.Clear();
            m_GroupPlacesCollection.Clear();
            m_SelectedControls.Clear();
            m_SelectedGroups.Clear();
        }
    }
}
