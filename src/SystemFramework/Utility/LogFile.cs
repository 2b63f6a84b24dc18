using System;
using System.IO;

namespace SELSARO.U8.Budget.SystemFramework.Utility
{
	/// <summary>
	/// The library's log: each message goes on a line of its own, after the time it was written, at
	/// the end of Budget.log in the application's folder. A log that cannot be written leaves the job
	/// that writes it undisturbed.
	/// </summary>
	public class LogFile
	{
		private static readonly object mLock = new object();

		public static void WriteLog(string message)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Budget.log");
			lock (mLock)
			{
				try
				{
					File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}
	}
}
