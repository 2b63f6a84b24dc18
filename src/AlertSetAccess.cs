/*
 * Reads and writes alert rules stored across BG_Alert, BG_AlertItem (item/target codes per rule)
 * and BG_AlertUser (one row per user and alert mode). The private GetAlertFormulas reads the rule
 * rows ordered by iOrder and then fills each rule's items and users through GetAlertItems and
 * GetAlertUsers; GetAlertUsers in turn looks up display names through GetUserName. ValidityData
 * checks a batch against the stored rules and the control rules, and Update writes such a batch in
 * one serializable transaction. A non-empty Stamp marks a rule already stored, an empty one a new
 * rule. DeleteAlertFormula removes a rule's rows from all three tables.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.BO.Alert;
using SELSARO.U8.Budget.SystemFramework;

namespace SELSARO.U8.Budget.Access
{
	/// <summary>
	/// 预警的数据访问层
	/// </summary>
	public class AlertSetAccess : AccessBase
	{

		//参数定义
		private const string AlertID_Parm="@cAlertID";
		/// <summary>
		/// Parameter names used in the parameterized queries; the index-suffixed delete parameters
		/// are also built from AlertID_Parm.
		/// </summary>
		private const string Order_Parm="@iOrder";
		private const string Message_Parm="@cMessage";
		private const string Expr_Parm="@cExpr";
		private const string RealTime_Parm="@RealTime";
		private const string Stamp_Parm="@tStamp";
		private const string UserCode_Parm="@cUserCode";
		private const string AlertMode_Parm="@cAlertMode";
		private const string ItemCode_Parm="@cItemCode";
		private const string TargetCode_Parm = "@cTargetCode";

		//字段的定义
		private const string AlertID_Field="cAlertID";
		/// <summary>
		/// Column names read back from the data readers; the names must match the select lists
		/// below, including the tStamp alias.
		/// </summary>
		private const string Order_Field="iOrder";
		private const string Message_Field="cMessage";
		private const string Expr_Field="cExpr";
		private const string RealTime_Field="bRealTime";
		private const string Stamp_Field="tStamp";
		private const string UserCode_Field="cUserCode";
		private const string AlertMode_Field="cAlertMode";
		private const string ItemCode_Field="cItemCode";
		private const string TargetCode_Field = "cTargetCode";

		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="objLogin">LoginData</param>
		/// <param name="objTrans">TransactionWrapper</param>
		public AlertSetAccess(LoginData objLogin,TransactionWrapper objTrans)
			:base(objLogin,objTrans)
		{}

		/// <summary>
		/// 返回所有的预警规则
		/// </summary>
		public AlertFormulas GetAlertFormulas()
		{
			// Empty codes with bGetAll true mean no join and no filter, so every rule is returned.
			return GetAlertFormulas("","",true);
		}

		/// <summary>
		/// 返回项目编码 和 对象编码 对应的预警规则集
		/// </summary>
		/// <param name="cItemCode">项目编码</param>
		/// <param name="cTargetCode">目标对象编码</param>
		/// <returns></returns>
		public AlertFormulas GetAlertFormulas(string cItemCode, string cTargetCode)
		{
			// Passing false adds the join on BG_AlertItem, so only rules with a matching
			// item/target row come back.
			return GetAlertFormulas(cItemCode, cTargetCode, false);
		}


		/// <summary>
		/// 读取用户名称
		/// </summary>
		/// <param name="userCode">用户代码</param>
		/// <returns>用户名称</returns>
		private string GetUserName(string userCode)
		{
			// Any failure while loading users is swallowed and turned into an empty name, so a
			// lookup problem never stops the caller's read.
			try
			{
				UserAccess access = new UserAccess(GetLoginData(), Transaction);
				// The whole user list is loaded on every call, so GetAlertUsers makes this query
				// once per assigned user.
				UserCollection users = access.GetUsers();
				if(users.Count>0)
				{
					if(users.Contains(userCode))
					{
						return users[userCode].UserName;
					}
					else
					{
						return "";
					}
				}
				else
				{
					return "";
				}
			}
			catch(Exception)
			{
				//如果给出错误的话 ，返回""
				return "";
			}
		}

		/// <summary>
		/// 读取某个预警编码对应的所有预警项目集
		/// </summary>
		/// <param name="sAlertID">预警编码</param>
		/// <returns>预警项目集</returns>
		public AlertItems GetAlertItems(string sAlertID)
		{
			SqlCommand cmd=null;
			Transaction.Open();
			try
			{
                string strSql = "select cItemCode,cTargetCode from BG_AlertItem where cAlertID=" + AlertID_Parm;
				cmd = Transaction.NewCommand();
				cmd.CommandText = strSql;
				cmd.CommandType = CommandType.Text;
				// A null alert ID is sent as an empty string rather than DBNull, so it matches
				// only rows whose ID is empty.
				cmd.Parameters.AddWithValue(AlertID_Parm, sAlertID ?? "");
				SqlDataReader reader = cmd.ExecuteReader();

				AlertItems items = new AlertItems(sAlertID);
				while(reader.Read())
				{
					AlertItem item = new AlertItem();
					item.ItemCode = reader[ItemCode_Field].ToString();
					item.TargetCode = reader[TargetCode_Field].ToString();
					items.Add(item);
				}
				// The reader is closed before returning so the connection is free for the next
				// command on the same transaction.
				reader.Close();

				return items;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
        }

        /// <summary>
        /// 验证更新
        /// </summary>
        /// <param name="formulas"></param>
        public void ValidityData(AlertFormulas formulas)
        {
            //判断是否存在-是否时间戳一致
            AlertFormulas f = GetAlertFormulas();
            foreach (AlertFormula item in formulas)
            {
                // Only rules that carry a stamp were read from the database earlier; if such a
                // rule's ID is no longer stored, it was deleted in the meantime.
                if (item.Stamp != null && item.Stamp != "")
                {
                    if (!f.Contains(item.AlertID))
                    {
                        throw new Exception("当前预警规则已经删除!");
                    }
                }
            }

            //验证 公式中的项目编码 是否在 预定义的项目中存在
            CtrlRulesMasterCollection coll = new CtrlRulesMasterAccess(GetLoginData(), Transaction).GetCtrlRulesMasters();
            foreach (AlertFormula item in formulas)
            {
                foreach (AlertItem alertItem in item.Items)
                {
                    bool hasExist = false;
                    foreach (CtrlRulesMaster master in coll)
                    {
                        // The check passes when the control rule's code starts with the alert item
                        // code, e.g. item "10" matches master "1001". An empty item code matches
                        // any master, because IndexOf of an empty string returns 0.
                        if (master.ItemCode.IndexOf(alertItem.ItemCode) == 0)
                        {
                            hasExist = true;
                            break;
                        }
                    }
                    if (!hasExist)
                    {
                        throw new Exception("当前预警规则公式中的项目编码（" + alertItem.ItemCode + "）在控制规则中不存在！");
                    }
                }
            }

            //组合键值 （预警信息+表达式）
            Hashtable hash = new Hashtable();
            // Key combines message and expression; Hashtable.Add throws if two stored rules
            // already share a Key.
            foreach (AlertFormula item in f)
            {
                hash.Add(item.Key, item);
            }
            foreach (AlertFormula item in formulas)
            {
                //判断组合键(预警信息 + 表达式)是否相同-不相同可以更改保存-true为相同
                if (hash.Contains(item.Key))
                {
                    // An empty stamp means a new rule, so any stored rule with the same message
                    // and expression is a duplicate.
                    if (item.Stamp.ToString() == "")
                    {
                        throw new Exception("预警规则已经存在，预警信息+表达式重复");
                    }
                    else
                    {
                        // For an existing rule, the key clash is allowed only when the stored rule
                        // with that key is the same rule being edited.
                        AlertFormula c = (AlertFormula)hash[item.Key];
                        //判断因此重复的键值是否是本条记录的键值,如果是且时间水印不为空则可以更新
                        if (c.AlertID != item.AlertID)
                        {
                            throw new Exception("预警规则已经存在，预警信息+表达式重复");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 更新预警规则集
        /// </summary>
        /// <param name="formulas">预警规则集</param>
        public void Update(AlertFormulas formulas)
        {

            // Serializable isolation keeps the rows read and written by the batch locked until
            // Commit or RollBack.
            Transaction.Open();//开启事物
            Transaction.Begin(IsolationLevel.Serializable);
            SqlCommand cmd=null;

            try
            {
                cmd = Transaction.NewCommand();
                // All statements for all rules are collected into one batch, separated by spaces,
                // and run with a single ExecuteNonQuery.
                StringBuilder strb=new StringBuilder(1000);

                foreach(AlertFormula alert in formulas)
                {                    
                    string bRealTime=(alert.IsRealTime)?"1":"0";
                    string cMessage = alert.Message;
                    // Single quotes are doubled because the values are placed inside quoted
                    // literals in the SQL text.
                    cMessage = cMessage.Replace("'", "''");
                    string cExpr = alert.Expression;
                    cExpr = cExpr.Replace("'", "''");
                    string cAlertID = (alert.AlertID ?? "").Replace("'", "''");
                    // A stored rule has its item and user rows deleted first and its BG_Alert row
                    // updated, so the inserts below fully replace them; a new rule gets a BG_Alert
                    // insert instead. iOrder is not written on either path.
                    if(alert.Stamp!="")
                    {
						strb.Append("delete from BG_AlertItem where cAlertID='"+ cAlertID +"'" + " ");
						strb.Append("delete from BG_AlertUser where cAlertID='"+ cAlertID +"'" + " ");
						strb.Append("update BG_Alert set cMessage='"+ cMessage +"'"+",");
						strb.Append("cExpr='"+ cExpr+"'"+",");
						strb.Append("bRealTime='"+ bRealTime +"'"+" ");
						strb.Append("where cAlertID='"+ cAlertID +"'"+" ");
                    }
                    else
                    {
                        strb.Append("insert into BG_Alert(cAlertID,cMessage,cExpr,bRealTime)values(");
						strb.Append("'"+ cAlertID +"',");
						strb.Append("'"+ cMessage +"',");
						strb.Append("'"+ cExpr+"',");
						strb.Append(bRealTime +")" + " ");
                    }

                    //插入人员预定义表
                    AlertUsers alertUsers=alert.Users;
                    // One BG_AlertUser row is written per user and mode, e.g. two users with two
                    // modes each give four rows.
                    foreach(AlertUser user in alertUsers)
                    {
                        AlertModes modeColl=user.AlertModes;
                        string cUserCode = (user.UserCode ?? "").Replace("'", "''");
						foreach(string mode in modeColl)
						{
							string cAlertMode = (mode ?? "").Replace("'", "''");
							strb.Append("insert into BG_AlertUser(cAlertID,cUserCode,cAlertMode)values(");
							strb.Append("'"+ cAlertID +"',");
							strb.Append("'"+ cUserCode +"'"+",");
							strb.Append("'"+ cAlertMode +"'"+")" + " ");
						}
                    }

                    //插入项目预定义表
                    AlertItems alertItems=alert.Items;
                    foreach(AlertItem item in alertItems)
                    {
						//cItemCode cTargetCode' 加引号处理特殊符号
						string cItemCode = item.ItemCode.Replace("'", "''");
						string cTargetCode = item.TargetCode.Replace("'", "''");
						strb.Append("insert into BG_AlertItem(cAlertID,cItemCode,cTargetCode)values(");
						strb.Append("'"+ cAlertID +"',");
						strb.Append("'" + cItemCode +"'"+",");
						strb.Append("'" + cTargetCode + "'"+")" + " ");
                    }

                }

                cmd.CommandType=CommandType.Text;
                cmd.CommandText = strb.ToString();
                // Because the whole batch runs inside the transaction, a failure in any statement
                // is rolled back together with the rest.
                cmd.ExecuteNonQuery();

                //提交事务
                Transaction.Commit();
            }
            catch(SqlException sex)
            {
                //截断字符的会判读错误
                if(sex.Message.IndexOf("截断字符串")>-1)
                {
                    // A SqlException whose message contains the truncation text is reported with
                    // the column limits: 500 characters for the message and 4000 for the
                    // expression.
                    Transaction.RollBack();
                    throw new Exception("因为预警信息超过500个字符\n或预警表达式超过4000个字符");
                }
                else
                {
                    Transaction.RollBack();
                    throw new Exception(sex.Message);
                }
            }
            catch(Exception ex)
            {
                //回滚
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

        /// <summary>
        /// 删除预警
        /// </summary>
        /// <param name="alertIds">预警编码集合</param>
        public void DeleteAlertFormula(string[] alertIds)
        {
            Transaction.Open();
            Transaction.Begin(IsolationLevel.Serializable);
            SqlCommand cmd = null;
            try
            {
                StringBuilder strb = new StringBuilder(500);
                cmd = Transaction.NewCommand();
                int index = 0;
                foreach (string id in alertIds)
                {
                    // Each ID gets its own numbered parameter, e.g. @cAlertID0 and @cAlertID1, so
                    // one batch can delete several rules.
                    string parm = AlertID_Parm + index++;
                    cmd.Parameters.AddWithValue(parm, id ?? "");
                    // Item and user rows are deleted before the BG_Alert row of the same ID.
                    strb.Append("delete from BG_AlertItem where cAlertID=" + parm + " ");
                    strb.Append("delete from BG_AlertUser where cAlertID=" + parm + " ");
                    strb.Append("delete from BG_Alert where cAlertID=" + parm + " ");
                }

                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strb.ToString();
                cmd.ExecuteNonQuery();

                //提交事务
                Transaction.Commit();

            }
            catch (Exception ex)
            {
                //回滚
                Transaction.RollBack();
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }

        }

        /// <summary>
        /// 读取某个预警规则编码对应的赋予的用户的集合
        /// </summary>
        /// <param name="sAlertID">预警规则编码</param>
        /// <returns>赋予用户的集合</returns>
		public AlertUsers GetAlertUsers(string sAlertID)
		{
			SqlCommand cmd=null;
			Transaction.Open();
			try
			{
                string strSql = "select cUserCode,cAlertMode from BG_AlertUser where cAlertID=" + AlertID_Parm;
				cmd=Transaction.NewCommand();
				cmd.CommandType=CommandType.Text;
				cmd.CommandText=strSql;
				cmd.Parameters.AddWithValue(AlertID_Parm, sAlertID ?? "");
				SqlDataReader reader=cmd.ExecuteReader();

				AlertUsers users=new AlertUsers(sAlertID);
				// Rows are grouped by user code: rows (u1, A) and (u1, B) give one AlertUser u1
				// whose modes are A and B.
				while(reader.Read())
				{
					string sUserCode=reader[UserCode_Field].ToString();
					AlertUser user;
					if(users.Contains(sUserCode))
						user=users[sUserCode];
					else
					{
						user=new AlertUser();
						user.UserCode=sUserCode;
						users.Add(user);
					}
					user.AlertModes.Add(reader[AlertMode_Field].ToString());
				}
				reader.Close();

				//补充用户名信息
				foreach(AlertUser user in users)
				{
					// Names are filled in after the reader is closed, since GetUserName runs its
					// own query through the same transaction.
					user.UserName=GetUserName(user.UserCode);
				}

				return users;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				Transaction.Close();
			}
		}


        /// <summary>
        /// 读取某个预警规则编码对应的预警规则
        /// </summary>
        /// <param name="cItemCode">项目编码</param>
        /// <param name="cTargetCode">目标对象编码</param>
        /// <param name="bGetAll">是否全部，默认true所有规则</param>
        /// <returns>预警规则</returns>
        private AlertFormulas GetAlertFormulas(string cItemCode, string cTargetCode, bool bGetAll)
        {
            SqlCommand cmd = null;
            Transaction.Open();
            try
            {
                //在MATMASTER 这个视图倒置timestamp字段取不回，到导致预警规则保存的时间水印为空
                string sql = "select BG_Alert.cAlertID,iOrder,cMessage,cExpr,bRealTime,CONVERT(nvarchar, CONVERT(money,tstamp),2) AS tStamp from BG_Alert";
                if (!bGetAll)
                {
                    // The filter is reversed from a usual LIKE: the passed code must start with
                    // the stored code, e.g. stored "1001" matches a passed "100101". The target
                    // code must match exactly.
                    sql += " inner join BG_AlertItem on BG_Alert.cAlertID=BG_AlertItem.cAlertID where " + ItemCode_Parm + " like cItemCode+'%' and cTargetCode=" + TargetCode_Parm;
                }
                sql += " order by iOrder";

                Transaction.Open();


                cmd = Transaction.NewCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                if (!bGetAll)
                {
                    cmd.Parameters.AddWithValue(ItemCode_Parm, cItemCode ?? "");
                    cmd.Parameters.AddWithValue(TargetCode_Parm, cTargetCode ?? "");
                }
                SqlDataReader reader = cmd.ExecuteReader();

                //添加预警规则
                AlertFormulas alerts = new AlertFormulas();

                // Each row becomes one AlertFormula; bRealTime is converted to bool and iOrder to
                // int.
                while (reader.Read())
                {
                    AlertFormula alert = new AlertFormula();
                    alert.AlertID = reader[AlertID_Field].ToString();
                    alert.Order = System.Convert.ToInt32(reader[Order_Field]);
                    alert.Message = reader[Message_Field].ToString();
                    alert.Expression = reader[Expr_Field].ToString();
                    alert.IsRealTime = System.Convert.ToBoolean(reader[RealTime_Field]);
                    alert.Stamp = reader[Stamp_Field].ToString();
                    alerts.Add(alert);
                }
                reader.Close();

                //添加赋予用户&预警项目

                foreach (AlertFormula alert in alerts)
                {
                    // Items and users are loaded per rule after the reader is closed, costing two
                    // more queries per rule.
                    alert.Items = GetAlertItems(alert.AlertID);
                    alert.Users = GetAlertUsers(alert.AlertID);
                }

                return alerts;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Transaction.Close();
            }
        }

	}

}
