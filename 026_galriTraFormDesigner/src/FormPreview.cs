using System;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;

namespace galriTra.FormDesigner
{
	/// <summary>
	/// A talk form shown as the operator's card shows it (DialogFormCommon, with the sample client
	/// data of a preview): a Runner fills it — the script's variables' values are its Values, to be
	/// given before Execute — and "Next" reads back what was entered into the answer.
	/// </summary>
	public class FormPreview : DialogFormCommon
	{
		private readonly Runner m_Runner;
		private readonly FormCtrl m_FormCtrl;

		public FormPreview(DataForm data, CScriptHandle script)
		{
			m_Runner = new Runner(this);
			m_FormCtrl = new FormCtrl(m_Runner);
			m_Runner.Init(m_FormCtrl);
			m_FormCtrl.Script = script;
			m_FormCtrl.Dock = DockStyle.Fill;
			m_FormCtrl.Parent = PanelControl;
			m_FormCtrl.Data = data;
			DemoConstruction();
			m_Runner.Execute();
		}

		public Runner Runner { get { return m_Runner; } }

		public FormCtrl FormCtrl { get { return m_FormCtrl; } }

		/// <summary>What the operator entered (the runner's Values).</summary>
		public override object GetUserValues()
		{
			m_Runner.GetUserValues();
			return m_Runner.Values;
		}

		protected override object GetResultInfo()
		{
			return GetUserValues();
		}

		protected override void MouseWheelDetected(object sender, MouseEventArgs e)
		{
			m_FormCtrl.MouseWheelFromMainForm(e);
		}
	}
}
