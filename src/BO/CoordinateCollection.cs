using System;

namespace SELSARO.U8.Budget.BO
{
	/// <summary>The coordinates of a constitute's periods, indexed by period (1 to the number of periods); null where a period has none.</summary>
	public class CoordinateCollection
	{
		private readonly Coordinate[] mCoordinates;

		public CoordinateCollection(int count)
		{
			mCoordinates = new Coordinate[count];
		}

		public Coordinate this[int period]
		{
			get { return mCoordinates[period - 1]; }
			set { mCoordinates[period - 1] = value; }
		}
	}
}
