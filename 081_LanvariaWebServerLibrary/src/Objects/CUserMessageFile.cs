/*
 * Serializable record of a file: a Guid identifier, a path and an integer size, starting as
 * Guid.Empty, an empty string and zero.
 */
using System;

namespace Lanvaria.WebServerLibrary.Objects {
	[Serializable]
	public class CUserMessageFile {
		private Guid m_Id = Guid.Empty;
		private string m_Path = "";
		private int m_Size = 0;

		public Guid Id {
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string Path {
			get { return m_Path; }
			set { m_Path = value; }
		}

		public int Size {
			get { return m_Size; }
			set { m_Size = value; }
		}
	}
}
