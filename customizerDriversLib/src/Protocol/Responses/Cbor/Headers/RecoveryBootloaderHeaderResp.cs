using System.Collections.Generic;
using System.Linq;

namespace customizerDriversLib.Protocol.Responses.Cbor.Headers
{
    /// <summary>
    /// Class derived from HeaderResp for a bootloader.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "It's instantiated by the HeaderRespFactory")]
    public class RecoveryBootloaderHeaderResp : HeaderResp
    {
        /// <summary>
        /// Create a RecoveryBootloaderHeaderResp.
        /// </summary>
        /// <param name="manufacturer"></param>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <param name="msg"></param>
        public RecoveryBootloaderHeaderResp(string manufacturer, int platform, string version, Dictionary<string, object> msg) : base(manufacturer, platform, version, msg) { }

        /// <summary>
        /// Id of this page.
        /// </summary>
        protected override string IFwHeaderMetadataId => "com.ralsanix.metadata.pageId.recoveryBootloader";
    }
}
