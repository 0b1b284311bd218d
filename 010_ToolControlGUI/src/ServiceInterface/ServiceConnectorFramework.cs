using Common;
using GuiShared.ServiceInterface;
using System;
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
                using (X509Certificate2 original = new X509Certificate2(
                    "AtcCert.pfx",
                    "<certificate-password>",
                    X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet))
                {
                    X509Certificate2 certificate;
                    try
                    {
                        certificate = new X509Certificate2(original.Export(X509ContentType.Pfx), (string)null);
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Initial certificate load failed, will retry: " + ex.Message);
                        certificate = new X509Certificate2(original.Export(X509ContentType.Pfx));
                    }

                    channelFactory.Credentials.ClientCertificate.Certificate = certificate;
                    channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode =
                        X509CertificateValidationMode.ChainTrust;
                }
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                Log.Write(ex);
                throw new ToolControlException(new ConditionInfo(ToolControlSystem.Enums.ConditionCodes.CoreScannerError, ToolControlSystem.Enums.ConditionLocations.CertificateLoadError, ex.Message), null);
            }
        }
    }
}
