using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace lanvaria.Objects
{
	public static partial class Utils
	{
		/// <summary>
		/// Unpacks an MHT archive (a MIME multipart/related message: the page, then what it shows) into
		/// a folder: the page under its own file name, each other part at its place relative to the page
		/// (by its Content-Location). Returns the page's path, or null when the text holds no parts.
		/// </summary>
		public static string ExtractFilesFromMHT(string mhtText, string folder)
		{
			Match b = Regex.Match(mhtText ?? "", "boundary\\s*=\\s*\"?([^\";\\r\\n]+)\"?", RegexOptions.IgnoreCase);
			if (!b.Success) return null;
			Directory.CreateDirectory(folder);
			string index = null;
			string pageDir = null;
			string[] parts = mhtText.Split(new string[] { "--" + b.Groups[1].Value }, StringSplitOptions.None);
			for (int i = 1; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part.StartsWith("--")) break;
				int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				int skip = 4;
				if (split < 0) { split = part.IndexOf("\n\n", StringComparison.Ordinal); skip = 2; }
				if (split < 0) continue;
				string head = part.Substring(0, split);
				string body = part.Substring(split + skip);
				string location = Header(head, "Content-Location");
				string encoding = Header(head, "Content-Transfer-Encoding").ToLowerInvariant();
				byte[] data;
				if (encoding == "base64") data = Convert.FromBase64String(Regex.Replace(body, "\\s", ""));
				else if (encoding == "quoted-printable") data = QuotedPrintable(body);
				else data = Encoding.UTF8.GetBytes(body.TrimEnd('\r', '\n'));
				string path = location.Replace('\\', '/');
				int q = path.IndexOfAny(new char[] { '?', '#' });
				if (q >= 0) path = path.Substring(0, q);
				string name;
				if (index == null)
				{
					int slash = path.LastIndexOf('/');
					pageDir = slash >= 0 ? path.Substring(0, slash + 1) : "";
					name = slash >= 0 ? path.Substring(slash + 1) : path;
					if (name == "" || Path.GetExtension(name) == "") name = "index.htm";
				}
				else if (pageDir != "" && path.StartsWith(pageDir, StringComparison.OrdinalIgnoreCase)) name = Uri.UnescapeDataString(path.Substring(pageDir.Length));
				else name = Path.GetFileName(path);
				if (name == "") continue;
				string file = Path.Combine(folder, name.Replace('/', Path.DirectorySeparatorChar));
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllBytes(file, data);
				if (index == null) index = file;
			}
			return index;
		}

		private static string Header(string head, string name)
		{
			Match m = Regex.Match(head, "^" + name + ":\\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			return m.Success ? m.Groups[1].Value.Trim() : "";
		}

		private static byte[] QuotedPrintable(string body)
		{
			List<byte> bytes = new List<byte>();
			string text = Regex.Replace(body, "=\\r?\\n", "");
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
				{
					bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
					i += 2;
				}
				else bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
			}
			return bytes.ToArray();
		}
	}
}
