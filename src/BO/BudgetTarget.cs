using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A budget target (BG_Target with its name row BG_Target_Res): code, name and alias. The first two
	/// characters of the code are its dimensions: the first the period ('B' this period), the second
	/// the kind of figure ('1' budget, '2' actual); the name starts with the names of both.
	/// </summary>
	public class BudgetTarget
	{
		private string mCode;
		private string mName;
		private string mAlias;

		public string Code { get { return mCode; } set { mCode = value; } }
		public string Name { get { return mName; } set { mName = value; } }
		public string Alias { get { return mAlias; } set { mAlias = value; } }

		/// <summary>The code of a target's group: the last three characters of the target's code.</summary>
		public static string GetTargetGroupCode(string targetCode)
		{
			return targetCode.Substring(targetCode.Length - 3, 3);
		}

		/// <summary>A target of this period: dimension 1 is 'B'.</summary>
		public bool IsCurPeriod
		{
			get { return mCode != null && mCode.Length > 0 && mCode[0] == 'B'; }
		}

		/// <summary>A budget figure: dimension 2 is '1'.</summary>
		public bool IsBudget
		{
			get { return mCode != null && mCode.Length > 1 && mCode[1] == '1'; }
		}

		/// <summary>The name of the value of dimension 1 or 2 in the code, "" for a value without one.</summary>
		public string GetDimensionalityName(int dimension)
		{
			char value = mCode[dimension - 1];
			if (dimension == 1)
				return value == 'B' ? "本期" : "";
			switch (value)
			{
				case '1':
					return "预算";
				case '2':
					return "实际";
				default:
					return "";
			}
		}
	}
}
