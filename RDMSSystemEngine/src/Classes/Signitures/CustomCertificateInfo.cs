/*
 * Turns an X509 certificate and a signing time into flat display fields: the subject's common
 * name, email and organisation, the issuer's name and email, and the expiry and validity dates as
 * strings. The constructor fills every field in one pass, so an instance is complete once built.
 * Signer.GetSigners builds one for each signer that carries a signing time.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace RDMSSystemEngine.Classes.Signitures
{
    public class CustomCertificateInfo
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Organisation { get; set; }

        public DateTime SignedTime { get; set; }

        public X509Certificate2 Certificate { get; set; }

        public bool DocumentSignitureIsValid { get; set; }

        public string IssuerName { get; set; }

        public string IssuerEmail { get; set; }

        public string CertExpirationDate { get; set; }

        public string ValidFrom { get; set; }

        public string ValidTo { get; set; }

        public CustomCertificateInfo(DateTime time, X509Certificate2 certificate)
        {
            Certificate = certificate;

            // The subject is split on every comma and each piece on '=', keeping the text after
            // the first '=': "CN=Test, O=Org" gives Name "Test" and Organisation "Org". A value
            // that itself holds a comma or '=' is cut there, and keys not listed are ignored.
            string[] parts = certificate.Subject.Split(',');
            foreach (string part in parts)
            {
                string[] keyValue = part.Split('=');
                switch (keyValue[0].TrimStart())
                {
                    case "CN":
                        Name = keyValue[1];
                        break;
                    case "E":
                        Email = keyValue[1];
                        break;
                    case "O":
                        Organisation = keyValue[1];
                        break;
                }
            }

            // The issuer is parsed the same way, but only its CN and E keys are kept.
            parts = certificate.Issuer.Split(',');
            foreach (string part in parts)
            {
                string[] keyValue = part.Split('=');
                switch (keyValue[0].TrimStart())
                {
                    case "CN":
                        IssuerName = keyValue[1];
                        break;
                    case "E":
                        IssuerEmail = keyValue[1];
                        break;
                }
            }

            // The expiry uses the string the certificate class formats itself, while the validity
            // bounds use the current culture's short date form.
            CertExpirationDate = certificate.GetExpirationDateString();
            ValidFrom = certificate.NotBefore.ToShortDateString();
            ValidTo = certificate.NotAfter.ToShortDateString();
            SignedTime = time;
        }
    }
}
