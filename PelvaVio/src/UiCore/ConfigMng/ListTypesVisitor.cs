using System.Xml.Linq;
using ZenteVel.ConfigMng;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// Registers the selection lists of a configuration's ListTypes section for one host, so its
    /// SettingLists find them: each element with a Key becomes a SelectionList of that key.
    /// </summary>
    internal class ListTypesVisitor : IVistConfigSource
    {
        private readonly ConfigUiHost _Host;
        private SelectionListGroup _Group;
        private ISettingKeySource _KeySource;

        public ListTypesVisitor(ConfigUiHost Host)
        {
            _Host = Host;
        }

        public void VisitStarted(ConfigXmlInfo ConfigInfo, ISettingDisplaySource DisplaySource, ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource)
        {
            _KeySource = KeySource;
            _Group = new SelectionListGroup(_Host);
            SelectionListGroup.Add(_Group);
        }

        public bool GroupStarted(string Name, string Key, XElement Element)
        {
            Visit(Name, Key, Element);
            return true;
        }

        public void Visit(string Name, string Key, XElement Element)
        {
            if (Key != null)
            {
                var list = new SelectionList { Key = Key };
                list.Init(_KeySource, _Host);
                _Group.SelectionTypes.Add(list);
            }
        }

        public void GroupEnded(string Name, string Key, XElement Element)
        {
        }

        public void VisitEnded()
        {
        }
    }
}
