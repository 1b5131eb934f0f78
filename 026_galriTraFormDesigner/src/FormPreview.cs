using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;

namespace galriTra.FormDesigner
{
	/// <summary>
	/// Shows a talk form as the operator gets it: a Runner fills it (the script's variables are its
	/// values, to be given before Execute) and reads back what is entered when it is closed with
	/// "OK".
	/// </summary>
	public class FormPreview : Form
	{
		private readonly Runner m_Runner;
		private readonly FormCtrl m_FormCtrl;
		private readonly Button m_BtnOk;
		private readonly Button m_BtnCancel;

		public FormPreview(DataForm data, CScriptHandle script)
		{
			Text = Lang.Get("cli.modules.admin.scripts.formdesigner.preview", "Просмотр формы");
			Size = new Size(640, 480);
			StartPosition = FormStartPosition.CenterParent;
			m_Runner = new Runner(this);
			m_FormCtrl = new FormCtrl(m_Runner);
			m_Runner.Init(m_FormCtrl);
			m_FormCtrl.Script = script;
			m_FormCtrl.Dock = DockStyle.Fill;
			Panel bottom = new Panel();
			bottom.Dock = DockStyle.Bottom;
			bottom.Height = 36;
			m_BtnOk = new Button();
			m_BtnOk.Text = Lang.Get("cli.buttons.ok", "OK");
			m_BtnOk.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			m_BtnOk.Location = new Point(bottom.Width - 170, 6);
			m_BtnOk.Click += delegate { m_Runner.GetUserValues(); DialogResult = DialogResult.OK; };
			m_BtnCancel = new Button();
			m_BtnCancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
			m_BtnCancel.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			m_BtnCancel.Location = new Point(bottom.Width - 85, 6);
			m_BtnCancel.Click += delegate { DialogResult = DialogResult.Cancel; };
			bottom.Controls.Add(m_BtnOk);
			bottom.Controls.Add(m_BtnCancel);
			Controls.Add(m_FormCtrl);
			Controls.Add(bottom);
			AcceptButton = m_BtnOk;
			CancelButton = m_BtnCancel;
			m_FormCtrl.Data = data;
			m_Runner.Execute();
		}

		public Runner Runner { get { return m_Runner; } }

		public FormCtrl FormCtrl { get { return m_FormCtrl; } }

		/// <summary>Whether the operator may switch to the next form (a preview has no next form).</summary>
		public bool SwitchEnabled { get; set; }
	}
}
