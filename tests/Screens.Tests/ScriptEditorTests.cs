using System;
using System.Collections;
using System.IO;
using System.Linq;
using galriTra;
using galriTra.Management.ScriptRedactors;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.IVR;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The script editor: the scripts screen (018 BaseControl), the script model it saves and opens, the argument dialog's check of expressions.</summary>
	public class ScriptEditorTests : ScreenSession
	{
		[Fact]
		public void AdminScripts_CreateDrawSaveToServer_ListedAndOpenedAgain()
		{
			LogIn("admin", "admin");
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			string name = "Greeting" + Guid.NewGuid().ToString("N").Substring(0, 6);
			ScriptListControl list = Field<ScriptListControl>(screen, "c_List");
			InDialog<CreationForm>(() => Invoke(list, "ButtonBar_OnButtonPressed", 1), f =>
			{
				Field<galriTra.Controls.lanvariaTextEdit2>(f, "NameEdit").Text = name;
				Field<galriTra.Controls.lanvariaRadioBox>(f, "rIVR").Checked = true;
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			});
			ScriptEditorHolderControl editor = Field<ScriptEditorHolderControl>(screen, "c_Editor");
			ScriptRedactor redactor = editor.Redactor;
			Assert.Equal(2, redactor.ScriptH.ObjectList.Count);
			Assert.Single(redactor.ScriptH.LineList);

			// A play file and a comment frame placed with the palette and the mouse.
			ObjectPanelFormTalk palette = Field<ObjectPanelFormTalk>(editor, "m_PanelTalk");
			System.Windows.Forms.Control pbox = Field<System.Windows.Forms.PictureBox>(redactor, "pBox");
			Click(palette.Controls.Find("bb25", true)[0], "205");
			Xdo(pbox, new System.Drawing.Point(300, 60), "click 1");
			Assert.Single(redactor.ScriptH.ObjectList.OfType<CObjectHPlayFile>());
			Click(palette.Controls.Find("pbComment", true)[0], "10");
			Xdo(pbox, new System.Drawing.Point(40, 200), "mousedown 1");
			Xdo(pbox, new System.Drawing.Point(240, 300), "mouseup 1");
			Assert.Equal(new System.Drawing.Size(200, 100), Size(redactor.ScriptH.ObjectList.OfType<CObjectH_Comment>().Single()));

			CObjectHMenu menu = (CObjectHMenu)Invoke(redactor, "CreateNewObject", (int)EObjectH.IVRMenu, 200, 150);
			redactor.Locate(menu);
			Invoke(redactor, "OperationCopyObject");
			Invoke(redactor, "OperationPasteObject");
			Assert.Equal(6, redactor.ScriptH.ObjectList.Count);
			Invoke(redactor, "OperationUndo");
			Assert.Equal(5, redactor.ScriptH.ObjectList.Count);

			// A transfer drawn with the right button from a condition to the menu: its "no" way.
			CObjectH cond = (CObjectH)Invoke(redactor, "CreateNewObject", (int)EObjectH.Condition, 200, 300);
			redactor.Locate(cond);
			Invoke(redactor, "StartTransfer", false, -1);
			redactor.GetType().GetField("m_ObjTransferTo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(redactor, menu);
			Invoke(redactor, "StopTransfer");
			Assert.Same(menu, ((CObjectHCondition)cond).TransferFalse);
			CTransferLine no = redactor.ScriptH.LineList.Cast<CTransferLine>().Single(l => l.object1 == cond);
			Assert.Equal(ETransferLineSense.TransferFalse, no.Sense);
			Assert.Equal("нет", no.Title);

			// The overview window shows the whole scheme within its largest size; a bitmap of the scheme. The mouse
			// moved past the scheme and let go, the window ends, the view within the field, the main window usable.
			System.Windows.Forms.PictureBox box = Field<System.Windows.Forms.PictureBox>(redactor, "SchemeBox");
			InDialog<SchemeForm>(() => Invoke(redactor, "SchemeBox_MouseDown", box, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 2, 2, 0)), f =>
			{
				Assert.True(f.SchemeBitmap.Width <= redactor.SchemaMaxWidth && f.SchemeBitmap.Height <= redactor.SchemaMaxHeight);
				System.Windows.Forms.PictureBox scheme = Field<System.Windows.Forms.PictureBox>(f, "Scheme");
				Invoke(scheme, "OnMouseMove", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 0, -50, -50, 0));
				Invoke(scheme, "OnMouseUp", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -50, -50, 0));
			});
			Assert.True(MainForm.Enabled && !MainForm.TopMost);
			string png = Path.Combine(Path.GetTempPath(), name + ".png");
			redactor.SaveToBitmap(png, false, 1f);
			using (System.Drawing.Image img = System.Drawing.Image.FromFile(png)) Assert.True(img.Width > 300);

			// The save tab shows the script's name; "На сервер" saves here and to the server's own folder.
			Invoke(screen, "ShowParams");
			ScriptParamsControl save = Field<ScriptParamsControl>(screen, "c_Params");
			Assert.Equal(name, Field<galriTra.Controls.lanvariaTextEdit2>(save, "NameEdit").Text);
			Assert.Null(Modal(() => Invoke(save, "ButtonBar_OnButtonPressed", 3)));
			Assert.Contains(ClientStatic.Notify.Records, r => r.TextInfo == "Произведено сохранение на сервер");
			CScriptInfo si = ClientStatic.CP.GetServerScriptInfoObjectsAll().Cast<CScriptInfo>().Single(x => x.Name == name);
			Assert.Equal(EScriptType.IVR, si.Type);
			Assert.True(File.Exists(Path.Combine(Server.WorkDirectory, si.ServerPath)));

			// Opened again from the list: the same scheme (the frame's size, one line from the start).
			list.LoadScripts();
			Assert.Equal(EScriptPlaceType.Both, FocusScript(list, name).PlaceType);
			Invoke(list, "ButtonBar_OnButtonPressed", 3);
			CScriptHandle again = editor.ScriptH;
			Assert.Equal(6, again.ObjectList.Count);
			Assert.Equal(new System.Drawing.Size(200, 100), Size(again.ObjectList.OfType<CObjectH_Comment>().Single()));
			Assert.Contains(again.ObjectList.Cast<CObject>(), o => o.Type2 == (int)EObjectH.IVRMenu && o.Name == menu.Name);
			Assert.Equal(2, again.LineList.Count);
			Assert.Single(again.LineList.Cast<CTransferLine>(), l => l.object1.Type2 == (int)EObjectH.Start);
			CTransferLine back = again.LineList.Cast<CTransferLine>().Single(l => l.object1.Id == cond.Id);
			Assert.Equal(ETransferLineSense.TransferFalse, back.Sense);
			Assert.Same(back.object2, ((CObjectHCondition)again.GetObjectById(cond.Id)).TransferFalse);

			// Saved under a name typed in the box, the box keeps it.
			Invoke(screen, "ShowParams");
			Field<galriTra.Controls.lanvariaTextEdit2>(save, "NameEdit").Text = name + "b";
			Invoke(save, "ButtonBar_OnButtonPressed", 0);
			Assert.Equal(name + "b", Field<galriTra.Controls.lanvariaTextEdit2>(save, "NameEdit").Text);
		}

		/// <summary>Runs xdotool (the X server's mouse and keys, as a user's) at a point of a control, and lets the windows take it.</summary>
		internal static void Xdo(System.Windows.Forms.Control c, System.Drawing.Point at, string what)
		{
			System.Drawing.Point p = c.PointToScreen(at);
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "mousemove " + p.X + " " + p.Y + " " + what) { UseShellExecute = false }).WaitForExit();
			Pump(() => false, 300);
		}

		private static System.Drawing.Size Size(CObject o) { return new System.Drawing.Size(o.Width, o.Height); }

		/// <summary>Clicks a palette's button of an object kind.</summary>
		private static void Click(System.Windows.Forms.Control button, string kind)
		{
			Assert.True(button.Visible && (string)button.Tag == kind);
			Xdo(button, new System.Drawing.Point(button.Width / 2, button.Height / 2), "click 1");
		}

		/// <summary>Runs an action that shows the client's message box; gives the box's text and closes it.</summary>
		private static string Modal(Action action)
		{
			return Modal(action, System.Windows.Forms.DialogResult.OK);
		}

		/// <summary>Runs an action that shows the client's message box; gives the box's text and answers it.</summary>
		private static string Modal(Action action, System.Windows.Forms.DialogResult answer)
		{
			string text = null;
			System.Windows.Forms.Timer t = NewTimer();
			t.Tick += delegate
			{
				foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
					if (f is galriTra.Activation.Components.MsgBox && f.Visible)
					{
						t.Stop();
						galriTra.Activation.Components.MsgBox mb = (galriTra.Activation.Components.MsgBox)f;
						text = mb.Message;
						mb.CanClose = true;
						mb.DialogResult = answer;
						mb.Close();
						return;
					}
			};
			t.Start();
			try { action(); }
			finally { t.Stop(); t.Dispose(); }
			return text;
		}

		/// <summary>Runs an action that shows a dialog of type T; fills the dialog once it is shown (the fill presses its button).</summary>
		private static void InDialog<T>(Action action, Action<T> fill) where T : System.Windows.Forms.Form
		{
			System.Windows.Forms.Timer t = NewTimer();
			t.Tick += delegate
			{
				T f = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				t.Stop();
				fill(f);
			};
			t.Start();
			try { action(); }
			finally { t.Stop(); t.Dispose(); }
		}

		[Fact]
		public void Inspector_MenuChoicesAndSmtpSettingsThroughTheirDialogs()
		{
			LogIn("admin", "admin");
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			// The main window over the working area, as maximized (the tests' X server has no window manager to maximize it).
			MainForm.Bounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			Invoke(screen, "c_List_OnCreateScript", EScriptType.IVR, "Props" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptEditorHolderControl editor = Field<ScriptEditorHolderControl>(screen, "c_Editor");
			ScriptRedactor redactor = editor.Redactor;
			CObjectHMenu menu = (CObjectHMenu)Invoke(redactor, "CreateNewObject", (int)EObjectH.IVRMenu, 200, 150);
			CObjectH play = (CObjectH)Invoke(redactor, "CreateNewObject", (int)EObjectH.PlayFile, 350, 150);
			CObjectHSendEmail mail = (CObjectHSendEmail)Invoke(redactor, "CreateNewObject", (int)EObjectH.SendEmail, 350, 250);

			redactor.Locate(menu);
			Assert.Same(menu, editor.Inspector.SelectedObject);
			InDialog<MenuForm>(() => editor.Inspector.EditProperty("Pairs"), f =>
			{
				ArrayList data = Field<ArrayList>(f, "m_Data");
				data.Add(new GridRow("1", play));
				data.Add(new GridRow("2", mail));
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			});
			Assert.Equal(new[] { "1", "2" }, menu.Pairs.Arr.Cast<CMenuPair>().Select(p => p.Argument.ToString()).ToArray());
			Assert.Same(mail, ((CMenuPair)menu.Pairs.Arr[1]).Object);
			Assert.Equal(2, redactor.ScriptH.LineList.Cast<CTransferLine>().Count(l => l.object1 == menu && l.Sense == ETransferLineSense.MenuPair));

			// The play-file object's file dialog opens; cancelled, nothing changes.
			redactor.Locate(play);
			InDialog<galriTra.Management.ScriptRedactors.IVR.FileAttachForm2>(() => Assert.False(editor.Inspector.EditProperty("PlayedFile")), f => f.Close());
			redactor.Locate(mail);
			InDialog<galriTra.Management.ScriptRedactors.Common.EmailSmtpSettingsForm>(() => editor.Inspector.EditProperty("Settings"), f =>
			{
				Field<galriTra.Controls.lanvariaComboBox2>(f, "cbProxyType").SelectedIndex = 2;
				Xdo(Field<galriTra.Controls.lanvariaTextEdit2>(f, "txtAddress"), new System.Drawing.Point(20, 8), "click 1 type smtp.example.org");
				// The password's label is drawn (a line of its middle is not all background).
				System.Windows.Forms.Control pass = Field<System.Windows.Forms.Control>(f, "lblPassword");
				System.Drawing.Bitmap shot = new System.Drawing.Bitmap(pass.Width, pass.Height);
				pass.DrawToBitmap(shot, pass.ClientRectangle);
				Assert.Contains(Enumerable.Range(0, shot.Width), x => shot.GetPixel(x, pass.Height / 2) != shot.GetPixel(0, 0));
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			});
			Assert.Equal(EProxyType.Separate, mail.Settings.SMTPType);
			Assert.Equal("smtp.example.org", mail.Settings.SMTPAddress);

			// An argument as an expression, on the argument dialog's third page (constant, variable, expression): a double
			// click on its row opens the dialog over the main window, whole on the screen.
			System.Windows.Forms.ListView rows = (System.Windows.Forms.ListView)editor.Inspector.Controls[0];
			System.Windows.Forms.ListViewItem subject = rows.Items.Cast<System.Windows.Forms.ListViewItem>().Single(r => r.Tag != null && ((System.Reflection.PropertyInfo)r.Tag).Name == "Subject");
			subject.EnsureVisible();
			System.Windows.Forms.Form owner = null;
			System.Drawing.Rectangle shown = System.Drawing.Rectangle.Empty;
			InDialog<galriTra.Controls.ArgumentForm>(() => Xdo(rows, new System.Drawing.Point(subject.Bounds.X + 20, subject.Bounds.Y + subject.Bounds.Height / 2), "click --repeat 2 1"), f =>
			{
				owner = f.Owner;
				shown = f.Bounds;
				Field<galriTra.Controls.lanvariaSmallTabPanel>(f, "Tab").ActiveTabIndex = 2;
				Field<galriTra.Controls.CtrlExpression>(f, "ctrlExpr").Expression = "1 + 2";
				Field<galriTra.Controls.lanvariaButton>(f, "BtnOk").PerformClick();
			});
			Assert.Equal(new object[] { EArgumentType.Expression, "1 + 2" }, new object[] { mail.Subject.ArgType, mail.Subject.Expression });
			Assert.True(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Contains(shown), shown.ToString());
			Assert.Same(MainForm, owner);
			Assert.True(MainForm.Enabled);
		}

		[Fact]
		public void Inspector_RoutesChosenInTheirDialog_AreInTheSavedScriptFile()
		{
			LogIn("admin", "admin");
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			Invoke(screen, "c_List_OnCreateScript", EScriptType.IVR, "Routes" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptEditorHolderControl editor = Field<ScriptEditorHolderControl>(screen, "c_Editor");
			CObjectHRoutes routes = (CObjectHRoutes)Invoke(editor.Redactor, "CreateNewObject", (int)EObjectH.Routes, 200, 150);
			CExtLine line = ClientStatic.CP.Admin_LinesExt_GetAll().First(l => l.Caption == "City line 2");

			editor.Redactor.Locate(routes);
			InDialog<RoutesForm>(() => editor.Inspector.EditProperty("Routes"), f =>
			{
				galriTra.Controls.lanvariaCheckBoxList list = Field<galriTra.Controls.lanvariaCheckBoxList>(f, "CheckBoxList");
				for (int i = 0; i < list.Items.Count; i++)
					if (list.Items[i].ID == line.ID) list.Items[i].Checked = true;
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			});
			Assert.Equal(new[] { line.ID }, routes.Routes.Items.Select(r => r.Id).ToArray());

			string local = (string)Invoke(screen, "c_Params_OnSaveLocal");
			CIVRScript again = new CIVRScript();
			again.ParseJson(ParserJSON.Parse(File.ReadAllText(local)));
			CObjectHRoutes read = again.ObjectList.OfType<CObjectHRoutes>().Single();
			Assert.Equal(line.ID, read.Routes.Items.Single().Id);
			Assert.Equal(ERouteItemType.Object, read.Routes.Items.Single().Type);
		}

		[Fact]
		public void Inspector_RoutesDialogsArgumentTab_IsClickedAndGivesAnArgumentRoute()
		{
			LogIn("admin", "admin");
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			Invoke(screen, "c_List_OnCreateScript", EScriptType.IVR, "RoutesArg" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptEditorHolderControl editor = Field<ScriptEditorHolderControl>(screen, "c_Editor");
			CObjectHRoutes routes = (CObjectHRoutes)Invoke(editor.Redactor, "CreateNewObject", (int)EObjectH.Routes, 200, 150);

			editor.Redactor.Locate(routes);
			bool argShown = false;
			InDialog<RoutesForm>(() => editor.Inspector.EditProperty("Routes"), f =>
			{
				galriTra.Controls.lanvariaSmallTabPanel tab = Field<galriTra.Controls.lanvariaSmallTabPanel>(f, "Tab");
				tab.Refresh();
				ArrayList rects = Field<ArrayList>(tab, "m_Rects");
				if (rects.Count > 1)
				{
					System.Drawing.Rectangle r = (System.Drawing.Rectangle)rects[1];
					Xdo(tab, new System.Drawing.Point(r.X + r.Width / 2, r.Y + r.Height / 2), "click 1");
				}
				argShown = Field<galriTra.Controls.lanvariaButtonEdit2>(f, "ArgEdit").Visible;
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			});
			Assert.True(argShown);
			Assert.Equal(ERouteItemType.Argument, routes.Routes.Items.Single().Type);
		}

		[Fact]
		public void List_MakeMainWithNoRowFocused_LeavesTheListAsItWas()
		{
			LogIn("admin", "admin");
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			string ivr = "NoRow" + Guid.NewGuid().ToString("N").Substring(0, 6);
			CreateAndSave(screen, EScriptType.IVR, ivr);
			ScriptListControl list = Field<ScriptListControl>(screen, "c_List");
			list.LoadScripts();
			FocusScript(list, ivr);
			Field<galriTra.Controls.lanvariaGridUI>(list, "Grid").FocusedRowHandle = -1;

			Invoke(list, "ButtonBar_OnButtonPressed", 0);
			Assert.False(ClientStatic.CP.GetServerScriptInfo(EScriptType.IVR, Guid.Empty, ivr).IsMain);
		}

		/// <summary>Creates a script of a kind in the screen's editor and saves it to the server.</summary>
		private static void CreateAndSave(BaseControl screen, EScriptType type, string name)
		{
			Invoke(screen, "c_List_OnCreateScript", type, name);
			string local = (string)Invoke(screen, "c_Params_OnSaveLocal");
			Invoke(screen, "c_Params_OnSaveServer", local);
		}

		/// <summary>Focuses the list's row of a script.</summary>
		private static CScriptInfo FocusScript(ScriptListControl list, string name)
		{
			galriTra.Controls.lanvariaGridUI grid = Field<galriTra.Controls.lanvariaGridUI>(list, "Grid");
			for (int i = 0; i < grid.RowCount; i++)
			{
				int h = grid.GetRowHandle(i);
				CScriptInfo si = grid.GetRow(h) as CScriptInfo;
				if (si != null && si.Name == name) { grid.FocusedRowHandle = h; return si; }
			}
			throw new ArgumentException(name);
		}

		[Fact]
		public void CallCentreScripts_AProjectsScriptIsSavedInTheProject()
		{
			LogIn("admin", "admin");
			lanvaria.Service.TaskManagerSpace.TaskProject project = new lanvaria.Service.TaskManagerSpace.TaskProject();
			project.Id = Guid.NewGuid();
			project.Name = "Scripts project";
			ClientStatic.CP.CallCenter_Project_Save(project);
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewCallCenterScripts);
			Assert.True(screen.UseProject);
			ScriptListProjectControl list = Field<ScriptListProjectControl>(screen, "c_ListProj");
			System.Windows.Forms.ComboBox combo = Field<System.Windows.Forms.ComboBox>(list, "cbProject");
			combo.SelectedItem = combo.Items.Cast<lanvaria.Service.TaskManagerSpace.TaskProject>().Single(p => p.Id == project.Id);
			Assert.Equal(project.Id, list.CurrentProject.Id);

			string name = "Talk" + Guid.NewGuid().ToString("N").Substring(0, 6);
			CreateAndSave(screen, EScriptType.Talk, name);
			Assert.Contains(ClientStatic.Notify.Records, r => r.TextInfo == "Произведено сохранение на сервер");
			CScriptInfo si = ClientStatic.CP.GetServerScriptInfo(EScriptType.Talk, project.Id, name);
			Assert.NotNull(si);
			Assert.Equal(Path.Combine(StaticFunctions.GetProjectPath(project.Id), "Talk", name, "root.json"), si.ServerPath.Replace('\\', Path.DirectorySeparatorChar));

			// The project's list shows it; it opens and is deleted from there.
			list.LoadScripts();
			Assert.Equal(EScriptPlaceType.Both, FocusScript(list, name).PlaceType);
			Invoke(list, "ButtonBar_OnButtonPressed", 3);
			Assert.Equal(Path.Combine(LanvariaApp.WorkDirectory, si.ServerPath), Field<ScriptEditorHolderControl>(screen, "c_Editor").ScriptAddress);
			Invoke(screen, "ShowList", true);
			FocusScript(list, name);
			Modal(() => Invoke(list, "ButtonBar_OnButtonPressed", 2), System.Windows.Forms.DialogResult.Yes);
			Assert.Null(ClientStatic.CP.GetServerScriptInfo(EScriptType.Talk, project.Id, name));
		}

		[Fact]
		public void List_MakeMainStartServiceScriptDelete()
		{
			LogIn("admin", "admin");
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			string ivr = "Main" + Guid.NewGuid().ToString("N").Substring(0, 6), svc = "Svc" + Guid.NewGuid().ToString("N").Substring(0, 6);
			CreateAndSave(screen, EScriptType.IVR, ivr);
			CreateAndSave(screen, EScriptType.SVC, svc);
			ScriptListControl list = Field<ScriptListControl>(screen, "c_List");
			list.LoadScripts();

			FocusScript(list, ivr);
			Invoke(list, "ButtonBar_OnButtonPressed", 0);
			Assert.True(ClientStatic.CP.GetServerScriptInfo(EScriptType.IVR, Guid.Empty, ivr).IsMain);

			FocusScript(list, svc);
			Invoke(list, "ButtonBar_OnButtonPressed", 20);
			Assert.Contains(ClientStatic.Notify.Records, r => r.TextInfo == "Сценарий " + svc + " запущен");

			CScriptInfo si = FocusScript(list, ivr);
			string localdir = Path.GetDirectoryName(si.LocalPath);
			Assert.Equal("Удалить сценарий «" + ivr + "» ?", Modal(() => Invoke(list, "ButtonBar_OnButtonPressed", 2), System.Windows.Forms.DialogResult.Yes));
			Assert.Null(ClientStatic.CP.GetServerScriptInfo(EScriptType.IVR, Guid.Empty, ivr));
			Assert.False(Directory.Exists(localdir));
		}

		[Fact]
		public void Check_FindsAnObjectNothingLeadsTo_AndAnEmptyNameGetsTheCodesMessage()
		{
			LogIn("admin", "admin");
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			Invoke(screen, "c_List_OnCreateScript", EScriptType.IVR, "Check" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptRedactor redactor = Field<ScriptEditorHolderControl>(screen, "c_Editor").Redactor;
			CObjectHMenu menu = (CObjectHMenu)Invoke(redactor, "CreateNewObject", (int)EObjectH.IVRMenu, 200, 150);

			Invoke(screen, "ShowParams");
			ScriptParamsControl check = Field<ScriptParamsControl>(screen, "c_Params");
			Invoke(check, "StartCheck");
			OneGridRow[] rows = Field<ArrayList>(check, "m_List").Cast<OneGridRow>().ToArray();
			Assert.Contains(rows, r => r.Object == menu && r.Description == "На элемент не ссылается ни один объект");
			Assert.DoesNotContain(rows, r => r.Object != null && r.Object != menu);

			Field<galriTra.Controls.lanvariaTextEdit2>(check, "NameEdit").Text = "";
			Assert.Equal("Задайте имя для сценария", Modal(() => Invoke(check, "ButtonBar_OnButtonPressed", 0)));
		}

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
			mail.Id = 4; mail.Settings.SMTPType = EProxyType.Separate; mail.Settings.SMTPAddress = "smtp.example.org";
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
			Assert.Equal(EProxyType.Separate, ((CObjectHSendEmail)r.GetObjectById(4)).Settings.SMTPType);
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
