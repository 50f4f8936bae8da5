using System;

namespace NationalInstruments.xnetIpStackInfo
{
    /// <summary>
    /// Represents an error that occurs during execution of the IP Stack Info utility.
    /// </summary>
    [Serializable()]
    public class IpStackInfoException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IpStackInfoException"/>
        /// class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public IpStackInfoException(string message) : base(message)
        {
        }
    }
}
