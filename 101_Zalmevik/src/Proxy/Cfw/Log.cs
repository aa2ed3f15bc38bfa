namespace Zalmevik.Proxy.Cfw
{
	/// <summary>
	///     Trace entry points for the Proxy; the messages are not written anywhere.
	/// </summary>
	public static class Log
	{
		#region Public methods

		/// <summary>
		///     Receives an error message. Nothing is written.
		/// </summary>
		/// <param name="msg">The message.</param>
		public static void Error(string msg)
		{
		}

		/// <summary>
		///     Receives a trace message. Nothing is written.
		/// </summary>
		/// <param name="msg">The message.</param>
		public static void Trace(string msg)
		{
		}

		/// <summary>
		///     Receives an informational message. Nothing is written.
		/// </summary>
		/// <param name="msg">The message.</param>
		public static void Information(string msg)
		{
		}

		/// <summary>
		///     Receives a verbose message. Nothing is written.
		/// </summary>
		/// <param name="msg">The message.</param>
		public static void Verbose(string msg)
		{
		}

		/// <summary>
		///     Receives a warning message. Nothing is written.
		/// </summary>
		/// <param name="msg">The message.</param>
		public static void Warning(string msg)
		{
		}

		#endregion
	}
}
