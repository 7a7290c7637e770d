using System.Collections.Generic;

namespace ZenteVel.DataMon
{
    /// <summary>
    /// One reading of a device: the lines it was made with, one a line in its text.
    /// </summary>
    public class DataFrame : IDataMonGrp
    {
        private readonly List<string> _Lines;

        public DataFrame(IEnumerable<string> Lines)
        {
            _Lines = new List<string>(Lines);
        }

        public override string ToString()
        {
            return string.Join("\n", _Lines);
        }
    }
}
