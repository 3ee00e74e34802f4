/*
 * Exception for ObvaRo 4 serial I/O errors that can carry an ObvaRo4SIOError. The constructor
 * taking an error uses its ToString text as the message and stores it in the ObvaRo4SIOError
 * property, which the other constructors leave null.
 */
using System;
using System.Runtime.Serialization;

namespace ObvaRo.ObvaRo4.StreamIO
{
    [Serializable]
    public class ObvaRo4SIOException : ObvaRoException
    {
        public ObvaRo4SIOException()
        {
        }

        protected ObvaRo4SIOException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
        }

        public ObvaRo4SIOException(ObvaRo4SIOError initObvaRo3Error) : base(initObvaRo3Error.ToString())
        {
            ObvaRo4SIOError = initObvaRo3Error;
        }

        public ObvaRo4SIOException(string initMessage) : base(initMessage)
        {
        }

        public ObvaRo4SIOException(string initMessage, Exception origEx) : base(initMessage, origEx)
        {
        }

        public ObvaRo4SIOError ObvaRo4SIOError { get; set; }
    }
}
