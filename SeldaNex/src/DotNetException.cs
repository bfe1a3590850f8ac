/*
 * Exception that carries a Result, so code catching it can read the failure's outcome.
 */
using System;

namespace SeldaNex
{
	internal class DotNetException : Exception
	{
		internal Result Result { get; private set; }
		
		public DotNetException(Result result)
		{
			Result = result;
		}
	}
}
