using UIApplication.Models.Installer;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace UIApplication.Models.Utils
{
    internal class FileSignatureUtil
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private static readonly string _SubjectNamePrefix = "CN";
        private static readonly string _SubjectLocationPrefix = "L";
        private static readonly string[] _ValidSubjectName =
        ["NORTHWIND SOFTWARE LTD", "Northwind GmbH", "Northwind Ltd"];
        private static readonly string[] _ValidSubjectLocation =
        [
            "Springfield",
            "Riverton",
            "Lakeside"
        ];

        /// <summary>
        /// Accepts the file only if its Authenticode certificate builds a chain valid for code
        /// signing and the subject carries both an allowed CN and an allowed L; any exception,
        /// including an unsigned file, yields false.
        /// </summary>
        public static bool CheckSignature(AppData app)
        {
            Logger.Debug($"Trying to verify signature for application [{app.Name}] installer...");
            try
            {
                X509Certificate cert = X509Certificate.CreateFromSignedFile(app.FilePath);
                using X509Certificate2 signingCert = new X509Certificate2(cert);
                using X509Chain chain = new X509Chain();
                // Revocation is checked online for every certificate but the root, so an offline
                // machine can still pass because the "revocation unknown" flags below tolerate an
                // unreachable server.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                // IgnoreNotTimeValid lets an expired signing certificate pass.
                chain.ChainPolicy.VerificationFlags =
                    X509VerificationFlags.IgnoreNotTimeValid |
                    X509VerificationFlags.IgnoreEndRevocationUnknown |
                    X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                    X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
                    X509VerificationFlags.IgnoreRootRevocationUnknown;
                // Restricts the chain to the code-signing extended key usage, so a certificate
                // issued for another purpose fails Build.
                chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                if (!chain.Build(signingCert))
                {
                    Logger.Error($"Application [{app.Name}] signing certificate chain could not be verified.");
                    return false;
                }

                string subject = signingCert.Subject;
                bool validName = false;
                bool validLocation = false;

                foreach (string name in _ValidSubjectName)
                {
                    // Matching is a substring test on the whole subject, so "CN=Northwind Ltd"
                    // also matches a longer name that begins with it; the test is case-sensitive.
                    string subjectName = _SubjectNamePrefix + "=" + name;
                    if (subject.Contains(subjectName))
                    {
                        validName = true;
                        break;
                    }
                }

                foreach (string location in _ValidSubjectLocation)
                {
                    string subjectLocation = _SubjectLocationPrefix + "=" + location;
                    if (subject.Contains(subjectLocation))
                    {
                        validLocation = true;
                        break;
                    }
                }

                // Both checks run before logging so that each missing part is reported separately.
                if (!validName) Logger.Error($"Application [{app.Name}] does not have a valid signature name.");
                if (!validLocation) Logger.Error($"Application [{app.Name}] does not have a valid signature location.");

                return validName && validLocation;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
