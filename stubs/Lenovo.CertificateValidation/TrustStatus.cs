// Stands in for Lenovo's certificate validation library: the trust states of a file's signature.
namespace Lenovo.CertificateValidation
{
    public enum TrustStatus
    {
        Trusted,
        Untrusted
    }
}
