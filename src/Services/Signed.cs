using System;
using System.Security.Cryptography;
using System.Text;

namespace MasterCleaner.Services
{
    // Checks what the licence server signed: licences and referral bonuses.
    //
    // Only the server's public key is here. The product's own key is not part of the
    // source: this one was made for the source and its private half thrown away at once,
    // so no licence or bonus can be signed for it and none is ever accepted.
    public static class Signed
    {
        const string PublicKey =
            "<RSAKeyValue><Modulus>uk27JyuOv/B5sFwDSbwdXgU2JbHY/iodWc+cbRP+8lbreRRXfNrpX0WfZqQL3fDFMxo+dRRfYP6iWhFrLkdx1KyrUMdZ/2e9Gs6udhJ5xSssPA72W0Ym5FpMw0S+dhfljBzQr+ZIwigG6CbirOVUhgKVsm7oV5xsFnmOlgyOZLJbGqEembFDlozm/EbnR3eAwATxpOABTRqDWnZ+So/n/mx+uPYL65c0bZZNwLu6QsbAczHysPYJzDzivUC+DuMeXe4MEvJ1UDmHQS05Pq8PddCNJIppsZuWmFrbWwkALM282JTt0jGiLmdaLLySOw+GbYxcOI6eeWKGNjfRJVDf1Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        // The decoded JSON when the RSA SHA-256 signature over the payload bytes is the
        // server's, else null.
        public static string Verify(string payloadB64, string signatureB64)
        {
            if (string.IsNullOrEmpty(payloadB64) || string.IsNullOrEmpty(signatureB64)) return null;
            try
            {
                var payload = Convert.FromBase64String(payloadB64);
                var signature = Convert.FromBase64String(signatureB64);
                using (var rsa = RSA.Create())
                {
                    rsa.FromXmlString(PublicKey);
                    if (!rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
                }
                return Encoding.UTF8.GetString(payload);
            }
            catch (Exception ex)
            {
                AppPaths.Log("signature: " + ex.Message);
                return null;
            }
        }
    }
}
