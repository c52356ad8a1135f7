/*
 * The report service stand-in for the service tests: an in-memory store with a signed-in user,
 * hosted on 127.0.0.1 at the test class's port, and the add-in's settings pointed at it. Connectors
 * are made with the server setting off, so their constructor starts no background sync, and are
 * then connected with a forced (synchronous) ConnectClient, as the reconnect paths do.
 */
using System;
using Ixvatro.Vivid;
using Ixvatro.Vivid.DataContracts;
using Ixvatro.Vivid.Server;
using Vivid.VividService;

namespace IxvatroTests.Vivid.Service
{
    internal sealed class TestReportService : IDisposable
    {
        /// <summary>
        /// Mono's WCF finds the client's configured contract by scanning the loaded assemblies for
        /// its configuration name (here it finds the stand-in server's copy of the contract). A
        /// scan fails at the first assembly built on WPF and skips that assembly from then on, so
        /// the client is built until a scan gets past all of them; the type found is then kept.
        /// </summary>
        static TestReportService()
        {
            GC.KeepAlive(typeof(VividServerStore));
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    new VividServiceClient("WSHttpBinding_IVividService").Abort();
                    return;
                }
                catch (Exception)
                {
                }
            }
        }

        public TestReportService(int port)
        {
            Store = new VividServerStore { CurrentUserName = @"CORP\ana" };
            Me = Store.AddUser(@"CORP\ana", "Ana", "Lyst");
            Host = new VividServerHost(Store, port);
        }

        public VividServerStore Store { get; private set; }

        public VividServerHost Host { get; private set; }

        /// <summary>
        /// The signed-in user, as the store holds it.
        /// </summary>
        public User Me { get; private set; }

        /// <summary>
        /// A connector made as the program makes one, connected and synchronized with this service.
        /// </summary>
        public ServiceConnector Connect()
        {
            ServiceConnector connector = MakeWhileServerOff(Host.ServiceAddress, () => new ServiceConnector());
            connector.ConnectClient(false);
            return connector;
        }

        /// <summary>
        /// Makes an object that builds a connector while the server setting is off, then turns the
        /// setting on and points the service address at the given one.
        /// </summary>
        public static T MakeWhileServerOff<T>(Uri address, Func<T> create)
        {
            VividTestSupport.Settings["IsUsingVividServer"] = false;
            T made = create();
            VividTestSupport.Settings["IsUsingVividServer"] = true;
            VividTestSupport.Settings["ServiceHostname"] = address.AbsoluteUri;
            return made;
        }

        public void Dispose()
        {
            VividTestSupport.Settings["IsUsingVividServer"] = false;
            Host.Dispose();
        }
    }
}
