/*
 * Defines JsonException and subclasses, each taking an optional message, so callers can catch one
 * kind or all of them through the base; JsonObject throws JsonTypeException when a value's type
 * does not fit a getter.
 */
using System;

namespace Galvira.Json
{

	public class JsonException : Exception
	{
		public JsonException()
		{
		}

		public JsonException(string sMessage)
			: base(sMessage)
		{
		}
	}

	public class JsonSyntaxException : JsonException
	{
		public JsonSyntaxException()
		{
		}

		public JsonSyntaxException(string sMessage)
			: base(sMessage)
		{
		}
	}

	public class JsonTypeException : JsonException
	{
		public JsonTypeException()
		{
		}

		public JsonTypeException(string sMessage)
			: base(sMessage)
		{
		}
	}

	public class JsonApiException : JsonException
	{
		public JsonApiException()
		{
		}

		public JsonApiException(string sMessage)
			: base(sMessage)
		{
		}
	}
	
} // Galvira.Json
