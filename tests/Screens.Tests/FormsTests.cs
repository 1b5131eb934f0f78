using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Admin.ClientForms;
using galriTra.Controls;
using galriTra.FormDesigner;
using galriTra.FormDesigner.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The client forms screen (043, under the administration's place "Формы клиентов").</summary>
	public class ClientFormsTests : AdminSession
	{
		private static bool Notified(string text)
		{
			return ClientStatic.Notify.Records.Any(r => r.TextInfo.StartsWith(text));
		}

		private static readonly MouseEventArgs Click = new MouseEventArgs(MouseButtons.Left, 1, 40, 40, 0);

		/// <summary>Picks a kind on the designer's palette (its button of that tag) and clicks a part of the form.</summary>
		internal static void Place(Designer d, EFormObject type, AbstractFormHolder target)
		{
			PictureBox btn = Field<PictureBox>(d.Palette, "SelectBtn").Parent.Controls.OfType<PictureBox>().First(b => (string)b.Tag == ((int)type).ToString());
			Invoke(d.Palette, "ObjectBtn_Click", btn, EventArgs.Empty);
			target.UserPaintPanel_MouseDown(target.Panel, Click);
		}

		internal static EFormObject[][] Layout(DataForm f)
		{
			return f.ItemCollection.Cast<DataGroup>().SelectMany(g => g.ItemCollection.Cast<DataLine>())
				.Select(l => l.ItemCollection.Cast<DataCell>().SelectMany(c => c.ItemCollection.Cast<AbstractDataObject>()).Select(o => o.m_Type).ToArray()).ToArray();
		}

		[Fact]
		public void ClientForm_CreateWithSheetsAndGroupRight_SaveToServer_ListedAgain_Delete()
		{
			ClientFormsControl scr = (ClientFormsControl)OpenAdmin("Формы клиентов");
			ClientFormList list = Field<ClientFormList>(scr, "m_ClientFormList");
			Invoke(list, "lanvariaButtonBar1_OnButtonPressed", 1);
			Application.DoEvents();

			ClientFormEditorCommon common = Field<ClientFormEditorCommon>(scr, "m_EditorCommon");
			// A form without a name gets the code's own message.
			Invoke(scr, "Editor_SaveServerClick");
			Assert.True(Notified("Название формы не должно быть пустым"));
			Assert.Empty(Server.ClientForms);

			Field<lanvariaTextEdit>(common, "txtFormName").Text = "Карточка";
			Assert.Single(common.FormLists);
			common.FormLists.Add(new CClientFormList("Реквизиты"));
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();

			// The designer: a group on the place under the groups, in it a text field on a line,
			// a combo box beside it, a grid on a second line.
			FormCtrl designer = Field<FormCtrl>(Field<ClientFormEditorForm>(scr, "m_EditorForm"), "m_FormDesigner");
			Assert.True(designer.Designer.Palette.Visible);
			FormGroupPlace place = Field<FormGroupPlace>(designer, "m_Place");
			place.UserPaintPanel_MouseDown(place.Panel, Click);
			FormGroup group = (FormGroup)Assert.Single(designer.Groups);
			Place(designer.Designer, EFormObject.TextEdit, group);
			Place(designer.Designer, EFormObject.Combobox, (FormRow)group.Rows[0]);
			Place(designer.Designer, EFormObject.Grid, group);
			Assert.Equal(EFormObject.Select, designer.Designer.CurrentTool);
			EFormObject[][] layout = { new[] { EFormObject.TextEdit, EFormObject.Combobox }, new[] { EFormObject.Grid } };
			Assert.Equal(layout, Layout(designer.SelectedObject));
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();
			// The palette and the inspector go with the designer's page.
			Assert.False(designer.Designer.Palette.Visible || designer.Designer.Inspector.Visible);

			ClientFormEditorRights rights = Field<ClientFormEditorRights>(scr, "m_EditorRights");
			TreeSimpleItemInfo operators = rights.TreeEditFormRigths[0].Children.Cast<TreeSimpleItemInfo>().First(i => i.Text == "Operators");
			operators.Checked = true;
			Invoke(rights, "treeEditFormRigths_NodeChecked", operators, true);
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Invoke(scr, "Editor_SaveServerClick");

			CClientForm saved = Assert.Single(Server.ClientForms);
			Assert.Equal("Карточка", saved.Name);
			Assert.Equal(new[] { "Основной", "Реквизиты" }, saved.Lists.Cast<CClientFormList>().Select(l => l.Name));
			Assert.Contains(saved.RigthEditForm.Cast<CClientFormRigth>(), r => r.IsGroup && r.SubjectId == (Guid)operators.Tag);
			Assert.Equal("Administrator", saved.OwnerName);
			string serverFile = Path.Combine(Server.WorkDirectory, ClientFormUtils.ClientFormFileRelativePath(saved).TrimStart('/', '\\').Replace('\\', Path.DirectorySeparatorChar));
			Assert.True(File.Exists(serverFile));

			// The list shows the server's form again, its body read from the file.
			Invoke(scr, "Editor_ExitClick");
			list.RefreshData();
			ArrayList rows = Field<ArrayList>(list, "alForms");
			Assert.Single(rows);

			// Opened again as saved: the designer shows the body read back, with its layout.
			Invoke(list, "lanvariaButtonBar1_OnButtonPressed", 2);
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();
			Assert.Equal(layout, Layout(designer.SelectedObject));
			FormRow first = (FormRow)((FormGroup)Assert.Single(designer.Groups)).Rows[0];
			Assert.IsType<FormTextEdit>(((FormCell)first.Cells[0]).Controls[0]);
			Assert.IsType<FormComboBox>(((FormCell)first.Cells[1]).Controls[0]);
			// Another screen shown: the palette and the inspector go with this one, and come back with it.
			ScreenPlaces.Place here = MainForm.ScreenPlaces.ShownPlaces.First(x => x.Caption == "Формы клиентов");
			MainForm.ScreenPlaces.ShowPlace(MainForm.ScreenPlaces.ShownPlaces.First(x => x.Right == ERoleRights.ViewAdminLines));
			Application.DoEvents();
			Assert.False(designer.Designer.Palette.Visible || designer.Designer.Inspector.Visible);
			MainForm.ScreenPlaces.ShowPlace(here);
			Application.DoEvents();
			Assert.True(designer.Designer.Palette.Visible && designer.Designer.Inspector.Visible);
			Invoke(scr, "Editor_ExitClick");

			// Deleting it (its maker keeps the right to edit it) removes the record and both files.
			Invoke(list, "lanvariaButtonBar1_OnButtonPressed", 3);
			Assert.Empty(Server.ClientForms);
			Assert.False(File.Exists(serverFile));
			Assert.False(File.Exists(ClientFormUtils.ClientFormFileLocalAbsPath(saved)));
		}

		[Fact]
		public void FormWithARightOfAGoneUserShowsItsOtherRights()
		{
			ClientFormsControl scr = (ClientFormsControl)OpenAdmin("Формы клиентов");
			ClientFormList list = Field<ClientFormList>(scr, "m_ClientFormList");
			Invoke(list, "lanvariaButtonBar1_OnButtonPressed", 1);
			Application.DoEvents();
			Field<lanvariaTextEdit>(Field<ClientFormEditorCommon>(scr, "m_EditorCommon"), "txtFormName").Text = "Карточка";
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();
			FormCtrl designer = Field<FormCtrl>(Field<ClientFormEditorForm>(scr, "m_EditorForm"), "m_FormDesigner");
			FormGroupPlace place = Field<FormGroupPlace>(designer, "m_Place");
			place.UserPaintPanel_MouseDown(place.Panel, Click);
			Place(designer.Designer, EFormObject.TextEdit, (FormGroup)Assert.Single(designer.Groups));
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();
			ClientFormEditorRights rights = Field<ClientFormEditorRights>(scr, "m_EditorRights");
			TreeSimpleItemInfo operators = rights.TreeEditFormRigths[0].Children.Cast<TreeSimpleItemInfo>().First(i => i.Text == "Operators");
			operators.Checked = true;
			Invoke(rights, "treeEditFormRigths_NodeChecked", operators, true);
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Invoke(scr, "Editor_SaveServerClick");
			Invoke(scr, "Editor_ExitClick");

			// A user since deleted holds the form's first right; opened again, the group's right is shown.
			CClientForm saved = Assert.Single(Server.ClientForms);
			lock (Server.ClientForms) saved.RigthEditForm.Insert(0, new CClientFormRigth(Guid.NewGuid(), false));
			list.RefreshData();
			Invoke(list, "lanvariaButtonBar1_OnButtonPressed", 2);
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();
			operators = rights.TreeEditFormRigths[0].Children.Cast<TreeSimpleItemInfo>().First(i => i.Text == "Operators");
			Assert.True(operators.Checked);
			Invoke(scr, "Editor_ExitClick");
			Invoke(list, "lanvariaButtonBar1_OnButtonPressed", 3);
		}
	}
}

