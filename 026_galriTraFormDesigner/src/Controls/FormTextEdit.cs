using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace galriTra.FormDesigner.Controls
{
	/// <summary>A text field of a form (the palette's "text field"): a line of text the operator types.</summary>
	public class FormTextEdit : AbstractFormUICompositControl, IFormUIControl
	{
		public static readonly Point m_set_StartLocation = new Point(1, 1);

		public event EventHandler RunnerValueChanged;

		public FormTextEdit(FormCell Parent, lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject Data) : base(Parent, m_set_StartLocation, "")
		{
			Init();
			this.Data = Data;
			InitAfter_Data();
		}

		public FormTextEdit(FormCell Parent) : base(Parent, m_set_StartLocation, AbstractDataObject.GetDefaultHint(EFormObject.TextEdit))
		{
			Init();
			Data = new DataTextEdit(Parent.Data, DefaultText);
			Parent.Data.ItemCollection.Add(Data);
			InitAfter();
		}

		private void Init()
		{
			m_Type = EFormObject.TextEdit;
			TextBox box = new TextBox();
			box.Width = m_set_MinWidth;
			box.ReadOnly = Executer is Designer;
			if (Executer is Designer) box.MouseDown += delegate(object s, MouseEventArgs e) { UserPaintPanel_MouseDown(s, e); };
			else box.TextChanged += delegate(object s, EventArgs e) { if (RunnerValueChanged != null) RunnerValueChanged(this, e); };
			m_Control = box;
			m_nWidth = box.Width;
			box.Parent = Panel;
		}

		public override void DataSync()
		{
			base.DataSync();
			DataTextEdit d = Data as DataTextEdit;
			((TextBox)m_Control).ReadOnly = Executer is Designer || !d.CanEdit;
			m_Control.Text = GetArgumentStringByTypeForLayout(d.Text);
		}
	}
}
