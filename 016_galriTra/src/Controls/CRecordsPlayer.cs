using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The record player's window parts on the control that shows them (ClientPlayer shows one of
	/// them): the play tab, the player of the record's lines, and the comment tab, the call's comment.
	/// Each sits at the control's bottom left, over what it holds.
	/// </summary>
	public class CRecordsPlayer
	{
		/// <summary>The tabs of the player: the record played, the comment of the call.</summary>
		public enum ETabType
		{
			Play,
			Comment
		}

		public readonly Control Parent;
		public readonly lanvariaMediaPlayer Player = new lanvariaMediaPlayer();
		public readonly TextBox Comment = new TextBox() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Size = new Size(300, 80), Anchor = AnchorStyles.Left | AnchorStyles.Bottom };

		public CRecordsPlayer(Control parent)
		{
			Parent = parent;
			Player.Visible = Comment.Visible = false;
			parent.Controls.Add(Player);
			parent.Controls.Add(Comment);
		}

		/// <summary>Whether a tab shows.</summary>
		public bool Visible { get { return Player.Visible || Comment.Visible; } }

		/// <summary>Shows the tab, the other hidden.</summary>
		public void Show(ETabType tab)
		{
			Control shown = tab == ETabType.Play ? Player : Comment;
			(tab == ETabType.Play ? (Control)Comment : Player).Hide();
			shown.Top = Parent.ClientSize.Height - shown.Height;
			shown.Show();
			shown.BringToFront();
		}

		/// <summary>Stops the play and hides both tabs.</summary>
		public void Hide()
		{
			Player.Hide();
			Player.ClosePlayer();
			Comment.Hide();
		}

		/// <summary>Takes both tabs off their control.</summary>
		public void Dispose()
		{
			Hide();
			Player.Dispose();
			Comment.Dispose();
		}
	}
}
