// Stands in for Lenovo's certificate validation library: trusts a file whose Authenticode certificate chain builds.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Lenovo.CertificateValidation
{
    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string file)
        {
            try
            {
                X509Certificate2 certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(file));
                return new X509Chain().Build(certificate) ? TrustStatus.Trusted : TrustStatus.Untrusted;
            }
            catch (Exception)
            {
                return TrustStatus.Untrusted;
            }
        }
    }
}
