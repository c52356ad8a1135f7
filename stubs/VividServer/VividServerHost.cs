/*
 * STAND-IN for the report service's host (the real WCF server can't be had). Self-hosts one
 * VividServerStore on 127.0.0.1 at a port the caller chooses, over BasicHttpBinding, which both the
 * server and the client can use under Mono: IVividService at /VividService and INewsfeedService at
 * /NewsfeedService.
 */
using System;
using System.ServiceModel;
using Vivid.VividService;

namespace Ixvatro.Vivid.Server
{
    /// <summary>
    /// Starts and stops the in-memory report service on this machine.
    /// </summary>
    public sealed class VividServerHost : IDisposable
    {
        private readonly ServiceHost _host;

        /// <summary>
        /// The store that answers every call; callers fill it with users, roles and reports.
        /// </summary>
        public VividServerStore Store { get; private set; }

        /// <summary>
        /// Address of the IVividService endpoint, for the client's ServiceHostname setting.
        /// </summary>
        public Uri ServiceAddress { get; private set; }

        /// <summary>
        /// Opens the service for the given store on http://127.0.0.1:port/.
        /// </summary>
        public VividServerHost(VividServerStore store, int port)
        {
            Store = store;
            var baseAddress = new Uri(string.Format("http://127.0.0.1:{0}/", port));
            ServiceAddress = new Uri(baseAddress, "VividService");
            _host = new ServiceHost(store, baseAddress);
            _host.AddServiceEndpoint(typeof(IVividService), CreateBinding(), "VividService");
            _host.AddServiceEndpoint(typeof(INewsfeedService), CreateBinding(), "NewsfeedService");
            _host.Open();
        }

        /// <summary>
        /// The binding of both endpoints: plain HTTP with room for whole workbooks.
        /// </summary>
        public static BasicHttpBinding CreateBinding()
        {
            return new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
        }

        /// <summary>
        /// Closes the service.
        /// </summary>
        public void Dispose()
        {
            if (_host.State == CommunicationState.Opened)
                _host.Close();
        }
    }
}
