using System;
using System.Diagnostics;


namespace Ellemex.Framework.Toolkit
{
	/// <summary>
	/// Writes log entries through System.Diagnostics.Trace, so the host's trace listeners receive them.
	/// </summary>
	public static class Logger
	{
		public static void Debug( object message )
		{
			Trace.WriteLine( message, "Debug" );
		}

		public static void Error( string message )
		{
			Trace.TraceError( message );
		}

		public static void Error( string message, Exception exception )
		{
			Trace.TraceError( message + exception );
		}
	}
}
