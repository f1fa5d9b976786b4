using System.Collections.Generic;
using Obtanix.SettingsConversion;
using Obtanix.SidAnalyzer;

namespace Obtanix
{
    /// <summary>
    /// All messages in the order added
    /// </summary>
    public class ConversionMessages : IUserMessages
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConversionMessages()
        {
            Messages = new List<Message>();
        }

        /// <summary>
        /// This allows modification of the error event log.
        /// </summary>
        public List<Message> Messages { get; private set; }

        /// <summary>
        /// Clears all messages
        /// </summary>
        public void ClearMessages()
        {
            Messages.Clear();
        }

        /// <summary>
        /// Copies the messages to another message collection
        /// </summary>
        public void Copy(IUserMessages messages)
        {
            // Messages are copied in the order they were added. Each one goes to the matching Add
            // method, so every type is kept.
            foreach (var message in Messages)
            {
                if (message.MessageType == MessageType.Error)
                {
                    messages.AddError(message.Description);
                }

                if (message.MessageType == MessageType.Warning)
                {
                    messages.AddWarning(message.Description);
                }

                if (message.MessageType == MessageType.Information)
                {
                    messages.AddInformation(message.Description);
                }
            }
        }

        /// <summary>
        /// This method is used to display any warnings arising from converting values, limits, default values
        /// </summary>
        /// <param name="notCalculatedParameterCheck">Event to report</param>
        public void UpdateMessages(NotCalculatedParameterCheck notCalculatedParameterCheck)
        {
            // The message uses the escaped parameter name, not the description used by the
            // interactive edit report.
            var parameterName = notCalculatedParameterCheck.ParameterDescriptor.Name.EscapedName.ToString();
            var previousValue = notCalculatedParameterCheck.PreviousValue;
            var convertedValue = notCalculatedParameterCheck.ConvertedValue;
            // The supply pressure parameter is deliberately left out of this report, so its range
            // adjustment produces no warning.
            if (parameterName != "_VaristrokeUserParms._SupplyPressure")
            {
                AddWarning(parameterName + ": Source value modified based on the Target range value from: " + previousValue + " to: " + convertedValue);
            }
        }

        /// <summary>
        /// This method is used to display any warnings arising from converting values, limits, default values
        /// </summary>
        /// <param name="enumeratedParameterCheck">Event to report</param>
        public void UpdateMessages(EnumeratedParameterCheck enumeratedParameterCheck)
        {
            var enumeratedValue = enumeratedParameterCheck.ParameterDescriptor.Name.EscapedName.ToString();
            var previousValue = enumeratedParameterCheck.PreviousValue;
            var convertedValue = enumeratedParameterCheck.ConvertedValue;
            AddWarning(enumeratedValue + ": Source value modified based on the Target default value from: " + previousValue + " to: " + convertedValue);
        }

        /// <summary>
        /// This method is used to display any warnings arising from converting values, limits, default values
        /// </summary>
        /// <param name="editSettings">Event to report</param>
        public void UpdateMessages(EditSettings editSettings)
        {
            // Only selected parameters are reported. Each must have an entry in both
            // EditSettingsData and EditedValues, or the dictionary lookup throws.
            foreach (var parameter in editSettings.Selected)
            {
                var parameterName = parameter;

                // With a description the label reads as "Description (name)". Without one, only
                // the raw name is shown.
                if (editSettings.EditSettingsData[parameter].ParameterDescriptor.Description != null)
                {
                    parameterName = editSettings.EditSettingsData[parameter].ParameterDescriptor.Description + " (" + parameter + ")";
                }

                var units = "";
                if (editSettings.EditSettingsData[parameter].ParameterDescriptor.Units != null)
                {
                    units = editSettings.EditSettingsData[parameter].ParameterDescriptor.Units.ToString();
                }

                // The units string is joined with no space, so a value of 5 with units "bar" reads
                // "5bar".
                AddWarning(parameterName + ": modified interactively to: " + editSettings.EditedValues[parameter] + units);
            }
        }

        /// <summary>
        /// Adds an error message
        /// </summary>
        /// <param name="error">error message</param>
        public void AddError(string error)
        {
            Messages.Add(new Message(error, MessageType.Error));
        }
        /// <summary>
        /// Adds a warning message
        /// </summary>
        /// <param name="warning">warning message</param>
        public void AddWarning(string warning)
        {
            Messages.Add(new Message(warning, MessageType.Warning));
        }
        /// <summary>
        /// Adds a informational message
        /// </summary>
        /// <param name="information">informational message</param>
        public void AddInformation(string information)
        {
            Messages.Add(new Message(information, MessageType.Information));
        }

        /// <summary>
        /// This message is an extension of a string; it enhances the string message to include the type and the message.
        /// </summary>
        public class Message
        {
            /// <summary>
            /// Constructor - input the description and the message type
            /// </summary>
            public Message(string description, MessageType messageType)
            {
                Description = description;
                MessageType = messageType;
            }
            /// <summary>
            /// The description of the message
            /// </summary>
            public string Description { get; private set; }
            /// <summary>
            /// The type of message (information, warning, error)
            /// </summary>
            public MessageType MessageType { get; private set; }
            /// <summary>
            /// Overrides ToString() and returns Description.
            /// </summary>
            /// <returns>Description</returns>
            public override string ToString()
            {
                return Description;
            }
        }

        /// <summary>
        /// The different message types
        /// </summary>
        public enum MessageType { 
            /// <summary>
            /// Error Messages
            /// </summary>
            Error,
            /// <summary>
            /// Warning Message
            /// </summary>
            Warning,
            /// <summary>
            /// Information Messages
            /// </summary>
            Information
        };
    }
}
