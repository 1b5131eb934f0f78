using System;
using System.Drawing;

namespace lanvaria.Objects
{
	/// <summary>
	/// An object of the staff board (the office's personnel): a user's number, or a group number
	/// (queue, route, IVR…), with its department, its presence state and its place on the board.
	/// </summary>
	[Serializable]
	public class CObjectPersonal
	{
		/// <summary>The number the object stands for; its id is NumberId.</summary>
		public CGuidString Number = new CGuidString();
		public string NumberPrefix = "";
		public CGuidString Department = new CGuidString();
		public string Description = "";
		/// <summary>The description the user wrote about himself; shown before Description.</summary>
		public string SelfDescription = "";
		public bool IsGroup;
		/// <summary>The kind of a group number (EPersonalGroupType).</summary>
		public int GroupType;
		public EUserState UserState = EUserState.Offline;

		/// <summary>Place on the board, in field pixels.</summary>
		public int Left;
		public int Top;
		[NonSerialized]
		public bool Selected;
		[NonSerialized]
		public bool PrevSelected;

		public Guid NumberId
		{
			get { return Number.Id; }
		}

		/// <summary>The object's rectangle of w x h at its place, scaled by kx, ky.</summary>
		private Rectangle Bounds(int kx, int ky, int w, int h)
		{
			return new Rectangle(Left * kx, Top * ky, w * kx, h * ky);
		}

		private static Rectangle Frame(int x1, int y1, int x2, int y2)
		{
			return Rectangle.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2) + 1, Math.Max(y1, y2) + 1);
		}

		/// <summary>Whether the point x, y falls on the object.</summary>
		public bool InSelection(int kx, int ky, int x, int y, int w, int h)
		{
			return Bounds(kx, ky, w, h).Contains(x, y);
		}

		/// <summary>Whether the frame from x1, y1 to x2, y2 touches the object.</summary>
		public bool InSelection(int kx, int ky, int x1, int y1, int x2, int y2, int w, int h)
		{
			return Bounds(kx, ky, w, h).IntersectsWith(Frame(x1, y1, x2, y2));
		}

		/// <summary>Whether the frame from x1, y1 to x2, y2 holds the whole object.</summary>
		public bool InSelectionFull(int kx, int ky, int x1, int y1, int x2, int y2, int w, int h)
		{
			return Frame(x1, y1, x2, y2).Contains(Bounds(kx, ky, w, h));
		}
	}
}
