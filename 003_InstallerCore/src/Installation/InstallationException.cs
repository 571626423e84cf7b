/*
 * Exception for installation failures that carries an InstallErrorCode alongside the message, with
 * serialization handled by the base class constructor.
 */
using System;
using System.Runtime.Serialization;
using Installer.Core.InstallingStrategies;
namespace Installer.Core.Installation
{
    [Serializable]
    public class InstallationException : ApplicationException
    {
        /// <summary>
        /// Left at the enum's default value by every constructor that takes no errorCode, including
        /// the deserialization one.
        /// </summary>
        public InstallErrorCode ErrorCode { get; set; }

        public InstallationException()
        {
        }

        public InstallationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public InstallationException(string message) : base(message)
        {
        }

        public InstallationException(string message, InstallErrorCode errorCode, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public InstallationException(string message, InstallErrorCode errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        protected InstallationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
