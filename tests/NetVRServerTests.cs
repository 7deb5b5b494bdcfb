/*
 * Exercises NetVRServer directly, without Remoting, and turns off parallel test runs because all
 * tests share the process's single radio. Open answers the Yes/No box shown by NetOpen from an
 * Application.Idle handler. States records the radio states raised while an action runs. Most
 * tests start from OpenWithTwoItems and close their session at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using NetVRServerLib;
using Xunit;
using eRadioStates = NetVRServerLib.NetVRServer.RadioEventArgs.eRadioStates;

// One radio per process: the tests take turns on it
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetVRServerLib.Tests
{
    public class NetVRServerTests
    {
        // Two items of partition 1, type 2: partition, type, id, length (UInt16 little-endian), then the bytes
        private static readonly byte[] m_btArrTwoItems = { 1, 0, 2, 0, 1, 0, 2, 0, 0xAA, 0xBB, 1, 0, 2, 0, 2, 0, 1, 0, 0xCC };

        // Calls NetOpen and answers its Yes/No MessageBox as the local user would
        public static int Open(INetVRLib.INetVR server, DialogResult answer)
        {
            // Runs whenever the UI message loop goes idle, as it does while a modal box waits; it
            // does nothing when no form is open.
            EventHandler answerBox = (objSender, e) =>
            {
                if (Application.OpenForms.Count > 0)
                    Application.OpenForms[0].DialogResult = answer;
            };
            Application.Idle += answerBox;
            try
            {
                return server.NetOpen(Environment.MachineName);
            }
            finally
            {
                // Removed in finally, so a later Open that expects another answer isn't also
                // answered by this handler.
                Application.Idle -= answerBox;
            }
        }

        /// <summary>
        /// Gives a fresh session that holds exactly the two items of partition 1, type 2.
        /// NetWriteToRadio replaces the whole codeplug, so items left by earlier tests don't
        /// survive.
        /// </summary>
        private static NetVRServer OpenWithTwoItems()
        {
            NetVRServer server = new NetVRServer();
            Assert.Equal(0, Open(server, DialogResult.Yes));
            // A local copy of the reference is passed by ref, so if the server reassigns it, the
            // shared static field is not affected.
            byte[] btArrList = m_btArrTwoItems;
            Assert.True(server.NetWriteToRadio(ref btArrList));
            return server;
        }

        /// <summary>
        /// Subscribes to the static event only while the action runs and unsubscribes in finally,
        /// so a failing assert inside the action leaves no recorder attached for later tests.
        /// </summary>
        private static List<eRadioStates> States(Action action)
        {
            List<eRadioStates> listStates = new List<eRadioStates>();
            NetVRServer.RadioEvent record = (objSender, e) => listStates.Add((eRadioStates)((NetVRServer.RadioEventArgs)e).iCurRadState);
            NetVRServer.NewRadioEvent += record;
            try
            {
                action();
            }
            finally
            {
                NetVRServer.NewRadioEvent -= record;
            }
            return listStates;
        }

        /// <summary>
        /// Asks for up to 100 ids from offset 0 in partition 1, so while fewer than 100 are held
        /// the result is the number of ids held for that type.
        /// </summary>
        private static int CountIds(NetVRServer server, ushort nIshType)
        {
            int nNumIDs;
            Assert.True(server.NetReadIshIDSet(1, nIshType, 100, 0, out nNumIDs));
            return nNumIDs;
        }

        [Fact]
        public void Constructor_UsesUsbWhenNoPortIsSelected()
        {
            // Expects USB when no PortSelected value has been written.
            Assert.Equal("USB", new NetVRServer().m_strPortName);
        }

        [Fact]
        public void RadioOpenTest_AnswersOnUsbOnly()
        {
            NetVRServer server = new NetVRServer();
            Assert.True(server.RadioOpenTest("USB"));
            Assert.False(server.RadioOpenTest("COM1"));
        }

        [Fact]
        public void RadioOpenTest_DuringNetOpenSession_LeavesTheSessionOpen()
        {
            NetVRServer server = new NetVRServer();
            Assert.Equal(0, Open(server, DialogResult.Yes));
            // Running RadioOpenTest on the session's own port must not end the NetOpen session;
            // the model read that follows must still succeed.
            Assert.True(server.RadioOpenTest("USB"));
            string strModel = null;
            Assert.True(server.NetReadWriteRadioModelNumber(ref strModel, true));
            Assert.True(server.NetClose());
        }

        [Fact]
        public void NetOpen_AnsweredNo_Returns1AndOpensNothing()
        {
            NetVRServer server = new NetVRServer();
            // Answering No must return 1 before any radio state is raised.
            List<eRadioStates> listStates = States(() => Assert.Equal(1, Open(server, DialogResult.No)));
            Assert.Empty(listStates);
            Assert.False(server.m_bOpen);
        }

        [Fact]
        public void NetOpen_OnSelectedComPort_Returns2AndReportsConnectFailed()
        {
            // Mono keeps a key handle per path: use the constructor's own path and write it out
            RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Pritatro\\NetVR\\");
            // The constructor reads PortSelected, so the value is written before the server is
            // built. The finally block deletes it so later servers fall back to USB.
            key.SetValue("PortSelected", "COM1");
            key.Close();
            try
            {
                NetVRServer server = new NetVRServer();
                Assert.Equal("COM1", server.m_strPortName);
                List<eRadioStates> listStates = States(() => Assert.Equal(2, Open(server, DialogResult.Yes)));
                // States are joined by their enum names: Opening, then ConnectFailed, because no
                // radio answers on COM1.
                Assert.Equal("Opening ConnectFailed", string.Join(" ", listStates));
                Assert.False(server.m_bOpen);
            }
            finally
            {
                Registry.LocalMachine.OpenSubKey("Software\\Pritatro\\NetVR\\", true).DeleteValue("PortSelected");
            }
        }

        [Fact]
        public void Jobs_BeforeNetOpen_ReturnFalse()
        {
            NetVRServer server = new NetVRServer();
            // With no session open, each job returns false instead of throwing, and NetReadIshList
            // still sets its out array, which is empty.
            byte[] btArrList = m_btArrTwoItems;
            byte[] btArrRead;
            Assert.False(server.NetWriteIshList(ref btArrList));
            Assert.False(server.NetReadIshList(ref btArrList, out btArrRead));
            Assert.Empty(btArrRead);
            Assert.False(server.NetCbiRadio());
            Assert.False(server.NetClose());
        }

        [Fact]
        public void NetWriteIshList_ReplacesItems_NetReadIshListGivesHeldOnes()
        {
            NetVRServer server = OpenWithTwoItems();
            // Rewrites id 1 of partition 1, type 2 with the single byte 0xEE. The read asks for
            // ids 1 and 9; id 9 isn't held, so the answer is only id 1 with its new length of 1.
            byte[] btArrNewFirst = { 1, 0, 2, 0, 1, 0, 1, 0, 0xEE };
            Assert.True(server.NetWriteIshList(ref btArrNewFirst));
            byte[] btArrAsked = { 1, 0, 2, 0, 1, 0, 1, 0, 2, 0, 9, 0 };
            byte[] btArrRead;
            Assert.True(server.NetReadIshList(ref btArrAsked, out btArrRead));
            Assert.Equal(new byte[] { 1, 0, 2, 0, 1, 0, 1, 0, 0xEE }, btArrRead);
            Assert.True(server.NetClose());
        }

        [Fact]
        public void NetWriteToRadio_ReplacesTheCodeplug()
        {
            NetVRServer server = OpenWithTwoItems();
            // This one-item codeplug of type 3 replaces both type-2 items, so type 2 counts 0 and
            // type 3 counts 1.
            byte[] btArrOther = { 1, 0, 3, 0, 1, 0, 1, 0, 0x11 };
            Assert.True(server.NetWriteToRadio(ref btArrOther));
            Assert.Equal(0, CountIds(server, 2));
            Assert.Equal(1, CountIds(server, 3));
            server.NetClose();
        }

        [Fact]
        public void NetWriteCodePlug_KeepsItsVersion_NetGetVersionGivesIt()
        {
            NetVRServer server = OpenWithTwoItems();
            byte[] btArrList = m_btArrTwoItems;
            byte[] btArrVersion, btArrParam2;
            // Writing with version 7 makes version type 1 read back "7" in ASCII. Type 0 gives a
            // different version string, and the two items are still held.
            Assert.True(server.NetWriteCodePlug(7, ref btArrList));
            Assert.True(server.NetGetVersion(out btArrVersion, 1, out btArrParam2));
            Assert.Equal("7", Encoding.ASCII.GetString(btArrVersion));
            Assert.True(server.NetGetVersion(out btArrVersion, 0, out btArrParam2));
            Assert.Equal("R01.00.00", Encoding.ASCII.GetString(btArrVersion));
            Assert.Equal(2, CountIds(server, 2));
            server.NetClose();
        }

        [Fact]
        public void NetClose_EndsTheSession()
        {
            NetVRServer server = OpenWithTwoItems();
            Assert.True(server.NetClose());
            // After close, jobs fail again until the next NetOpen.
            Assert.False(server.m_bOpen);
            Assert.False(server.NetCbiRadio());
        }

        [Fact]
        public void IdentityJobs_GiveTheRadiosIdentity_ModelAndSerialAreWritten()
        {
            NetVRServer server = OpenWithTwoItems();
            // strSerial starts with the value to write, because with bRead false the ref string is
            // sent to the radio.
            string strPassword = null, strUUID = null, strFlashCode = null, strModel = null, strSerial = "000NVR0002";
            ushort uEnabled = 0;
            Assert.True(server.NetGetRadioPassword(ref strPassword, ref uEnabled));
            Assert.Equal("1234", strPassword);
            Assert.Equal(1, uEnabled);
            Assert.True(server.NetGetRadioUUID(ref strUUID));
            Assert.Equal("6f1c2a3b-0d4e-4f5a-9b6c-7d8e9f0a1b2c", strUUID);
            Assert.True(server.NetGetFlashCode(ref strFlashCode));
            Assert.Equal("000000000000", strFlashCode);
            Assert.True(server.NetReadWriteRadioModelNumber(ref strModel, true));
            Assert.Equal("NVR1000TEST", strModel);
            Assert.True(server.NetReadWriteRadioSerialNumber(ref strSerial, false));
            // Cleared so the read-back can only pass if the radio returns the written value.
            strSerial = null;
            Assert.True(server.NetReadWriteRadioSerialNumber(ref strSerial, true));
            Assert.Equal("000NVR0002", strSerial);
            server.NetClose();
        }

        [Fact]
        public void NetUnlockSecurity_AndNetCbiRadio_Succeed()
        {
            NetVRServer server = OpenWithTwoItems();
            int iErrorInfo;
            Assert.True(server.NetUnlockSecurity(1, out iErrorInfo));
            Assert.Equal(0, iErrorInfo);
            Assert.True(server.NetCbiRadio());
            server.NetClose();
        }

        [Fact]
        public void NetReadIshIDSet_CountsPastOffset_NetReadBytesFromRadioReadsOneItem()
        {
            NetVRServer server = OpenWithTwoItems();
            int nNumIDs, iErrorInfo;
            // Two ids are held for type 2: offset 1 leaves one, and a maximum of 1 also caps the
            // two at one.
            Assert.True(server.NetReadIshIDSet(1, 2, 100, 1, out nNumIDs));
            Assert.Equal(1, nNumIDs);
            Assert.True(server.NetReadIshIDSet(1, 2, 1, 0, out nNumIDs));
            Assert.Equal(1, nNumIDs);
            byte[] btArrRead = null;
            // Id 1 holds 0xAA 0xBB; starting at offset 1 and asking for up to 5 bytes returns only
            // the remaining 0xBB.
            Assert.True(server.NetReadBytesFromRadio(1, 2, 1, 5, 1, ref btArrRead, out iErrorInfo));
            Assert.Equal(new byte[] { 0xBB }, btArrRead);
            // Id 9 isn't held, so the call fails with error info 1 and an empty array.
            Assert.False(server.NetReadBytesFromRadio(1, 2, 9, 5, 0, ref btArrRead, out iErrorInfo));
            Assert.Equal(1, iErrorInfo);
            Assert.Empty(btArrRead);
            server.NetClose();
        }

        [Fact]
        public void DeleteJobs_RemoveTheirRanges()
        {
            NetVRServer server = OpenWithTwoItems();
            // Adds an item of type 3 to show that the type deletes stop at type 2.
            byte[] btArrOther = { 1, 0, 3, 0, 1, 0, 1, 0, 0x11 };
            server.NetWriteIshList(ref btArrOther);
            // Deletes ids 2 to 5 of partition 1, type 2, which leaves id 1.
            Assert.True(server.NetDelIshItem(2, 5, 1, 2));
            Assert.Equal(1, CountIds(server, 2));
            // Deletes types 0 to 2 of partition 1; type 3 remains.
            Assert.True(server.NetDelIshTypes(0, 2, 1));
            Assert.Equal(0, CountIds(server, 2));
            Assert.Equal(1, CountIds(server, 3));
            // Deleting the whole codeplug removes type 3 as well.
            Assert.True(server.NetDelCodeplug(true));
            Assert.Equal(0, CountIds(server, 3));
            server.NetClose();
        }

        [Fact]
        public void NewRadioEvent_ReportsTheStatesOfASession()
        {
            NetVRServer server = new NetVRServer();
            byte[] btArrList = m_btArrTwoItems;
            byte[] btArrRead;
            List<eRadioStates> listStates = States(() =>
            {
                Open(server, DialogResult.Yes);
                server.NetReadIshList(ref btArrList, out btArrRead);
                server.NetWriteToRadio(ref btArrList);
                server.NetClose();
            });
            // States appear in call order; writing the whole codeplug is expected to raise Writing
            // twice.
            Assert.Equal("Opening Reading Writing Writing Closing", string.Join(" ", listStates));
        }
    }
}
