using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using galriTra;
using galriTra.Admin.Users.Sub;
using lanvaria.Objects;
using lanvaria.Service;
using Xunit;

namespace Client.Tests
{
	/// <summary>The roles list of the users screen: a role is deleted only once the admin confirms.</summary>
	public class AdminRolesListTests
	{
		[Fact]
		public void RoleWithoutDescendantsIsKeptWhenTheDeletionIsNotConfirmed()
		{
			var removed = new List<CRole2>();
			var server = new InnerNumbersListTests.Server();
			server.Methods["Admin_SettingsCommonGet"] = a => null;
			server.Methods["AdminRole_RemoveRole"] = a => { removed.Add((CRole2)a[0]); return null; };
			ClientStatic.CP = (ICPInternal)server.GetTransparentProxy();

			// The server gives an empty list of descendants to a role that has none.
			var role = new CRole2("Operators") { Childrens = new ArrayList() };
			var list = new AdminRolesList { Width = 400, Height = 300 };
			var form = new Form();
			form.Controls.Add(list);
			form.Show();
			list.RolesList = new ArrayList { role };
			list.SetSelectedRole(role.Id);
			list.GridUpdate();

			Kit.AnswerNextBox(DialogResult.No);
			Kit.Call(list, "ButtonBar_OnButtonPressed", (int)BtnClicked.Delete);

			Assert.Empty(removed);
			Assert.Contains(role, list.RolesList.ToArray());
			form.Close();
		}
	}
}
