using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using lanvaria.Classes;
using lanvaria.FileService;
using lanvaria.FileService.Net;
using lanvaria.Objects;
using Xunit;

namespace Services.Tests
{
	public class FileServiceTests
	{
		/// <summary>
		/// The file service started as its StartFunc starts it, on a loopback port, serves the
		/// product's file-server client (FileServerManager, set up by its FileServer_ setting): a
		/// file uploaded through it exists, reads back, and is gone after a delete.
		/// </summary>
		[Fact]
		public void FileService_StoresReadsAndDeletesFiles_ForFileServerManager()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			ushort port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			string settings = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(settings, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>"
				+ "<add key=\"HandlerThreadCount\" value=\"2\" /><add key=\"FileServer_fstest\" value=\"127.0.0.1:" + port + "\" />"
				+ "</appSettings></configuration>\n");
			AppConfiguration.Init(settings);

			FileServerTCP manager = new FileServerTCP();
			manager.AsyncPerformance = false;
			manager.ListenerPort = port;
			FileServer.SetTcpManager(manager);
			manager.StartListener();

			FileServerManager fs = new FileServerManager("fstest");
			string local = Path.GetTempFileName();
			File.WriteAllText(local, "recorded call");
			try
			{
				fs.Start();
				for (int i = 0; i < 100 && !fs.IsConnected; i++)
					Thread.Sleep(100);
				Assert.True(fs.IsConnected);

				Assert.False(fs.FileCheckExists("rec\\call1.wav"));
				Assert.True(fs.FileUpload("rec\\call1.wav", local));
				Assert.True(fs.FileCheckExists("rec\\call1.wav"));
				Assert.Equal("recorded call", Encoding.UTF8.GetString(fs.FileGetData("rec\\call1.wav", 0, 100)));
				Assert.True(fs.FileDelete("rec\\call1.wav"));
				Assert.False(fs.FileCheckExists("rec\\call1.wav"));

				// A read whose reply (40 + header + data bytes) passes 65535 bytes comes back whole;
				// the client's reader takes such a frame up to a 64 KB body.
				byte[] big = new byte[65440];
				new Random(1).NextBytes(big);
				string bigLocal = local + ".big";
				File.WriteAllBytes(bigLocal, big);
				Assert.True(fs.FileUpload("rec\\big.wav", bigLocal));
				File.Delete(bigLocal);
				Assert.Equal(big, fs.FileGetData("rec\\big.wav", 0, big.Length));
				Assert.True(fs.FileDelete("rec\\big.wav"));

				// A registered folder: its files are listed, downloaded and deleted.
				fs.UpdateSpecialDirectories("calls", "calls", 600000);
				Assert.True(fs.FileUpload("calls\\a.wav", local));
				Assert.True(fs.FileUpload("calls\\b.wav", local));
				Assert.Equal(new[] { "calls\\a.wav", "calls\\b.wav" }, fs.DirectoryGetFiles("calls", "*.wav").OrderBy(f => f).ToArray());
				string back = local + ".back";
				Assert.True(fs.FileDownload("calls\\b.wav", back));
				Assert.Equal("recorded call", File.ReadAllText(back));
				File.Delete(back);
				Assert.True(fs.FileDelete("calls\\a.wav") && fs.FileDelete("calls\\b.wav"));
				Assert.Empty(fs.DirectoryGetFiles("calls", "*.wav"));
			}
			finally
			{
				fs.Stop();
				manager.Stop();
				AppConfiguration.Init();
				File.Delete(settings);
				File.Delete(local);
			}
		}

		/// <summary>
		/// A rename or copy from a file that does not exist leaves an existing destination file in place.
		/// </summary>
		[Fact]
		public void FileService_RenameOrCopyFromMissingFile_KeepsDestination()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			ushort port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			string settings = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(settings, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>"
				+ "<add key=\"HandlerThreadCount\" value=\"2\" /><add key=\"FileServer_fstest\" value=\"127.0.0.1:" + port + "\" />"
				+ "</appSettings></configuration>\n");
			AppConfiguration.Init(settings);

			FileServerTCP manager = new FileServerTCP();
			manager.AsyncPerformance = false;
			manager.ListenerPort = port;
			FileServer.SetTcpManager(manager);
			manager.StartListener();

			FileServerManager fs = new FileServerManager("fstest");
			string local = Path.GetTempFileName();
			File.WriteAllText(local, "recorded call");
			try
			{
				fs.Start();
				for (int i = 0; i < 100 && !fs.IsConnected; i++)
					Thread.Sleep(100);
				Assert.True(fs.IsConnected);

				Assert.True(fs.FileUpload("rec\\keep.wav", local));
				fs.FileRename("rec\\missing.wav", "rec\\keep.wav");
				fs.FileCopy("rec\\missing.wav", "rec\\keep.wav");
				Assert.True(fs.FileCheckExists("rec\\keep.wav"));
				Assert.Equal("recorded call", Encoding.UTF8.GetString(fs.FileGetData("rec\\keep.wav", 0, 100)));
				fs.FileDelete("rec\\keep.wav");
			}
			finally
			{
				fs.Stop();
				manager.Stop();
				AppConfiguration.Init();
				File.Delete(settings);
				File.Delete(local);
			}
		}
	}
}
