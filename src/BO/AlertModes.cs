using System;
using System.Collections.ObjectModel;

namespace SELSARO.U8.Budget.BO.Alert
{
	/// <summary>The ways an alert reaches one user (BG_AlertUser.cAlertMode), in the order added.</summary>
	public class AlertModes : Collection<string>
	{
	}
}
