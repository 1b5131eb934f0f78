using System;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using galriTra.Controls;

namespace galriTra.WebFormDesigner
{
	/// <summary>
	/// The designer's preview of a web form: its page opened by the runner in design-time mode. It
	/// is no operator's card: it sends no answer and moves to no other step.
	/// </summary>
	public class WebFormPreview : Form, IWebFormPreview
	{
		private WebFormCtrl browserControl;

		public WebFormPreview(DataWebForm Data, CWebFormSource WebFormSource, CScriptHandle Script, ref string sDom)
		{
			Text = Lang.Get("cli.modules.admin.scripts.formdesigner.preview", "Просмотр");
			Size = new System.Drawing.Size(800, 600);
			Runner runner = new Runner();
			runner.Mode = ERunnerMode.rmDesignTime;
			browserControl = new WebFormCtrl(runner);
			browserControl.Dock = DockStyle.Fill;
			browserControl.SelectedObject = Data;
			browserControl.WebFormSource = WebFormSource;
			browserControl.Script = Script;
			Controls.Add(browserControl);
			// The engine navigates once its window is there.
			Load += delegate { runner.Preview(); };
		}

		public new bool Disposing { get; set; }
		public bool HideInsteadClose { get; set; }
		public bool SaveBounds { get; set; }
		public bool ShowSwitch { get; set; }
		public Guid TaskId { get; set; }
		public bool SendAnswerToServerSelf { get; set; }
		public int InfoWidth { set { } }
		public bool SwitchEnabled { set { } }
		public DialogResult RetDialogResult { get { return DialogResult; } }
		public CShowCardAnswerParams Answer { get { return new CShowCardAnswerParams(); } }
		public string Comment { get { return string.Empty; } }

		public void SetPhoneControl(Control phoneControl)
		{
		}

		public void PrepareShow(CShowCardCommandParams param)
		{
		}

		public void SetCloseNoNext()
		{
		}

		public object GetUserValues()
		{
			return browserControl.Runner.Values;
		}

		public bool PublicNext()
		{
			return false;
		}

		public bool PublicStop()
		{
			return false;
		}

		public bool PublicPrev()
		{
			return false;
		}

		public void ActivateCloseBtn(bool active)
		{
		}
	}
}
