/*
 * Accepts a server certificate only when TLS validation found no policy errors; Install applies
 * this check process-wide, and CheckValidationResult can also be attached to a single request.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace obvoTix.DirectoryService.Classes
{
    public static class CustomCertificateValidationCallback
    {
        public static void Install()
        {
            // Uses +=, so every call adds one more copy of the handler to the process-wide chain.
            ServicePointManager.ServerCertificateValidationCallback += CheckValidationResult;
        }

        public static bool CheckValidationResult(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {

        return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
