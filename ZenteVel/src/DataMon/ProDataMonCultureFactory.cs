/*
 * Builds a new ProDataMonView for each frame. CreateDataMonView only forwards to the public
 * helper.
 */
using ZenteVel.Culture;

namespace ZenteVel.DataMon
{
    public class ProDataMonCultureFactory : IDataMonViewFactory
    {
        public IDataMonView CreateDataMonViewHelper(IDataMonGrp frame)
        {
            return new ProDataMonView(frame);
        }


        public IDataMonView CreateDataMonView(IDataMonGrp frame)
        {
            return CreateDataMonViewHelper(frame);
        }
    }
}
