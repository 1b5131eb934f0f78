using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using galriTra.Controls.HardwareSelectorSubcontrols;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;
using Xunit;

namespace Client.Tests
{
	/// <summary>The kit's pages that need the server's data model: access rights, value editors, audio devices.</summary>
	public class KitPagesTests
	{
		/// <summary>The server as ClientStatic.CP: each call answered by the method of that name.</summary>
		private class Server : RealProxy
		{
			public readonly Dictionary<string, Func<object[], object>> Methods = new Dictionary<string, Func<object[], object>>();
			public Server() : base(typeof(ICPInternal)) { }
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				return new ReturnMessage(Methods[call.MethodName](call.Args), null, 0, call.LogicalCallContext, call);
			}
		}

		[Fact]
		public void PolicyPageEditsAndSavesTheRightsOfAnObject()
		{
			Guid obj = Guid.NewGuid(), anna = Guid.NewGuid(), boris = Guid.NewGuid();
			var view = new CPolicyPrivilege { id = Guid.NewGuid(), name = "View", levelNesting = 1 };
			var edit = new CPolicyPrivilege { id = Guid.NewGuid(), name = "Edit", levelNesting = 2 };
			List<CPolicyObjectPrivilegeSetting> saved = null;
			var server = new Server();
			server.Methods["Admin_Policy_LoadSubjects"] = a => new List<CPolicySubjectGroup> {
				new CPolicySubjectGroup { subjectType = 1, subjectId = anna, name = "Anna", priority = 2 },
				new CPolicySubjectGroup { subjectType = 1, subjectId = boris, name = "Boris", priority = 2 } };
			server.Methods["Admin_Policy_LoadPrivileges"] = a => new List<CPolicyPrivilege> { edit, view };
			server.Methods["Admin_Policy_LoadObjectSettings"] = a => new List<CPolicyObjectPrivilegeSetting> {
				new CPolicyObjectPrivilegeSetting { idObject = obj, subjectType = 1, idSubject = anna, idPrivilege = view.id, value = 1 },
				new CPolicyObjectPrivilegeSetting { idObject = obj, subjectType = 1, idSubject = anna, idPrivilege = edit.id, value = 0 },
				new CPolicyObjectPrivilegeSetting { idObject = obj, subjectType = 1, idSubject = boris, idPrivilege = view.id, value = 1 } };
			server.Methods["Admin_Policy_SaveObjectSettings"] = a => { saved = (List<CPolicyObjectPrivilegeSetting>)a[1]; return true; };
			ClientStatic.CP = (ICPInternal)server.GetTransparentProxy();

			var page = new PolicyPage { Width = 500, Height = 400 };
			var form = new Form();
			form.Controls.Add(page);
			form.Show();
			page.SetupObject(obj, 7, false);
			var grid = (OGrid2)Kit.Field(page, typeof(PolicyPage), "Grid");
			Assert.Equal(2, grid.RowCount);
			int annaRow = grid.GetRow(0) is GridRow r0 && r0.SubjectName == "Anna" ? 0 : 1;
			Assert.Equal("View", grid.GetDisplayText(annaRow, grid.Columns.First(c => c.FieldName == "Privilege")));

			// Anna gets editing, Boris is removed.
			grid.SetRowCellValue(annaRow, grid.Columns.First(c => c.FieldName == "Privilege"), edit);
			grid.SetFocusedRowHandleAndScroll(1 - annaRow);
			((Button)Kit.Field(page, typeof(PolicyPage), "BtnDel")).PerformClick();
			Assert.True(page.SaveSettings());

			Assert.Equal(2, saved.Count);
			Assert.All(saved, s => { Assert.Equal(anna, s.idSubject); Assert.Equal(1, s.value); });
			Assert.Equal(new[] { view.id, edit.id }.OrderBy(g => g), saved.Select(s => s.idPrivilege).OrderBy(g => g));
			form.Close();
		}

