// Stand-in for ADODB's Stream (the COM data stream of Windows' ActiveX Data Objects; no registry
// serves it): text held in memory, saved to a file. Only what the web form designer's MHT saving calls.
using System;
using System.IO;
using System.Text;

namespace ADODB
{
	public enum SaveOptionsEnum
	{
		adSaveCreateNotExist = 1,
		adSaveCreateOverWrite = 2,
	}

	public interface Stream
	{
		void SaveToFile(string FileName, SaveOptionsEnum Options);
		void Close();
	}

	public class StreamClass : Stream
	{
		private string m_Text;

		public StreamClass(string text)
		{
			m_Text = text ?? "";
		}

		public void SaveToFile(string FileName, SaveOptionsEnum Options)
		{
			if (m_Text == null) throw new InvalidOperationException("Operation is not allowed when the object is closed.");
			if (Options != SaveOptionsEnum.adSaveCreateOverWrite && File.Exists(FileName))
				throw new IOException("Write to file failed: " + FileName + " exists.");
			File.WriteAllText(FileName, m_Text, new UTF8Encoding(false));
		}

		public void Close()
		{
			m_Text = null;
		}
	}
}
