/*
 * Builds display-ready control rules from the stored rule headers and wraps the rule switch,
 * status and delete operations for callers that expect string results. GetAllCtrlRule loads every
 * rule header and every archive once. For each header it looks up the design caliber, item name
 * and target group name, then joins archive names with "+" into DesignCaliberKeyName and
 * CaliberKeyName. The remaining methods pass their arguments to CtrlRulesMasterAccess on the same
 * login and transaction. They turn failures into strings rather than exceptions, so callers must
 * test the returned text.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using SELSARO.U8.Budget.BO;
using SELSARO.U8.Budget.SystemFramework;
namespace SELSARO.U8.Budget.Access
{
	public class ControlRuleAccess:AccessBase
	{

		public ControlRuleAccess(LoginData objLogin,TransactionWrapper objTrans):base(objLogin,objTrans){}
		/// <summary>
		/// 获得所有的控制规则
		/// </summary>
		/// <returns>控制规则对象集合</returns>
		public CtrlRuleCollection GetAllCtrlRule()
		{
			try
			{
				// All headers and the full archive collection are fetched once before the loop,
				// and every rule's key-to-name lookups below go through this one
				// archiveCollection.
				CtrlRulesMasterCollection ctrlRulesMasterCollection=new CtrlRulesMasterAccess(GetLoginData(),Transaction).GetCtrlRulesMasters();
				CaliberArchiveAccessFactory caliberArchiveAccessFactory=new CaliberArchiveAccessFactory(GetLoginData(),Transaction);//档案信息
				ArchiveCollection archiveCollection=caliberArchiveAccessFactory.GetArchives();
				CtrlRuleCollection ctrlRuleCollection=new CtrlRuleCollection();//控制规则集合
				
				foreach(CtrlRulesMaster ctrlRulesMaster in ctrlRulesMasterCollection)
				{
					CtrlRule ctrlRule=new CtrlRule();//控制规则对象
					//根据科目编码获取其设计口径
					ArrayList designCaliberKey=new FormAccess(GetLoginData(),Transaction).GetTheSameCaliberKey(ctrlRulesMaster.ItemCode,ctrlRulesMaster.TargetGroup);
					ArchiveCollection archiveCollectionForm=new ArchiveCollection();
					foreach(string tempKey in designCaliberKey)
					{
						archiveCollectionForm.Add(archiveCollection[tempKey]);
					}
					// There are three slots to match DesignCaliberKey1..3, and unused slots stay
					// as empty strings so later code can skip them.
					string[] designCaliberKeyArray={"","",""};
					string[] designCaliberKeyNameArray={"","",""};
					for(int i=0;i<archiveCollectionForm.Count;i++)
					{
						designCaliberKeyArray[i]=((Archive)archiveCollectionForm.Values[i]).Key;
						designCaliberKeyNameArray[i]=((Archive)archiveCollectionForm.Values[i]).Name;
					}
					ctrlRule.DesignCaliberKey1=designCaliberKeyArray[0];
					ctrlRule.DesignCaliberKey2=designCaliberKeyArray[1];
					ctrlRule.DesignCaliberKey3=designCaliberKeyArray[2];
					// Each non-empty name is prefixed with "+", so names "A" and "B" give "+A+B",
					// and the leading "+" is stripped below to leave "A+B".
					for(int n=0;n<3;n++)
					{
						if(designCaliberKeyNameArray[n]!="")
						{
							ctrlRule.DesignCaliberKeyName=ctrlRule.DesignCaliberKeyName+"+"+designCaliberKeyNameArray[n];
						}
					}
					// If no design caliber name was added, the property is set to an empty string
					// instead of being left null or empty.
					if(ctrlRule.DesignCaliberKeyName!=""&&ctrlRule.DesignCaliberKeyName!=null)
					{
						ctrlRule.DesignCaliberKeyName=ctrlRule.DesignCaliberKeyName.Remove(0,1);
					}
					else
						ctrlRule.DesignCaliberKeyName="";
					ctrlRule.ID=ctrlRulesMaster.ID;
					ctrlRule.ItemCode=ctrlRulesMaster.ItemCode;
					// The item and the target group are each loaded by their own query per rule,
					// using the header's ItemCode and TargetGroup.
					Item item=new ItemAccess(GetLoginData(),Transaction).GetItem(ctrlRulesMaster.ItemCode);//根据编码查找科目
					ctrlRule.ItemName=item.ItemName;
					ctrlRule.StartCtrl=ctrlRulesMaster.StartCtrl;
					ctrlRule.TargetGroup=ctrlRulesMaster.TargetGroup;
					//根据目标组查找目标组对象
					ctrlRule.TargetGroupName=new TargetAccess(GetLoginData(),Transaction).GetTargetGroup(ctrlRule.TargetGroup).Name;
					
					ctrlRule.CaliberKey1=ctrlRulesMaster.CaliberKey1;
					ctrlRule.CaliberKey2=ctrlRulesMaster.CaliberKey2;
					ctrlRule.CaliberKey3=ctrlRulesMaster.CaliberKey3;
					// Each non-empty caliber key that exists in archiveCollection adds its name
					// plus a trailing "+". Keys that are blank or not found add nothing.
					if(ctrlRulesMaster.CaliberKey1!="")
					{
						if(archiveCollection.Contains(ctrlRulesMaster.CaliberKey1))
						{
							ctrlRule.CaliberKeyName=ctrlRule.CaliberKeyName+archiveCollection[ctrlRulesMaster.CaliberKey1].Name+"+";
						}
					}
					if(ctrlRulesMaster.CaliberKey2!="")
					{
						if(archiveCollection.Contains(ctrlRulesMaster.CaliberKey2))
						{
							ctrlRule.CaliberKeyName=ctrlRule.CaliberKeyName+archiveCollection[ctrlRulesMaster.CaliberKey2].Name+"+";
						}
					}
					if(ctrlRulesMaster.CaliberKey3!="")
					{
						if(archiveCollection.Contains(ctrlRulesMaster.CaliberKey3))
						{
							ctrlRule.CaliberKeyName=ctrlRule.CaliberKeyName+archiveCollection[ctrlRulesMaster.CaliberKey3].Name+"+";
						}
					}
					// This drops the trailing "+", so "A+B+" becomes "A+B". If no name was
					// appended and the property is still null, it becomes an empty string.
					if(ctrlRule.CaliberKeyName!=null)
					{
						ctrlRule.CaliberKeyName=ctrlRule.CaliberKeyName.Remove(ctrlRule.CaliberKeyName.Length-1,1);
					}
					else
						ctrlRule.CaliberKeyName="";
					ctrlRule.Stamp=ctrlRulesMaster.Stamp;
					ctrlRuleCollection.Add(ctrlRule);
				}
				return ctrlRuleCollection;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// 开启/屏蔽控制规则
		/// </summary>
		/// <param name="cItemCode">科目编码</param>
		/// <param name="cTargetGroup">目标组</param>
		/// <param name="bStart">开始</param>
		/// <param name="tStamp">戳</param>
		/// <returns>开启/屏蔽结果</returns>
		public string SetCtrlRuleStart(string cItemCode,string cTargetGroup,string bStart,string tStamp)
		{
			try
			{
				// The update result string from CtrlRulesMasterAccess is returned unchanged.
				return new CtrlRulesMasterAccess(GetLoginData(),Transaction).StartCtrlUpdate(cItemCode,cTargetGroup,bStart,tStamp);
			}
			catch(Exception ex)
			{
				// Failures come back as text prefixed with "Err:" instead of being thrown.
				return "Err:" +  ex.Message;
			}
		}

		/// <summary>
		/// 判断控制规则是否已启用
		/// </summary>
		/// <param name="cItemCode">科目编码</param>
		/// <param name="cTargetGroup">目标组</param>
		/// <returns>已启用/未启用/不存在</returns>
		public string IsCtrlRuleStart(string cItemCode,string cTargetGroup)
		{
			try
			{
				CtrlRulesMaster ctrlRulesMaster=new CtrlRulesMasterAccess(GetLoginData(),Transaction).GetCtrlRulesMaster(cItemCode,cTargetGroup);
				// There are three outcomes: "true" or "false" when the header exists, and an
				// "Err:" message when no header matches the item code and target group.
				if(ctrlRulesMaster!=null)
				{
					if(ctrlRulesMaster.StartCtrl)
					{
						return "true";
					}
					return "false";
				}
				return "Err:该条控制规则不存在！";
			}
			catch(Exception ex)
			{
				return "Err:" + ex.Message;
			}
		}
		/// <summary>
		/// 删除控制规则
		/// </summary>
		/// <param name="cItemcode">科目编码</param>
		/// <param name="cTargetGroup">目标组</param>
		/// <param name="tStamp">戳</param>
		/// <returns>删除结果</returns>
		public string DelCtrlRule(string cItemcode,string cTargetGroup,string tStamp,bool IsDelSubject)
		{
			try
			{
				new CtrlRulesMasterAccess(GetLoginData(),Transaction).Delete(cItemcode,cTargetGroup,tStamp,IsDelSubject);
				// Success is reported as the literal "true". A failure returns the bare exception
				// message with no "Err:" prefix.
				return "true";
			}
			catch(Exception ex)
			{
				return ex.Message;
			}
		}
	}
}
