using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using galriTra;
using galriTra.Admin.Numbers;
using galriTra.Admin.Numbers.Sub;
using galriTra.Controls;
using lanvaria.Objects;
using lanvaria.Service;
using Xunit;

namespace Client.Tests
{
	/// <summary>A user's own numbers (the user card's numbers page): kept and removed on the server.</summary>
	public class InnerNumbersListTests
	{
		/// <summary>The server as ClientStatic.CP: each call answered by the method of that name; ref arguments come back as the method leaves them.</summary>
		internal class Server : RealProxy
		{
			public readonly Dictionary<string, Func<object[], object>> Methods = new Dictionary<string, Func<object[], object>>();
			public Server() : base(typeof(ICPInternal)) { }
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				object[] args = call.Args;
				object ret = Methods[call.MethodName](args);
				return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
			}
		}

		private static CNumberPlan UserNumber(string prefix, Guid user)
		{
			var rule = new CRule { ID = Guid.NewGuid(), Name = "Number " + prefix, HuntMode = CRule.EMode.Direct };
			rule.RuleRec.Add(new CRuleRecord { ID = Guid.NewGuid(), AddrType = EInnerPhAddress.ipUser, ReactID = user, Caption = "Anna" });
			var np = new CNumberPlan { ID = Guid.NewGuid(), Prefix = prefix };
			np.Actions.Add(new CNumberAction { ID = Guid.NewGuid(), Type = EIntNumberType.itUsual, ReactID = rule.ID, ReactObject = rule, NumberPlan = np });
			return np;
		}

		[Fact]
		public void NumberRemovedAfterAFirstSaveIsDeletedOnTheNextSave()
		{
			Guid anna = Guid.NewGuid();
			var numbers = new NumberPlanCollection { UserNumber("201", anna), UserNumber("202", anna) };
			var deleted = new List<Guid>();
			var server = new Server();
			server.Methods["Admin_UserGroup_GetUsersDBInGS"] = a => new GuidStringItemCollection();
			server.Methods["Admin_UserGroup_GetGroupsDBInGS"] = a => new GuidStringItemCollection();
			server.Methods["Admin_Numbers_GetAll"] = a => { var copy = new NumberPlanCollection(); copy.AddRange(numbers); a[0] = copy; return null; };
			server.Methods["Admin_LinesInt_GetAll"] = a => new IntLineItemCollection();
			server.Methods["Admin_LineStream_GetAll_woLines"] = a => new LineStreamCollection();
			server.Methods["Admin_Numbers_Save"] = a => null;
			server.Methods["Admin_Numbers_Delete"] = a => { deleted.Add((Guid)a[0]); return null; };
			ClientStatic.CP = (ICPInternal)server.GetTransparentProxy();

			var list = new InnerNumbersList { Width = 400, Height = 300 };
			var form = new Form();
			form.Controls.Add(list);
			form.Show();
			list.ControlType = EInnerNumbersControlsType.UserOnly;
			list.UserID = anna;
			list.RefreshData();
			var grid = (OGrid2)Kit.Field(list, typeof(InnerNumbersList), "grdNumbers");
			Assert.Equal(2, grid.RowCount);

			Assert.True(list.SaveUserNumberList());
			Assert.Empty(deleted);

			// Number 202 is removed from the list, and the list is saved again.
			object row0 = grid.GetRow(0);
			int row = (string)row0.GetType().GetProperty("Number").GetValue(row0, null) == "202" ? 0 : 1;
			grid.SetFocusedRowHandleAndScroll(row);
			list.DeleteNumber();
			Assert.Equal(1, grid.RowCount);
			Assert.True(list.SaveUserNumberList());

			Assert.Equal(new[] { numbers[1].ID }, deleted);
			form.Close();
		}
	}
}
