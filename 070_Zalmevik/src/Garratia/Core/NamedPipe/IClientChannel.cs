using System;
using System.IO;

namespace Zalmevik.Garratia.Core.NamedPipe
{
    // Interface for the client communicating with the NamedPipe server
    public interface IClientChannel : IDisposable
    {
        // Convert text data to the data send to named pipe server (include serilize it and encrypt it).
        // Send the data to the server, then get the corresponding response data, decode the data and return the text data.
        string HandleRequest(string request);

        // Support Stream as the parameter.
        string HandleRequest(Stream request);

        // Support object type as the paramters.
        object HandleRequest(object request);

        /// <summary>
        /// Returns a new channel, so callers can use separate connections.
        /// </summary>
        IClientChannel Create();
    }
}