namespace Screens.Tests
{
	using galriTra.Management.ScriptRedactors;
	using lanvaria.Service.ScriptLogicSpace;

	/// <summary>The talk form designer of the script editor's properties tab (026), with its preview.</summary>
	public class TalkFormsTests : ScreenSession
	{
		/// <summary>Runs an action that shows a dialog of type T modally; acts in it once it is shown.</summary>
		private static void InDialog<T>(Action action, Action<T> fill) where T : Form
		{
			Timer t = NewTimer();
			t.Tick += delegate
			{
				T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				t.Stop();
				fill(f);
			};
			t.Start();
			try { action(); }
			finally { t.Stop(); t.Dispose(); }
		}

		/// <summary>Types a value into the inspector's row of a property of the selection.</summary>
		private static void SetInInspector(ObjectInspector inspector, string property, string value)
		{
			InspectorGrid grid = Field<InspectorGrid>(inspector, "gridInspector");
			InspectorGrid.CEditorRow row = grid.Rows.GetByKey(property);
			grid.FocusedRow = row;
			Invoke(inspector, "gridInspector_CellValueChanged", grid, new InspectorGrid.CellValueChangedEventArgs(row, value));
		}

		/// <summary>
		/// Binds a property of the selection to a script variable as a user does: a double click on its row in the
		/// inspector opens the row's editor, its «…» the argument dialog; the variable picked on its page, OK.
		/// </summary>
		internal static void BindInInspector(galriTra.Controls.FormObjectInspector.AbstractObjectInspector inspector, string property, CVariable variable)
		{
			InspectorGrid grid = Field<InspectorGrid>(inspector, "gridInspector");
			InspectorGrid.CEditorRow row = grid.Rows.GetByKey(property);
			grid.FocusedRow = row;
			OGrid2 table = Field<OGrid2>(grid, "gridTable");
			System.Drawing.Rectangle cell = table.GetCellBounds(table.FocusedRowHandle, Field<OGrid2.CDataColumn>(grid, "colValue"));
			for (int i = 0; i < 2; i++) Invoke(table, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0));
			InDialog<ArgumentForm>(() => ((ORepositoryItemButtonEdit)row.ColumnEdit).PerformButtonPress(), f =>
			{
				Field<lanvariaSmallTabPanel>(f, "Tab").ActiveTabIndex = 1;
				OGrid2 vars = Field<OGrid2>(Field<CtrlVariable>(f, "ctrlVar"), "Grid");
				vars.FocusedRowHandle = Enumerable.Range(0, vars.RowCount).First(h => vars.GetRow(h) == variable);
				Invoke(f, "BtnOk_Click", null, EventArgs.Empty);
			});
		}

