/*
 * Reads and maintains the BG_Version table of budget versions, each with a code, name, state,
 * source flag and remark. An iSource of 0 marks a version received from the group and 1 a
 * self-defined one, as GetVersionSource maps them. XML edits go through UpdateVersionList, which
 * requires an open SQL transaction and batches each kind of change into one command.
 * ReceiveDownVersionData merges a group version table into the local one through a caller-supplied
 * command, and GetDownVersionData builds the dataset sent the other way. The other public reads
 * open and close the shared transaction wrapper around a single query.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using static SELSARO.U8.Budget.BO.BGEnum;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	public class VersionAccess : AccessBase
	{
		public VersionAccess(LoginData objLogin, TransactionWrapper objTrans):base(objLogin,objTrans)
		{

		}

		/// <summary>
		/// Opens the shared connection and wraps any failure in an AppException that carries only
		/// the message.
		/// </summary>
		public DataTable GetVersionList()
		{
			Transaction.Open();
			try
			{
				SqlCommand cmd = Transaction.NewCommand();
				return GetVersionList(cmd);
			}
			catch(Exception e)
			{
				throw new AppException(e.Message);
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Fills a typed VersionData dataset, named "VersionData", into a table named "Version" and
		/// returns its first table. The table still points back to its DataSet, which
		/// GetDownVersionData and ReceiveDownVersionData read.
		/// </summary>
		private DataTable GetVersionList(SqlCommand cmd)
		{
			string sSelect="select cVersionCode,"
							+"cVersionName,"
							+"iVersionState,"
							+"iSource,"
							+"cVersionRemark"
							+" from BG_Version";
			cmd.CommandText=sSelect;
			SqlDataAdapter da=new SqlDataAdapter();
			da.SelectCommand=cmd;
			VersionData ds=new VersionData();
			ds.DataSetName="VersionData";
			da.Fill(ds,"Version");
			return ds.Tables[0];
		}

		/// <summary>
		/// Throws AppException when no row has the code. Any nonzero iSource, not only 1, maps to
		/// 自定. The unboxing cast needs the column value to be a short, so a null value throws.
		/// </summary>
		public SourceEnum GetVersionSource(string cVersionCode)
		{
			Transaction.Open();
			try
			{
				string sVerSrc="select iSource from BG_Version where cVersionCode=@cVersionCode";
				SqlCommand cmd=Transaction.NewCommand();
				cmd.CommandText=sVerSrc;
				cmd.CommandType=CommandType.Text;
				cmd.Parameters.Add("@cVersionCode",SqlDbType.NVarChar).Value=cVersionCode ?? "";
				SqlDataReader dr=cmd.ExecuteReader();
				if(dr.Read())
				{
					short iSource=(short)(dr["iSource"]);
					dr.Close();
					if(iSource==0)
						return SourceEnum.集团;
					else
						return SourceEnum.自定;
				}
				else
				{
					dr.Close();
					throw new AppException("版本["+cVersionCode+"]不存在！",0);
				} 
			}
			finally
			{
				Transaction.Close();
			}
		}

		public void UpdateVersionList(XmlDocument doc, string updateMode)
		{
			if(!Transaction.IsSqlTransactionExist)
			{
				throw new AppException("VersionAcces::UpdateVersionList needs SqlTransaction!");
			}
			
			// Unknown modes do nothing. "AddModify" inserts before it modifies, but the two use
			// disjoint bAdded selections.
			switch(updateMode)
			{
				case "AddModify":
					InsertVersion(doc);
					ModifyVersion(doc);
					break;
				case "Delete":
					DeleteVersion(doc);
					break;
			}
		}

		private void InsertVersion(XmlDocument doc)
		{
			// Each Version element flagged bAdded='true' adds one insert with index-suffixed
			// parameters, so the third node uses @cVersionCode2, and all inserts run as one batch.
			// New versions get state 0 and source 1. A missing child element causes a
			// NullReferenceException.
			XmlNodeList nodeList=doc.SelectNodes(".//Version[@bAdded='true']");
			string sInsert="";
			SqlCommand cmd=Transaction.NewCommand();
			for(int i=0; i<nodeList.Count; i++)
			{
				XmlNode node=nodeList.Item(i);
				string VersionCode=node.SelectSingleNode("cVersionCode").InnerText;
				string VersionName=node.SelectSingleNode("cVersionName").InnerText;
				string VersionRemark=node.SelectSingleNode("cVersionRemark").InnerText;
				sInsert+=" insert into BG_Version(cVersionCode,cVersionName,iVersionState,iSource,cVersionRemark)"
					+" values(@cVersionCode"+i+",@cVersionName"+i+",0,1,@cVersionRemark"+i+")";
				cmd.Parameters.Add("@cVersionCode"+i,SqlDbType.NVarChar).Value=VersionCode;
				cmd.Parameters.Add("@cVersionName"+i,SqlDbType.NVarChar).Value=VersionName;
				cmd.Parameters.Add("@cVersionRemark"+i,SqlDbType.NVarChar).Value=VersionRemark;
			}
			if(sInsert!="")
			{
				cmd.CommandType=CommandType.Text;
				cmd.CommandText=sInsert;
				cmd.ExecuteNonQuery();
			}
		}

		private void ModifyVersion(XmlDocument doc)
		{
			// For each version with bAdded='false', only the name and remark elements present are
			// set, and the trailing comma is trimmed before the where clause. A node with only
			// cVersionName yields "update BG_Version set cVersionName = @cVersionName0 where
			// cVersionCode=@cVersionCode0".
			XmlNodeList nodeList=doc.SelectNodes(".//Version[@bAdded='false']");
			string sModif="";
			SqlCommand cmd=Transaction.NewCommand();
			for(int i=0; i<nodeList.Count; i++)
			{
				XmlNode node=nodeList.Item(i);
				string cVersionCode=node.SelectSingleNode("cVersionCode").InnerText;
				
				sModif+=" update BG_Version set ";
					
				XmlNode nodeName=node.SelectSingleNode("cVersionName");
				if(nodeName!=null)
				{
					sModif+="cVersionName = @cVersionName"+i+",";
					cmd.Parameters.Add("@cVersionName"+i,SqlDbType.NVarChar).Value=nodeName.InnerText;
				}
				XmlNode nodeRemark=node.SelectSingleNode("cVersionRemark");
				if(nodeRemark!=null)
				{
					sModif+="cVersionRemark = @cVersionRemark"+i+",";
					cmd.Parameters.Add("@cVersionRemark"+i,SqlDbType.NVarChar).Value=nodeRemark.InnerText;
				}

				sModif = sModif.Remove(sModif.Length-1,1);
				sModif += " where cVersionCode=@cVersionCode"+i;
				cmd.Parameters.Add("@cVersionCode"+i,SqlDbType.NVarChar).Value=cVersionCode;
			}
			if(sModif!="")
			{
				cmd.CommandType=CommandType.Text;
				cmd.CommandText=sModif;
				cmd.ExecuteNonQuery();
			}
		}

		private void DeleteVersion(XmlDocument doc)
		{
			if(!Transaction.IsSqlTransactionExist)
			{
				throw new AppException("VersionAccess::DeleteVersion Needs SqlTRansaction!");
			}
			
			// All Delete elements anywhere in the document go into one in(...) list, so two nodes
			// give "in(@cVersionCode0,@cVersionCode1)". With no nodes, no command runs.
			XmlNodeList nodeList=doc.SelectNodes(".//Delete");
			string sDele="";
			SqlCommand cmd=Transaction.NewCommand();
			if(nodeList.Count>0)
			{
				sDele+=" delete from BG_Version where cVersionCode in(";
				for(int i=0; i<nodeList.Count; i++)
				{
					string cVersionCode=nodeList[i].InnerText;
					sDele+="@cVersionCode"+i+",";
					cmd.Parameters.Add("@cVersionCode"+i,SqlDbType.NVarChar).Value=cVersionCode;
				}
				sDele=sDele.Remove(sDele.Length-1,1);
				sDele+=")";
			}
			if(sDele!="")
			{
				cmd.CommandType=CommandType.Text;
				cmd.CommandText=sDele;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// True when a row with the code exists; a null code is looked up as an empty string.
		/// </summary>
		public bool IsVesionExist(string code)
		{
			try
			{
				Transaction.Open();
				SqlCommand cmd=Transaction.NewCommand();
				cmd.CommandType=CommandType.Text;
				cmd.CommandText="select cVersionCode from BG_Version where cVersionCode=@cVersionCode";
				cmd.Parameters.Add("@cVersionCode",SqlDbType.NVarChar).Value=code ?? "";
				SqlDataReader dr=cmd.ExecuteReader();
				bool b=dr.Read();
				dr.Close();
				return b;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Returns the count of all versions, read through the VersionCount alias.
		/// </summary>
		public int GetVersionCount()
		{
			try
			{
				Transaction.Open();
				SqlCommand cmd=Transaction.NewCommand();
				cmd.CommandType=CommandType.Text;
				cmd.CommandText="select count(*) as VersionCount from BG_Version";
				SqlDataReader dr=cmd.ExecuteReader();
				dr.Read();
				int i=(int)dr["VersionCount"];
				dr.Close();
				return i;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Opens its own connection through GetVersionList and returns the whole dataset that holds
		/// the version table.
		/// </summary>
		public DataSet GetDownVersionData()
		{
			DataTable tblVersion=GetVersionList();
			return tblVersion.DataSet;
		}

		/// <summary>
		/// Every statement runs on the passed command, so the caller owns its connection and
		/// transaction; no Open or Close happens here. Each group row is written with source 0 and
		/// state 0, so matching local versions become group versions. Local versions missing from
		/// the group data are left as they are. The returned string is always empty.
		/// </summary>
		public string ReceiveDownVersionData(SqlCommand cmd, DataSet groupVersionData)
		{
			DataTable lclVersion=GetVersionList(cmd);
			DataTable grpVersion=groupVersionData.Tables[0];
			DataSet ds=lclVersion.DataSet;
			//遍历传下来的集团版本；
			for(int i=0;i<grpVersion.Rows.Count;i++)
			{
				string cVersionCode=(string)grpVersion.Rows[i]["cVersionCode"];
				string cVersionName=(string)grpVersion.Rows[i]["cVersionName"];
				short iVersionState=(short)grpVersion.Rows[i]["iVersionState"];
				short iSource=0;
				string cVersionRemark=null;
				object orpRemark=grpVersion.Rows[i]["cVersionRemark"];
				if(orpRemark!=DBNull.Value)
					cVersionRemark=(string)orpRemark;
				
				// Existence is checked against the local snapshot taken before the loop, not
				// against rows inserted during it.
				if(lclVersion.Select("cVersionCode='"+cVersionCode+"'").Length>0)
				{
					UpdateVersion(cmd,cVersionCode,cVersionName,iVersionState,iSource,cVersionRemark);
				}
				else
				{
					InsertVersion(cmd,cVersionCode,cVersionName,iSource,cVersionRemark);
				}
			}

			return "";
		}

		/// <summary>
		/// Returns the self-defined (iSource=1) rows of the company data whose code does not appear
		/// in the group data, copied from an ArrayList into a DataRow array.
		/// </summary>
		private DataRow[] GetUnWantedVersion(DataSet groupVerData, DataSet companyVerData)
		{
			DataTable grpVersion=groupVerData.Tables[0];
			DataTable ctrVersion=companyVerData.Tables[0];
			DataRow[] companyVersion=ctrVersion.Select("iSource=1");
			
			System.Collections.ArrayList arrlist=new System.Collections.ArrayList();
			foreach(DataRow r in companyVersion)
			{
				string cVersionCode=(string)r["cVersionCode"];
				if(grpVersion.Select("cVersionCode='"+cVersionCode+"'").Length==0)
				{
					arrlist.Add(r);
				}
			}
			DataRow[] rows=new DataRow[arrlist.Count];
			arrlist.CopyTo(rows);
			return rows;
		}

		/// <summary>
		/// Opens no transaction of its own. An exception whose message contains "lock" anywhere
		/// past its first character becomes AppException "Making.5555"; any other exception is
		/// rethrown.
		/// </summary>
		public void DeleteVersion(string cVersionCode)
		{
			Transaction.Open();
			try
			{
				SqlCommand cmd=Transaction.NewCommand();
				cmd.CommandText="delete from BG_Version where cVersionCode=@cVersionCode";
				cmd.Parameters.Add("@cVersionCode",SqlDbType.NVarChar).Value=cVersionCode ?? "";
				cmd.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				if(e.Message.IndexOf("lock")>0)
					throw new AppException("Making.5555");
				else
					throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}

		/// <summary>
		/// Clears the parameters first because the same command is reused for every row. State is
		/// written as 0 and iSource as a literal. A null remark resets the column to its DEFAULT
		/// instead of binding a parameter.
		/// </summary>
		private void UpdateVersion(SqlCommand cmd,string cVersionCode, string cVersionName, short iVersionState, short iSource, string cVersionRemark)
		{
			cmd.Parameters.Clear();
			string sUpdate="update BG_Version set cVersionName=@cVersionName"
				+",iVersionState=0"
				+",iSource="+iSource+",";
			cmd.Parameters.Add("@cVersionName",SqlDbType.NVarChar).Value=cVersionName ?? "";
			if(cVersionRemark==null)
			{
				sUpdate+="cVersionRemark=DEFAULT";
			}
			else
			{
				sUpdate+="cVersionRemark=@cVersionRemark";
				cmd.Parameters.Add("@cVersionRemark",SqlDbType.NVarChar).Value=cVersionRemark;
			}
			sUpdate+=" where cVersionCode=@cVersionCode";
			cmd.Parameters.Add("@cVersionCode",SqlDbType.NVarChar).Value=cVersionCode ?? "";
			cmd.CommandText=sUpdate;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Turns every group-sourced version into a self-defined one, and requires an open SQL
		/// transaction.
		/// </summary>
		public void ConvertGroupVersionsToCustom()
		{
			if(!Transaction.IsSqlTransactionExist)
			{
				throw new AppException("ConvertGroupVersionsToCustom Needs SqlTransaction!",0);
			}
			SqlCommand cmd=Transaction.NewCommand();
			cmd.CommandText="update BG_Version set iSource=1 where iSource=0";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Clears the shared command's parameters before rebinding. Unlike UpdateVersion, a null
		/// remark is stored as an empty string rather than the column default.
		/// </summary>
		private void InsertVersion(SqlCommand cmd, string cVersionCode, string cVersionName, short iSource, string cVersionRemark)
		{
			cmd.Parameters.Clear();
			string sInsert="insert into BG_Version(cVersionCode,cVersionName,iVersionState,iSource,cVersionRemark) values("
				+"@cVersionCode,"
				+"@cVersionName"
				+",0,"+iSource+","
				+"@cVersionRemark)";
			cmd.Parameters.Add("@cVersionCode",SqlDbType.NVarChar).Value=cVersionCode ?? "";
			cmd.Parameters.Add("@cVersionName",SqlDbType.NVarChar).Value=cVersionName ?? "";
			cmd.Parameters.Add("@cVersionRemark",SqlDbType.NVarChar).Value=cVersionRemark ?? "";
			cmd.CommandText=sInsert;
			cmd.ExecuteNonQuery();
		}
	}
}
