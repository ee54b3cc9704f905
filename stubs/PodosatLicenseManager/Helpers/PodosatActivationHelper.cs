// Stand-in for the licensing SDK and its licence server, which can't be had here.
// No licence can be installed on this machine, and the licence server refuses every update.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace PodosatLicenseManager.Helpers
{
    public class PodosatActivationHelper
    {
        /// <summary>
        /// The fingerprint of this computer, that a licence is bound to.
        /// </summary>
        public string GetFingerPrint()
        {
            string machine = string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion, Environment.UserDomainName, Environment.SystemDirectory);
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(machine))).Replace("-", "");
            }
        }

        /// <summary>
        /// The features of the installed licence: none, since none can be installed.
        /// </summary>
        public List<string> GetInstalledFeatures()
        {
            return new List<string>();
        }

        /// <summary>
        /// Asks the licence server for this computer's licence; it refuses, and the answer is empty.
        /// </summary>
        public string UpdateLicense()
        {
            return string.Empty;
        }
    }
}
