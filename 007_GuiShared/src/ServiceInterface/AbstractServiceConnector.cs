/*
 * Builds WCF client channels to a device service, an admin service and a file stream service,
 * using HTTPS (NetHttpBinding with transport security) or NetTcp depending on the connection
 * parameters' UseHttps flag. Derived classes supply the endpoint address, the certificate
 * credentials and the flags for NetTcp, client certificate and reliable session support, and these
 * flags shape every binding built here. Each path picks a binding and an endpoint, creates a
 * channel factory, and then lets the subclass load certificate credentials before the factory or a
 * channel from it is returned. The device and admin paths share one NetTcp binding helper, while
 * the streaming path builds its own bindings with streamed transfer.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface {
	public abstract class AbstractServiceConnector : IDeviceServiceConnector {
		/// <summary>
		/// Called on each new factory before it is returned and before any channel is created from
		/// it, so credentials must be applied to the factory passed in.
		/// </summary>
		protected abstract void LoadChannelCertificateCredentials(ChannelFactory channelFactory);
		/// <summary>
		/// When false, any request with UseHttps off throws NotSupportedException, either from the
		/// streaming guard or from GetNetTcpServiceChannelInfo.
		/// </summary>
		protected abstract bool SupportsNetTcp { get; }
		protected abstract bool SupportsClientCertificate { get; }
		protected abstract bool SupportsReliableSession { get; }

		/// <summary>
		/// isStreaming is true only for stream channels, and portOverride is non-null only on the
		/// NetTcp streaming path, where it carries netTcpStreamingPort.
		/// </summary>
		protected abstract EndpointAddress GetEndpointAddress(ServiceConnectionParameters serviceConnectionParams, bool isStreaming, int? portOverride = null);

		/// <summary>
		/// Returns the factory itself, whereas MakeAdminProxyConnection returns a channel; service
		/// callbacks reach callbackHandler through the InstanceContext.
		/// </summary>
		public DuplexChannelFactory<IDeviceService> MakeDeviceChannelFactory(ServiceConnectionParameters serviceConnectionParams, IDeviceServiceCallback callbackHandler) {

			var (binding, endPoint) = serviceConnectionParams.UseHttps ? GetHttpsChannelInfo() : GetNetTcpServiceChannelInfo(serviceConnectionParams);
			var ret = new DuplexChannelFactory<IDeviceService>(new InstanceContext(callbackHandler), binding, endPoint);

			LoadChannelCertificateCredentials(ret);

			return ret;

			(Binding, EndpointAddress) GetHttpsChannelInfo() {
				// 4194303 is one byte under 4 MiB (4 × 1048576 − 1), the same message and string
				// limits as the NetTcp device binding, with an ordered reliable session and a
				// one-minute inactivity timeout.
				var httpsBindInfo = new NetHttpBinding {
					Security = {
						Mode = BasicHttpSecurityMode.Transport,
						Transport = { ClientCredentialType = SupportsClientCertificate ? HttpClientCredentialType.Certificate : HttpClientCredentialType.None }
					},
					MaxReceivedMessageSize = 4194303,
					ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas {
						MaxStringContentLength = 1048576
					},
					ReliableSession = {
						Enabled = SupportsReliableSession,
						InactivityTimeout = new TimeSpan(0, 1, 0),
						Ordered = true
					},
					CloseTimeout = TimeSpan.FromSeconds(3)
				};
				return (httpsBindInfo, GetEndpointAddress(serviceConnectionParams, false, null));
			}
		}

		public IAdminClientService MakeAdminProxyConnection(ServiceConnectionParameters serviceConnectionParams, IAdminClientServiceCallback callbackHandler) {
			var (binding, endPoint) = serviceConnectionParams.UseHttps ? GetHttpsChannelInfo() : GetNetTcpServiceChannelInfo(serviceConnectionParams);
			var ret = new DuplexChannelFactory<IAdminClientService>(new InstanceContext(callbackHandler), binding, endPoint);

			LoadChannelCertificateCredentials(ret);

			return ret.CreateChannel();

			(Binding, EndpointAddress) GetHttpsChannelInfo() {
				// Unlike the device binding, this raises every message, buffer and reader quota to
				// Int32.MaxValue and sets neither Ordered nor CloseTimeout; with UseHttps off, the
				// admin channel gets the NetTcp binding with its 4194303-byte limit instead.
				var httpsBindInfo = new NetHttpBinding {
					Security = {
						Mode = BasicHttpSecurityMode.Transport,
						Transport = { ClientCredentialType = SupportsClientCertificate ? HttpClientCredentialType.Certificate : HttpClientCredentialType.None }
					},
					MaxReceivedMessageSize = 2147483647,
					ReaderQuotas = {
						MaxArrayLength = Int32.MaxValue,
						MaxBytesPerRead = Int32.MaxValue,
						MaxDepth = Int32.MaxValue,
						MaxNameTableCharCount = Int32.MaxValue,
						MaxStringContentLength = Int32.MaxValue
					},
					MaxBufferPoolSize = 2147483647,
					MaxBufferSize = Int32.MaxValue,
					ReliableSession = {
						Enabled = SupportsReliableSession,
						InactivityTimeout = new TimeSpan(0, 1, 0)
					}
				};
				return (httpsBindInfo, GetEndpointAddress(serviceConnectionParams, false, null));
			}
		}

		public IFileStreamService MakeStreamProxyConnection(ServiceConnectionParameters serviceConnectionParams, int netTcpStreamingPort) {
			return MakeStreamChannelFactory(serviceConnectionParams, netTcpStreamingPort).CreateChannel();
		}

		public ChannelFactory<IFileStreamService> MakeStreamChannelFactory(ServiceConnectionParameters serviceConnectionParams, int netTcpStreamingPort) {
			// GetTcpBindingFactory does not check SupportsNetTcp itself, so this guard must run
			// before it.
			if(!serviceConnectionParams.UseHttps && !SupportsNetTcp) {
				throw new NotSupportedException("NetTcp not supported for this implementation yet");
			}
			Binding binding;
			EndpointAddress endPoint;
			if(serviceConnectionParams.UseHttps == false) {
				(binding, endPoint) = GetTcpBindingFactory();
			} else {
				(binding, endPoint) = GetHttpsBindingFactory();
			}

			var  fileStreamServiceProxy = new ChannelFactory<IFileStreamService > (binding, endPoint);

			LoadChannelCertificateCredentials(fileStreamServiceProxy);

			return fileStreamServiceProxy;

			(Binding, EndpointAddress) GetHttpsBindingFactory() {
				// Streamed transfer with text encoding allows messages up to Int32.MaxValue bytes,
				// with five-minute send and receive timeouts for long transfers.
				var serviceBinding = new NetHttpBinding() {
					Security = {
						Mode = BasicHttpSecurityMode.Transport,
						Transport = { ClientCredentialType = SupportsClientCertificate ? HttpClientCredentialType.Certificate : HttpClientCredentialType.None }
					},
					TransferMode = TransferMode.Streamed,
					MaxReceivedMessageSize = 2147483647,
					MessageEncoding = NetHttpMessageEncoding.Text,
					ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas {
						MaxStringContentLength = 1048576
					},
					ReceiveTimeout = TimeSpan.FromMinutes(5),
					SendTimeout = TimeSpan.FromMinutes(5),
				};
				return (serviceBinding, GetEndpointAddress(serviceConnectionParams, true, null));
			}
			(Binding, EndpointAddress) GetTcpBindingFactory() {
				// Uses security mode None, unlike the message-secured NetTcp binding of the device
				// and admin channels.
				var serviceBinding = new NetTcpBinding {
					Security = {
						Mode = SecurityMode.None,
						Transport = { ClientCredentialType = SupportsClientCertificate ? TcpClientCredentialType.Certificate : TcpClientCredentialType.None }
					},
					TransferMode = TransferMode.Streamed,
					MaxReceivedMessageSize = Int32.MaxValue,
					ReceiveTimeout = TimeSpan.FromMinutes(5),
					SendTimeout = TimeSpan.FromMinutes(5),
					CloseTimeout = TimeSpan.FromSeconds(3),
				};
				// Only this path passes netTcpStreamingPort; the HTTPS stream path passes null, so
				// the streaming port affects NetTcp alone.
				return (serviceBinding, GetEndpointAddress(serviceConnectionParams, true, netTcpStreamingPort));
			}
		}

		(Binding, EndpointAddress) GetNetTcpServiceChannelInfo(ServiceConnectionParameters serviceConnectionParams) {
			// Shared by the device and admin factories, and the only SupportsNetTcp check on those
			// paths.
			if(!SupportsNetTcp) {
				throw new NotSupportedException("NetTcp not supported for this implementation yet");
			}
			// Message-level security, with certificate client credentials only when
			// SupportsClientCertificate is true.
			var netTcpBindInfo = new NetTcpBinding {
				Security = {
						Mode = SecurityMode.Message,
						Message = { ClientCredentialType = SupportsClientCertificate ? MessageCredentialType.Certificate : MessageCredentialType.None }
				},
				MaxReceivedMessageSize = 4194303,
				ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas {
					MaxStringContentLength = 1048576
				},
				ReliableSession = {
					Enabled = SupportsReliableSession,
					InactivityTimeout = new TimeSpan(0, 1, 0),
					Ordered = true,
				},
				CloseTimeout = TimeSpan.FromSeconds(3),
			};

			return (netTcpBindInfo, GetEndpointAddress(serviceConnectionParams, false, null));
		}


	}

}