		private static CArgument Const(string text)
		{
			return new CArgument(EArgumentType.Const) { Value = text };
		}

		[Fact]
		public void FormObject_NumberFieldOfAConstantValue_ShowsTheNumber()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			MainForm.Bounds = Screen.PrimaryScreen.WorkingArea;
			Invoke(screen, "c_List_OnCreateScript", EScriptType.Talk, "Spin" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptRedactor redactor = Field<ScriptEditorHolderControl>(screen, "c_Editor").Redactor;
			CObjectHDlgForm obj = (CObjectHDlgForm)Invoke(redactor, "CreateNewObject", (int)EObjectH.DlgForm, 200, 150);
			redactor.Locate(obj);
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 2;
			Application.DoEvents();
			FormCtrl designer = Field<FormCtrl>(Field<ScriptObjectPropertiesControl>(screen, "c_Properties"), "m_FormDesigner");
			FormGroupPlace place = Field<FormGroupPlace>(designer, "m_Place");
			place.UserPaintPanel_MouseDown(place.Panel, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			FormGroup group = (FormGroup)designer.Groups[0];
			ClientFormsTests.Place(designer.Designer, EFormObject.fSpin, group);
			// The number field's value, a constant 7, synced into the field.
			designer.SelectedObject.GetAllItems().OfType<DataSpin>().Single().Text = Const("7");
			FormSpin field = (FormSpin)((FormCell)((FormRow)group.Rows[0]).Cells[0]).Controls[0];
			field.DataSync();
			Assert.Equal(7m, field.Value);
		}

		[Fact]
		public void FormObject_LaidOutAndPreviewed_RunnerFillsFromScriptDataAndReadsBack()
		{
			BaseControl screen = (BaseControl)Open(ERoleRights.ViewAdminScripts);
			// The main window over the working area, as maximized (the tests' X server has no window manager to maximize it).
			MainForm.Bounds = Screen.PrimaryScreen.WorkingArea;
			Invoke(screen, "c_List_OnCreateScript", EScriptType.Talk, "Anketa" + Guid.NewGuid().ToString("N").Substring(0, 6));
			ScriptRedactor redactor = Field<ScriptEditorHolderControl>(screen, "c_Editor").Redactor;
			CObjectHDlgForm obj = (CObjectHDlgForm)Invoke(redactor, "CreateNewObject", (int)EObjectH.DlgForm, 200, 150);
			redactor.Locate(obj);
			Field<lanvariaTabPanel>(screen, "TabPanel").ActiveTabIndex = 2;
			Application.DoEvents();

			ScriptObjectPropertiesControl props = Field<ScriptObjectPropertiesControl>(screen, "c_Properties");
			FormCtrl designer = Field<FormCtrl>(props, "m_FormDesigner");
			Assert.True(designer.Visible);
			FormGroupPlace place = Field<FormGroupPlace>(designer, "m_Place");
			place.UserPaintPanel_MouseDown(place.Panel, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			FormGroup group = (FormGroup)designer.Groups[0];
			// Each element placed is selected and named in the object inspector.
			ObjectInspector inspector = designer.Designer.Inspector;
			Assert.True(inspector.Visible && Screen.PrimaryScreen.Bounds.Contains(inspector.Bounds), inspector.Bounds.ToString());
			ClientFormsTests.Place(designer.Designer, EFormObject.TextEdit, group);
			SetInInspector(inspector, "ControlId", "name");
			// The text field shows a script variable, bound in the inspector's dialog.
			CVariable client = new CVariable("client", EVarType.String);
			redactor.ScriptH.Variables.Add(client);
			BindInInspector(inspector, "Text", client);
			ClientFormsTests.Place(designer.Designer, EFormObject.Combobox, (FormRow)group.Rows[0]);
			SetInInspector(inspector, "ControlId", "answer");

			// The element's save dialog (a click on its row's value opens the cell's box, a click on its «…» the dialog) offers the identifiers of its group to its query.
			InspectorGrid rows = Field<InspectorGrid>(inspector, "gridInspector");
			InspectorGrid.CEditorRow save = rows.Rows.GetByKey("DataSave");
			rows.FocusedRow = save;
			OGrid2 table = Field<OGrid2>(rows, "gridTable");
			System.Drawing.Rectangle valueCell = table.GetCellBounds(table.FocusedRowHandle, Field<OGrid2.CDataColumn>(rows, "colValue"));
			ScriptEditorTests.Xdo(table, new System.Drawing.Point(valueCell.X + 5, valueCell.Y + valueCell.Height / 2), "click 1");
			Control dots = (Control)save.ColumnEdit;
			string offered = null;
			InDialog<galriTra.Controls.FormObjectInspector.PropForms.FormDataSave>(() => ScriptEditorTests.Xdo(dots, new System.Drawing.Point(dots.Width - 14, dots.Height / 2), "click 1"), f =>
			{
				offered = Field<lanvariaLabel>(Field<galriTra.Controls.FormObjectInspector.PropForms.PropFormSQL>(f, "m_CtrlSQL"), "m_lblIdentificators").Text;
				f.Close();
			});
			Assert.Contains("[name], [answer]", offered);
			ClientFormsTests.Place(designer.Designer, EFormObject._Button, group);
			// An element's menu: a copy pasted beside it, then cut again.
			FormCell cell = (FormCell)((FormRow)group.Rows[1]).Cells[0];
			((AbstractFormUICompositControl)cell.Controls[0]).MenuItemCopy.PerformClick();
			((AbstractFormUICompositControl)cell.Controls[0]).MenuItemPaste.PerformClick();
			Assert.Equal(2, cell.Data.ItemCollection.OfType<DataButton>().Count());
			((AbstractFormUICompositControl)cell.Controls[1]).MenuItemCut.PerformClick();
			Assert.Single(cell.Controls);

			// A number field's step of 0: the element refuses it with its own message, the inspector puts the old one back.
			ClientFormsTests.Place(designer.Designer, EFormObject.fSpin, (FormRow)group.Rows[1]);
			SetInInspector(inspector, "Increment", "0");
			Assert.Contains(ClientStatic.Notify.Records, r => r.TextInfo.StartsWith("Недопустимое значение инкремента"));
			Assert.Equal(1, designer.SelectedObject.GetAllItems().OfType<DataSpin>().Single().Increment);

			// The combo box offers two values (its dialog's result); the button has no number.
			DataForm form = designer.SelectedObject;
			DataTextEdit name = form.GetAllItems().OfType<DataTextEdit>().Single();
			Assert.Equal("name", name.ControlId.Name);
			Assert.Equal("client", name.Text.Variable.Name);
			DataComboBox answer = form.GetAllItems().OfType<DataComboBox>().Single();
			Assert.Equal("answer", answer.ControlId.Name);
			answer.SubItems.Add(Const("да"));
			answer.SubItems.Add(Const("нет"));

			ArrayList values = null;
			InDialog<FormPreview>(() => Invoke(props, "ButtonBar_OnButtonPressed", 2), p =>
			{
				p.Runner.Values.Add(new galriTra.FormDesigner.DataElements.FormValue("client", "Иванов"));
				p.Runner.Execute();
				AbstractFormUICompositControl[] shown = p.Runner.GetControls().Cast<AbstractFormUICompositControl>().ToArray();
				Assert.Equal("Иванов", shown[0].Text);
				galriTra.Controls.lanvariaComboBox2 box = (galriTra.Controls.lanvariaComboBox2)shown[1].InnerControl;
				Assert.Equal(2, box.Properties.Items.Count);

				// A button with no number to call: the code's own warning.
				Invoke(shown[2], "Button_Click", shown[2].InnerControl, EventArgs.Empty);
				Assert.Contains(ClientStatic.Notify.Records, r => r.TextInfo.StartsWith("Номер для переключения не задан"));

				shown[0].Text = "Петров";
				box.SelectedIndex = 1;
				Assert.True(p.PublicNext());
				values = (ArrayList)p.Answer.ExtInfo;
			});
			Assert.Equal("Петров", values.Cast<galriTra.FormDesigner.DataElements.FormValue>().Single(v => v.Name == "name").Value);
			Assert.Equal("нет", values.Cast<galriTra.FormDesigner.DataElements.FormValue>().Single(v => v.Name == "answer").Value);

			// What was laid out is the form object's data, kept in the script's file.
			Invoke(props, "ButtonBar_OnButtonPressed", 0);
			Assert.Same(form, obj.Properties);
			CScriptHandle again = (CScriptHandle)Activator.CreateInstance(redactor.ScriptH.GetType());
			again.ParseJson(lanvaria.Objects.ParserJSON.Parse(lanvaria.Objects.ParserJSON.GetString(redactor.ScriptH.GetJson("admin"), true, false)));
			DataForm read = ((CObjectHDlgForm)again.GetObjectById(obj.Id)).Properties;
			Assert.Equal(ClientFormsTests.Layout(form), ClientFormsTests.Layout(read));
			Assert.Equal("answer", read.GetAllItems().OfType<DataComboBox>().Single().ControlId.Name);
			Assert.Equal(new[] { "да", "нет" }, read.GetAllItems().OfType<DataComboBox>().Single().SubItems.Cast<CArgument>().Select(a => a.ToString()));
		}
	}
}
