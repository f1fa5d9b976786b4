// Stands in for the configuration toolkit's contract: the toolkit shows these messages to the
// user after a conversion.
namespace Obtanix.SettingsConversion
{
    public interface IUserMessages
    {
        void AddError(string error);
        void AddWarning(string warning);
        void AddInformation(string information);
    }
}
