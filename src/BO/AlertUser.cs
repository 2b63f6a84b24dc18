using System;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>A user whom an alert rule alerts, with the user's name and the ways (modes) the alert reaches the user (BG_AlertUser, one row per mode).</summary>
	public class AlertUser
	{
		private string mUserCode;
		private string mUserName;
		private readonly AlertModes mAlertModes = new AlertModes();

		public string UserCode { get { return mUserCode; } set { mUserCode = value; } }
		public string UserName { get { return mUserName; } set { mUserName = value; } }
		public AlertModes AlertModes { get { return mAlertModes; } }
	}
}