		[Fact]
		public void ConstantEditorReturnsTheValueInThePickedType()
		{
			var ctrl = new CtrlConstant(EColorGroup.cgAdmin);
			var form = new Form();
			form.Controls.Add(ctrl);
			form.Show();
			((lanvariaTextEdit2)Kit.Field(ctrl, typeof(CtrlConstant), "txeValue")).Text = "42,5";
			var types = (lanvariaComboBox2)Kit.Field(ctrl, typeof(CtrlConstant), "cbxValueType");
			types.SelectedIndex = 0;                                   // number
			CArgument arg = ctrl.Value;
			Assert.Equal(EVarType.vtDouble, arg.VarType);
			Assert.Equal(42.5, arg.Value);
			types.SelectedIndex = 1;                                   // string
			Assert.Equal("42,5", ctrl.Value.Value);
			Assert.Equal(EVarType.vtString, ctrl.Value.VarType);
			form.Close();
		}

		[Fact]
		public void ConstantEditorShowsANumberArgumentAndKeepsIt()
		{
			var ctrl = new CtrlConstant(EColorGroup.cgAdmin);
			var form = new Form();
			form.Controls.Add(ctrl);
			form.Show();
			ctrl.Value = new CArgument { Value = "abc", VarType = EVarType.vtString };
			ctrl.Value = new CArgument { Value = 42.5, VarType = EVarType.vtDouble };
			Assert.Equal(0, ((lanvariaComboBox2)Kit.Field(ctrl, typeof(CtrlConstant), "cbxValueType")).SelectedIndex);
			CArgument arg = ctrl.Value;
			Assert.Equal(EVarType.vtDouble, arg.VarType);
			Assert.Equal(42.5, arg.Value);
			form.Close();
		}

		[Fact]
		public void ConstantEditorArrowOpensAndClosesTheMultiLineEditor()
		{
			var ctrl = new CtrlConstant(EColorGroup.cgAdmin);
			var form = new Form();
			form.Controls.Add(ctrl);
			form.Show();
			ctrl.Value = new CArgument { Value = "abc", VarType = EVarType.vtString };
			var line = (Control)Kit.Field(ctrl, typeof(CtrlConstant), "txeValue");
			var memo = (Control)Kit.Field(ctrl, typeof(CtrlConstant), "txeMemoValue");
			var arrow = (Control)Kit.Field(ctrl, typeof(CtrlConstant), "btnUpDown");
			Kit.Call(arrow, "OnClick", EventArgs.Empty);
			Assert.True(memo.Visible);
			Assert.False(line.Visible);
			Kit.Call(arrow, "OnClick", EventArgs.Empty);
			Assert.True(line.Visible);
			Assert.False(memo.Visible);
			form.Close();
		}

		[Fact]
		public void ConstantEditorShowsAFieldForADateAfterLongText()
		{
			var ctrl = new CtrlConstant(EColorGroup.cgAdmin);
			var form = new Form();
			form.Controls.Add(ctrl);
			form.Show();
			ctrl.Value = new CArgument { Value = new string('a', 120), VarType = EVarType.vtString };
			((lanvariaComboBox2)Kit.Field(ctrl, typeof(CtrlConstant), "cbxValueType")).SelectedIndex = 2;   // date and time
			Assert.True(((Control)Kit.Field(ctrl, typeof(CtrlConstant), "txeValue")).Visible);
			form.Close();
		}

		[Fact]
		public void VariableNameFormReturnsNameTypeAndPlace()
		{
			var f = new VarNameForm(EColorGroup.cgAdmin);
			f.Show();
			((lanvariaTextEdit2)Kit.Field(f, typeof(VarNameForm), "VarNameEdit")).Text = "Total";
			((lanvariaComboBox2)Kit.Field(f, typeof(VarNameForm), "VarTypeEdit")).SelectedIndex = 2;
			((lanvariaRadioBox)Kit.Field(f, typeof(VarNameForm), "rSession")).Checked = true;
			((Button)Kit.Field(f, typeof(VarNameForm), "OkBtn")).PerformClick();
			Assert.Equal("Total", f.VarText);
			Assert.Equal(EVarType.DATETIME, f.VarType);
			Assert.Equal(EVarLoc.Session, f.VarLocation);
			f.Close();
		}

