using System;
using System.Windows.Forms;
using galriTra.Controls;

namespace galriTra
{
	/// <summary>
	/// The client's player of call records, shared by the journals: a journal sets it up, hands
	/// it the record of a connection (its id, start, record folder and the two lines' files) and
	/// starts it; it belongs to that journal until hidden. The sound goes out through the HAL
	/// client's sound device.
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

		/// <summary>Whether the player is shown.</summary>
		public static bool Visible { get; private set; }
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

		/// <summary>Takes the record of a connection (both lines' files together) and shows the player for the control.</summary>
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
			Visible = true;
			return true;
		}

		/// <summary>Plays the record taken, on the HAL client's ring sound device.</summary>
		public static void StartPlay()
		{
			if (Record == null) return;
			Playing = true;
			object device = ClientStatic.HALClientMethodA("GetRingWaveOut");
			ClientStatic.HALClientMethodA("RingTestStart", device as string ?? "", Record.ALineFile);
		}

		public static void HidePlayer()
		{
			Playing = false;
			Visible = false;
			m_Parent = null;
		}
	}
}
