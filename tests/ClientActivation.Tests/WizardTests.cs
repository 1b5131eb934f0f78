using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using lanvaria.Objects;
using galriTra.Activation;
using galriTra.Activation.Components;
using galriTra.Activation.Controls;

namespace ClientActivation.Tests
{
	public class WizardTests
	{
		static T Page<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T found = c as T ?? Page<T>(c);
				if (found != null) return found;
			}
			return null;
		}

		static ORadioButton Radio(Control page, string name)
		{
			foreach (Control c in page.Controls)
				if (c is ORadioButton && (name == null || c.Name == name)) return (ORadioButton)c;
			return null;
		}

		/// <summary>A mouse click, as the radio button takes it (press and release inside).</summary>
		static void Click(Control c)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
			c.GetType().GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
		}

		/// <summary>Product, binding by this computer, renewal (the open choice), automatic.</summary>
		static void WalkToConnectionPage(ActivationForm form)
		{
			Click(Radio(Page<L01_Product>(form), "r00"));
			form.GoNext();
			Click(Radio(Page<L02_AttachMode>(form), "rComp"));
			form.GoNext();
			form.GoNext();
			form.GoNext();
			Assert.Equal(EAMode.L06_AutoConnectionMode, form.Mode);
		}

		static void WaitForAnswer(ActivationForm form)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (form.Mode == EAMode.L07_AutoWait && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		[Fact]
		public void Wizard_StepsForwardOnlyWhenPageAllowsAndBack()
		{
			using (ActivationForm form = new ActivationForm())
			{
				Assert.Equal(EAMode.L01_Product, form.Mode);
				form.GoNext();
				Assert.Equal(EAMode.L01_Product, form.Mode);

				Click(Radio(Page<L01_Product>(form), "r00"));
				form.GoNext();
				Assert.Equal(EAMode.L02_AttachMode, form.Mode);
				// The dongle needs a found dongle number before the wizard may go on.
				Click(Radio(Page<L02_AttachMode>(form), "rDongle"));
				form.GoNext();
				Assert.Equal(EAMode.L02_AttachMode, form.Mode);
				Click(Radio(Page<L02_AttachMode>(form), "rComp"));
				form.GoNext();
				Assert.Equal(EAMode.L03_OperationMode, form.Mode);
				Click(Radio(Page<L03_OperationMode>(form), "rActivation"));
				form.GoNext();
				Assert.Equal(EAMode.L04_ActivationMode, form.Mode);
				form.GoNext();
				Assert.Equal(EAMode.L05_AutoFields, form.Mode);

				form.GoBack();
				Assert.Equal(EAMode.L04_ActivationMode, form.Mode);
				Click(Radio(Page<L04_ActivationMode>(form), "rManual"));
				form.GoNext();
				Assert.Equal(EAMode.L10_ManualFields, form.Mode);
				form.GoBack();
				form.GoBack();
				form.GoBack();
				form.GoBack();
				Assert.Equal(EAMode.L01_Product, form.Mode);
			}
		}

		[Fact]
		public void ProductPage_NoProducts_LeavesNoOptionToClick()
		{
			using (ActivationForm form = new ActivationForm())
			{
				L01_Product page = Page<L01_Product>(form);
				Assert.NotNull(Radio(page, "r00"));
				page.SubProductsInfo = null;
				Assert.Null(Radio(page, null));
			}
		}

		[Fact]
		public void Activation_RefusedByServer_EndsOnServerErrorPage()
		{
			int port = FreePort();
			ActivationServerStandIn.ActivationServer srv = new ActivationServerStandIn.ActivationServer("127.0.0.1", port);
			srv.Start();
			try
			{
				LanvariaApp.AppSettings["ActivationServerDomain"] = "127.0.0.1";
				LanvariaApp.AppSettings["ActivationServerPort"] = port.ToString();
				using (ActivationForm form = new ActivationForm())
				{
					IntPtr h = form.Handle;
					WalkToConnectionPage(form);
					form.GoNext();
					WaitForAnswer(form);

					Assert.Equal(EAMode.L09_AutoSrvError, form.Mode);
					Assert.False(form.LastRequest.Result.TotalSuccess);
					Assert.Equal(EActivationServerError.NoRegistrationFound, form.LastRequest.Result.srvError);
					Assert.Equal("2", form.LastRequest.Query["_operationmode"]);
				}
			}
			finally
			{
				srv.Stop();
			}
		}

		[Fact]
		public void Activation_ServerUnreachable_EndsOnConnectionErrorPage()
		{
			int port = FreePort();
			LanvariaApp.AppSettings["ActivationServerDomain"] = "127.0.0.1";
			LanvariaApp.AppSettings["ActivationServerPort"] = port.ToString();
			LanvariaApp.AppSettings["InetCheckDomain"] = "127.0.0.1";
			try
			{
				using (ActivationForm form = new ActivationForm())
				{
					IntPtr h = form.Handle;
					WalkToConnectionPage(form);
					form.GoNext();
					WaitForAnswer(form);

					Assert.Equal(EAMode.L08_AutoInetError, form.Mode);
					Assert.NotEqual(Lanvaria.WebServerLibrary.Tcp.EHttpConnectionResult.Success, form.LastRequest.Result.resLanvaria);
				}
			}
			finally
			{
				LanvariaApp.AppSettings.Remove("InetCheckDomain");
			}
		}

		[Fact]
		public void ManualActivation_FileNotALicence_EndsOnManualErrorPage()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "not a licence");
			try
			{
				using (ActivationForm form = new ActivationForm())
				{
					Click(Radio(Page<L01_Product>(form), "r00"));
					form.GoNext();
					Click(Radio(Page<L02_AttachMode>(form), "rComp"));
					form.GoNext();
					form.GoNext();
					Click(Radio(Page<L04_ActivationMode>(form), "rManual"));
					form.GoNext();
					Assert.Equal(EAMode.L10_ManualFields, form.Mode);
					form.GoNext();
					Assert.Equal(EAMode.L10_ManualFields, form.Mode);

					L10_ManualFields l10 = Page<L10_ManualFields>(form);
					l10.LoadFile(path);
					Assert.NotEqual("", l10.CheckResult);
					form.GoNext();
					Assert.Equal(EAMode.L11_ManualError, form.Mode);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void RegistrationPage_ValidatesFieldsAsTheProductNeeds()
		{
			L05_AutoFields page = new L05_AutoFields();
			bool canProceed = false;
			page.OnFilled += (s, e) => canProceed = ((EventArgsCanProceed)e).CanProceed;

			page.ActivatedProductInfo = new AProductInfo { Type = 1 };
			page.SelectedRegInfo = new ARegInfo { RegNum = "123456", RegPassword = "a49e-b2ff-881e" };
			Assert.False(canProceed);
			Assert.Equal("", page.SelectedRegInfo.RegNum);
			page.SelectedRegInfo = new ARegInfo { RegNum = "1234567", RegPassword = "a49e-b2ff-881e" };
			Assert.True(canProceed);
			Assert.Equal("A49E-B2FF-881E", page.SelectedRegInfo.RegPassword);

			// Type 3 also needs the company: an e-mail without a dot after "@" is refused.
			page.ActivatedProductInfo = new AProductInfo { Type = 3 };
			page.SelectedRegInfo = new ARegInfo { RegNum = "1234567", RegPassword = "a49eb2ff881e", Name = "Org", City = "Town", Phone = "123", Email = "a@b" };
			Assert.False(canProceed);
			page.SelectedRegInfo = new ARegInfo { RegNum = "1234567", RegPassword = "a49eb2ff881e", Name = "Org", City = "Town", Phone = "123", Email = "a@b.example" };
			Assert.True(canProceed);
		}
	}
}
