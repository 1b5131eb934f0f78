// Stand-in for CDO's Message (cdosys, Windows' Collaboration Data Objects; no registry serves it):
// only CreateMHTMLBody and GetStream, which the web form designer uses to save a page as an MHT
// archive. The page is fetched from its file or over http(s), and written as a MIME
// multipart/related message: the page, then each picture and style sheet it names by src/href
// that can be read (relative to the page), each part base64 with its Content-Location.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CDO
{
	public enum CdoMHTMLFlags
	{
		cdoSuppressNone = 0,
		cdoSuppressImages = 1,
		cdoSuppressBGSounds = 2,
		cdoSuppressFrames = 4,
		cdoSuppressObjects = 8,
		cdoSuppressStyleSheets = 16,
		cdoSuppressAll = 31,
	}

	public interface Message
	{
		bool MimeFormatted { get; set; }
		void CreateMHTMLBody(string URL, CdoMHTMLFlags Flags, string UserName, string Password);
		ADODB.Stream GetStream();
	}

	public class MessageClass : Message
	{
		private readonly List<KeyValuePair<string, byte[]>> m_Parts = new List<KeyValuePair<string, byte[]>>();

		public bool MimeFormatted { get; set; }

		public void CreateMHTMLBody(string URL, CdoMHTMLFlags Flags, string UserName, string Password)
		{
			m_Parts.Clear();
			Uri page = ToUri(URL);
			byte[] body = Read(page, UserName, Password);
			m_Parts.Add(new KeyValuePair<string, byte[]>(page.AbsoluteUri, body));
			string html = Encoding.UTF8.GetString(body);
			HashSet<string> seen = new HashSet<string>();
			foreach (Match m in Regex.Matches(html, "(?:src|href)\\s*=\\s*[\"']([^\"'#]+)[\"']", RegexOptions.IgnoreCase))
			{
				string link = m.Groups[1].Value;
				bool style = m.Value.StartsWith("href", StringComparison.OrdinalIgnoreCase);
				if (style && !link.EndsWith(".css", StringComparison.OrdinalIgnoreCase)) continue;
				if (style ? (Flags & CdoMHTMLFlags.cdoSuppressStyleSheets) != 0 : (Flags & CdoMHTMLFlags.cdoSuppressImages) != 0) continue;
				Uri u;
				if (!Uri.TryCreate(page, link, out u) || !seen.Add(u.AbsoluteUri)) continue;
				try { m_Parts.Add(new KeyValuePair<string, byte[]>(u.AbsoluteUri, Read(u, UserName, Password))); }
				catch (Exception) { }
			}
		}

		public ADODB.Stream GetStream()
		{
			string boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
			StringBuilder sb = new StringBuilder();
			sb.Append("MIME-Version: 1.0\r\n");
			sb.Append("Content-Type: multipart/related;\r\n\tboundary=\"" + boundary + "\";\r\n\ttype=\"text/html\"\r\n\r\n");
			sb.Append("This is a multi-part message in MIME format.\r\n\r\n");
			foreach (KeyValuePair<string, byte[]> part in m_Parts)
			{
				sb.Append("--" + boundary + "\r\n");
				sb.Append("Content-Type: " + TypeOf(part.Key) + "\r\n");
				sb.Append("Content-Transfer-Encoding: base64\r\n");
				sb.Append("Content-Location: " + part.Key + "\r\n\r\n");
				sb.Append(Convert.ToBase64String(part.Value, Base64FormattingOptions.InsertLineBreaks) + "\r\n\r\n");
			}
			sb.Append("--" + boundary + "--\r\n");
			return new ADODB.StreamClass(sb.ToString());
		}

		private static Uri ToUri(string url)
		{
			if (Path.IsPathRooted(url) && !url.Contains("://")) return new Uri(Path.GetFullPath(url));
			return new Uri(url);
		}

		private static byte[] Read(Uri u, string user, string password)
		{
			if (u.IsFile) return File.ReadAllBytes(u.LocalPath);
			using (WebClient wc = new WebClient())
			{
				if (!string.IsNullOrEmpty(user)) wc.Credentials = new NetworkCredential(user, password);
				return wc.DownloadData(u);
			}
		}

		private static string TypeOf(string name)
		{
			switch (Path.GetExtension(new Uri(name).AbsolutePath).ToLowerInvariant())
			{
				case ".png": return "image/png";
				case ".gif": return "image/gif";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".bmp": return "image/bmp";
				case ".css": return "text/css";
				case ".js": return "application/x-javascript";
				default: return "text/html";
			}
		}
	}
}
