using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ClientLink.Tests;
using galriTra;
using galriTra.Controls;
using galriTra.Controls.PopupMessaging;
using galriTra.Controls.UserMessages;
using lanvaria.Objects;
using lanvaria.Service;
using Xunit;

namespace Client.Tests
{
	/// <summary>The client's notices, message history and access rights against the server stand-in on 127.0.0.1.</summary>
	public class NotifyTests : IDisposable
	{
		private readonly ServerFixture m_Server = new ServerFixture();
		private readonly SCProvider_B m_Cp;

		public NotifyTests()
		{
			m_Cp = m_Server.LoggedIn("admin", "admin", false);
			ClientStatic.SetClientProvider(m_Cp);
			ClientStatic.User = m_Server.Server.FindUser("admin").User;
		}

		public void Dispose()
		{
			ClientStatic.Notify.Stop();
			if (ClientStatic.Callback != null) ClientStatic.ExitCallback();
			ClientStatic.SetClientProvider(null);
			m_Server.Dispose();
		}

		[Fact]
		public void ServerNotice_IsShownInAPopupOfItsType()
		{
			ClientStatic.StartCallback();
			ClientStatic.Notify.Start();
			ClientStatic.Notify.HandleEvent();
			var rec = new CNotifyLogRecord { Id = Guid.NewGuid(), TextInfo = "Queue 5 is full", TextSender = "Server",
				LogType = ENotifyLogType.nltApplicationWarn, AutoHide = false, NotifyDateTime = DateTime.Now };
			m_Server.Server.RaiseEvent(EMessageFromServerToClient.Notify, new object[] { rec }, null);

			CNotifyLogRecord shown = null;
			for (int i = 0; i < 50 && shown == null; i++, Application.DoEvents(), Thread.Sleep(100))
				shown = ClientStatic.Notify.Records.FirstOrDefault(r => r.Id == rec.Id);
			Assert.NotNull(shown);
			Assert.Equal("Queue 5 is full", shown.TextInfo);
			Assert.Equal(ENotifyLogType.nltApplicationWarn, shown.LogType);
			// The warning's colour and picture: entry 11 of the popup table.
			Assert.Equal(11, NotifyTypeMapper.GetColorIndex(shown.LogType | ENotifyLogType.nltColor));

			ClientStatic.Notify.Hide(rec.Id);
			for (int i = 0; i < 50 && ClientStatic.Notify.Records.Length > 0; i++) { Application.DoEvents(); Thread.Sleep(100); }
			Assert.Empty(ClientStatic.Notify.Records);
		}

		[Fact]
		public void MessageHistory_ShowsTheMessagesSentAndReceived()
		{
			Guid admin = ClientStatic.User.ID, anna = m_Server.Server.FindUser("petrova").User.ID;
			m_Server.Server.SendUserMessage(admin, anna, "Call the client back");
			m_Server.Server.SendUserMessage(anna, admin, "Done, he is happy");
			m_Server.Server.SendUserMessage(m_Server.Server.FindUser("ivanov").User.ID, admin, "Not for this history");

			var form = new HistoryForm();
			form.Show();
			form.SelectedUser = anna;
			Kit.Call(form, "btnFind_Click", form, EventArgs.Empty);
			string text = ((lanvariaRichEdit)Kit.Field(form, typeof(HistoryForm), "MessageHistory")).Editor.Text;
			Assert.Contains("Administrator", text);
			Assert.Contains("Call the client back", text);
			Assert.Contains("Anna Petrova", text);
			Assert.Contains("Done, he is happy", text);
			Assert.DoesNotContain("Not for this history", text);
			Assert.True(text.IndexOf("Call the client back") < text.IndexOf("Done, he is happy"));
			ClientStatic.SessionEnding = true;
			form.Close();
			ClientStatic.SessionEnding = false;
		}

		[Fact]
		public void PolicyPage_SavesToTheServer_AndANewPageLoadsItBack()
		{
			Guid obj = Guid.NewGuid();
			var form = new Form();
			var page = new PolicyPage { Width = 500, Height = 400 };
			form.Controls.Add(page);
			form.Show();
			page.SetupObject(obj, 7, true);
			var grid = (OGrid2)Kit.Field(page, typeof(PolicyPage), "Grid");
			var column = grid.Columns.First(c => c.FieldName == "Privilege");
			Assert.Equal(1, grid.RowCount);
			Assert.Equal("Change access rights", grid.GetDisplayText(0, column));
			var edit = ((System.Collections.Generic.List<CPolicyPrivilege>)Kit.Field(page, typeof(PolicyPage), "m_Privileges")).First(p => p.name == "Edit");
			grid.SetRowCellValue(0, column, edit);
			Assert.True(page.SaveSettings());

			var again = new PolicyPage { Width = 500, Height = 400 };
			form.Controls.Add(again);
			again.SetupObject(obj, 7, false);
			var grid2 = (OGrid2)Kit.Field(again, typeof(PolicyPage), "Grid");
			Assert.Equal(1, grid2.RowCount);
			Assert.Equal("Administrator", ((GridRow)grid2.GetRow(0)).SubjectName);
			Assert.Equal("Edit", grid2.GetDisplayText(0, grid2.Columns.First(c => c.FieldName == "Privilege")));
			form.Close();
		}
	}
}