		[Fact]
		public void AudioPageListsCodecsAndSavesTheChoice()
		{
			var audio = new Audio();
			var form = new Form();
			form.Controls.Add(audio);
			form.Show();
			audio.LoadAudioData();
			var codecs = (lanvariaComboBox2)Kit.Field(audio, typeof(Audio), "cbxCodec");
			Assert.Equal(lanvaria.HAL.SipClient.SIP.AudioCodecSet.Length, codecs.Properties.Items.Count);
			// Another codec than the one saved (1 when none is): only a change is written.
			int pick = (ClientStatic.Registry_GetInt("LocalCodecIndex", 1) + 1) % codecs.Properties.Items.Count;
			codecs.SelectedIndex = pick;
			audio.SaveAudioData();
			Assert.Equal(pick, ClientStatic.Registry_GetInt("LocalCodecIndex", -1));
			form.Close();
		}

		[Fact]
		public void PolicyPageSendsARevertAfterASave()
		{
			Guid obj = Guid.NewGuid(), anna = Guid.NewGuid();
			var view = new CPolicyPrivilege { id = Guid.NewGuid(), name = "View", levelNesting = 1 };
			var edit = new CPolicyPrivilege { id = Guid.NewGuid(), name = "Edit", levelNesting = 2 };
			var saves = new List<List<CPolicyObjectPrivilegeSetting>>();
			var server = new Server();
			server.Methods["Admin_Policy_LoadSubjects"] = a => new List<CPolicySubjectGroup> {
				new CPolicySubjectGroup { subjectType = 1, subjectId = anna, name = "Anna", priority = 2 } };
			server.Methods["Admin_Policy_LoadPrivileges"] = a => new List<CPolicyPrivilege> { edit, view };
			server.Methods["Admin_Policy_LoadObjectSettings"] = a => new List<CPolicyObjectPrivilegeSetting> {
				new CPolicyObjectPrivilegeSetting { idObject = obj, subjectType = 1, idSubject = anna, idPrivilege = view.id, value = 1 },
				new CPolicyObjectPrivilegeSetting { idObject = obj, subjectType = 1, idSubject = anna, idPrivilege = edit.id, value = 0 } };
			server.Methods["Admin_Policy_SaveObjectSettings"] = a => { saves.Add((List<CPolicyObjectPrivilegeSetting>)a[1]); return true; };
			ClientStatic.CP = (ICPInternal)server.GetTransparentProxy();

			var page = new PolicyPage { Width = 500, Height = 400 };
			var form = new Form();
			form.Controls.Add(page);
			form.Show();
			page.SetupObject(obj, 7, false);
			var grid = (OGrid2)Kit.Field(page, typeof(PolicyPage), "Grid");
			var privilege = grid.Columns.First(c => c.FieldName == "Privilege");

			// Anna gets editing and it is saved; then she is set back to viewing and saved again.
			grid.SetRowCellValue(0, privilege, edit);
			Assert.True(page.SaveSettings());
			grid.SetRowCellValue(0, privilege, view);
			Assert.True(page.SaveSettings());

			Assert.Equal(2, saves.Count);
			Assert.DoesNotContain(saves[1], s => s.idPrivilege == edit.id && s.value == 1);
			form.Close();
		}

		[Fact]
		public void AudioPageSavesTheCodecSetBackAfterASave()
		{
			var audio = new Audio();
			var form = new Form();
			form.Controls.Add(audio);
			form.Show();
			audio.LoadAudioData();
			var codecs = (lanvariaComboBox2)Kit.Field(audio, typeof(Audio), "cbxCodec");
			int first = ClientStatic.Registry_GetInt("LocalCodecIndex", 1);
			int other = (first + 1) % codecs.Properties.Items.Count;
			codecs.SelectedIndex = other;
			audio.SaveAudioData();
			codecs.SelectedIndex = first;
			audio.SaveAudioData();
			Assert.Equal(first, ClientStatic.Registry_GetInt("LocalCodecIndex", -1));
			form.Close();
		}

