/*
 * Signs files and byte arrays as CMS/PKCS#7 messages with the content embedded, checks such
 * signatures, lists their signers and strips the signature to recover the content. The file-level
 * methods read the whole file through GetBytesFromFile, pass the bytes by ref to a byte-level
 * method and write the result with WriteBytesToFile, turning most failures into null or false.
 * When no certificate is given, one is picked from the current user's personal store. The choice
 * is limited to certificates that are valid now and carry the Smart Card Logon key usage, and it
 * may go through a selection dialog. The store used for picking is opened once and kept in a
 * static field shared by all calls.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;

namespace RDMSSystemEngine.Classes.Signitures
{
    public static class Signer
    {
        /// <summary>
        /// The current user's personal store. GetCertificateFromStore opens it on first use and
        /// leaves it open for later calls, while GetCertificatesFromStore opens a store of its own.
        /// </summary>
        private static X509Store my;

        /// <summary>
        /// On success this replaces data with the encoded signed message and returns true. It
        /// returns false when the exception text carries the user-cancel message and null on any
        /// other failure, and in both failure cases data keeps its original bytes.
        /// </summary>
        public static bool? SignMsg(ref byte[] data, X509Certificate2 certificate)
        {
            ContentInfo contentInfo;
            SignedCms signedCms;
            CmsSigner cmsSigner;
            try
            {
                
                contentInfo = new ContentInfo(data);
                // detached is false, so the content is embedded in the message that Encode
                // produces.
                signedCms = new SignedCms(contentInfo, false);
                cmsSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate);
                // If data is already an encoded signed message, decoding loads its content and
                // existing signers, so ComputeSignature adds one more signer instead of wrapping
                // the message again. For plain file bytes the decode fails, the exception is
                // ignored, and a fresh message is built around the raw bytes.
                try
                {
                    signedCms.Decode(data);
                }
                catch { }

                // The signing time is stored in UTC as a signed attribute; GetSigners depends on
                // it and leaves out any signer that lacks it.
                cmsSigner.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));

                // Only the signer's own certificate is embedded, not its chain.
                cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;

                // silent is false, so the platform may prompt the user, and a cancel there
                // surfaces as the exception handled below.
                signedCms.ComputeSignature(cmsSigner, false);
                data = signedCms.Encode();                
                return true;
            }
            catch (Exception e)
            {
                // A cancel is recognised only by the exception's message text.
                if (e.Message.Contains("The action was cancelled by the user"))
                {
                    return false;
                }
                return null;
            }
            finally
            {
                contentInfo = null;
                signedCms = null;
                cmsSigner = null;
            }
        }

        /// <summary>
        /// Writes the signed copy next to the input with ".p7s" appended, so "a.pdf" becomes
        /// "a.pdf.p7s".
        /// </summary>
        public static string SignFileUsingP7S(string inputFile, X509Certificate2 certificate = null)
        {
            return SignFileUsingP7S(inputFile, inputFile + ".p7s", certificate);
        }

        /// <summary>
        /// Returns the output path on success and null in every other case: no certificate chosen,
        /// input unreadable, signing failed or cancelled, or the write failed. Any exception also
        /// ends in null, including the one raised when SignMsg returns null and .Value is read.
        /// </summary>
        public static string SignFileUsingP7S(string inputFile, string outputFile, X509Certificate2 certificate = null)
        {
            byte[] file;
            bool isCancel;
            try
            {
                isCancel = false;
                // Without a certificate the user picks one from the store's smart-card logon
                // certificates, and a cancelled or empty pick leads to a null return.
                if (certificate == null)
                {
                    certificate = GetCertificateFromStore(null, ref isCancel);
                }
                if (certificate != null)
                {
                    file = GetBytesFromFile(inputFile);
                    if (Signer.SignMsg(ref file, certificate).Value)
                    {
                        return WriteBytesToFile(outputFile, ref file) ? outputFile : null;
                    }
                    return null;
                }
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                // The forced full collection sits in the finally, so it runs after success and
                // failure alike and can reclaim the large byte arrays made from the file.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                file = null;
            }
        }

        /// <summary>
        /// Checks a detached signature, where data is the original content and encodedSignedCms
        /// holds only the signature. Returns true when both the signature and the signer's
        /// certificate chain verify and false on a CryptographicException, and writes progress and
        /// the signing time to the console.
        /// </summary>
        public static bool VerifyMsg(byte[] data, byte[] encodedSignedCms)
        {
            ContentInfo contentInfo = new ContentInfo(data);
            SignedCms signedCms = new SignedCms(contentInfo, true);
            // Decoding happens before the try, so a malformed signature throws to the caller
            // instead of returning false.
            signedCms.Decode(encodedSignedCms);
            try
            {
                Console.Write("Checking signature on message ... ");
                signedCms.CheckSignature(false);
                Console.WriteLine("Done.");
                // Only the first signer's signed attributes are searched for a signing time.
                for (int i = 0; i < signedCms.SignerInfos[0].SignedAttributes.Count; i++)
                {
                    if (signedCms.SignerInfos[0].SignedAttributes[i].Values[0] is
                        Pkcs9SigningTime)
                    {
                        Pkcs9SigningTime signTime = (Pkcs9SigningTime)
                            signedCms.SignerInfos[0].SignedAttributes[i].Values[0];
                        Console.WriteLine("Signing time:  {0}", signTime.SigningTime);
                    }
                }
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("VerifyMsg caught exception:  {0}", e.Message);
                Console.WriteLine("Verification of the signed PKCS #7 failed. The " +
                                  "message, signatures,  countersignatures, or authenticated attributes " +
                                  " may have been modified in transit or storage. The " +
                                  "  message signers or countersigners may not be who " +
                                  " they claim to be. The message's authenticity or " +
                                  " integrity, or both, are not guaranteed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Verifies a signed file against a certificate loaded from the same path. Errors while
        /// loading that certificate propagate, as does the ArgumentNullException that Verify throws
        /// when the file could not be read.
        /// </summary>
        public static bool Verify(string fileLocation)
        {
            try
            {
                byte[] file = GetBytesFromFile(fileLocation);
                return Verify(ref file, new X509Certificate2(fileLocation));
            }
            finally
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
        }

        /// <summary>
        /// Same as above, but with a certificate supplied by the caller.
        /// </summary>
        public static bool Verify(string fileLocation, X509Certificate2 certificate)
        {
            try
            {
                byte[] file = GetBytesFromFile(fileLocation);
                return Verify(ref file, certificate);
            }
            finally
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
        }

        /// <summary>
        /// Returns true when the embedded signature is valid and the signer's certificate chain
        /// checks out, with the given certificate added as an extra store for the search, and false
        /// on any CryptographicException. A null data or certificate throws ArgumentNullException
        /// to the caller. Because data is passed by ref, the finally sets the caller's variable to
        /// null.
        /// </summary>
        public static bool Verify(ref byte[] data, X509Certificate2 certificate)
        {
            SignedCms sCms = new SignedCms();
            try
            {
                if (data == null)
                {
                    throw new ArgumentNullException("signature");
                }
                if (certificate == null)
                {
                    throw new ArgumentNullException("certificate");
                }

                sCms.Decode(data);
                sCms.CheckSignature(new X509Certificate2Collection(certificate), false);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
            finally
            {
                data = null;
                sCms = null;
            }
        }

        /// <summary>
        /// Reads the file and lists its signers. An unreadable file gives null bytes, which makes
        /// the decode throw to the caller.
        /// </summary>
        public static List<CustomCertificateInfo> GetSigners(string fileLocation)
        {
            try
            {
                var file = GetBytesFromFile(fileLocation);
                return GetSigners(ref file);
                
            }
            finally
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
        }

        /// <summary>
        /// Returns one entry per signer that carries a signing time attribute, newest first, and
        /// skips signers without one. Decode errors throw, while failures during list building
        /// return null. DocumentSignitureIsValid is not set here, and the caller's array variable
        /// is set to null afterwards.
        /// </summary>
        public static List<CustomCertificateInfo> GetSigners(ref byte[] data)
        {
            SignedCms sCms = new SignedCms();
            sCms.Decode(data);
            List<CustomCertificateInfo> lists = new List<CustomCertificateInfo>();
            try
            {
                foreach (var signerInfo in sCms.SignerInfos)
                {
                    foreach (var signedAttribute in signerInfo.SignedAttributes)
                    {
                        // 1.2.840.113549.1.9.5 is the PKCS #9 signing time attribute that SignMsg
                        // adds.
                        if (signedAttribute.Oid.Value == "1.2.840.113549.1.9.5")
                        {
                            Pkcs9SigningTime signingTime = signedAttribute.Values[0] as Pkcs9SigningTime;
                            if (signingTime != null)
                            {
                                // If a signer's certificate is not embedded, the constructor
                                // throws, and the catch turns the whole result into null.
                                lists.Add(new CustomCertificateInfo(signingTime.SigningTime, signerInfo.Certificate));
                            }
                        }

                    }
                }

                return lists.OrderByDescending(p => p.SignedTime).ToList();
            }
            catch
            {
                return null;
            }
            finally
            {
                data = null;
                sCms = null;
            }
        }

       

        public static string ExtractUnsignedFile(string filename)
        {
            byte[] file = GetBytesFromFile(filename);
            try
            {
                if (ExtractUnsignedData(ref file))
                {
                    FileInfo fInfo = new FileInfo(filename.ToLower().Replace(".p7s", string.Empty));

                    string unsigneFileName = fInfo.DirectoryName + "\\" + "unsigned_" + fInfo.Name;

                    return WriteBytesToFile(unsigneFileName, ref file) ? unsigneFileName : null;
                }
                return null;
            }
            catch { return null; }
            finally
            {
                file = null;
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
        }

        /// <summary>
        /// On success this replaces data with the content embedded in the signed message and
        /// returns true. Any failure, including null or non-CMS input, returns false and leaves
        /// data unchanged.
        /// </summary>
        public static bool ExtractUnsignedData(ref byte[] data)
        {
            try
            {
                if (data == null)
                {
                    throw new ArgumentNullException("signature");
                }

                SignedCms decodedCms = new SignedCms();

                decodedCms.Decode(data);
                data = decodedCms.ContentInfo.Content;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Without a serial number it offers certificates that are valid now and have the Smart
        /// Card Logon key usage; with one it offers those whose SerialNumber string matches
        /// exactly. returnFirstFound skips the dialog, and parentWindow owns the dialog when given.
        /// It returns null when nothing matches, when the dialog is cancelled or on any error.
        /// isCancel is only ever set to true, so callers reset it before the call.
        /// </summary>
        public static X509Certificate2 GetCertificateFromStore(string SerialNumber, ref bool isCancel, IntPtr? parentWindow = null, bool returnFirstFound = false)
        {
            try
            {
                if (my == null)
                {
                    my = new System.Security.Cryptography.X509Certificates.X509Store(StoreName.My, StoreLocation.CurrentUser);
                    // OpenExistingOnly fails rather than creating the store, and that failure
                    // returns null through the catch.
                    my.Open(OpenFlags.OpenExistingOnly); 
                }
                X509Certificate2 certificate = null;

                X509Certificate2Collection cs;
                if (SerialNumber == null)
                {
                    // validOnly is false, so only the NotBefore/NotAfter window is checked, not
                    // the chain or revocation.
                    cs = my.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                    var csValOnlyForSmartCard = new X509Certificate2Collection();
                    foreach (var item in cs)
                    {
                        foreach (X509Extension extension in item.Extensions)
                        {
                            // A certificate without this extension is never offered.
                            if (extension.Oid.Value == "2.5.29.37") // Enhanced Key Usage, by OID: friendly names are translated
                            {

                                X509EnhancedKeyUsageExtension ext = (X509EnhancedKeyUsageExtension)extension;
                                OidCollection oids = ext.EnhancedKeyUsages;
                                foreach (Oid oid in oids)
                                {
                                    if (oid.Value == "1.3.6.1.4.1.311.20.2.2") // Smart Card Logon
                                    {
                                        csValOnlyForSmartCard.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    // With no matching certificate the method returns null and leaves isCancel
                    // untouched. With any match, even a single one, the dialog is shown unless
                    // returnFirstFound is set.
                    if (csValOnlyForSmartCard.Count > 0)
                    {
                        if (returnFirstFound)
                        {
                            return csValOnlyForSmartCard[0];
                        }
                        X509Certificate2Collection scollection;
                        if (parentWindow.HasValue)
                        {
                            scollection = X509Certificate2UI.SelectFromCollection(csValOnlyForSmartCard, "Selectie certificate valide", "Selectati un certificat pentru a vizualiza informatia acestuia", X509SelectionFlag.SingleSelection, parentWindow.Value);
                        }
                        else
                        {
                            scollection = X509Certificate2UI.SelectFromCollection(csValOnlyForSmartCard, "Selectie certificate valide", "Selectati un certificat pentru a vizualiza informatia acestuia", X509SelectionFlag.SingleSelection);
                        }

                        // In single-selection mode the dialog yields one certificate, or none when
                        // it is cancelled.
                        if (scollection.Count == 1)
                        {
                            certificate = scollection[0];
                        }
                        else
                        {
                            isCancel = true;
                        }
                    }
                    return certificate;
                }

                X509Certificate2Collection collection = new X509Certificate2Collection();
                foreach (X509Certificate2 x509 in my.Certificates)
                {
                    // SerialNumber is compared as an exact, case-sensitive string. This search
                    // covers the whole store without the validity or key-usage filter.
                    if (x509.SerialNumber == SerialNumber)
                    {
                        collection.Add(x509);
                    }
                }
                // Only duplicates of the serial need a choice: a single match is returned
                // directly, and no match returns null with isCancel untouched.
                if (collection.Count > 1)
                {
                    if (returnFirstFound)
                    {
                        return collection[0];
                    }
                    if (parentWindow.HasValue)
                    {
                        collection = X509Certificate2UI.SelectFromCollection(collection, "Selectie certificat", "Selectati un certificat", X509SelectionFlag.SingleSelection, parentWindow.Value);
                    }
                    else
                    {
                        collection = X509Certificate2UI.SelectFromCollection(collection, "Selectie certificat", "Selectati un certificat", X509SelectionFlag.SingleSelection);                    
                    }
                    if (collection.Count == 1)
                    {
                        certificate = collection[0];
                    }
                    else
                    {
                        isCancel = true;
                    }
                }
                else if (collection.Count == 1)
                {
                    certificate = collection[0];
                }
                return certificate;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Applies the same filter as GetCertificateFromStore without a serial, but returns the
        /// whole list with no dialog. It opens a new store on each call, and an error opening the
        /// store is thrown rather than swallowed.
        /// </summary>
        public static List<X509Certificate2> GetCertificatesFromStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection cs = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            var csValOnlyForSmartCard = new List<X509Certificate2>();
            foreach (var item in cs)
            {
                foreach (X509Extension extension in item.Extensions)
                {
                    if (extension.Oid.Value == "2.5.29.37") // Enhanced Key Usage, by OID: friendly names are translated
                    {

                        X509EnhancedKeyUsageExtension ext = (X509EnhancedKeyUsageExtension)extension;
                        OidCollection oids = ext.EnhancedKeyUsages;
                        foreach (Oid oid in oids)
                        {
                            if (oid.Value == "1.3.6.1.4.1.311.20.2.2") // Smart Card Logon
                            {
                                csValOnlyForSmartCard.Add(item);
                            }
                        }
                    }
                }
            }
            return csValOnlyForSmartCard;
        }

        /// <summary>
        /// Returns null for an empty path or when reading fails for any reason, including a null
        /// path.
        /// </summary>
        public static byte[] GetBytesFromFile(string fullFilePath)
        {
            try
            {
                if (fullFilePath != "")
                {
                    return File.ReadAllBytes(fullFilePath);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the write fails.
        /// </summary>
        public static bool WriteBytesToFile(string fullFilePath, ref byte[] bytes)
        {
            try
            {
                File.WriteAllBytes(fullFilePath, bytes);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
