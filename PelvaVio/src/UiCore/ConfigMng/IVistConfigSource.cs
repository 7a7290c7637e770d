using System.Xml.Linq;
using ZenteVel.ConfigMng;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// Walks one section of a configuration: VisitStarted, then GroupStarted/GroupEnded around
    /// each element with children (whose children are skipped when GroupStarted returns false) and
    /// Visit for each childless element, then VisitEnded.
    /// </summary>
    public interface IVistConfigSource
    {
        void VisitStarted(ConfigXmlInfo ConfigInfo, ISettingDisplaySource DisplaySource, ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource);
        bool GroupStarted(string Name, string Key, XElement Element);
        void Visit(string Name, string Key, XElement Element);
        void GroupEnded(string Name, string Key, XElement Element);
        void VisitEnded();
    }
}
