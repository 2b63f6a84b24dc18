using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>The items and targets of one alert rule (AlertID), in the order added.</summary>
	public class AlertItems : Collection<AlertItem>
	{
		private readonly string mAlertID;

		public AlertItems(string alertID)
		{
			mAlertID = alertID;
		}

		public string AlertID
		{
			get { return mAlertID; }
		}
	}
}
