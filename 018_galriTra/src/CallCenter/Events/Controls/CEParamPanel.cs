/*
 * Builds an editor panel for a control-event object by reflection, then writes the edited values
 * back to it. LoadParams scans the public properties of the event's runtime type. For each
 * property that carries CCEPropertyInfoAttribute it creates a CCtrlEventParamItem, which pairs a
 * caption label with an editor chosen by the attribute's EditorType and filled from the property's
 * current value. The items are kept in m_Params and laid out as fixed-height rows. SaveParams
 * later walks the same items and converts each editor's content back into the property type, so it
 * needs an object of the type given to the last LoadParams, because the stored PropertyInfo
 * objects belong to that type.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ControlEvents;
using lanvaria.UI;
using galriTra.Controls;
using static galriTra.Controls.CProperties;

namespace galriTra.CallCenter.Events.Controls
{
	public class CEParamPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Holds the CCtrlEventParamItem rows built by the last LoadParams call, in row order;
        /// SaveParams uses this list to know which properties to write.
        /// </summary>
        private ArrayList m_Params = new ArrayList(2);

		public CEParamPanel()
		{
			InitializeComponent();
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// One editable row: the reflected property, its attribute, a caption label and the editor
		/// control that the constructor builds from the attribute's EditorType and FillEditorType.
		/// </summary>
		internal class CCtrlEventParamItem
		{
			public CCtrlEventParamItem(PropertyInfo pInfo, CCEPropertyInfoAttribute ctrlEventPropInfo
                , CCEBase cevent)
			{
				m_PropertyInfo = pInfo;
				m_CEPropInfo = ctrlEventPropInfo;

                string caption = m_CEPropInfo.Caption;

                m_Label = new lanvariaLabel();
                // A colon is appended only when the caption lacks one, so "Count" becomes "Count:"
                // while "Count:" is kept as it is.
                m_Label.Text = caption.EndsWith(":") ? caption : caption + ":";
                m_Label.AutoSize = true;

                // Each case leaves its editor in m_Control, with the editor's starting state taken
                // from the property's current value on cevent.
                switch (m_CEPropInfo.EditorType)
                {
                    case ECEEditorType.CheckCombo:

                        lanvariaComboCheckSet comboCheck = new lanvariaComboCheckSet();

                        comboCheck.ColorGroup = ParentCallcenterEvents.ColorGroup;

                        // The property is expected to hold an ArrayList of identifiers; a null or
                        // non-ArrayList value gives null here, and every item then starts
                        // unchecked.
                        ArrayList checkItems = pInfo.GetValue(cevent, null) as ArrayList;
                        // The Operators fill gives a flat list whose Tags are operator Ids; an
                        // operator starts checked when its Id equals any element of the current
                        // list.
                        if (m_CEPropInfo.FillEditorType == ECEFillEditorType.Operators)
                        {
                            CallCenterGroupItemCollection groups;
                            CallCenterOperatorItemCollection operators;
                            ClientStatic.CP.CC_GetOperatorsAndGroups(out groups, out operators);
                            foreach (CCallCenterOperator oper in operators)
                            {
                                TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                item.Text = oper.Name;
                                item.Tag = oper.Id;
                                comboCheck.Items.Add(item);
                                // The loop stops at the first matching element, so an operator is
                                // checked once however often its Id repeats in the list.
                                if (checkItems != null)
                                    for (Int32 i = 0; i < checkItems.Count; ++i)
                                        if (oper.Id.Equals(checkItems[i]))
                                        {
                                            item.Checked = true;
                                            break;
                                        }
                            }
                        }
                        else if (m_CEPropInfo.FillEditorType == ECEFillEditorType.Tasks)
                        {
                             System.Collections.Generic.List<lanvaria.Service.TaskManagerSpace.TaskProject> col = ClientStatic.CP.CallCenter_Project_GetAll();
                            lanvaria.Service.TaskManagerSpace.TaskItemCollection taskItemCol = ClientStatic.CP.CallTask_GetAll();
                            // Projects become opened top-level nodes whose Tag is the project
                            // object itself; this table maps a project Id to its node so each task
                            // finds its parent in one lookup.
                            Hashtable projects = new Hashtable(col.Count);
                            foreach (lanvaria.Service.TaskManagerSpace.TaskProject project in col)
                            {
                                TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                item.Text = project.Name;
                                item.Tag = project;
                                item.ParentTree = comboCheck.BoxTree;
                                item.Opened = true;
                                comboCheck.Items.Add(item);

                                projects[project.Id] = item;
                            }
                            foreach (lanvaria.Service.TaskManagerSpace.Task task in taskItemCol)
                            {
                                // A task whose IdProject matches no loaded project gets null here
                                // and is added at the top level instead of under a project node.
                                TreeSimpleItemInfo project = projects[task.IdProject] as TreeSimpleItemInfo;
                                TreeSimpleItemInfo item = new TreeSimpleItemInfo();
                                item.Text = task.Name;
                                // Task nodes carry the task Id as Tag, while project nodes carry
                                // the project object; SaveParams relies on that difference to save
                                // only task Ids.
                                item.Tag = task.Id;
                                item.Parent = project;
                                item.ParentTree = comboCheck.BoxTree;
                                if (checkItems != null)
                                    for (Int32 i = 0; i < checkItems.Count; ++i)
                                        if (task.Id.Equals(checkItems[i]))
                                        {
                                            item.Checked = true;
                                            break;
                                        }
                                if (project != null)
                                    project.Children.Add(item);
                                else
                                    comboCheck.Items.Add(item);
                            }
                        }

                        // Sorting, redrawing and refreshing the summary text happen once, after
                        // all items are in place.
                        comboCheck.SortByName();
                        comboCheck.Redraw();
                        comboCheck.UpdateText();
                        m_Control = comboCheck;
                        break;
                    case ECEEditorType.Integer:
                        lanvariaSpinEdit2 spin = new lanvariaSpinEdit2();
                        // The spin range spans the whole Int32 range; Decimal properties also
                        // allow fractional input.
                        spin.MaxValue = Int32.MaxValue;
                        spin.MinValue = Int32.MinValue;
                        spin.Increment = 1;
                        spin.IsFloatValue = (pInfo.PropertyType == typeof(Decimal));
                        spin.UseColorGroup = true;
                        spin.ColorGroup = ParentCallcenterEvents.ColorGroup;
                        spin.EditValue = pInfo.GetValue(cevent, null);
                        m_Control = spin;
                        break;
                    case ECEEditorType.Time:
                        lanvariaTimeEdit time = new lanvariaTimeEdit();
                        time.UseColorGroup = true;
                        time.ColorGroup = ParentCallcenterEvents.ColorGroup;
                        // The property holds a duration in seconds, split into hours, minutes and
                        // seconds: 3725 becomes 1 hour, 2 minutes and 5 seconds. The DateTime
                        // constructor throws for values below 0 or from 86400 up, since the hour
                        // must be 0 to 23.
                        Int32 val = (Int32)pInfo.GetValue(cevent, null);
                        time.Time = new DateTime(1, 1, 1, val / 3600, (val % 3600) / 60, val % 60);
                        m_Control = time;
                        break;
                    case ECEEditorType.Combo:
                        lanvariaComboBox2 combo = new lanvariaComboBox2();
                        combo.Properties.AllowFocused = false;
                        combo.UseColorGroup = true;
                        combo.ColorGroup = ParentCallcenterEvents.ColorGroup;
                        // With the text editor disabled, a value can only be picked from the list.
                        combo.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
                        combo.Properties.Items.BeginUpdate();
                        // Only the CompareType fill adds items; any other fill type leaves the
                        // combo empty.
                        if (m_CEPropInfo.FillEditorType == ECEFillEditorType.CompareType)
                        {
                            ECompareType[] enums = Enum.GetValues(typeof(ECompareType)) as ECompareType[];
                            foreach (ECompareType cType in enums)
                            {
                                CCompareType ctype = new CEParamPanel.CCompareType(cType);
                                combo.Properties.Items.Add(ctype);
                            }
                            // Index 0 is selected first, and the next assignment passes a fresh
                            // CCompareType, so finding the matching list entry depends on
                            // CCompareType.Equals comparing wrapped values rather than references.
                            combo.SelectedIndex = 0;
                            ECompareType compareType = (ECompareType)pInfo.GetValue(cevent, null);
                            combo.SelectedItem = new CCompareType(compareType);
                        }
                        combo.Properties.Items.EndUpdate();
                        m_Control = combo;
                        break;
                }
			}

            public lanvariaLabel Label
            {
                get { return m_Label; }
                set { m_Label = value; }
            }

            public Control InfoControl
            {
                get { return m_Control; }
                set { m_Control = value; }
            }

            public PropertyInfo Info
            {
                get { return m_PropertyInfo; }
            }

            public CCEPropertyInfoAttribute CtrlEventPropertyInfo
            {
                get { return m_CEPropInfo; }
            }

            private lanvariaLabel m_Label;
            private Control m_Control;

            private PropertyInfo m_PropertyInfo;
            private CCEPropertyInfoAttribute m_CEPropInfo;
        }

        /// <summary>
        /// Wraps an ECompareType for display in a combo: ToString yields the operator symbol, and
        /// two wrappers are equal when they hold the same ECompareType.
        /// </summary>
        internal class CCompareType
        {
            private lanvaria.Objects.ECompareType m_Cmp;

            public ECompareType CompareType
            {
                get { return m_Cmp; }
                set 
                { 
                    m_Cmp = value;
                    // The display name is recomputed on every assignment, so ToString always
                    // matches the current value.
                    m_Name = StringName(m_Cmp);
                }
            }
            private string m_Name = "";

            public CCompareType(ECompareType ct)
            {
                CompareType = ct;
            }

            public CCompareType()
                : this(lanvaria.Objects.ECompareType.ctEqual)
            { }

            /// <summary>
            /// Maps each comparison to its symbol, for example ctLowerEqual to "&lt;="; a value not
            /// listed in the switch maps to an empty string.
            /// </summary>
            private static string StringName(ECompareType compareType){
                string val = "";

                switch (compareType)
                {
                    case ECompareType.ctEqual:
                        val = "=";
                        break;
                    case ECompareType.ctNotEqual:
                        val = "!=";
                        break;
                    case ECompareType.ctLowerEqual:
                        val = "<=";
                        break;
                    case ECompareType.ctLower:
                        val = "<";
                        break;
                    case ECompareType.ctHigher:
                        val = ">";
                        break;
                    case ECompareType.ctHigherEqual:
                        val = ">=";
                        break;
                }

                return val;            
            }

            public override string ToString()
            {
                return m_Name;
            }

            public override bool Equals(object obj)
            {
                if (obj is CCompareType)
                    return CompareType.Equals((obj as CCompareType).CompareType);

                return base.Equals (obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode ();
            }
        }

        /// <summary>
        /// Rebuilds the rows for cevent and returns the height in pixels that the panel needs.
        /// </summary>
        public int LoadParams( CCEBase cevent )
		{
			// Old items are dropped before the scan, so a later SaveParams only touches properties
			// of this event type.
			m_Params.Clear();

			Type param = cevent.GetType();
            PropertyInfo[] info = param.GetProperties();
			int maxWidth = 0, curWidth = 0, height = 16;

			// When the type has no public properties the method returns 16 and leaves the existing
			// child controls in place, although m_Params is already empty.
			if (info != null && info.Length > 0)
			{
				Controls.Clear();

				for (int idx = 0; idx < info.Length; idx++)
				{
					PropertyInfo pInfo = info[idx];

					// Inherited attributes are included, and only the first attribute found is
					// used.
					object[] custAtr = pInfo.GetCustomAttributes(
						typeof(CCEPropertyInfoAttribute ),true);
					if( custAtr != null && custAtr.Length > 0 )
					{
                        CCEPropertyInfoAttribute ctrlEventPropInfo = custAtr[0] as CCEPropertyInfoAttribute;

                        // Leading '#' characters are stripped to form the fallback text, the
                        // localized caption is looked up under a key built from the event type
                        // name and the property name, and the result is written back into the
                        // attribute's Caption, which the item constructor then reads.
                        string captionSS = ctrlEventPropInfo.Caption.TrimStart('#');
                        string key = "cli.modules.cc.cevents.ceprops." + param.Name + "." + pInfo.Name;
                        ctrlEventPropInfo.Caption = Lang.Get(key, captionSS);
                        CCtrlEventParamItem item = 
							new CCtrlEventParamItem(pInfo, ctrlEventPropInfo, cevent);
						m_Params.Add(item);
						
						// The widest caption label so far is tracked in maxWidth.
						curWidth = item.Label.Width;
						if (curWidth > maxWidth)
							maxWidth = curWidth;
					}
				}

				// Rows are 32 pixels apart, with the label at x 28, y i*32+6 and the editor at x
				// 248, y i*32+3, width 300; for the third row (i = 2) the label sits at y 70 and
				// the editor at y 67.
				for (int i = 0; i < m_Params.Count; i++)
				{
					CCtrlEventParamItem item = m_Params[i] as CCtrlEventParamItem;

					lanvariaLabel l = item.Label;
					l.ForeColor = Color.Gray;
					l.Location = new Point(28, i * 32 + 6);

					Control c = item.InfoControl;
					c.Location = new Point(248, i * 32 + 3);
					c.Width = 300;

					Controls.Add(l);
					Controls.Add(c);
					// SendToBack puts the label behind the editor in z-order, so the editor is
					// drawn on top where the two overlap.
					l.SendToBack();
				}

				// The returned height is 32 per row, so three rows give 96; if properties exist
				// but none carry the attribute, the result is 0.
				height = m_Params.Count * 32;
			}
			
			return height;
		}

		/// <summary>
		/// Writes each editor's value back into the matching property of cevent, following the
		/// order of m_Params; cevent must be of the type given to the last LoadParams.
		/// </summary>
		public void SaveParams( CCEBase cevent )
		{
			foreach (CCtrlEventParamItem item in m_Params)
			{
                ECEEditorType editorType = item.CtrlEventPropertyInfo.EditorType;
                switch (editorType)
                {
                    case ECEEditorType.CheckCombo:
                        // The property value is replaced by a new list of the Tags of checked
                        // items. Items is the flat list, nested tasks included; project nodes are
                        // not saved.
                        ArrayList procs = new ArrayList();
                        lanvariaComboCheckSet comboCheck = item.InfoControl as lanvariaComboCheckSet;
                        foreach (TreeSimpleItemInfo tItem in comboCheck.Items)
                            if (tItem.Checked && !(tItem.Tag is lanvaria.Service.TaskManagerSpace.TaskProject))
                                procs.Add(tItem.Tag);
                        item.Info.SetValue(cevent, procs, null);
                        break;
                    case ECEEditorType.Integer:
                        // The spin value is read as Decimal. For Int32 properties the explicit
                        // cast drops the fraction toward zero, so 7.9 becomes 7, and it throws
                        // OverflowException outside the Int32 range. Properties of any other type
                        // are left unchanged.
                        Decimal val = Convert.ToDecimal((item.InfoControl as lanvariaSpinEdit2).Value);
                        if (item.Info.PropertyType == typeof(Int32))
                            item.Info.SetValue(cevent, (Int32)val, null);
                        else if (item.Info.PropertyType == typeof(Decimal))
                            item.Info.SetValue(cevent, val, null);
                        break;
                    case ECEEditorType.Time:
                        lanvariaTimeEdit timeC = item.InfoControl as lanvariaTimeEdit;
                        // The time of day is stored back as whole seconds since midnight,
                        // reversing the split done when loading: 1 hour, 2 minutes and 5 seconds
                        // gives 3725.
                        item.Info.SetValue(cevent, (Int32)timeC.Time.TimeOfDay.TotalSeconds, null);
                        break;
                    case ECEEditorType.Combo:
                        lanvariaComboBox2 combo = item.InfoControl as lanvariaComboBox2;
                        // Only CompareType combos are saved; the wrapper at the selected index
                        // supplies the enum value.
                        if (item.CtrlEventPropertyInfo.FillEditorType == ECEFillEditorType.CompareType)
                        {
                            ECompareType cType = (combo.Properties.Items[combo.SelectedIndex] as CCompareType).CompareType;
                            item.Info.SetValue(cevent, cType, null);
                        }
                        break;
                }
			}
		}
	}
}
