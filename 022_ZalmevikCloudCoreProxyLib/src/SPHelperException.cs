/*
 * Exception type that carries an SPHelperStatusCode and an error text as settable properties for
 * callers to inspect.
 */
using System;
using System.IdentityModel.Tokens;
using Zalmevik.Dravonex.Core;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Core.WindowsApi;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class SPHelperException : Exception
    {
        public SPHelperStatusCode StatusCode { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The text goes only into ErrorMessage. The parameterless base constructor runs, so
        /// Exception.Message keeps its default and InnerException is null.
        /// </summary>
        public SPHelperException(SPHelperStatusCode statusCode, string errorMessage)
        {
            StatusCode = statusCode;
            ErrorMessage = errorMessage;
        }
    }
}
