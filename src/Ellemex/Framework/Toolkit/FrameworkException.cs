using System;


namespace Ellemex.Framework.Toolkit
{
	/// <summary>
	/// Raised when the framework's own code reaches a state it must not be in.
	/// </summary>
	public class FrameworkException : Exception
	{
		public FrameworkException( string message )
			: base( message )
		{
		}
	}
}
