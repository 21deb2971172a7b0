/*
 * Messenger payload that carries a language-change value as an untyped object.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace MasterLink.Messages
{
    public class LanguageMessage : ValueChangedMessage<object>
    {
        public LanguageMessage(object value) : base(value)
        {
        }
    }
}
