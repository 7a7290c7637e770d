/*
 * Turns what the device sent into an IResponse, either from a decoded CBOR map or from raw bytes
 * read as text. CreateCborResponse reads the "status" and "cmd" entries. A non-zero status goes to
 * the device-error mapping and a zero status goes to a switch on the command, and any null result
 * is replaced by a debug error response, so this path never returns null. CreateAsciiResponse
 * decodes UTF-8 text and tries the CBOR-mode reply first, then the IDN reply, then a plain text
 * response. CBorProt.Start calls CreateCborResponse in CBOR mode and wraps any exception it throws
 * in a DebugProcessCborTreeCrash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Cbor;
using customizerDriversLib.Protocol.Responses.Cbor.Factory;
using customizerDriversLib.Protocol.Responses.Cbor.Headers;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;

namespace customizerDriversLib.Protocol
{
    public static class RespFactory
    {
        public static IResponse CreateCborResponse(Dictionary<string, object> rawData)
        {
            if (rawData is null) throw new ArgumentNullException(nameof(rawData));
            // Status stays null when the map has no "status" key, and that later makes the whole
            // message invalid.
            int? status = null;
            if (rawData.TryGetValue("status", out var statusValue))
            {
                // Convert accepts any boxed numeric type the decoder produced; a value that cannot
                // become an int throws, and CBorProt.Start catches that.
                status = Convert.ToInt32(statusValue, CultureInfo.InvariantCulture);
            }

            string failMessage = null;
            // The "fail" text is read only for a negative status; for zero or positive statuses it
            // is ignored.
            if (status is < 0 && rawData.TryGetValue("fail", out var failMessageVal))
            {
                failMessage = (string)failMessageVal;
            }

            int? cmd = null;
            if (rawData.TryGetValue("cmd", out var cmdValue))
            {
                cmd = Convert.ToInt32(cmdValue, CultureInfo.InvariantCulture);
            }

            //workaround for wrong response for different commands
            if (cmd is 151 or 152)
            {
                // For commands 151 and 152 a status of 2 counts as success: cmd 152 with status 2
                // becomes status 0 and is then built as an EnterDfuResp.
                if (status is 2)
                {
                    status = 0;
                }
            }
            //end workaround


            if (status is null || (status is 0 && cmd is null))
            {
                //Invalid cbor message
                return new Responses.Errors.InvalidCborRxErrorResp(rawData);
            }

            // Any non-zero status, positive ones included, takes the error path. cmd.Value cannot
            // throw here, because status 0 with no cmd was already rejected above. For example,
            // status -2 gives BusyDeviceErrorResp, and status 3 gives null, which becomes a debug
            // response below.
            var response = status.Value != 0 ? ProcessDeviceErrorResponse(status.Value, cmd, failMessage, rawData) : ProcessSuccessfulResponse(cmd.Value, rawData);
            response ??= new Responses.Errors.Debug.DebugUnexpectedResponseErrorResp(cmd, rawData); //if we didnt define any expected response, that should be taken as a bug
            return response;
        }

        /// <summary>
        /// Maps statuses -1 to -7 to their device error types, passing cmd through, which may be
        /// null; any other value returns null so that CreateCborResponse falls back to its debug
        /// response.
        /// </summary>
        private static IResponse ProcessDeviceErrorResponse(int status, int? cmd, string rxMsg, Dictionary<string, object> rawData)
        {
            IResponse response = null; //return null if response status is unknown

            switch (status)
            {
                case -1:
                    response = new GeneralDeviceErrorResp(cmd, rawData);
                    break;
                case -2:
                    response = new BusyDeviceErrorResp(cmd, rawData);
                    break;
                case -3:
                    response = new TruncatedDeviceErrorResp(cmd, rawData);
                    break;
                case -4:
                    response = new SyntaxDeviceErrorResp(cmd, rawData);
                    break;
                case -5:
                    response = new OutOfRangeDeviceErrorResp(cmd, rawData);
                    break;
                case -6:
                    response = new AccessDeviceErrorResp(cmd, rawData);
                    break;
                case -7:
                    response = new CmdNotImplDeviceErrorResp(cmd, rawData);
                    break;
                default:
                    break;
            }

            return response;
        }

        /// <summary>
        /// Builds the success response for a known command. Factory methods named Create or Process
        /// may return null, and CreateCborResponse then turns that null into
        /// DebugUnexpectedResponseErrorResp.
        /// </summary>
        private static IResponse ProcessSuccessfulResponse(int cmd, Dictionary<string, object> rawData)
        {
            IResponse response;
            //return null if response is invalid
            switch (cmd)
            {
                case (int)CmdMap.ReadData:
                    response = ReadDatabaseResp.Process(rawData);
                    // A failed read-data parse becomes ReadDatabaseErrorResp here, so it never
                    // reaches the generic debug fallback.
                    response ??= new Responses.Errors.ReadDatabaseErrorResp(rawData);
                    break;
                case (int)CmdMap.ReadProperties:
                    response = ReadDatabasePropertiesResp.Process(rawData);
                    break;
                case (int)CmdMap.ReadRtcTime:
                    response = ReadRtcTimeResp.Create(rawData);
                    break;
                case (int)CmdMap.ReadManufacturerInfo:
                    response = ReadManufacturerInfoResp.Create(rawData);
                    break;
                case (int)CmdMap.SetData:
                    response = new WriteDatabaseResp(rawData);
                    break;
                // Command 8 is handled by HeaderRespFactory, which builds a header response from
                // the raw map.
                case 8:
                    response = HeaderRespFactory.Create(rawData);
                    break;
                case (int)CmdMap.SetRtcTime:
                    response = WriteRtcTimeResp.Create(rawData);
                    break;
                case (int)CmdMap.ProgrammingMode:
                    response = WriteManufacturerInfoResp.Create(rawData);
                    break;
                case (int)CmdMap.Unsecure:
                    response = new UnsecureResp(rawData);
                    break;
                // This case is also reached when the workaround above has rewritten status 2 to 0
                // for command 152.
                case 152:
                    response = new EnterDfuResp(rawData);
                    break;
                case 208:
                    response = CreateElevateAccessRequestResponse(rawData);
                    break;
                case 209:
                    response = CreateElevateAccessChallengeResponse(rawData);
                    break;
                case 221:
                    response = new EndElevatedAccessResp(rawData);
                    break;
                // The default branch always produces a response, so unknown commands are reported
                // as UnknownCborErrorResp and not as a debug error.
                default:
                    //tell the caller they are asking for a new feature - which is ok, maybe a didn't get updated in my cbor implementation
                    response = new Responses.Errors.UnknownCborErrorResp(cmd, rawData);
                    break;
            }

            return response;
        }

        /// <summary>
        /// Returns null only when rawData is null or fails decoding; otherwise one of the three
        /// text responses is always produced.
        /// </summary>
        public static IResponse CreateAsciiResponse(byte[] rawData)
        {
            IResponse resp = null;
            if (rawData != null)
            {
                string rawString;
                try
                {
                    // Trailing whitespace and line endings are trimmed so that they do not affect
                    // the prefix and IDN matching below.
                    rawString = Encoding.UTF8
                                        .GetString(rawData)
                                        .TrimEnd();
                }
                catch (ArgumentException)
                {
                    //this means 'rawData' was not valid utf8 - malformatted packets from device?
                    rawString = null;
                }

                if (rawString != null)
                {
                    // Order matters: a reply beginning with "CBOR" is matched first, then
                    // IdnAsciiResp is tried, then the plain fallback.
                    resp = EnterCborModeResp.Create(rawString);
                    resp ??= IdnAsciiResp.Create(rawString);
                    // The fallback decodes the bytes again without trimming, so "OK\r\n" is
                    // matched as "OK" but stored as "OK\r\n".
                    resp ??= new AsciiResponse(Encoding.UTF8.GetString(rawData));
                }
            }

            return resp;
        }

        /// <summary>
        /// Needs "id" boxed exactly as a uint and "data" as a byte array; any missing or
        /// differently typed entry yields ElevateAccessRequestErrorResp.
        /// </summary>
        private static IResponse CreateElevateAccessRequestResponse(Dictionary<string, object> rawData)
        {
            IResponse response = null;
            if (
                rawData.TryGetValue("id", out var idVal) &&
                rawData.TryGetValue("data", out var dataVal) &&
                idVal is uint idRaw)
            {
                if (dataVal is byte[] dataBytes)
                {
                    // Converting from uint throws OverflowException above int.MaxValue; for
                    // example, 42u becomes 42.
                    var id = Convert.ToInt32(idRaw);
                    response = new ElevateAccessRequestResp(id, dataBytes, rawData);
                }
            }

            response ??= new Responses.Errors.ElevateAccessRequestErrorResp(rawData);
            return response;
        }

        /// <summary>
        /// Needs "id" as a uint, a "t" entry and "token" as a byte array; otherwise it returns
        /// ElevateAccessChallengeErrorResp.
        /// </summary>
        private static IResponse CreateElevateAccessChallengeResponse(Dictionary<string, object> rawData)
        {
            IResponse response = null;
            if (
                rawData.TryGetValue("id", out var idVal) &&
                rawData.TryGetValue("t", out var rawT) &&
                rawData.TryGetValue("token", out var dataVal) &&
                idVal is uint idRaw)
            {
                if (dataVal is byte[] dataBytes)
                {
                    int? t = null;
                    try
                    {
                        // If "t" cannot be converted and Convert throws InvalidCastException, t
                        // stays null and the error response is returned instead.
                        t = Convert.ToInt32(rawT, CultureInfo.InvariantCulture);
                    }
                    catch (InvalidCastException)
                    {
                        //expected exception
                    }

                    if (t is not null)
                    {
                        var id = Convert.ToInt32(idRaw);
                        response = new ElevateAccessChallengeResp(id, t.Value, dataBytes, rawData);
                    }
                }
            }

            response ??= new Responses.Errors.ElevateAccessChallengeErrorResp(rawData);
            return response;
        }
    }
}
