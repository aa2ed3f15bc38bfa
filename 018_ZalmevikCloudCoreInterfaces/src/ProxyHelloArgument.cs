/*
 * Plain property bag of descriptive strings plus a list of enabled feature names. It has no
 * constructor logic or serialization attribute, so every member stays null until the sender
 * assigns it.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public class ProxyHelloArgument
    {
        public string Version { get; set; }
        public string BindingType { get; set; }
        public string RelayConnectionMode { get; set; }
        public string MachineName { get; set; }
        public string IwaVersion { get; set; }
        public string MachineSid { get; set; }
        public string InternalAddresses { get; set; }
        public string RpcInterfaces { get; set; }
        /// <summary>
        /// Null until assigned, because no empty list is created here.
        /// </summary>
        public List<string> FeaturesEnabled { get; set; }
        public string OsVersion { get; set; }
        public string DomainName { get; set; }
        public string ProcessUser { get; set; }
        public string DnsHostName { get; set; }
    }
}
