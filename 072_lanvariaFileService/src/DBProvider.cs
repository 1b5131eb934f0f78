using System.Collections;
using System.Data.SqlClient;

using lanvaria.Classes;

namespace lanvaria.FileService
{
	/// <summary>
	/// Keeps the file server's known paths (hash -> path) in the database named by the setting
	/// ConnectionString, when UseDatabase is "1".
	/// </summary>
	public class DBProvider
	{
		public static readonly DBProvider DB = new DBProvider();

		private SqlConnection Open()
		{
			SqlConnection conn = new SqlConnection(AppConfiguration.AppSettings["ConnectionString"]);
			conn.Open();
			return conn;
		}

		private void Execute(string sql, params object[] args)
		{
			using (SqlConnection conn = Open())
			using (SqlCommand cmd = new SqlCommand(sql, conn))
			{
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, args[i]);
				cmd.ExecuteNonQuery();
			}
		}

		public void CreateProcedures()
		{
			Execute("IF OBJECT_ID('FileServerPaths') IS NULL CREATE TABLE FileServerPaths (hash varchar(32) NOT NULL PRIMARY KEY, path nvarchar(1024) NOT NULL)");
		}

		public void AddPath(string hash, string path)
		{
			Execute("DELETE FROM FileServerPaths WHERE hash = @p0; INSERT INTO FileServerPaths (hash, path) VALUES (@p0, @p1)", hash, path);
		}

		public void RemovePaths(ArrayList hashes)
		{
			foreach (string hash in hashes)
				Execute("DELETE FROM FileServerPaths WHERE hash = @p0", hash);
		}

		public void ClearPaths()
		{
			Execute("DELETE FROM FileServerPaths");
		}

		public void LoadPaths(Hashtable pathsByHash)
		{
			using (SqlConnection conn = Open())
			using (SqlCommand cmd = new SqlCommand("SELECT hash, path FROM FileServerPaths", conn))
			using (SqlDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					FilePath fp = new FilePath();
					fp.hash = reader.GetString(0);
					fp.path = reader.GetString(1);
					pathsByHash[fp.hash] = fp;
				}
			}
		}
	}
}
