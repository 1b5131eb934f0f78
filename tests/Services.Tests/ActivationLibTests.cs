using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ActivationLib;
using ActivationServerStandIn;
using lanvaria.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Services.Tests
{
	public class ActivationLibTests
	{
		/// <summary>
		/// The licence client of product 108, as the anti-robot service sets it up: with no licence
		/// file it is not activated and grants no lines. Neither a licence handed in by hand (it
		/// carries no valid signature) nor online activation (its ActivationServerDomain/Port
		/// settings point it at the activation server stand-in on loopback, which refuses)
		/// activates it.
		/// </summary>
		[Fact]
		public void LicenceOfProduct108_StaysRefused()
		{
			License license = new License();
			license.SetupProduct(108);
			license.Init();
			Assert.False(license.License_IsActivated());
			Assert.Equal(0, license.License_GetInteger("linecount", 0));

			byte[] forged = System.Text.Encoding.UTF8.GetBytes("<license><linecount>30</linecount></license>");
			Assert.NotEqual(OperationResult.Success, license.TryActivate(forged));

			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string settings = Path.Combine(Path.GetTempPath(), "al-" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(settings, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>"
				+ "<add key=\"ActivationServerDomain\" value=\"127.0.0.1\" /><add key=\"ActivationServerPort\" value=\"" + port + "\" />"
				+ "</appSettings></configuration>\n");
			AppConfiguration.Init(settings);
			ActivationServer server = new ActivationServer("127.0.0.1", port);
			server.Start();
			try
			{
				// The internet check before it fails here; the server refuses the request, which names no company.
				Assert.Equal(OperationResult.NoNetwork, license.TryActivate(1234567, "ABCDEF012345"));
				Assert.Equal(ActivationServer.MissingCompanyName, server.LastCode);
			}
			finally
			{
				server.Stop();
				AppConfiguration.Init();
				File.Delete(settings);
			}
			Assert.False(license.License_IsActivated());
			Assert.Equal(0, license.License_GetInteger("linecount", 0));
		}
	}
}
