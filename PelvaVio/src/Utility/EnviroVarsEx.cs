using System;

namespace PelvaVio.Utility
{
    public static class EnviroVarsEx
    {
        /// <summary>
        /// Replaces %NAME% with the variable's value; unknown names stay as written, and null gives
        /// null.
        /// </summary>
        public static string Expand(string Text)
        {
            return Text == null ? null : Environment.ExpandEnvironmentVariables(Text);
        }
    }
}
