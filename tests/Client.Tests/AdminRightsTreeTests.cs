using System;
using System.Windows.Forms;
using galriTra;
using galriTra.Admin.Users.Sub.Roles;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service;
using Xunit;

namespace Client.Tests
{
	/// <summary>The users tree of a role: who has the role.</summary>
	public class AdminRightsTreeTests
	{
		[Fact]
		public void TickingAllDepartmentsGivesTheRoleToEveryUser()
		{
			var sales = new CGroup { ID = Guid.NewGuid(), Name = "Sales" };
			var anna = new CUser { ID = Guid.NewGuid(), Name = "Anna", ParentGroup = sales };
			var boris = new CUser { ID = Guid.NewGuid(), Name = "Boris" };
			var server = new InnerNumbersListTests.Server();
			server.Methods["Admin_UserGroup_GetAllFromDB"] = a => { ((CUserDBSearchParam)a[0]).Users = new CUserCollection { anna, boris }; return null; };
			ClientStatic.CP = (ICPInternal)server.GetTransparentProxy();

			var tree = new AdminRightsTree { Width = 400, Height = 300 };
			var form = new Form();
			form.Controls.Add(tree);
			form.Show();
			tree.CurrentRole = new CRole2("Operators");
			tree.RefreshUsers();
			TreeSimpleItemInfo all = ((lanvariaTreeSimple)Kit.Field(tree, typeof(AdminRightsTree), "UsersTree")).Items[0];
			Assert.Equal(2, all.Children.Count);

			all.Checked = true;
			Kit.Call(tree, "UsersTree_NodeChecked", all, true);

			Assert.True((bool)tree.RoleIsSet[anna]);
			Assert.True((bool)tree.RoleIsSet[boris]);
			Assert.Equal(2, tree.ModifedUsers().Count);
			form.Close();
		}
	}
}
