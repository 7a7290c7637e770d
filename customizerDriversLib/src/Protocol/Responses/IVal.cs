namespace customizerDriversLib.Protocol.Responses
{
    /// <summary>
    /// One database item value; written to JSON as {"id":..,"data":..} by IValJsonConverter.
    /// </summary>
    [JsonInterfaceConverter(typeof(IValJsonConverter))]
    public interface IVal
    {
        int Name { get; }

        object ObjValue { get; }
    }
}
