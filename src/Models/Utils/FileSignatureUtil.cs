using UIApplication.Models.Installer;
using System.Runtime.InteropServices;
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

        // WinVerifyTrust with WINTRUST_ACTION_GENERIC_VERIFY_V2 checks the file's contents against
        // its Authenticode signature.
        private static readonly Guid _GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const int _CertExpired = unchecked((int)0x800B0101); // CERT_E_EXPIRED

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Runs WinVerifyTrust on the file without UI and without revocation checks, which the
        /// chain below does; returns its result, 0 when the signature matches the contents.
        /// </summary>
        private static int VerifyFileTrust(string filePath)
        {
            IntPtr path = Marshal.StringToHGlobalUni(filePath);
            IntPtr fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
            try
            {
                Marshal.StructureToPtr(new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = path }, fileInfo, false);
                WinTrustData data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf<WinTrustData>(),
                    dwUIChoice = 2,       // WTD_UI_NONE
                    dwUnionChoice = 1,    // WTD_CHOICE_FILE
                    pFile = fileInfo,
                    dwProvFlags = 0x10    // WTD_REVOCATION_CHECK_NONE
                };
                return WinVerifyTrust(IntPtr.Zero, _GenericVerifyV2, ref data);
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfo);
                Marshal.FreeHGlobal(path);
            }
        }

        /// <summary>
        /// Accepts the file only if its Authenticode signature matches its contents, its certificate
        /// builds a chain valid for code signing and the subject carries both an allowed CN and an
        /// allowed L; any exception, including an unsigned file, yields false.
        /// </summary>
        public static bool CheckSignature(AppData app)
        {
            Logger.Debug($"Trying to verify signature for application [{app.Name}] installer...");
            try
            {
                // Reading the certificate alone does not show that the file is unchanged since
                // signing. An expired certificate is left to the chain policy below.
                int trust = VerifyFileTrust(app.FilePath);
                if (trust != 0 && trust != _CertExpired)
                {
                    Logger.Error($"Application [{app.Name}] signature does not match the file (0x{trust:X8}).");
                    return false;
                }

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

                // One "CN=value" or "L=value" entry per attribute of the subject, so an allowed text
                // inside another attribute or a longer name does not match.
                List<string> subject = signingCert.SubjectName.EnumerateRelativeDistinguishedNames()
                    .Select(rdn => rdn.GetSingleElementType().FriendlyName + "=" + rdn.GetSingleElementValue())
                    .ToList();
                bool validName = false;
                bool validLocation = false;

                foreach (string name in _ValidSubjectName)
                {
                    // The whole attribute must equal the allowed value; the test is case-sensitive.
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
