using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RDMSSystemEngine.Classes.Signitures;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    /// <summary>
    /// Data/ca.cer is a test certificate authority and Data/ca.crl its (empty) revocation list; Data/signer.pfx
    /// (password "test") holds the signer it issued, "CN=Test Signer, O=Test Org, E=signer@example.com", and its key.
    /// Data/smartcard.cer is self-signed, with the Smart Card Logon key usage; its key is not in the store.
    /// </summary>
    public class SignerTests
    {
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly X509Certificate2 SignerCertificate;
        private static readonly X509Certificate2 SmartCardCertificate = new X509Certificate2(Path.Combine(Dir, "Data", "smartcard.cer"));

        /// <summary>
        /// A Mono store made for these tests: the signer and its key in My, the authority and its list in Trust (Root);
        /// Mono checks revocation only against lists in the store. It serves this process too: Mono fixes its store
        /// folder from XDG_CONFIG_HOME at the first store use.
        /// </summary>
        private static readonly string Store = Path.Combine(Dir, "store");

        static SignerTests()
        {
            if (Directory.Exists(Store))
            {
                Directory.Delete(Store, true);
            }
            Directory.CreateDirectory(Store);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Store);
            SignerCertificate = new X509Certificate2(Path.Combine(Dir, "Data", "signer.pfx"), "test");
            File.WriteAllBytes(Path.Combine(Store, "signer.cer"), SignerCertificate.RawData);
            Run("certmgr", "-add -c My signer.cer");
            Run("certmgr", "-importKey -c -p test My " + Path.Combine(Dir, "Data", "signer.pfx"));
            Run("certmgr", "-add -c Trust " + Path.Combine(Dir, "Data", "ca.cer"));
            Run("certmgr", "-add -crl Trust " + Path.Combine(Dir, "Data", "ca.crl"));
            Run("certmgr", "-add -c My " + Path.Combine(Dir, "Data", "smartcard.cer"));
        }

        private static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Store };
            using (var process = Process.Start(start))
            {
                return process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            }
        }

        // The program kills itself at its end: its output (with its errors) is read to the end and its exit code is not used.
        [Fact]
        public void ConsoleProgramPrintsTheSerialSignedByItsCertificate()
        {
            var exe = "\"" + Path.Combine(Dir, "RalleLiaSmartCardComm.exe") + "\"";
            var printed = Run("mono", exe + " " + SignerCertificate.SerialNumber);

            var cms = new SignedCms();
            cms.Decode(printed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(byte.Parse).ToArray());
            cms.CheckSignature(true);
            Assert.Equal(Encoding.ASCII.GetBytes(SignerCertificate.SerialNumber), cms.ContentInfo.Content);
            Assert.Equal(SignerCertificate, cms.SignerInfos[0].Certificate);
            Assert.Equal("", Run("mono", exe + " 0102"));
            // Without its key the certificate cannot sign: nothing is printed, and nothing crashes.
            Assert.Equal("", Run("mono", exe + " " + SmartCardCertificate.SerialNumber));
        }

        [Fact]
        public void StoreGivesTheSmartCardCertificatesOnly()
        {
            bool isCancel = false;
            Assert.Equal(SmartCardCertificate, Signer.GetCertificateFromStore(null, ref isCancel, null, true));
            Assert.Equal(new[] { SmartCardCertificate }, Signer.GetCertificatesFromStore());
        }

        [Fact]
        public void SignedFileListsItsSignerGivesBackItsContentAndVerifiesUntilChanged()
        {
            // ExtractUnsignedFile lowercases the path, and Mono's MONO_IOMAP maps "\\" but not letter case: a lowercase folder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var file = Path.Combine(folder, "document.txt");
            File.WriteAllText(file, "document");

            var p7s = Signer.SignFileUsingP7S(file, SignerCertificate);
            var signer = Signer.GetSigners(p7s).Single();
            Assert.Equal(new[] { "Test Signer", "Test Org", "signer@example.com" }, new[] { signer.Name, signer.Organisation, signer.Email });
            Assert.Equal("document", File.ReadAllText(Signer.ExtractUnsignedFile(p7s)));

            Assert.True(Signer.Verify(p7s, SignerCertificate));
            var signed = File.ReadAllBytes(p7s);
            signed[Encoding.ASCII.GetString(signed).IndexOf("document")] ^= 1;
            File.WriteAllBytes(p7s, signed);
            Assert.False(Signer.Verify(p7s, SignerCertificate));

            // VerifyMsg checks a detached signature of the data.
            var content = File.ReadAllBytes(file);
            var detached = new SignedCms(new ContentInfo(content), true);
            detached.ComputeSignature(new CmsSigner(SignerCertificate));
            Assert.True(Signer.VerifyMsg(content, detached.Encode()));
            content[0] ^= 1;
            Assert.False(Signer.VerifyMsg(content, detached.Encode()));
            Directory.Delete(folder, true);
        }
    }
}
