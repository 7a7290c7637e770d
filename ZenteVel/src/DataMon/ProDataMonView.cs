namespace ZenteVel.DataMon
{
    /// <summary>
    /// Text view of a data frame.
    /// </summary>
    public class ProDataMonView : IDataMonView
    {
        private readonly IDataMonGrp _Frame;

        public ProDataMonView(IDataMonGrp Frame)
        {
            _Frame = Frame;
        }

        public string GetViewAsString()
        {
            return _Frame.ToString();
        }
    }
}
