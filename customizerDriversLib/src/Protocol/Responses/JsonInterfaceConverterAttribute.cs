/*
 * A JsonConverterAttribute that may be placed only on interfaces, once each, and passes the
 * converter type to the base attribute.
 */
using System;
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses
{
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class JsonInterfaceConverterAttribute : JsonConverterAttribute
    {
        public JsonInterfaceConverterAttribute(Type converterType) : base(converterType)
        {
        }
    }
}
