using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Activation.Components;
using Xunit;

namespace Client.Tests
{
	public class FrameTests
	{
		private class MainWindow : Form, IStateMainForm
		{
			public readonly List<string> Calls = new List<string>();
			public void CloseApp() { Calls.Add("close"); }
			public void Maximize() { Calls.Add("max"); }
			public void Minimize() { Calls.Add("min"); }
			public bool MakeLarge() { Calls.Add("large"); return true; }
			public bool MakeSmallToField() { Calls.Add("small"); return false; }
		}

		private static IEnumerable<Control> All(Control c)
		{
			foreach (Control child in c.Controls)
			{
				yield return child;
				foreach (Control d in All(child)) yield return d;
			}
		}

		[Fact]
		public void TabPanelButtonsCallTheMainWindow()
		{
			var main = new MainWindow { Width = 800, Height = 600 };
			var tab = new lanvariaTabPanel { Caption = "Office" };
			tab.AddTab("Calls");
			tab.AddTab("Contacts");
			main.Controls.Add(tab);
			main.Show();
			int changes = 0;
			tab.TabChange += delegate { changes++; };
			tab.ActiveTabIndex = 1;
			Assert.Equal(1, changes);

			var box = (lanvariaControlBox)All(tab).First(c => c is lanvariaControlBox);
			// The three 14 px buttons stand right to left: close, maximize, minimize.
			Kit.Click(box, 15 + 5, 5);
			Kit.Click(box, 5, 5);
			Kit.AnswerNextBox(DialogResult.Yes);
			Kit.Click(box, 30 + 5, 5);                            // close asks first
			Assert.Equal(new[] { "max", "min", "close" }, main.Calls);
			main.Close();
		}

		[Fact]
		public void ButtonBarFiresAButtonByItsShortcut()
		{
			var bar = new lanvariaButtonBar { Width = 600 };
			bar.LeftButtons.Add(new ButtonProperty("Save", "F2", Keys.F2, "save"));
			bar.RightButtons.Add(new ButtonProperty("Close", "Esc", Keys.Escape, "close"));
			bar.RefreshButtons();
			var pressed = new List<object>();
			bar.OnButtonPressed += tag => pressed.Add(tag);
			var form = new Form();
			form.Controls.Add(bar);
			form.Show();

			var keys = new KeyEventArgs(Keys.F2);
			bar.KeyDownFromMainForm(keys);
			bar.KeyDownFromMainForm(new KeyEventArgs(Keys.Escape));
			bar.KeyDownFromMainForm(new KeyEventArgs(Keys.F5));
			Assert.True(keys.Handled);
			Assert.Equal(new object[] { "save", "close" }, pressed);
			form.Close();
		}

		[Fact]
		public void MessageBoxReturnsThePressedButton()
		{
			Kit.AnswerNextBox(DialogResult.No);
			Assert.Equal(DialogResult.No, lanvariaMB.ShowQuestion("Delete?", StyleType.mbsYesNoCancel));
			Kit.AnswerNextBox(DialogResult.OK);
			Assert.Equal(DialogResult.OK, lanvariaMB.ShowInfo("Saved"));
		}
	}
}
