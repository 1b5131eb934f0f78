// Stand-in for the vendor's activation (licence) server, which is not rebuilt. It takes the
// activation window's POST ("_name=<base64url>&..."), and always refuses: it holds no
// registrations, so it answers "_error&_errorcode=<base64url code>&_" with the code of the first
// missing field, or NoRegistrationFound (25). It never makes or returns a licence.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ActivationServerStandIn
{
	public class ActivationServer
	{
		// Codes of lanvaria.Objects.EActivationServerError
		public const int MissingMode = 51;
		public const int MissingSerial = 53;
		public const int MissingPassword = 54;
		public const int MissingCompanyName = 55;
		public const int MissingCompanyEmail = 56;
		public const int MissingCompanyCity = 57;
		public const int MissingCompanyPhone = 58;
		public const int NoRegistrationFound = 25;

		private readonly HttpListener m_Listener = new HttpListener();
		/// <summary>The code of the last refusal sent (0 before the first request).</summary>
		public int LastCode { get; private set; }
		private Thread m_Thread;

		public ActivationServer(string address, int port)
		{
			m_Listener.Prefixes.Add(string.Format("http://{0}:{1}/", address, port));
		}

		public static int Main(string[] args)
		{
			string address = ConfigurationManager.AppSettings["Address"] ?? "127.0.0.1";
			int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "4094");
			ActivationServer srv = new ActivationServer(address, port);
			srv.Start();
			Console.WriteLine("Activation server stand-in on {0}:{1} (refuses every activation). Enter to stop.", address, port);
			// Without a console (stdin at its end) it runs until killed.
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			srv.Stop();
			return 0;
		}

		public void Start()
		{
			m_Listener.Start();
			m_Thread = new Thread(Loop) { IsBackground = true };
			m_Thread.Start();
		}

		public void Stop()
		{
			m_Listener.Close();
		}

		private void Loop()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try { ctx = m_Listener.GetContext(); }
				catch (Exception) { return; }
				string body;
				using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
					body = sr.ReadToEnd();
				int code = LastCode = Refuse(ParseQuery(body));
				byte[] answer = Encoding.UTF8.GetBytes("_error&_errorcode=" + ToUrlB64(code.ToString()) + "&_");
				ctx.Response.StatusCode = 200;
				ctx.Response.ContentLength64 = answer.Length;
				ctx.Response.OutputStream.Write(answer, 0, answer.Length);
				ctx.Response.Close();
			}
		}

		/// <summary>
		/// The reason for refusing: the first required field that is missing, else that no such
		/// registration exists.
		/// </summary>
		public static int Refuse(Dictionary<string, string> q)
		{
			if (!q.ContainsKey("_operationmode")) return MissingMode;
			string[] keys = { "_reg", "_pwd", "_companyname", "_companyemail", "_companycity", "_companyphone" };
			int[] codes = { MissingSerial, MissingPassword, MissingCompanyName, MissingCompanyEmail, MissingCompanyCity, MissingCompanyPhone };
			for (int i = 0; i < keys.Length; i++)
			{
				if (q.ContainsKey(keys[i]) && q[keys[i]] == "") return codes[i];
			}
			return NoRegistrationFound;
		}

		public static Dictionary<string, string> ParseQuery(string body)
		{
			Dictionary<string, string> q = new Dictionary<string, string>();
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq <= 0) continue;
				q[pair.Substring(0, eq)] = FromUrlB64(pair.Substring(eq + 1));
			}
			return q;
		}

		private static string ToUrlB64(string value)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		private static string FromUrlB64(string value)
		{
			string s = value.Replace('-', '+').Replace('_', '/');
			s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
			try { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
			catch (FormatException) { return ""; }
		}
	}
}
