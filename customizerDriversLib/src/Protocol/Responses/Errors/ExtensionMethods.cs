/*
 * Converts a ResponseError to its underlying integer, which the responses use as the error code in
 * their JSON results.
 */
using System;
using System.Globalization;

namespace customizerDriversLib.Protocol.Responses.Errors
{

	public static class ExtensionMethods
	{
		public static int ToInt(this ResponseError enumItem) => Convert.ToInt32(enumItem, CultureInfo.InvariantCulture);
	}
}
