/*
 * Tests the whole remote path: runs NetVR's Main on port 18085, waits up to ten seconds for the
 * URI NetVRServer to be published, then opens, reads the model number and closes through an INetVR
 * proxy.
 */
using System;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using INetVRLib;
using Xunit;

namespace NetVRServerLib.Tests
{
    public class NetVRTests
    {
        [Fact]
        public void Main_PublishesNetVRServer_RemotePCUsesItThroughINetVR()
        {
            // Runs on a background thread because Main never returns, and this thread must not
            // keep the test process alive.
            new Thread(() => NetVR.Program.Main(new[] { "18085" })) { IsBackground = true }.Start();
            Assert.True(SpinWait.SpinUntil(() => RemotingServices.GetServerTypeForUri("NetVRServer") != null, 10000));

            INetVR netVR = (INetVR)Activator.GetObject(typeof(INetVR), "tcp://localhost:18085/NetVRServer");
            Assert.Equal(0, NetVRServerTests.Open(netVR, DialogResult.Yes));
            string strModel = null;
            Assert.True(netVR.NetReadWriteRadioModelNumber(ref strModel, true));
            Assert.Equal("NVR1000TEST", strModel);
            Assert.True(netVR.NetClose());
        }
    }
}
