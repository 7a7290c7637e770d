using System;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// The clock and date parsing a scheduler uses.
    /// </summary>
    public interface ICurrentTime
    {
        DateTime Now { get; }
        DateTime Today { get; }
        DateTime Parse(string Text);
        bool TryParse(string Text, out DateTime Result);
    }
}
