/*
 * Bundles the algorithm identifiers that SignReports places in SignedInfo and its reference;
 * because the constructor is private, only the static preset can exist.
 */
namespace LpIRLib
{
    public class SignatureConfiguration
    {
        /// <summary>
        /// The preset uses an empty reference URI, which signs the whole document, with RSA-SHA256
        /// signing, a SHA-256 digest and exclusive canonicalization without comments.
        /// </summary>
        public static SignatureConfiguration SHA256_RSASHA256_ExclusiveC14N_NoComments =
            new SignatureConfiguration(string.Empty,
                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
                "http://www.w3.org/2001/04/xmlenc#sha256",
                "http://www.w3.org/2001/10/xml-exc-c14n#");

        private SignatureConfiguration(string referenceUri, string signingAlgorithmName, string digestAlgorithmName,
            string canonicalizationMethod)
        {
            this.ReferenceUri = referenceUri;
            this.SigningAlgorithmName = signingAlgorithmName;
            this.DigestAlgorithmName = digestAlgorithmName;
            this.CanonicalizationMethod = canonicalizationMethod;
        }

        /// <summary>
        /// This is the only settable property, and the preset is a shared static, so changing it
        /// affects every later signature.
        /// </summary>
        public string ReferenceUri { get; set; }

        public string SigningAlgorithmName { get; }

        public string DigestAlgorithmName { get; }

        public string CanonicalizationMethod { get; }
    }

}
