// Stand-in for the application server: hosts the IKNmMcliqWCF service over net.tcp.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KNmMcliqBD.ServiceReference;

namespace KNmMcliqServer
{
    public static class Program
    {
        /// <summary>Opens the service at net.tcp://localhost:{port}/IKNmMcliqWCF.</summary>
        public static ServiceHost Host(int port)
        {
            var host = new ServiceHost(typeof(KNmMcliqService));
            // Mono's default limit of ten sessions stops accepting callers that never close their channel.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentCalls = 1000 });
            host.AddServiceEndpoint(typeof(IKNmMcliqWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + nameof(IKNmMcliqWCF));
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            var host = Host(port);
            Console.WriteLine("Listening on net.tcp://localhost:" + port + "/" + nameof(IKNmMcliqWCF) + "; press Enter to stop.");
            // With no input to read (started in the background), it runs until it is killed.
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            host.Close();
        }
    }
}
