using System.Collections.Generic;
using System.Xml.Linq;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// The Sender elements of a configuration's SenderTables; empty when there are none.
    /// </summary>
    public interface ISettingSenderTableSource
    {
        List<XElement> GetAllSenderElements();
    }
}
