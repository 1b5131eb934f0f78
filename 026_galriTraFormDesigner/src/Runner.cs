using System;
using System.Collections;
using System.Windows.Forms;
using galriTra.FormDesigner.Common;
using galriTra.FormDesigner.Controls;
using galriTra.FormDesigner.DataElements;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;

namespace galriTra.FormDesigner
{
	/// <summary>
	/// Runs a talk form on its FormCtrl: Values (FormValue: a name and a value) are the data it is
	/// filled from — a variable an element's argument names, or an element's identifier — and,
	/// after GetUserValues, hold what the operator entered under each element's identifier.
	/// </summary>
	public class Runner : AbstractExecuter
	{
		private readonly FormPreview m_Preview;
		private ArrayList m_Values = new ArrayList();

		public Runner(FormPreview preview)
		{
			m_Preview = preview;
			ExecuterMode = galriTra.Controls.FormObjectInspector.EExecuterMode.Work;
		}

		public FormPreview Preview { get { return m_Preview; } }

		public ArrayList Values
		{
			get { return m_Values; }
			set { m_Values = value ?? new ArrayList(); }
		}

		/// <summary>The value of a name in Values (null when there is none).</summary>
		public object GetVariableValue(string name)
		{
			foreach (object o in m_Values)
			{
				FormValue v = o as FormValue;
				if (v != null && string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)) return v.Value;
			}
			return null;
		}

		private void SetValue(string name, object value)
		{
			foreach (object o in m_Values)
			{
				FormValue v = o as FormValue;
				if (v != null && string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)) { v.Value = value; return; }
			}
			m_Values.Add(new FormValue(name, value));
		}

		/// <summary>The elements shown (AbstractFormUICompositControl), group by group.</summary>
		public IEnumerable GetControls()
		{
			foreach (FormGroup g in m_Form.Groups)
				foreach (FormRow r in g.Rows)
					foreach (FormCell c in r.Cells)
						foreach (object o in c.Controls)
							yield return o;
		}

		/// <summary>Fills the form from Values: each element shows its data with the variables' values, and the value of its identifier.</summary>
		public void Execute()
		{
			foreach (AbstractFormUICompositControl c in GetControls())
			{
				c.DataSync();
				if (c is FormComboBox) FillList((FormComboBox)c);
				AbstractDataObject_Control d = c.Data as AbstractDataObject_Control;
				object v = d == null || d.ControlId.Length == 0 ? null : GetVariableValue(d.ControlId);
				if (v != null) c.ControlText = Convert.ToString(v);
			}
		}

		/// <summary>A combo box offers its data's values (by their index).</summary>
		private void FillList(FormComboBox combo)
		{
			DataComboBox d = combo.Data as DataComboBox;
			combo.ClearItems();
			galriTra.Controls.lanvariaComboBox2 box = (galriTra.Controls.lanvariaComboBox2)combo.InnerControl;
			for (int i = 0; i < d.SubItems.Count; i++)
			{
				lanvaria.Service.ScriptLogicSpace.CArgument a = d.SubItems[i] as lanvaria.Service.ScriptLogicSpace.CArgument;
				string text = a == null ? Convert.ToString(d.SubItems[i]) : a.ArgType == lanvaria.Service.ScriptLogicSpace.EArgumentType.Variable && a.Variable != null ? Convert.ToString(GetVariableValue(a.Variable.Name)) : a.ToString();
				box.Properties.Items.Add(text);
				combo.Items[i] = i;
				combo.ItemIndexes[i] = i;
			}
		}

		/// <summary>Reads what the operator entered into Values, under each named element's identifier.</summary>
		public void GetUserValues()
		{
			foreach (AbstractFormUICompositControl c in GetControls())
			{
				AbstractDataObject_Control d = c.Data as AbstractDataObject_Control;
				if (d == null || d.ControlId.Length == 0) continue;
				object value = c.ControlText;
				if (c is FormSpin) value = ((FormSpin)c).Value;
				SetValue(d.ControlId, value);
			}
		}

		/// <summary>A form's button calls a number: the preview has no phone, so it says what it would call.</summary>
		public void Call(string number)
		{
			ClientStatic.Notify.ShowInfo(lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.formdesigner.notify.call", "Вызов") + " " + number);
		}
	}
}

namespace galriTra.FormDesigner.DataElements
{
	/// <summary>A value a form is filled from or gives back: a variable's or an element's (by its identifier).</summary>
	[Serializable]
	public class FormValue
	{
		public FormValue()
		{
		}

		public FormValue(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public object Value { get; set; }
	}
}
