/*
 * Empty class whose only member is a parameterless constructor.
 */
using ZenteVel.ConfigErrorInfo;

namespace PelvaVio.UiCore.Settings.List
{
    using System.Collections.Generic;

    public class ListSettingError
	{
		public ListSettingError() { }
	}
}
