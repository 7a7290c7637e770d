using System.Collections.Generic;

namespace customizerDriversLib.Protocol.Responses.Cbor.Headers
{
    /// <summary>
    /// Factory that creates a HeaderResp or one of its child class objects.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "It's instantiated by the ResponseFactory")]
    public static class HeaderRespFactory
    {
        /// <summary>
        /// Create a HeaderResp.
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static IResponse Create(Dictionary<string, object> rawData)
        {
            // Null is returned for null input, a missing or malformed "data" entry, a missing
            // required key, a wrong value type, or an unrecognised app value.
            HeaderResp response = null;

            if (rawData != null)
            {
                // The {"data": {...}, "cmd": 8} contained in the CBOR response data is what
                // device uses to construct the FW header response.  To make code run more efficiently
                // and consistently across all responses, we will unpack that {"data": {...}, ...} now,
                // so that the rest of the code only deals with {"version": "...", "Manufacturer": "...", // etc.}
                Dictionary<string, object> realFwHeaderResp;
                // A top-level "version" means the dictionary is already the header itself.
                // Otherwise the header must sit under "data" as a dictionary.
                if (rawData.TryGetValue("version", out object v))
                {
                    realFwHeaderResp = rawData;
                }
                else
                {
                    if (rawData.TryGetValue("data", out object messageObj) && messageObj is Dictionary<string, object>)
                    {
                        realFwHeaderResp = messageObj as Dictionary<string, object>;
                    }
                    else
                    {
                        return response;
                    }
                }

                // The required keys are capitalised ("Manufacturer", "Platform"), unlike the
                // optional keys read in HeaderResp.Create.
                if (realFwHeaderResp.TryGetValue("version", out object versionObj)
                    && realFwHeaderResp.TryGetValue("Manufacturer", out object manufactureObj)
                    && realFwHeaderResp.TryGetValue("Platform", out object platformObj))
                {
                    if (versionObj is string firmwareVersion)
                    {
                        if (manufactureObj is string manufacturer)
                        {
                            // Platform must be a boxed uint. The same number decoded as int or
                            // ulong yields no response.
                            if (platformObj is uint)
                            {
                                // The later (int) casts wrap in the default unchecked context, so
                                // 4294967295 becomes -1.
                                uint platform = (uint)platformObj;
                                
                                // Create the correct class by the type of the header.
                                // The `app` property defines what kind of header it is.
                                // A header without an `app` property is treated as an app header.
                                string appTypestr = null;
                                if (realFwHeaderResp.TryGetValue("app", out object appType))
                                {
                                    // An app value that is not a string becomes null here, so that
                                    // header is built as an app header.
                                    appTypestr = appType as string;
                                }

                                // A string app value not listed below leaves response null, and
                                // the factory returns null.
                                switch (appTypestr)
                                {
                                    case null:
                                    case "MiniApp":
                                        // The outer rawData is kept as the message, so the raw
                                        // form is unchanged. Optional fields are read from the
                                        // unwrapped dictionary.
                                        response = new AppHeaderResp(manufacturer, (int)platform, firmwareVersion, rawData);
                                        break;
                                    case "MiniRecovery":
                                        response = new RecoveryBootloaderHeaderResp(manufacturer, (int)platform, firmwareVersion, rawData);
                                        break;
                                    case "MiniBoot":
                                        response = new NormalBootloaderHeaderResp(manufacturer, (int)platform, firmwareVersion, rawData);
                                        break;
                                        // Add case for new types of headers you create...
                                }

                                // Add the additional optional fields
                                if (response != null)
                                {
                                    HeaderResp.Create(response, realFwHeaderResp);
                                }
                            }
                        }
                    }                    
                }
            }

            return response;
        }
    }
}