		[Fact]
		public void ScriptComboListsTheScriptsAfterAFailedLoad()
		{
			bool fail = true;
			var server = new Server();
			server.Methods["GetServerSvcNames"] = a => { if (fail) throw new InvalidOperationException("no server"); return new System.Collections.ArrayList { "Billing" }; };
			ClientStatic.CP = (ICPInternal)server.GetTransparentProxy();
			var setting = new ScriptComboSetting("Script", "", "", false, false, "", false, 0, 200, EScriptType.SVCModule, true);
			var combo = (lanvariaComboBox2)Kit.Field(setting, typeof(ComboSetting), "Combo");

			// The first opening meets a failed load; the next one, soon after, loads the list.
			Assert.ThrowsAny<Exception>(() => Kit.Call(setting, "Combo_QueryPopUp", combo, new System.ComponentModel.CancelEventArgs()));
			fail = false;
			Kit.Call(setting, "Combo_QueryPopUp", combo, new System.ComponentModel.CancelEventArgs());
			Assert.Contains("Billing", combo.Properties.Items.Cast<object>());
		}

		[Fact]
		public void TimetableMarksTheDraggedHoursAsPeriods()
		{
			var table = new PreciseTimetableControl { Width = 510, Height = 160 };
			var form = new Form { Width = 600, Height = 300 };
			form.Controls.Add(table);
			form.Show();
			var periods = new CTimePeriods();
			periods.PeriodAdd(new TimePeriod(DayOfWeek.Sunday, new DateTime(1, 1, 1, 8, 0, 0), new DateTime(1, 1, 1, 12, 30, 0)));
			table.SetPeriods1(periods);

			// Drag over Monday (the first row) from the 09 to the 17 o'clock cell.
			var box = (PictureBox)Kit.Field(table, typeof(PreciseTimetableControl), "pBox");
			double hour = (box.Width - 30) / 24.0, day = (box.Height - 20) / 7.0;
			int x1 = 30 + (int)(hour * 9.5), x2 = 30 + (int)(hour * 17.5), y1 = 20 + (int)(day * 0.3), y2 = 20 + (int)(day * 0.7);
			Kit.Call(table, "pBox_MouseDown", box, new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
			Kit.Call(table, "pBox_MouseMove", box, new MouseEventArgs(MouseButtons.Left, 0, x2, y2, 0));
			Kit.Call(table, "pBox_MouseUp", box, new MouseEventArgs(MouseButtons.Left, 1, x2, y2, 0));

			var result = table.GetPeriods1().PeriodArray.Cast<TimePeriod>()
				.Select(p => p.WeekDay + " " + p.StartTime.ToString("HH:mm") + "-" + p.FinishTime.ToString("HH:mm")).ToList();
			Assert.Equal(new[] { "Monday 09:00-18:00", "Sunday 08:00-12:30" }, result);
			form.Close();
		}

		[Fact]
		public void TimetableLeavesPeriodsItGaveEarlierAsTheyWere()
		{
			var table = new PreciseTimetableControl();
			var periods = new CTimePeriods();
			periods.PeriodAdd(new TimePeriod(DayOfWeek.Tuesday, new DateTime(1, 1, 1, 8, 0, 0), new DateTime(1, 1, 1, 12, 0, 0)));
			table.SetPeriods1(periods);
			table.SetPeriods2(periods);
			CTimePeriods work = table.GetPeriods1(), lunch = table.GetPeriods2();
			table.GetPeriods1();
			table.GetPeriods2();
			Assert.Single(work.PeriodArray);
			Assert.Single(lunch.PeriodArray);
		}
	}
}
