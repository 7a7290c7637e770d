/*
 * A header response for the application image, reusing HeaderResp and supplying its own fixed
 * metadata id through the IFwHeaderMetadataId override.
 */
using System.Collections.Generic;
using customizerDriversLib.Protocol.Responses.Cbor.Headers;

namespace customizerDriversLib.Protocol.Responses
{
    public class AppHeaderResp : HeaderResp
    {
        public AppHeaderResp(string manufacturer, int platform, string version, Dictionary<string, object> msg) : base(manufacturer, platform, version, msg)
        {
        }

        /// <summary>
        /// Overrides the base class's abstract id with a fixed string that marks this header as the
        /// app header.
        /// </summary>
        protected override string IFwHeaderMetadataId => "com.ralsanix.metadata.pageId.app";
    }
}
