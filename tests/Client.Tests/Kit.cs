using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Client.Tests
{
	/// <summary>Drives the controls as the user does: their own mouse and key handlers.</summary>
	internal static class Kit
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		public static void Call(object target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethods(Any).First(x => x.Name == method && x.GetParameters().Length == args.Length);
			m.Invoke(target, args);
		}

		public static void Click(Control c, int x, int y)
		{
			Call(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			Call(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		public static object Field(object target, Type owner, string name)
		{
			return owner.GetField(name, Any).GetValue(target);
		}

		/// <summary>Raises an event of a control as the control itself does.</summary>
		public static void Raise(object target, Type owner, string name, params object[] args)
		{
			((Delegate)Field(target, owner, name)).DynamicInvoke(args);
		}

		/// <summary>Presses a button of the next message box once it is shown.</summary>
		public static void AnswerNextBox(DialogResult answer)
		{
			Timer t = new Timer { Interval = 50 };
			t.Tick += delegate
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is galriTra.Activation.Components.MsgBox);
				if (box == null) return;
				t.Stop();
				((Button)box.Controls.Find("btn" + answer, false)[0]).PerformClick();
			};
			t.Start();
		}
	}
}
