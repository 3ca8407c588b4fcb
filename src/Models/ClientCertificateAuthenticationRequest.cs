/*
 * Pairs an identifier string with an X.509 certificate, the two inputs needed to authenticate with
 * a client certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace TelroTo.Modules.Core.Models
{
    public class ClientCertificateAuthenticationRequest
    {
        public string GusId { get; set; }

        public X509Certificate2 Certificate { get; set; }
    }
}
