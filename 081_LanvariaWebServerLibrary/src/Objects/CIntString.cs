/*
 * Pairs an integer key with a display string. Ordering, equality and hashing look only at the key,
 * while ToString returns only the string, so two instances with the same key but different names
 * count as equal.
 */
using System;

namespace Lanvaria.WebServerLibrary.Objects {

	[Serializable]
	public class CIntString : IComparable, ICloneable {
		private int m_Id = -1;
		private string m_Name = "";

		public int Id { get { return m_Id; } set { m_Id = value;} }
		public string Name { get { return m_Name; } set { m_Name = value;} }

		public CIntString():base(){

		}

		public CIntString( int id, string name ):this(){
			m_Id = id;
			m_Name = name;
		}

		/// <summary>
		/// An argument that is not a CIntString compares as 0, the same result as an equal key.
		/// </summary>
		public int CompareTo(object obj){
			if( obj is CIntString ){
				return m_Id.CompareTo(((CIntString)obj).Id);
			} else {
				return 0;
			}
		}

		public override string ToString(){
			return m_Name;
		}

		public object Clone(){
			return new CIntString(m_Id, m_Name);
		}

		public override bool Equals(object obj){
			if( obj is CIntString ){
				return m_Id.Equals(((CIntString)obj).Id);
			} else if(obj is int){
				return m_Id.Equals((int)obj);
			} else {
				return false;
			}
		}

		public override int GetHashCode(){
			return m_Id.GetHashCode();
		}
	}

}
