using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Admin.ClientForms;
using galriTra.Controls;
using lanvaria.Objects;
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
			Invoke(scr, "Editor_NextClick", null, EventArgs.Empty);
			Application.DoEvents();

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
			string serverFile = Path.Combine(LanvariaApp.WorkDirectory, ClientFormUtils.ClientFormFileRelativePath(saved).TrimStart('/', '\\').Replace('\\', Path.DirectorySeparatorChar));
			Assert.True(File.Exists(serverFile));

			// The list shows the server's form again, its body read from the file.
			Invoke(scr, "Editor_ExitClick");
			list.RefreshData();
			ArrayList rows = Field<ArrayList>(list, "alForms");
			Assert.Single(rows);

			// Deleting it (its maker keeps the right to edit it) removes the record and both files.
			Invoke(list, "lanvariaButtonBar1_OnButtonPressed", 3);
			Assert.Empty(Server.ClientForms);
			Assert.False(File.Exists(serverFile));
			Assert.False(File.Exists(ClientFormUtils.ClientFormFileLocalAbsPath(saved)));
		}
	}
}
