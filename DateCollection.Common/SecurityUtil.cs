using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DateCollection.Common
{
    public static class SecurityUtil
    {
        /// <summary>
        /// True only for an existing assembly signed by the same publisher (public key token) as
        /// this assembly.
        /// </summary>
        public static bool VerifyExternalLib(FileInfo fileInfo)
        {
            if (!fileInfo.Exists)
            {
                return false;
            }

            byte[] ownToken = typeof(SecurityUtil).Assembly.GetName().GetPublicKeyToken();
            try
            {
                byte[] token = AssemblyName.GetAssemblyName(fileInfo.FullName).GetPublicKeyToken();
                return ownToken != null && ownToken.Length > 0 && token != null && token.SequenceEqual(ownToken);
            }
            catch (Exception)
            {
                // Not an assembly.
                return false;
            }
        }
    }
}
