/*
 * Sets up WCF client channels for the tool control service, turning on net.tcp, client
 * certificates and reliable sessions through the base connector's switches. Overridden hooks build
 * the endpoint address and fill a channel factory's credentials. One certificate loaded from
 * AtcCert.pfx serves both as the client certificate and as the reference that the service's
 * certificate must match by thumbprint.
 */
using Common;
using GuiShared.ServiceInterface;
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Windows.Resources;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ServiceInterface
{
    public class ServiceConnectorFramework : AbstractServiceConnector
    {
        protected override bool SupportsNetTcp => true;
        protected override bool SupportsClientCertificate => true;
        protected override bool SupportsReliableSession => true;

        /// <summary>
        /// With HTTPS the address carries no identity and portOverride is not passed on. Otherwise
        /// the DNS identity "AtcCert" is attached, so WCF expects the service certificate's name to
        /// be AtcCert.
        /// </summary>
        protected override EndpointAddress GetEndpointAddress(ServiceConnectionParameters serviceConnectionParams, bool isStreaming, int? portOverride = null)
        {
            if (serviceConnectionParams.UseHttps)
            {
                return new EndpointAddress(serviceConnectionParams.GetUri(isStreaming));
            }
            else
            {
                return new EndpointAddress(serviceConnectionParams.GetUri(isStreaming, false, portOverride), EndpointIdentity.CreateDnsIdentity("AtcCert"));
            }
        }

        protected override void LoadChannelCertificateCredentials(ChannelFactory channelFactory)
        {
            try
            {
                // Exportable is required by the Export calls below, and EphemeralKeySet keeps the
                // private key in memory only.
                using (X509Certificate2 original = new X509Certificate2(
                    "AtcCert.pfx",
                    "<certificate-password>",
                    X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet))
                {
                    X509Certificate2 certificate;
                    try
                    {
                        // The original is disposed when the using block ends, so its exported PFX
                        // bytes are reloaded as a separate certificate that the factory can keep.
                        certificate = new X509Certificate2(original.Export(X509ContentType.Pfx), (string)null);
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Initial certificate load failed, will retry: " + ex.Message);
                        // If loading with a null password fails, the same bytes are loaded through
                        // the overload that takes no password.
                        certificate = new X509Certificate2(original.Export(X509ContentType.Pfx));
                    }

                    channelFactory.Credentials.ClientCertificate.Certificate = certificate;
                    // The service presents the certificate that AtcCert.pfx holds; any other is refused.
                    channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode =
                        X509CertificateValidationMode.Custom;
                    channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator =
                        new AtcCertValidator(certificate.Thumbprint);
                }
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                // Only cryptographic failures are logged and rethrown as a ToolControlException
                // tagged CertificateLoadError; other exceptions pass through unchanged.
                Log.Write(ex);
                throw new ToolControlException(new ConditionInfo(ToolControlSystem.Enums.ConditionCodes.CoreScannerError, ToolControlSystem.Enums.ConditionLocations.CertificateLoadError, ex.Message), null);
            }
        }

        private class AtcCertValidator : X509CertificateValidator
        {
            private readonly string mThumbprint;

            public AtcCertValidator(string thumbprint)
            {
                mThumbprint = thumbprint;
            }

            public override void Validate(X509Certificate2 certificate)
            {
                // A null certificate yields a null thumbprint, which never equals the stored one,
                // so it is rejected.
                if (certificate?.Thumbprint != mThumbprint)
                {
                    throw new SecurityTokenValidationException("The service certificate is not AtcCert.");
                }
            }
        }
    }
}
