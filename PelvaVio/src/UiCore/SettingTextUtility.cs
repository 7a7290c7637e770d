/*
 * Reads the DescriptionKey attribute from a text visual setting's display XML, found by Key and
 * DisplayIndex through the base settings source.
 */
using System;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Text;
using ZenteVel.ConfigSettings.Settings.TextVisual;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;

namespace PelvaVio.UiCore
{
    public class SettingTextUtility : Settings.SettingsSource, ITextVisualSetUtil
    {
        public SettingTextUtility(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource) 
        {
        }

        public string DescriptionKey()
        {
            // Returns null when there is no display XML for the current index or it has no
            // DescriptionKey attribute.
            return Source.GetDisplayXml(Key, DisplayIndex)?.Attribute("DescriptionKey")?.Value;
        }       
    }
}
