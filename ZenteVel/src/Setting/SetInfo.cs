using System.Collections.Generic;

namespace ZenteVel.Setting
{
    /// <summary>
    /// The saved dictionary of one item; Dict is null when nothing was saved under its key.
    /// </summary>
    public class SetInfo
    {
        public SetInfo(Dictionary<string, string> Dict)
        {
            this.Dict = Dict;
        }

        public Dictionary<string, string> Dict { get; }

        public bool IsEmpty
        {
            get { return Dict == null || Dict.Count == 0; }
        }

        /// <summary>Null when the name is absent.</summary>
        public string this[string Name]
        {
            get
            {
                string value = null;
                Dict?.TryGetValue(Name, out value);
                return value;
            }
        }
    }
}
