using System;
using System.Text.Json;

namespace customizerDriversLib.Entry.Commands
{
    public static class CmdFactory
    {
        public static ICmd FromJson(string jsonStr)
        {
            using JsonDocument doc = JsonDocument.Parse(jsonStr);
            JsonElement root = doc.RootElement;

            // A missing "cmd" property throws KeyNotFoundException. A non-integer value throws
            // from GetInt32.
            JsonElement cmdElement = root.GetProperty("cmd");
            int cmd = cmdElement.GetInt32();

            // The full JSON goes to each command so it can read its own fields. EnterDfuCmd takes
            // none.
            return cmd switch
            {
                0x0 => new ReadCmd(jsonStr),
                0x1 => new ReadDatabasePropertiesCmd(jsonStr),
                0x10 => new WriteCmd(jsonStr),
                0x98 => new EnterDfuCmd(),

                _ => throw new ArgumentException("Unknown cmd in JSON")
            };
        }
    }
}
