using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>The users of one alert rule (AlertID) in the order added, found by user code.</summary>
	public class AlertUsers : KeyedCollection<string, AlertUser>
	{
		private readonly string mAlertID;

		public AlertUsers(string alertID)
		{
			mAlertID = alertID;
		}

		public string AlertID
		{
			get { return mAlertID; }
		}

		protected override string GetKeyForItem(AlertUser item)
		{
			return item.UserCode;
		}
	}
}
