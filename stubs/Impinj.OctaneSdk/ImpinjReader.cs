// Stand-in for the Impinj Octane SDK reader (called members only). There is no reader here: Connect
// fails, IsConnected stays false, and the reader calls that need a connection throw as the SDK does.
using System;

namespace Impinj.OctaneSdk
{
    public enum ConnectAsyncResult
    {
        Success,
        Failure
    }

    public class OctaneSdkException : Exception
    {
        public OctaneSdkException(string message) : base(message) { }
    }

    public class ImpinjReader
    {
        public delegate void ConnectAsyncCompleteHandler(ImpinjReader reader, ConnectAsyncResult result, string errorMessage);
        public delegate void ConnectionLostHandler(ImpinjReader reader);
        public delegate void KeepaliveHandler(ImpinjReader reader);
        public delegate void TagsReportedHandler(ImpinjReader reader, TagReport report);

        public event ConnectAsyncCompleteHandler ConnectAsyncComplete;
        public event ConnectionLostHandler ConnectionLost;
        public event KeepaliveHandler KeepaliveReceived;
        public event TagsReportedHandler TagsReported;

        public ImpinjReader(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }
        public string Name { get; }
        public bool IsConnected { get; private set; }

        public void Connect()
        {
            ConnectAsyncComplete?.Invoke(this, ConnectAsyncResult.Failure, "no reader");
            throw new OctaneSdkException($"Could not connect to reader at {Address}: no Impinj reader here (stand-in SDK)");
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public void Start() => ThrowNotConnected();
        public void Stop() { }
        public void SetGpo(ushort port, bool state) => ThrowNotConnected();
        public Settings QuerySettings() { ThrowNotConnected(); return null; }
        public Settings QueryDefaultSettings() { ThrowNotConnected(); return null; }
        public void ApplySettings(Settings settings) => ThrowNotConnected();
        public FeatureSet QueryFeatureSet() { ThrowNotConnected(); return null; }

        private void ThrowNotConnected()
        {
            throw new OctaneSdkException("Reader not connected");
        }
    }
}
