// Stand-in for SoftwareLocker.TrialMaker, the outside trial library that 003's License calls;
// no registry serves it. Written from that caller alone: the request code is derived from this
// machine and the identifier given, the activation code from the request code.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SoftwareLocker
{
    public class TrialMaker
    {
        private readonly string softName;
        private readonly string identifier;

        public TrialMaker(string softName, string regFilePath, string hideFilePath, string text, int defaultDays, int runTimes, string identifier)
        {
            this.softName = softName;
            this.identifier = identifier;
        }

        public string getRequestCode()
        {
            return Code(Environment.MachineName + "|" + Environment.UserName + "|" + Environment.ProcessorCount + "|" + softName + "|" + identifier);
        }

        public string getActivationCode()
        {
            return Code(getRequestCode() + "|" + identifier);
        }

        // The first ten bytes of the text's SHA-1 hash as five groups of four hex digits.
        private static string Code(string text)
        {
            byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            string hex = BitConverter.ToString(hash, 0, 10).Replace("-", "");
            string[] groups = new string[5];
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i] = hex.Substring(i * 4, 4);
            }
            return string.Join("-", groups);
        }
    }
}
