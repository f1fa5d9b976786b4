// Stands in for the configuration toolkit's contract: the toolkit hands the plug-in an
// ISettingsAccess2 over the source settings file and the target being built. Only the members
// the plug-in uses are here.
using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// One setting of a settings file.
    /// </summary>
    public interface IBasicSetting
    {
        IConvertible Value { get; set; }
    }

    /// <summary>
    /// Access to the source settings and the target settings of a conversion. Names are escaped
    /// parameter names; a bit field is named "Name-Field".
    /// </summary>
    public interface ISettingsAccess2
    {
        ICollection<string> SourceSettingNames { get; }
        IBasicSetting SourceBasicSetting(string name);
        IBasicSetting TargetBasicSetting(string name);
        /// <summary>
        /// Fails when the target already holds a setting of that name.
        /// </summary>
        void AddTargetBasicSetting(string name, IConvertible value);
        void RemoveSettingFromTarget(string name);
    }
}
