/*
 * Reads the same bracketed entry format as FileRegistryPolicy, but with UTF-8 characters, its own
 * signature and only version 1. The overrides run from the base constructor's Parse, before this
 * constructor's body, so they use nothing but constants.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Text;

namespace Zalmevik.Dravonex.Core.GP
{
    [DataContract(Name = "ZalmevikRegistryPolicy"), Serializable]
    public class ZalmevikRegistryPolicy : FileRegistryPolicy
    {
        private const int ZALMEVIK_GP_SIGNATURE = 0x50474344;
        private const int ZALMEVIK_GP_VERSION = 0x01;

        public ZalmevikRegistryPolicy(string filePath, PolicyClass policyClass)
                : base(filePath, policyClass)
        {
        }

        protected override Encoding PolicyFileEncoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }

        protected override void ReadHeader(BinaryReader br)
        {
            if (br.ReadInt32() != ZALMEVIK_GP_SIGNATURE)
            {
                throw new InvalidFileSignature();
            }
            int version = br.ReadInt32();
            // Any version other than 1 is rejected with InvalidFileFormat, which Parse lets
            // through to the caller.
            if (version != ZALMEVIK_GP_VERSION)
            {
                throw new InvalidFileFormat("Zalmevik policy file version not supported.");
            }
            Version = version;
        }

    }
}
