using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>
	/// A form constitute with the target column it stands in and where its periods stand on the
	/// form's sheet: one coordinate per period (PeriodCount of them: 12 for period type 0, 4 for 1,
	/// 1 for the others).
	/// </summary>
	public class FormCoordinateConstitute : FormConstitute
	{
		private string mTargetColumnCode;
		private CoordinateCollection mPeriodCoordinates;

		public string TargetColumnCode { get { return mTargetColumnCode; } set { mTargetColumnCode = value; } }
		public CoordinateCollection PeriodCoordinates { get { return mPeriodCoordinates; } set { mPeriodCoordinates = value; } }

		public int PeriodCount
		{
			get
			{
				switch ((short)PeriodType)
				{
					case 0:
						return 12;
					case 1:
						return 4;
					default:
						return 1;
				}
			}
		}
	}
}
