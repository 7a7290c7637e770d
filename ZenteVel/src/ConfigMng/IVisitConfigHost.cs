using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// Walks the items of a host: VistedStarted, then GroupStarted/GroupEnded around each group
    /// and Visit for each leaf, then VisitEnded.
    /// </summary>
    public interface IVisitConfigHost
    {
        void VistedStarted(IConfigUiHost Host, ConfigXmlInfo Info);
        void Visit(ConfigUiItem Item);
        void GroupStarted(ConfigUiItem Item);
        void GroupEnded(ConfigUiItem Item);
        void VisitEnded();
    }
}
