// The stand-in for the eaSie backend: its HTTPS certificate for localhost, made once, kept beside the user's data and
// trusted through the current user's root store (which .NET also trusts on Linux).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace EaSieServer
{
    public static class ServerCertificate
    {
        private const string SubjectName = "CN=localhost, O=EaSieServer";
        private static readonly object Mutex = new object();
        private static X509Certificate2 current;

        /// <summary>
        /// The certificate kept from an earlier start while it is valid for another day; else a new one. Either way it is
        /// in the current user's trusted root store, and expired ones of this server are taken out of it. Looked up once
        /// per process: later calls return the same certificate.
        /// </summary>
        public static X509Certificate2 GetOrCreate()
        {
            lock (Mutex)
            {
                if (current != null)
                {
                    return current;
                }

                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EaSieServer");
                var path = Path.Combine(directory, "localhost.pfx");

                var certificate = Load(path);
                if (certificate == null)
                {
                    Directory.CreateDirectory(directory);
                    var temporaryPath = path + "." + Guid.NewGuid().ToString("N");
                    File.WriteAllBytes(temporaryPath, Create().Export(X509ContentType.Pfx));
                    File.Move(temporaryPath, path, true);
                    certificate = Load(path);
                }

                Trust(certificate);
                current = certificate;
                return certificate;
            }
        }

        private static X509Certificate2 Load(string path)
        {
            try
            {
                var certificate = X509CertificateLoader.LoadPkcs12FromFile(path, null);
                return certificate.NotAfter > DateTime.Now.AddDays(1) && certificate.HasPrivateKey ? certificate : null;
            }
            catch (Exception ex) when (ex is IOException or CryptographicException or UnauthorizedAccessException)
            {
                return null;
            }
        }

        private static X509Certificate2 Create()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest(SubjectName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var alternativeNames = new SubjectAlternativeNameBuilder();
            alternativeNames.AddDnsName("localhost");
            alternativeNames.AddIpAddress(IPAddress.Loopback);
            alternativeNames.AddIpAddress(IPAddress.IPv6Loopback);
            request.CertificateExtensions.Add(alternativeNames.Build());
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        }

        private static void Trust(X509Certificate2 certificate)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            var present = false;
            foreach (var stored in store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, SubjectName, false))
            {
                if (stored.Thumbprint == certificate.Thumbprint)
                {
                    present = true;
                }
                else if (stored.NotAfter < DateTime.Now)
                {
                    store.Remove(stored);
                }
            }

            if (!present)
            {
                store.Add(X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert)));
            }
        }
    }
}
