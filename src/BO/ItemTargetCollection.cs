using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A form's items and targets in form order, with the distinct item codes, target codes and item
	/// target groups they make (the group of a target is the last three characters of its code).
	/// </summary>
	public class ItemTargetCollection : Collection<ItemTarget>
	{
		public ArrayList ItemCodes
		{
			get
			{
				ArrayList codes = new ArrayList();
				foreach (ItemTarget itemTarget in this)
					if (!codes.Contains(itemTarget.ItemCode))
						codes.Add(itemTarget.ItemCode);
				return codes;
			}
		}

		public ArrayList TargetCodes
		{
			get
			{
				ArrayList codes = new ArrayList();
				foreach (ItemTarget itemTarget in this)
					if (!codes.Contains(itemTarget.TargetCode))
						codes.Add(itemTarget.TargetCode);
				return codes;
			}
		}

		/// <summary>One group per item and target group, in first-seen order, with the period type and input flag of its first item target.</summary>
		public ItemTargetGroupCollection ItemTargetGroups
		{
			get
			{
				ItemTargetGroupCollection groups = new ItemTargetGroupCollection();
				foreach (ItemTarget itemTarget in this)
				{
					string targetGroup = itemTarget.TargetCode.Substring(itemTarget.TargetCode.Length - 3, 3);
					if (groups.Contain(itemTarget.ItemCode, targetGroup))
						continue;
					ItemTargetGroup group = new ItemTargetGroup();
					group.ItemCode = itemTarget.ItemCode;
					group.TargetGroup = targetGroup;
					group.PeriodType = itemTarget.PeriodType;
					group.IsInput = itemTarget.IsInputPoint;
					groups.Add(group);
				}
				return groups;
			}
		}
	}
}
