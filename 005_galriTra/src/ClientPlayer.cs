using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The client's player of call records, shared by the journals: a journal sets it up, hands
	/// it the record of a connection (its id, start, record folder and its two lines) and starts it;
	/// it belongs to that journal until hidden. The lines' record files are fetched from the server
	/// into the client's temp folder and played by the player (CRecordsPlayer) shown on the journal.
	/// </summary>
	public static partial class ClientPlayer
	{
		/// <summary>How the player shows: its buttons, the task and number it plays for, its colours.</summary>
		public partial class CPlayerSetup
		{
			public bool ShowComment;
			public bool ShowDownload;
			public bool ShowDelete;
			public int CommentMode;
			public Guid IdTask;
			public string TaskName;
			public bool ReadOnly;
			public EColorGroup ColorGroup;

			public CPlayerSetup(bool showcomment, bool showdownload, bool showdelete, int commentmode,
				Guid idtask, string taskname, bool readonlymode, EColorGroup colorgroup)
			{
				ShowComment = showcomment;
				ShowDownload = showdownload;
				ShowDelete = showdelete;
				CommentMode = commentmode;
				IdTask = idtask;
				TaskName = taskname;
				ReadOnly = readonlymode;
				ColorGroup = colorgroup;
			}
		}

		/// <summary>The record of a connection the player holds.</summary>
		public class CRecord
		{
			public Guid IdConnection;
			public DateTime Start;
			public int IdRecDir;
			public string ALineFile;
			public string BLineFile;
			public string InnerNumber;
			public string OuterNumber;
		}

		private static CPlayerSetup m_Setup;
		private static Control m_Parent;
		private static CRecordsPlayer m_Records;

		/// <summary>Whether the player is shown.</summary>
		public static bool Visible { get { return m_Records != null && m_Records.Visible; } }
		/// <summary>Whether it plays now.</summary>
		public static bool Playing { get; private set; }
		public static CPlayerSetup CurrentSetup { get { return m_Setup; } }
		public static CRecord Record { get; private set; }

		public static void Setup(CPlayerSetup setup)
		{
			m_Setup = setup;
		}

		/// <summary>Whether the player was opened by this control.</summary>
		public static bool CheckPlayerParent(Control parent)
		{
			return Visible && m_Parent == parent;
		}

		/// <summary>
		/// Takes the record of a connection (both lines' files together: the server's
		/// RecordedFiles\record folder\connection_line.wav, fetched into the temp folder) and shows
		/// the player for the control; false when no line's file is had.
		/// </summary>
		public static bool PlayFilesCombined(Control parent, Guid idconn, DateTime start, int idrecdir,
			string alinefile, string blinefile, string inner, string outer)
		{
			Playing = false;
			m_Parent = parent;
			Record = new CRecord()
			{
				IdConnection = idconn, Start = start, IdRecDir = idrecdir, ALineFile = alinefile ?? "",
				BLineFile = blinefile ?? "", InnerNumber = inner ?? "", OuterNumber = outer ?? "",
			};
			List<LineDescription> lines = new List<LineDescription>();
			foreach (string line in new string[] { Record.ALineFile, Record.BLineFile })
			{
				string local = FetchLine(idrecdir, idconn, line, LanvariaApp.TempDirectory, "");
				if (local != null) lines.Add(new LineDescription(local, line));
			}
			if (lines.Count == 0)
			{
				Record = null;
				return false;
			}
			PlayerOn(parent).Player.PlayFiles(lines.ToArray());
			Show(parent);
			return true;
		}

		/// <summary>Fetches a line's record file (the server's RecordedFiles\record folder\connection_line.wav) into the folder, with the suffix added to its name: its path, or null when not had.</summary>
		private static string FetchLine(int idrecdir, Guid idconn, string line, string folder, string suffix)
		{
			DateTime lastwrite;
			byte[] data;
			string file = String.Format("RecordedFiles\\{0}\\{1}_{2}.wav", idrecdir, idconn, line);
			if (String.IsNullOrEmpty(line) || ClientStatic.CP.GetFileFromRelativePath(file, out lastwrite, out data) <= 0) return null;
			Directory.CreateDirectory(folder);
			string local = Path.Combine(folder, idconn + "_" + line + suffix + ".wav");
			File.WriteAllBytes(local, data);
			return local;
		}

		/// <summary>The player's parts on the control (those of another control are taken off it).</summary>
		private static CRecordsPlayer PlayerOn(Control parent)
		{
			if (m_Records != null && m_Records.Parent != parent)
				m_Records.Dispose();
			if (m_Records == null || m_Records.Parent != parent)
				m_Records = new CRecordsPlayer(parent);
			return m_Records;
		}

		/// <summary>Plays the record taken from its start, in the player shown.</summary>
		public static void StartPlay()
		{
			if (Record == null) return;
			Playing = true;
			m_Records.Player.StartPlay();
		}

		public static void HidePlayer()
		{
			Playing = false;
			if (m_Records != null) m_Records.Hide();
			m_Parent = null;
		}
	}
}
