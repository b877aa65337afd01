/*
 * Declares an exception type that adds nothing to Exception.
 */
using System;

namespace solbeBex.Client.Utility
{
	/// <summary>
	/// Only the implicit parameterless constructor exists, so no message or inner exception can be
	/// passed.
	/// </summary>
	public class SomethingInvalidException : Exception
	{

	}
}
