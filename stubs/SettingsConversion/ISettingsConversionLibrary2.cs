// Stands in for the configuration toolkit's contract: the toolkit, which loads the conversion
// plug-in, defines this interface. Only the members the plug-in uses are here.
namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A library that converts settings of older SID specifications into its own Specification.
    /// </summary>
    public interface ISettingsConversionLibrary2
    {
        string Specification { get; }
        bool CanConvertFrom(string sidSpecification);
        void Convert(string sidSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages);
    }
}
