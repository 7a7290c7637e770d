/*
 * Picks a command object from a JSON string by its integer "cmd" property and passes the whole
 * string to that command's constructor.
 */
using System;
using System.Text.Json;
using customizerDriversLib.Protocol.Responses;

namespace customizerDriversLib.Entry.Commands
{
    public static class CmdFactory
    {
        public static ICmd FromJson(string jsonStr)
        {
            using JsonDocument doc = JsonDocument.Parse(jsonStr);
            JsonElement root = doc.RootElement;

            // GetProperty throws when "cmd" is absent, and GetInt32 throws when the value is not
            // an integer that fits an int.
            JsonElement cmdElement = root.GetProperty("cmd");
            int cmd = cmdElement.GetInt32();

            return cmd switch
            {
                (int)CmdMap.ReadData => new ReadCmd(jsonStr),
                (int)CmdMap.ReadProperties => new ReadDatabasePropertiesCmd(jsonStr),
                (int)CmdMap.SetData => new WriteCmd(jsonStr),
                0x98 => new EnterDfuCmd(),

                _ => throw new ArgumentException("Unknown cmd in JSON")
            };
        }
    }
}
