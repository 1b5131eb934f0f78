using System.Collections;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.IVR;
using Xunit;

namespace Screens.Tests
{
	/// <summary>
	/// The script editor (issue 20): the script model it saves and opens, and the check of
	/// expressions its argument dialog makes. The screen itself (018 BaseControl) is not in the
	/// build yet (see README).
	/// </summary>
	public class ScriptEditorTests
	{
		[Fact]
		public void ScriptSavedAsJsonOpensWithTheSameObjectsLinesAndProperties()
		{
			CIVRScript s = new CIVRScript();
			s.Name = "Greeting";
			s.Variables.Add(new CVariable("digit", EVarType.String));
			CObjectHStart start = (CObjectHStart)CScriptHandle.static_GetObjectByType((int)EObjectH.Start);
			start.Id = 1; start.Name = "Start"; start.Left = 10; start.Top = 20;
			CObjectHMenu menu = (CObjectHMenu)CScriptHandle.static_GetObjectByType((int)EObjectH.IVRMenu);
			menu.Id = 2; menu.Name = "Menu"; menu.Left = 100;
			CObjectHPlayFile play = (CObjectHPlayFile)CScriptHandle.static_GetObjectByType((int)EObjectH.PlayFile);
			play.Id = 3; play.Name = "Play"; play.PlayedFile.FileNameConst = "hello.wav";
			CObjectHSendEmail mail = (CObjectHSendEmail)CScriptHandle.static_GetObjectByType((int)EObjectH.SendEmail);
			mail.Id = 4; mail.Settings.EmailSendType = EEmailSendType.Custom; mail.Settings.SMTPAddress = "smtp.example.org";
			CObjectH_Comment note = (CObjectH_Comment)CScriptHandle.static_GetObjectByType((int)EObjectH.Comment);
			note.Id = 5; note.Text = "region"; note.Width = 200; note.Height = 80;
			start.Transfer = menu;
			CArgument one = new CArgument(); one.Value = "1";
			CArgument two = new CArgument(); two.Value = "2";
			menu.Pairs.Arr.Add(new CMenuPair(one, play, 0));
			menu.Pairs.Arr.Add(new CMenuPair(two, mail, 1));
			menu.Argument = new CArgument(EArgumentType.Variable);
			menu.Argument.Variable = (CVariable)s.Variables[0];
			foreach (CObject o in new CObject[] { note, start, menu, play, mail }) s.ObjectList.Add(o);
			s.LineList.Add(new CTransferLine(start, menu, ETransferLineSense.Transfer, "", "Transfer"));

			string text = ParserJSON.GetString(s.GetJson("admin"), true, false);
			CIVRScript r = new CIVRScript();
			r.ParseJson(ParserJSON.Parse(text));

			Assert.Equal("Greeting", r.Name);
			Assert.Equal("admin", r.LastWriteUser);
			Assert.Equal(5, r.ObjectList.Count);
			CObjectHMenu rm = (CObjectHMenu)r.GetObjectById(2);
			Assert.Same(rm, ((CObjectHStart)r.GetObjectById(1)).Transfer);
			Assert.Equal(2, rm.Pairs.Arr.Count);
			Assert.Same(r.GetObjectById(4), ((CMenuPair)rm.Pairs.Arr[1]).Object);
			Assert.Equal("2", ((CMenuPair)rm.Pairs.Arr[1]).Argument.Value);
			Assert.Equal("digit", rm.Argument.Variable.Name);
			Assert.Equal("hello.wav", ((CObjectHPlayFile)r.GetObjectById(3)).PlayedFile.FileNameConst);
			Assert.Equal("smtp.example.org", ((CObjectHSendEmail)r.GetObjectById(4)).Settings.SMTPAddress);
			Assert.Equal(EEmailSendType.Custom, ((CObjectHSendEmail)r.GetObjectById(4)).Settings.EmailSendType);
			Assert.Equal("region", ((CObjectH_Comment)r.GetObjectById(5)).Text);
			CTransferLine line = (CTransferLine)Assert.Single(r.LineList);
			Assert.Same(r.GetObjectById(1), line.object1);
			Assert.Equal(ETransferLineSense.Transfer, line.Sense);
			Assert.Equal("Transfer", line.PropertyName);
		}

		[Fact]
		public void AnExpressionIsValidOverTheScriptsVariablesOnly()
		{
			Hashtable vars = new Hashtable();
			vars["count"] = 0;
			CVariablesBlackBox vbb = new CVariablesBlackBox(vars, false);
			Assert.True(ExpArg.Valid("count + 1 > 2", vbb));
			Assert.False(ExpArg.Valid("missing + 1", vbb));
			Assert.False(ExpArg.Valid("count +* 1", vbb));
		}
	}
}
