/*
 * Declares the single conversion entry point, reporting through supplied user messages.
 */
using System;
using Obtanix.SettingsConversion;

namespace Obtanix
{
    public interface ISettingsConverter
    {
        void Convert(IUserMessages userMessages);
    }
}
