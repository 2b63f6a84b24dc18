/*
 * Turns rows of a SqlDataReader given at construction into budget objects. The two
 * BindItemTargetGroup methods read every remaining row and close the reader when done, even on
 * failure, while BindFormConstitute maps only the row the reader is on and leaves it open.
 */
using System.Data.SqlClient;
using SELSARO.U8.Budget.SystemFramework;
using SELSARO.U8.Budget.BO;
using System.Collections;


namespace SELSARO.U8.Budget.Access
{
        /// <summary>
        /// 把数据提取到对象的类
        /// </summary>
		public class FormDataBinder
		{
			/// <summary>
			/// Once a BindItemTargetGroup call closes this reader, this binder cannot read from it
			/// again.
			/// </summary>
			private SqlDataReader dr;
			
			public FormDataBinder(SqlDataReader dr)
			{
				this.dr = dr;
			}

			/// <summary>
			/// 结合 专门为实现预算控制规则需要来生成
			/// [形态代码-(科目/项目)-预算方式 :预算目标组]
			/// </summary>
			public ItemTargetGroupCollection BindItemTargetGroup()
			{
				ItemTargetGroupCollection objs = new ItemTargetGroupCollection();

				try
				{
					while (dr.Read())
					{
						ItemTargetGroup obj = new ItemTargetGroup();
						obj.ItemCode = dr["cItemCode"].ToString();
						obj.TargetGroup = dr["cTargetGroup"].ToString();
						// The casts need iPeriodType to be a smallint and bInput a bit column; a
						// database null in either throws InvalidCastException.
						obj.PeriodType = BGEnum.ToPeriodType((short)dr["iPeriodType"]);
						obj.IsInput = (bool)dr["bInput"];
						// 加入预算科目/项目表的Collection中
						objs.Add(obj);
					}

					return objs;
				}
				finally
				{
					dr.Close();
				}
			}

            /// <summary>
			/// 结合 专门为实现预算控制规则需要来生成
			/// [形态代码-(科目/项目)-预算方式 :预算目标组]
			/// </summary>
			public void BindItemTargetGroup(out Hashtable htFormCodes, out ItemTargetGroupCollection objs)
			{
				objs = new ItemTargetGroupCollection();
                htFormCodes = new Hashtable();

				try
				{
					while (dr.Read())
					{
						ItemTargetGroup obj = new ItemTargetGroup();
                        obj.ItemCode = dr["cItemCode"].ToString();
						obj.TargetGroup = dr["cTargetGroup"].ToString();
						obj.PeriodType = BGEnum.ToPeriodType((short)dr["iPeriodType"]);
						obj.IsInput = (bool)dr["bInput"];
                        string formCode = dr["cFormCode"].ToString();
                        // Hashtable.Add throws on a repeated HashKey, so two rows giving the same
                        // key stop the read.
                        htFormCodes.Add(obj.HashKey, formCode);
						objs.Add(obj);
					}
				}
				finally
				{
					dr.Close();
				}
			}

			/// <summary>
			/// 取得一笔表单组成对象
			/// </summary>
			public FormConstitute BindFormConstitute(Form form)
			{
				FormConstitute obj = new FormConstitute();
				// The caller must already have called Read; nothing here advances or closes the
				// reader.
				obj.ItemCode = dr["cItemCode"].ToString();
				obj.TargetCode = dr["cTargetCode"].ToString();
				obj.PeriodType = BGEnum.ToPeriodType((short)dr["iPeriodType"]);

				foreach (string caliberKey in form.CaliberKeys)
				{
					FormCaliber formCaliber = new FormCaliber();
					formCaliber.CaliberKey = caliberKey;
					// Each caliber key of the form is read from the column named "Archive."
					// followed by that key.
					formCaliber.CaliberCode = dr["Archive." + caliberKey].ToString();
					obj.Calibers.Add(formCaliber);
				}

				return obj;
			}
		}
    }
