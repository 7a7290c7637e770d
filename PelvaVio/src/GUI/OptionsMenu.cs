using System.Collections.Generic;
using System.Globalization;
using ZenteVel.Culture;
using ZenteVel.Package.Manifest;

namespace PelvaVio.GUI
{
    public static class OptionsMenu
    {
        /// <summary>
        /// Works in the packages' culture of the user's UI language, else in their first one;
        /// without packages' cultures the working culture stays as it is.
        /// </summary>
        public static void SetWorkingCulture()
        {
            List<string> types = ConfigManifestMng.Get()?.GetCultureTypes();
            if (types == null)
            {
                return;
            }

            CultureMng.Get().Factory().CultureType = types.Find(t => t == CultureInfo.CurrentUICulture.Name) ?? types[0];
        }
    }
}
