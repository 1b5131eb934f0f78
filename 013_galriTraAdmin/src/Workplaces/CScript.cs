using System;
using System.Collections;
using System.Xml;

namespace galriTra.Admin.Workplaces
{
	/// <summary>
	/// A drawn scheme: its objects and the lines linking them, kept in an XML file (LocalAddress
	/// when it was read from one). CWPScript, the office network map, writes and reads its own
	/// chapters; the scheme's root element is read by the caller's reader.
	/// </summary>
	[Serializable]
	public class CScript : IDisposable
	{
		private ArrayList m_ObjectList = new ArrayList();
		private ArrayList m_LineList = new ArrayList();
		private string m_LocalAddress = "";
		private int m_MaxId;
		private int m_MaxLayer;

		/// <summary>The highest object id given (a new object takes the next).</summary>
		public int MaxId
		{
			get { return m_MaxId; }
			set { m_MaxId = value; }
		}

		/// <summary>The highest drawing layer given.</summary>
		public int MaxLayer
		{
			get { return m_MaxLayer; }
			set { m_MaxLayer = value; }
		}

		/// <summary>The objects of the scheme.</summary>
		public ArrayList ObjectList
		{
			get { return m_ObjectList; }
			set { m_ObjectList = value; }
		}

		/// <summary>The lines linking the objects.</summary>
		public ArrayList LineList
		{
			get { return m_LineList; }
			set { m_LineList = value; }
		}

		/// <summary>The file the scheme was read from, or "".</summary>
		public string LocalAddress
		{
			get { return m_LocalAddress; }
			set { m_LocalAddress = value; }
		}

		/// <summary>Writes the scheme; a kind of scheme writes its own chapters.</summary>
		public virtual void WriteToXml(XmlTextWriter writer, string username)
		{
		}

		/// <summary>Starts reading a scheme: what was in it goes.</summary>
		public virtual void ReadFromXml(XmlTextReader reader)
		{
			m_ObjectList.Clear();
			m_LineList.Clear();
		}

		/// <summary>Lets go of the objects and lines.</summary>
		public virtual void Dispose()
		{
			m_ObjectList.Clear();
			m_LineList.Clear();
		}
	}
}
