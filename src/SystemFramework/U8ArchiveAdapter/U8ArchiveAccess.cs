using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SELSARO.U8.Budget.SystemFramework.U8ArchiveAdapter
{
	/// <summary>
	/// Reads a controlled account's database (its connection string, as BG_CtrlAccount keeps it):
	/// the auxiliary accounting items of its subjects (AccSubjectAssistant).
	/// </summary>
	public class U8ArchiveAccess
	{
		private readonly string mConnString;

		public U8ArchiveAccess(string connString)
		{
			mConnString = connString;
		}

		/// <summary>The auxiliary items of a subject, in key word order; none when it has none.</summary>
		public U8Archive[] GetCodeAssistant(string subjectCode)
		{
			List<U8Archive> archives = new List<U8Archive>();
			using (SqlConnection conn = new SqlConnection(mConnString))
			{
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandText = "select cKeyWord from AccSubjectAssistant where cSubjectCode=@cSubjectCode order by cKeyWord";
				cmd.Parameters.AddWithValue("@cSubjectCode", subjectCode ?? "");
				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						U8Archive archive = new U8Archive();
						archive.KeyWord = Convert.ToString(dr["cKeyWord"]);
						archives.Add(archive);
					}
				}
			}
			return archives.ToArray();
		}
	}
}
