/*
 * Holds one reference recording: an ID, a display name, an EType class, the path of its sound file
 * and a two-dimensional analysis matrix. Fields start as empty strings, NotAvailable and a 0×0
 * matrix, so a fresh object yields empty values rather than null until set.
 */
using System;

namespace Lanvaria.AntiRobot.Core
{
	public class Etalon
	{
		#region --External types--

		public enum EType
		{
			NotAvailable,
			Busy
		}

		#endregion

		#region --Members--

		private string m_ID = "";
		private string m_FriendlyName = "";
		private EType m_Type = EType.NotAvailable;
		private string m_FilePath = "";
		/// <summary>
		/// EtalonManager.AnalyzeFile fills this. A 0×0 array is both the default and what
		/// AnalyzeFile returns when analysis fails or the recording is too short.
		/// </summary>
		private double[,] m_Analysis = new double[0, 0];

		#endregion

		#region --Properties--

		public string ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

		public string FriendlyName
		{
			get { return m_FriendlyName; }
			set { m_FriendlyName = value; }
		}

		public EType Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public string FilePath
		{
			get { return m_FilePath; }
			set { m_FilePath = value; }
		}

		public double[,] Analysis
		{
			get { return m_Analysis; }
			set { m_Analysis = value; }
		}

		#endregion

		public Etalon()
		{ }
	}
}
