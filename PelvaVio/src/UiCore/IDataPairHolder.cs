namespace PelvaVio.UiCore
{
    /// <summary>
    /// The table that holds data pairs: it removes a pair on request and judges its values.
    /// </summary>
    public interface IDataPairHolder
    {
        void RemoveRequest(DataPairView DataPair);
        bool CheckXValue(DataPairView DataPair, double XValue);
        bool CheckYValue(DataPairView DataPair, double YValue);
    }
}
