using System;
using SELSARO.U8.Budget.SystemFramework;
using static SELSARO.U8.Budget.BO.BGEnum;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// The coding rule of an object (a row of BG_CodeRule): its key and name and the rule, one digit
	/// per grade giving the length of that grade's part of a code ("142222": a first-grade code is 1
	/// character long, a second-grade one 1+4, a third-grade one 1+4+2, ...). A code of a lower grade
	/// starts with the code of its parent.
	/// </summary>
	public class CodeRule
	{
		private string mRule = "";
		private string mObjectKey = "";
		private string mObjectName = "";
		private SourceEnum mSource = SourceEnum.自定;
		private string mStamp = "";

		public string Rule { get { return mRule; } set { mRule = value; } }
		public string ObjectKey { get { return mObjectKey; } set { mObjectKey = value; } }
		public string ObjectName { get { return mObjectName; } set { mObjectName = value; } }
		public SourceEnum Source { get { return mSource; } set { mSource = value; } }
		/// <summary>The row's stamp as text, "" for a rule not yet saved.</summary>
		public string Stamp { get { return mStamp; } set { mStamp = value; } }

		/// <summary>The length of a code of the grade (1 for the first), or 0 past the last grade.</summary>
		private int GradeLength(int grade)
		{
			int length = 0;
			string rule = mRule ?? "";
			for (int i = 0; i < grade; i++)
			{
				if (i >= rule.Length || !char.IsDigit(rule[i]))
				{
					return 0;
				}
				length += rule[i] - '0';
			}
			return length;
		}

		/// <summary>The grade of the code (1 for the first), or 0 when its length fits no grade of the rule.</summary>
		public int GetCodeGrade(string code)
		{
			int length = code == null ? 0 : code.Length;
			if (length == 0)
			{
				return 0;
			}
			for (int grade = 1; GradeLength(grade) > 0; grade++)
			{
				if (GradeLength(grade) == length)
				{
					return grade;
				}
				if (GradeLength(grade) > length)
				{
					return 0;
				}
			}
			return 0;
		}

		/// <summary>Throws when the code's length fits no grade of the rule.</summary>
		public void CheckCodeRule(string code)
		{
			if (GetCodeGrade(code) == 0)
			{
				throw new AppException("System.Err.CodeRule", new string[] { code, mRule });
			}
		}

		/// <summary>The part of the code that makes its code at the grade: its own code at its own grade.</summary>
		public string GetCodeByGrade(string code, int grade)
		{
			int length = GradeLength(grade);
			return code == null || length == 0 || length > code.Length ? code : code.Substring(0, length);
		}

		/// <summary>The code of the code's parent, or "" for a first-grade code (or one that fits no grade).</summary>
		public string GetParentCode(string code)
		{
			int grade = GetCodeGrade(code);
			return grade <= 1 ? "" : GetCodeByGrade(code, grade - 1);
		}
	}
}
