using ZenteVel.Memory;

namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// A child host, one per repeat-group item: its items as a device image, as saved settings,
    /// and to a visitor.
    /// </summary>
    public interface ICfgUiHostCons
    {
        /// <summary>The writable items' data at their memory-map locations; a null base starts empty.</summary>
        Mem GetInfoForWrite(Mem BaseData);
        ZenteVel.Setting.Settings GetSettings();
        void Update(ZenteVel.Setting.Settings Data);
        void Update(Mem Data);
        void Visit(IVisitConfigHost Visitor);
    }
}
