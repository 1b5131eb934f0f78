using System;
using System.IO;
using System.Windows.Forms;
using galriTra.Controls;

namespace galriTra
{
	/// <summary>What the call-centre journal (057's CCStatisticsJournal) uses of the player: its set-up, the comment, the tabs and the download of records.</summary>
	public static partial class ClientPlayer
	{
		/// <summary>Tells the journal that the comment of a row was set or removed.</summary>
		public delegate void SetCommentHandler(int RowHandle, bool Comment);

		public partial class CPlayerSetup
		{
			public CPlayerSetup()
			{
			}

			/// <summary>The journal row played and its callback for the comment.</summary>
			public int RowHandle;
			public SetCommentHandler OnSetComment;
			/// <summary>Whether the play tab (the lines of the call) and the comment tab show, and which opens (0 the first).</summary>
			public bool AbonentsVisible;
			public bool CommentVisible;
			public int ItemIndex;
			/// <summary>The connection the comment is of, its text, and whether it may be changed.</summary>
			public Guid CommentID;
			public string Comment;
			public bool CommentReadOnly;
		}

		/// <summary>What DownloadFiles copies: a connection's record files into a folder.</summary>
		public class CDownloadConnectionRecordInfo
		{
			public string absolutepath;
			public Guid idconn;
			public DateTime dtstart;
			public int idrecdir;
			public string lineA;
			public string lineB;
			public bool shownotify;
			public string logaddress;
			/// <summary>Added to the files' names: a format such as "__[{0}-{1}]" filled by the caller.</summary>
			public string filenameformat;
		}

		/// <summary>The tab shown: the play tab or the comment tab.</summary>
		public static CRecordsPlayer.ETabType Tab { get; private set; }

		/// <summary>Shows the player for the control with the tab of its set-up (the comment's when it shows the comment and not the lines first).</summary>
		public static void Show(Control parent)
		{
			m_Parent = parent;
			Tab = m_Setup != null && m_Setup.CommentVisible && !(m_Setup.AbonentsVisible && m_Setup.ItemIndex == 0) ? CRecordsPlayer.ETabType.Comment : CRecordsPlayer.ETabType.Play;
			PlayerOn(parent).Comment.Text = m_Setup == null ? "" : m_Setup.Comment;
			m_Records.Show(Tab);
		}

		public static void OpenTab(CRecordsPlayer.ETabType tab)
		{
			Tab = tab;
			m_Records.Show(tab);
		}

		/// <summary>Drops the record taken.</summary>
		public static void ClearPlay()
		{
			Playing = false;
			Record = null;
		}

		/// <summary>
		/// Fetches the record files of a connection (its A and B lines) from the server into the folder
		/// (the journal ends it with Windows' '\\'): the number of files saved (0 when neither is had).
		/// </summary>
		public static int DownloadFiles(CDownloadConnectionRecordInfo info)
		{
			int copied = 0;
			foreach (string line in new string[] { info.lineA, info.lineB })
				if (FetchLine(info.idrecdir, info.idconn, line, info.absolutepath.Replace('\\', Path.DirectorySeparatorChar), info.filenameformat ?? "") != null) copied++;
			return copied;
		}
	}
}
