using System;
using System.Collections.Generic;

namespace SELSARO.U8.Budget.SystemFramework.Resources
{
	/// <summary>
	/// The message texts behind the keys the access classes put in ShareString or in their data
	/// ("Making.5555", "System.Source.Custom", ...). A key with no text comes back as it is;
	/// arguments fill the text's {0}, {1} ... places.
	/// </summary>
	public static class BudgetResMgr
	{
		private static readonly Dictionary<string, string> mTexts = new Dictionary<string, string>
		{
			{ "Making.5001", "以下单位的预算表尚未审核，不能发布：" },
			{ "Making.5003", "版本中已有上报的预算表，不能删除版本数据。" },
			{ "Making.5006", "所选预算表中有已上报的数据，不能撤消。" },
			{ "Making.5009", "预算版本不存在。" },
			{ "Making.5012", "所选预算表尚未全部审核。" },
			{ "Making.5029", "该单位的预算表已经上报，不能删除其数据。" },
			{ "Making.5101", "预算数值超出了允许的范围。" },
			{ "Making.5554", "预算表的状态已被改变，操作没有完成。" },
			{ "Making.5555", "正有其他用户编制指定的预算表，请稍候重新发起操作。" },
			{ "Making.5609", "取消审核" },
			{ "Organ.Title", "预算机构" },
			{ "Making.5612", "请刷新后重试。" },
			{ "Making.FormState3", "已审核" },
			{ "System.Err.Delete", "记录不存在或已被他人修改。" },
			{ "System.Err.HasChild", "存在下级，不能删除。" },
			{ "System.Err.Insert", "编码已经存在，不能增加。" },
			{ "System.Source.Custom", "自定" },
			{ "System.Source.Down", "下发" }
		};

		public static string GetResString(string key)
		{
			string text;
			return mTexts.TryGetValue(key, out text) ? text : key;
		}

		public static string GetResString(string key, string[] args)
		{
			string text = GetResString(key);
			return args == null || args.Length == 0 ? text : string.Format(text, args);
		}
	}
}
