using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A value with its caption, as a combo box lists it; equal when the values are.
	/// </summary>
	[Serializable]
	public partial class CObjectString
	{
		private object m_ObjIndex;
		private string m_Caption;

		public CObjectString(object objindex, string caption)
		{
			m_ObjIndex = objindex;
			m_Caption = caption;
		}

		public object ObjIndex
		{
			get { return m_ObjIndex; }
			set { m_ObjIndex = value; }
		}

		public string Caption
		{
			get { return m_Caption; }
			set { m_Caption = value; }
		}

		public override string ToString()
		{
			return m_Caption;
		}

		public override bool Equals(object obj)
		{
			CObjectString os = obj as CObjectString;
			return os != null && Object.Equals(os.m_ObjIndex, m_ObjIndex);
		}

		public override int GetHashCode()
		{
			return m_ObjIndex == null ? 0 : m_ObjIndex.GetHashCode();
		}
	}
}
