/*
 * Serves the radio of this PC to remote PCs. It builds one NetVRServer, reports whether a radio
 * answers on that server's configured port, and logs each radio state the static NewRadioEvent
 * raises. It then publishes that single instance on a TCP channel under the URI NetVRServer, so
 * every client's calls reach it. The port is 8085 unless the first argument gives another. The
 * main thread sleeps forever so the channel stays served.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using NetVRServerLib;

namespace NetVR
{
    /// <summary>
    /// Offers the radio of this PC to remote PCs: publishes one NetVRServer over .NET Remoting
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            int iPort = 8085;
            if (args.Length > 0)
                iPort = int.Parse(args[0]);

            NetVRServer server = new NetVRServer();
            if (server.RadioOpenTest(server.m_strPortName) == true)
                System.Console.WriteLine("Radio answers on {0}", server.m_strPortName);
            else
                System.Console.WriteLine("No radio answers on {0}", server.m_strPortName);

            NetVRServer.NewRadioEvent += (objSender, eventArgs) =>
                System.Console.WriteLine("Radio state: {0}", (NetVRServer.RadioEventArgs.eRadioStates)((NetVRServer.RadioEventArgs)eventArgs).iCurRadState);

            ChannelServices.RegisterChannel(new TcpChannel(iPort), false);
            RemotingServices.Marshal(server, "NetVRServer");
            System.Console.WriteLine("NetVR publishes NetVRServer at tcp://{0}:{1}/NetVRServer", Environment.MachineName, iPort);

            Thread.Sleep(Timeout.Infinite);
        }
    }
}
