/*
 * Pairs an integer id with a name; comparison, equality and hashing use only the id, and ToString
 * returns the name.
 */
using System;

namespace lanvaria.Objects
{
	[Serializable]
	public class CIntString : System.IComparable, System.ICloneable, ICopyInProps
	{
		private int m_Id = -1;
		private string m_Name = "";
		public int Id
		{
			set
			{
				this.m_Id = value;
			}
			get
			{
				return this.m_Id;
			}
		}
		public string Name
		{
			set
			{
				this.m_Name = value;
			}
			get
			{
				return this.m_Name;
			}
		}
		public CIntString()
		{
		}

		public CIntString(int id, string name) : this()
		{
			this.m_Id = id;
			this.m_Name = name;
		}

		/// <summary>
		/// Orders by id; an argument of any other type, including null, compares as equal.
		/// </summary>
		public int CompareTo(Object obj)
		{
			if (obj is CIntString)
			{
				return m_Id.CompareTo((obj as CIntString).Id);
			}
			return 0;
		}

		public override string ToString()
		{
			return m_Name;
		}

		/// <summary>
		/// Returns the same kind of new copy as Clone.
		/// </summary>
		public object GetAnotherExample()
		{
			return new CIntString(m_Id, m_Name);
		}

		public object Clone()
		{
			return new CIntString(m_Id, m_Name);
		}

		/// <summary>
		/// Also equals a boxed int holding the same id, so new CIntString(5, "a").Equals(5) is
		/// true; names never take part.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is CIntString)
			{
				CIntString obji2 = (CIntString)obj;
				return m_Id.Equals(obji2.Id);
			}
			else if (obj is int)
			{
				return m_Id.Equals((int)obj);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return m_Id.GetHashCode();
		}
	}
}
