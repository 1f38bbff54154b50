/*
 * Exception type for the localization code; its three constructors only pass an optional message
 * and inner exception on to Exception.
 */
using System;

namespace BRIVONOR.Lib.Gui.Localization
{
    class LanguageException : Exception
    {

		public LanguageException()
		{
		}

		public LanguageException(string message)
			: base(message)
		{
		}

		public LanguageException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

    }
}
