/*
 * Lets a task hand out the configuration header, a ConfigXmlInfo, it carries.
 */
using ZenteVel.ConfigMng;

namespace ZenteVel.Tasks
{
    public interface ITaskSource
    {
        ConfigXmlInfo GetConfigInfo();
    }
}
