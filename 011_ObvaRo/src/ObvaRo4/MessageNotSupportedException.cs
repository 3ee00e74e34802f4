/*
 * Exception for a message type that is not supported, naming its number.
 */
namespace ObvaRo.ObvaRo4
{
    public class MessageNotSupportedException : ObvaRo4CommException
    {
        public MessageNotSupportedException(int messageType) 
            : base($"Message type '{messageType}' not supported."){ }
    }
}
