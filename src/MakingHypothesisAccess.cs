/*
 * Stores and reads the hypothesis values of a form, keyed by version, form and organization code,
 * in BG_FormHypothesisValue. Saving replaces the stored rows for the key of the first value in the
 * collection with all of the given values, inside one transaction. Reading returns the rows for
 * one key. Both methods reuse the cmd field.
 */
using System;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO.MakingData;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 保存提交时的假设
	/// </summary>
	public class MakingHypothesisAccess:AccessBase
	{
		/// <summary>
		/// Shared by both methods; each call assigns a new command from the transaction before
		/// using it.
		/// </summary>
		private SqlCommand cmd;

		public MakingHypothesisAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans)
		{

		}

		public void SaveHypothesisWhenSubmit(FormHypothesisValueCollection objs)
		{
			// With no values there is no key to delete by, so nothing is opened or changed.
			if(objs.Count==0)
				return;
			
			try
			{
				Transaction.Open();
				Transaction.Begin();
				cmd=Transaction.NewCommand();
				//先把之前的都删除掉
				string str ="delete from BG_FormHypothesisValue where cVersionCode = @cVersionCode and cFormCode = @cFormCode and cOrganCode = @cOrganCode\n";
				cmd.CommandText = str;
				// Only the first value's key is deleted, so rows for any other key present in the
				// collection are added to without their old rows being removed.
				cmd.Parameters.AddWithValue("@cVersionCode",objs[0].VersionCode);
				cmd.Parameters.AddWithValue("@cFormCode",objs[0].FormCode);
				cmd.Parameters.AddWithValue("@cOrganCode",objs[0].OrganCode);
				cmd.ExecuteNonQuery();
				//插入新记录
				string str1 = "insert into BG_FormHypothesisValue values(newid(),@cFormCode,@cHypCode,@cOrganCode,@cVersionCode,@fHypValue)";
				cmd.CommandText = str1;
				foreach(FormHypothesisValue hyp in objs)
				{
					// Parameters are cleared on every pass so each insert uses only the current
					// value's five parameters.
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@cVersionCode",hyp.VersionCode);
					cmd.Parameters.AddWithValue("@cFormCode",hyp.FormCode);
					cmd.Parameters.AddWithValue("@cOrganCode",hyp.OrganCode);
					cmd.Parameters.AddWithValue("@cHypCode",hyp.HypCode);
					cmd.Parameters.AddWithValue("@fHypValue",hyp.HypValue);
					cmd.ExecuteNonQuery();
				}
				Transaction.Commit();
			}
			catch(Exception e)
			{
				Transaction.RollBack();
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
		}

		public FormHypothesisValueCollection ReadHypothesisWhenSubmitAfter(string versionCode, string formCode,string organCode)
		{
			Transaction.Open();
			try
			{
				FormHypothesisValueCollection objs = new FormHypothesisValueCollection();
				string str ="select * from BG_FormHypothesisValue where cVersionCode = @cVersionCode and cFormCode = @cFormCode and cOrganCode = @cOrganCode\n";
				cmd=Transaction.NewCommand();
				cmd.CommandText = str;
				cmd.Parameters.AddWithValue("@cVersionCode",versionCode);
				cmd.Parameters.AddWithValue("@cFormCode",formCode);
				cmd.Parameters.AddWithValue("@cOrganCode",organCode);
				SqlDataReader dr = cmd.ExecuteReader();
				while(dr.Read())
				{
					FormHypothesisValue obj = BindHypothesis(dr);
					// A value is added only if the collection does not already report it as
					// contained.
					if(!objs.Contains(obj))
						objs.Add(obj);
				}
				dr.Close();
				return objs;
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				Transaction.Close();
			}
			
		}

		private FormHypothesisValue BindHypothesis(SqlDataReader dr)
		{
			FormHypothesisValue obj = new FormHypothesisValue();			
			obj.VersionCode = Convert.ToString(dr["cVersionCode"]);
			obj.FormCode = Convert.ToString(dr["cFormCode"]);
			obj.OrganCode = Convert.ToString(dr["cOrganCode"]);
			obj.HypCode = Convert.ToString(dr["cHypCode"]);
			obj.HypValue = Convert.ToDouble(dr["fHypValue"]);
			return obj;
		}
	}
}
