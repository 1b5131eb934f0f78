// Stand-in for System.Data.SQLite (the SQLite ADO.NET provider), whose package carries its native
// part for Windows only. SQLiteConnection hands on to Mono's Mono.Data.Sqlite, which runs on the
// system's libsqlite3; commands, readers and parameters are Mono.Data.Sqlite's own.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
	public class SQLiteConnection : DbConnection
	{
		private readonly SqliteConnection m_Inner;

		public SQLiteConnection(string connectionString)
		{
			m_Inner = new SqliteConnection(connectionString);
		}

		public static void CreateFile(string databaseFileName)
		{
			SqliteConnection.CreateFile(databaseFileName);
		}

		public override string ConnectionString
		{
			get { return m_Inner.ConnectionString; }
			set { m_Inner.ConnectionString = value; }
		}

		public override string Database { get { return m_Inner.Database; } }
		public override string DataSource { get { return m_Inner.DataSource; } }
		public override string ServerVersion { get { return m_Inner.ServerVersion; } }
		public override ConnectionState State { get { return m_Inner.State; } }

		public override void ChangeDatabase(string databaseName) { m_Inner.ChangeDatabase(databaseName); }
		public override void Open() { m_Inner.Open(); }
		public override void Close() { m_Inner.Close(); }
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return m_Inner.BeginTransaction(isolationLevel); }
		protected override DbCommand CreateDbCommand() { return m_Inner.CreateCommand(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_Inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
