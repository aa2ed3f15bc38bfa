using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// This is a slightly modified
    /// version of TransferableLogger.ICloudLogger to include the XML element name
    /// space specification.
    /// </summary>
    [ServiceContract(Name = "ICloudLogger", Namespace = "http://mobile.services.example/",
        ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
    public interface ICloudLogger
    {
        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">The message to be logged.</param>
        [OperationContract(IsOneWay = true)]
        void Log(string message);
    }
}
