using System;

namespace SELSARO.U8.Budget.SystemFramework
{
	/// <summary>
	/// The error the data-access classes raise for callers: a message (or message key such as
	/// "Making.5555") and, where the thrower gives one, a code (0, 9999, ...).
	/// </summary>
	public class AppException : Exception
	{
		private readonly int mCode;

		public AppException(string message) : base(message)
		{
		}

		public AppException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public AppException(string message, int code) : base(message)
		{
			mCode = code;
		}

		/// <summary>A message key with the arguments its text takes (none where the thrower gives an empty array).</summary>
		public AppException(string message, params string[] args) : base(message)
		{
		}

		public int Code
		{
			get { return mCode; }
		}
	}
}
