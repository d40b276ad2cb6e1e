// Stand-in for the package OpenSSL.X509Certificate2.Provider, which no registry here serves: it
// builds the certificate with its private key from PEM texts through .NET's own PEM support.
using System.Security.Cryptography.X509Certificates;

namespace OpenSSL.X509Certificate2Provider
{
    public interface ICertificateProvider
    {
        X509Certificate2 Certificate { get; }
    }

    public class CertificateFromFileProvider : ICertificateProvider
    {
        /// <param name="useKeySize">Not used: .NET reads the key size from the key itself.</param>
        /// <param name="password">The password of an encrypted key, or null for a plain key.</param>
        public CertificateFromFileProvider(string certificateText, string privateKeyText, bool useKeySize, string password)
        {
            Certificate = password == null
                ? X509Certificate2.CreateFromPem(certificateText, privateKeyText)
                : X509Certificate2.CreateFromEncryptedPem(certificateText, privateKeyText, password);
        }

        public X509Certificate2 Certificate { get; }
    }
}
