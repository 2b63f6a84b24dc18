using System;

namespace SELSARO.U8.Budget.SystemFramework.DataExchange
{
	/// <summary>
	/// What one organisation sends another in a data exchange: its content as XML (ContentValueXML),
	/// a document whose first child is the content, e.g. a collection of bills.
	/// </summary>
	public class DataExchange
	{
		private string mContentValueXML = "";

		public string ContentValueXML
		{
			get { return mContentValueXML; }
			set { mContentValueXML = value; }
		}
	}
}
