/*
 * Sends log lines to FileServerManager.Log, addressing the file by the hash returned when it was
 * opened for append, or by its path when no hash was obtained; any error from the remote calls is
 * swallowed.
 */
using System;
using System.Text;

namespace ActivationLib.LogServer.Object
{
	internal class LogWriterRemote : ILogWriter, IDisposable
	{
		string m_FilePath = "";
		string m_FileHash = "";
		Encoding m_Encoding = Encoding.Default;

		public LogWriterRemote( string path, Encoding encoding )
		{
			m_FilePath = path;
			m_Encoding = encoding;

			try
			{
				// If opening throws, the hash stays empty and later writes and the close fall back
				// to the path.
				m_FileHash = Objects.FileServerManager.Log.FileOpenAppend( path );
			}
			catch{}
		}

		#region LogFile Members

		public void WriteLine( string text )
		{
			// Each line is encoded with the encoding given to the constructor, with CRLF appended.
			byte[] bytes =m_Encoding.GetBytes( text + "\r\n" );

			try
			{
				if( m_FileHash != "" )
				{
					Objects.FileServerManager.Log.FileWrite_hash( m_FileHash, bytes );
				}
				else
				{
					Objects.FileServerManager.Log.FileWrite_path( m_FilePath, bytes );
				}
			}
			catch{}
		}

		public void Flush()
		{
		}

		public void Close()
		{
			try
			{
				if( m_FileHash != "" )
				{
					Objects.FileServerManager.Log.FileClose_hash( m_FileHash );
				}
				else
				{
					Objects.FileServerManager.Log.FileClose_path( m_FilePath );
				}
			}
			catch{}
		}

		public long Length
		{
			get
			{
				return 0;
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
