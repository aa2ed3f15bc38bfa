/*
 * Serializable string value with a flag saying whether it is stored encrypted.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class SettingsData
    {
        public string Value { get; set; }
        public bool IsEncrypted { get; set; }
    }
}
