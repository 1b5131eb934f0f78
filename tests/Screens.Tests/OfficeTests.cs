using System;
using System.Linq;
using System.Windows.Forms;
using galriTra.Office.Personal;
using lanvaria.Objects;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The Office screens (issue 15), each from its place in the main window, on the stand-in.</summary>
	public class OfficeTests : ScreenSession
	{
		/// <summary>Logs in and starts the session's server events, as the start does after the login.</summary>
		private Control OpenWithEvents(ERoleRights right)
		{
			LogIn("admin", "admin");
			galriTra.ClientStatic.StartCallback();
			galriTra.ClientStatic.Callback.Reattach();
			return Open(right);
		}

		[Fact]
		public void StaffBoard_ShowsUsersWithState_InEachView_AndStateChanges()
		{
			PersonalControl screen = Assert.IsType<PersonalControl>(OpenWithEvents(ERoleRights.ViewOfficePersonels));
			PersonalViewControl icons = Assert.IsType<PersonalViewControl>(screen.CurrentView);
			Assert.Equal(new[] { "100", "101", "102" }, icons.Objects.Select(o => o.Number.Name).OrderBy(x => x));
			CObjectPersonal admin = icons.Objects.First(o => o.Number.Name == "100");
			Assert.Equal(EUserState.Online, admin.UserState);

			ComboBox views = Field<ComboBox>(screen, "cbxView");
			views.SelectedIndex = 3;
			PersonalDepartmentList deps = Assert.IsType<PersonalDepartmentList>(screen.CurrentView);
			Assert.Equal(EPersonalViewMode.Table, deps.View);
			galriTra.Controls.OGrid2 table = Field<galriTra.Controls.OGrid2>(Field<PersonalTable>(deps, "m_PersonalTable"), "Grid");
			Assert.Equal(3, table.RowCount);

			CObjectPersonal ivanov = icons.Objects.First(o => o.Number.Name == "101");
			Server.RaiseEvent(EMessageFromServerToClient.UserStatusChanged, new object[] { ivanov.NumberId, EUserState.Busy }, null);
			Assert.True(Pump(() => ivanov.UserState == EUserState.Busy, 5000));
		}
	}
}
