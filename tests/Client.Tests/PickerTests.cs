using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using galriTra.Controls;
using Xunit;

namespace Client.Tests
{
	public class PickerTests
	{
		private static TreeSimpleItemInfo Node(lanvariaTreeSimple tree, string text, TreeSimpleItemInfo parent)
		{
			var n = new TreeSimpleItemInfo { Text = text, ParentTree = tree, Parent = parent };
			if (parent == null) tree.Items.Add(n); else parent.Children.Add(n);
			return n;
		}

		[Fact]
		public void TreeChecksItemsAndTheirParents()
		{
			var tree = new lanvariaTreeSimple { Size = new Size(200, 200), AutoCheckParent = true };
			var root = Node(tree, "Office", null);
			root.Opened = true;
			var child = Node(tree, "Calls", root);
			var form = new Form();
			form.Controls.Add(tree);
			form.Show();
			tree.Redraw(true, null);
			Application.DoEvents();
			TreeSimpleItemInfo checkedItem = null;
			tree.NodeChecked += (item, value) => checkedItem = item;

			Kit.Call(tree, "cbc_OnNodeCheck", 1, true);            // the check box of the second shown row
			Assert.Same(child, checkedItem);
			Assert.True(child.Checked);
			Assert.True(root.Checked);
			form.Close();
		}

		[Fact]
		public void CalendarAndTimePickersReturnThePickedValue()
		{
			var date = new lanvariaCalendarComboBox { CalendarType = ECalendarType.ctDate };
			int changes = 0;
			date.OnValueChanged += delegate { changes++; };
			var calendar = Kit.Field(date, typeof(lanvariaCalendarComboBox), "calendar");
			calendar.GetType().GetProperty("Type").SetValue(calendar, ECalendarType.ctDate, null);
			Kit.Raise(calendar, typeof(lanvariaCalendarCtrl), "OnSelectedFirstDate", calendar, new DateTime(2024, 3, 5));
			Assert.Equal(new DateTime(2024, 3, 5), date.DateStart);
			Assert.Equal(1, changes);

			var time = new lanvariaTimeComboBox();
			var clock = Kit.Field(time, typeof(lanvariaTimeComboBox), "timeCalendar");
			Kit.Raise(clock, typeof(lanvariaCalendarTimeCtrl), "OnSelectedPeriod", clock, DateTime.Today.AddHours(9), DateTime.Today.AddHours(18));
			Assert.Equal(DateTime.Today.AddHours(9), time.TimeStart);
			Assert.Equal(DateTime.Today.AddHours(18), time.TimeStop);
		}

		[Fact]
		public void TimePickerTakesATypedAmPmPeriod()
		{
			CultureInfo old = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				var time = new lanvariaTimeComboBox();
				time.Text = "9:30 AM - 5:15 PM";
				Kit.Call(time, "OnKeyPress", new KeyPressEventArgs('\r'));   // Enter commits the typed period
				Assert.Equal(new TimeSpan(9, 30, 0), time.TimeStart.TimeOfDay);
				Assert.Equal(new TimeSpan(17, 15, 0), time.TimeStop.TimeOfDay);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = old;
			}
		}

		[Fact]
		public void TextBoxMadeReadOnlyWhileInitialisedTakesNoTyping()
		{
			var box = new lanvariaTextEdit2();
			var init = (System.ComponentModel.ISupportInitialize)box.Properties;
			init.BeginInit();
			box.Properties.ReadOnly = true;
			init.EndInit();
			Kit.Call(box, "OnKeyPress", new KeyPressEventArgs('x'));
			Assert.Equal("", box.Text);
		}
	}
}
