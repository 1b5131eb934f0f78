using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// An object drawn on an editor's scheme (a block of a script): its id, name, kind and place.
	/// Selected and PrevSelected are the editor's selection state and are not saved.
	/// </summary>
	[Serializable]
	public class CObject : IComparable
	{
		private int m_Id;
		private string m_Name = "";
		private int m_Left;
		private int m_Top;
		private int m_Width = 32;
		private int m_Height = 32;
		private int m_Type2;
		private int m_Layer;
		[NonSerialized]
		private bool m_Selected;
		[NonSerialized]
		private bool m_PrevSelected;

		public int Id { get { return m_Id; } set { m_Id = value; } }
		public string Name { get { return m_Name; } set { m_Name = value ?? ""; } }
		public int Left { get { return m_Left; } set { m_Left = value; } }
		public int Top { get { return m_Top; } set { m_Top = value; } }
		public int Width { get { return m_Width; } set { m_Width = value; } }
		public int Height { get { return m_Height; } set { m_Height = value; } }
		/// <summary>The kind of the object (the numeric value of its EObjectH).</summary>
		public int Type2 { get { return m_Type2; } set { m_Type2 = value; } }
		/// <summary>The drawing layer: a later object lies above an earlier one.</summary>
		public int Layer { get { return m_Layer; } set { m_Layer = value; } }
		public bool Selected { get { return m_Selected; } set { m_Selected = value; } }
		public bool PrevSelected { get { return m_PrevSelected; } set { m_PrevSelected = value; } }

		public override string ToString()
		{
			return m_Name;
		}

		/// <summary>Objects sort by their names (the lists the editors show them in).</summary>
		public int CompareTo(object obj)
		{
			CObject o = obj as CObject;
			return o == null ? 1 : string.Compare(m_Name, o.m_Name, StringComparison.CurrentCulture);
		}
	}
}
