/*
 * Exposes a locally attached radio to remote callers through .NET remoting, by forwarding each
 * INetVR call to a COM bundler object from NEXTGENLib. The constructor reads the port choice from
 * the local machine registry. NetOpen must succeed first: it asks the local user for permission,
 * creates the bundler and sets m_bOpen. The other operations check m_bOpen, call m_netBundler,
 * copy any returned Array into byte arrays and report success as a bool. Progress goes to
 * subscribers through the static NewRadioEvent using one shared RadioEventArgs instance, and
 * NetClose closes the bundler and clears m_bOpen.
 */
using System;
using System.Collections.Generic;
using INetVRLib;
using NEXTGENLib;
using Microsoft.Win32;


namespace NetVRServerLib
{
    /// <summary>
    /// Holds the open bundler and the open flag in public fields, so every remote call made on this
    /// instance shares one channel to the radio.
    /// </summary>
    public class NetVRServer : MarshalByRefObject, INetVRLib.INetVR
    {
        #region Event Handler Def'n

        /// <summary>
        /// Class used to store information explaining the reason for the event
        /// </summary>
        public class RadioEventArgs : System.EventArgs
        {
            /// <summary>
            /// Holds an eRadioStates value cast to int; a fresh instance starts at 0, which matches
            /// no member because the enum starts at 1.
            /// </summary>
            public int iCurRadState;

            /// <summary>
            /// ConnectFailed is 1, and the rest follow in order: Reading 2, Writing 3, Opening 4,
            /// Closing 5.
            /// </summary>
            public enum eRadioStates
            {
                ConnectFailed = 1,
                Reading,
                Writing,
                Opening,
                Closing
            }
        }
        /// <summary>
        /// A single instance is reused for every event, so methods that fire without setting a
        /// state resend whatever state the last setter stored. Handlers that keep the reference
        /// will see it change on later calls.
        /// </summary>
        public RadioEventArgs m_objEventArgs;

        // Define delegate for handling radio events.
        public delegate void RadioEvent(object objSender, EventArgs eventArgs);

        // Static event delegates
        public static event RadioEvent NewRadioEvent;

        // Define a proxy method to fire the event.
        public void FireNewRadioEvent(EventArgs eventArgs)
        {
            // The event is static, so every NetVRServer instance notifies the same subscribers,
            // and the sender argument tells them apart; with no subscribers the event is null and
            // nothing is raised.
            if (null != NewRadioEvent)
                NewRadioEvent(this, eventArgs);
        }


        #endregion

        #region Member Vars

        /// <summary>
        /// Null until the first NetOpen, so NetClose before any NetOpen throws inside its try and
        /// returns false.
        /// </summary>
        public INetRcmpBundler m_netBundler;   // Pointer to net bundler to be used by all methods

        /// <summary>
        /// "USB" selects bundler port value 10, and any other text selects 9. It is passed by ref
        /// to the bundler's open and close calls, so the bundler may rewrite it.
        /// </summary>
        public string m_strPortName = "";
        /// <summary>
        /// Gate checked by every operation except RadioOpenTest, NetOpen and NetClose; it is set
        /// only by a successful NetOpen and cleared only by a successful NetClose.
        /// </summary>
        public bool m_bOpen = false;

        #endregion Member Vars
        #region Public Interface

        /// <summary>
        /// If the subkey is missing, OpenSubKey returns null and the GetValue call throws; that
        /// exception, or a failed cast of a non-string value, is caught and the port falls back to
        /// "USB". A missing value also yields "USB" through GetValue's default.
        /// </summary>
        public NetVRServer()
        {
            try
            {
                RegistryKey mykey = Registry.LocalMachine.OpenSubKey("Software\\Pritatro\\NetVR\\");
                m_strPortName = (string)mykey.GetValue("PortSelected", "USB");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception on NetVRServer: {0}", ex.Message);
                m_strPortName = "USB";
            }
           
            m_bOpen = false;

            Console.WriteLine ("NetVRServer constructor. \n");

            m_objEventArgs = new RadioEventArgs();
        }

        // No lease: the published server stays for every remote call while NetVR runs
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Probes a port with a throwaway bundler that is independent of m_netBundler and m_bOpen,
        /// opening it and closing it again. It returns true only if Open did not throw; a failed
        /// close is only logged and does not change the result.
        /// </summary>
        public bool RadioOpenTest(string strPort)
        {
            bool bReturn = false;
            RcmpBundler bundler = new RcmpBundlerClass();

            // Open the PP or usb channel
            int iPortOrUsb = 9;
            // The comparison is exact and case-sensitive, so "usb" or null selects port value 9.
            if (strPort == "USB")
                iPortOrUsb = 10; // Bundler defined value of F_PLATWND_PORT_SELECTION_USB
            else
                iPortOrUsb = 9;  // Bundler defined value of F_PLATWND_PORT_SELECTION_RIBBON_COMST
            try
            {
                // strPort is a copy of the argument, so anything the bundler writes back through
                // ref never reaches the caller.
                bundler.Open(iPortOrUsb, ref strPort, 0);
                bReturn = true;
            }
            catch (Exception ex)
            {
                bReturn = false;
                System.Console.WriteLine("RadioOpenTest exception: " + ex.Message);
            }

            // Close the port
            try
            {
                // Runs even when Open failed, and it passes m_strPortName rather than strPort.
                bundler.Close(ref m_strPortName);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("RadioOpenTest exception:" + ex.Message);
            }
            return bReturn;
        }

        /// <summary>
        /// Returns 0 on success, 1 when the local user refuses and 2 when the bundler fails to
        /// open. The message box blocks this remote call until someone at the server answers.
        /// </summary>
        public int NetOpen(string strRemotePC)
        {
            int iRetVal = -1;

            // Ask the user to authorize the request
            string strMessage = "Remote PC:" + strRemotePC + " is trying to access your radio, Do you want to allow?";
            System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(strMessage,
                                                        "Connection Authorization",
                                                        System.Windows.Forms.MessageBoxButtons.YesNo);

            // If refused, then fail the request by returning
            if (dr == System.Windows.Forms.DialogResult.No)
            {
                return 1;
            }

            // Opening is announced only after the user has agreed; a refusal raises no event.
            m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.Opening;
            FireNewRadioEvent(m_objEventArgs);

            // Each call creates a new bundler and replaces the reference held in m_netBundler.
            m_netBundler = new RcmpBundlerClass();

            // Open the PP or usb channel
            int iPortOrUsb = 9;
            if (m_strPortName == "USB")
                iPortOrUsb = 10; // Bundler defined value of F_PLATWND_PORT_SELECTION_USB
            else
                iPortOrUsb = 9;  // Bundler defined value of F_PLATWND_PORT_SELECTION_RIBBON_COMST

            //Open the channel
            try
            {
                // The port value comes from the registry setting read at construction, not from
                // the caller.
                m_netBundler.NetOpen(iPortOrUsb, ref m_strPortName, 0);
                iRetVal = 0;
                m_bOpen = true;
                System.Console.WriteLine("NetOpen Succeeded!");
            }
            catch (Exception ex)
            {
                // m_bOpen is left as it was before the call, and subscribers receive
                // ConnectFailed.
                iRetVal = 2;
                m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.ConnectFailed;
                FireNewRadioEvent(m_objEventArgs);
                System.Console.WriteLine("NetOpen exception: {0}", ex.Message);
            }
            return iRetVal;
        }

        /// <summary>
        /// Announces Reading even when the radio is closed. There is no try block, so a bundler
        /// exception reaches the remote caller, and a null result would throw on Length. The method
        /// returns true only when data is non-empty; zero bytes gives an empty array and false.
        /// </summary>
        public bool NetReadIshList(ref byte[] ishList, out byte[] btArrCodePlugData)
        {
            m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.Reading;
            FireNewRadioEvent(m_objEventArgs);
            bool bRetVal = false;
            Array dataRead = null;

            if (m_bOpen == true)
            {
                m_netBundler.NetReadIshList(ishList, ref dataRead);
                btArrCodePlugData = new byte[dataRead.Length];
                if (dataRead.Length > 0)
                {
                    dataRead.CopyTo(btArrCodePlugData, 0);
                    bRetVal = true;
                    System.Console.WriteLine("NetReadIshList Succeeded!");
                }
            }
            else
            {
                // The out parameter must be assigned on every path, so a closed radio yields an
                // empty array.
                btArrCodePlugData = new byte[0];
            }
            return bRetVal;
        }

        /// <summary>
        /// Raises no event. It returns true only when the bundler call does not throw, and false
        /// when the radio is closed or the write fails.
        /// </summary>
        public bool NetWriteIshList(ref byte[] btArrCodePlugData)
        {
            bool bRetVal = false;

            // Is the radio really open?
            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.NetWriteIshList(btArrCodePlugData);
                    bRetVal = true;
                    System.Console.WriteLine("NetWriteIshList Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetWriteIshList Exception: " + ex.Message);
                }
            }

            return bRetVal;
        }   //**** NetWriteIshList ****//

        /// <summary>
        /// Writes through a new VirtualRadioClass given the already open bundler, so the codeplug
        /// goes over the existing channel instead of a new one. The cast to RcmpBundler is inside
        /// the try, so an incompatible bundler is logged and gives false.
        /// </summary>
        public bool NetWriteCodePlug(uint uSupportedCgVersion, ref byte[] btArrCodePlugData)
        {
            m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.Writing;
            FireNewRadioEvent(m_objEventArgs);
            bool bRetVal = false;

            if (m_bOpen == true)
            {
                try
                {
                    IVirtualRadio virtualRadio = new VirtualRadioClass();

                    virtualRadio.SetBundlerPointer((RcmpBundler)m_netBundler);   //to avoid APM Lock Issue.
                    virtualRadio.NetWriteCodeplug(uSupportedCgVersion, btArrCodePlugData);
                    bRetVal = true;
                    System.Console.WriteLine("NetWriteCodePlug Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetWriteCodePlug Exception: " + ex.Message);
                }
            }

            return bRetVal;
        }

        public bool NetWriteToRadio(ref byte[] btArrCodePlugData)
        {
            m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.Writing;
            FireNewRadioEvent(m_objEventArgs);
            bool bRetVal = false;

            if (m_bOpen == true)
            {
                try
                {
                    IVirtualRadio virtualRadio = new VirtualRadioClass();

                    virtualRadio.SetBundlerPointer((RcmpBundler)m_netBundler);   //to avoid APM Lock Issue.
                    virtualRadio.WriteToRadio(btArrCodePlugData);
                    bRetVal = true;
                    // A second event with the same Writing state follows a successful write.
                    FireNewRadioEvent(m_objEventArgs);
                    System.Console.WriteLine("NetWriteToRadio Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetWriteToRadio Exception: " + ex.Message);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Both outputs start as empty arrays so a closed radio still returns them. There is no try
        /// block, so bundler exceptions reach the caller. Success depends only on param1 being
        /// non-empty; param2 is copied as well, even when it is empty.
        /// </summary>
        public bool NetGetVersion(out byte[] btArrData, int iVerType, out byte[] btArrParam2Data)
        {
            bool bRetVal = false;
            btArrData = new byte[0];
            btArrParam2Data = new byte[0];
			Array param1 = null;
			Array param2 = null;

            if (m_bOpen == true)
            {
                m_netBundler.NetGetVersion(ref param1, iVerType, ref param2);
                btArrData = new byte[param1.Length];
                btArrParam2Data = new byte[param2.Length];
                if (param1.Length > 0)
                {
                    param1.CopyTo(btArrData, 0);
                    param2.CopyTo(btArrParam2Data, 0);
                    bRetVal = true;
                    // No state is set here, so subscribers receive the last state stored by
                    // another method.
                    FireNewRadioEvent(m_objEventArgs);
                    System.Console.WriteLine("NetGetVersion Succeeded!");
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Closing is announced only when the radio is open, but Close is attempted either way.
        /// m_bOpen is cleared only if Close does not throw, so a failed close leaves the other
        /// operations enabled.
        /// </summary>
        public bool NetClose()
        {
            if (m_bOpen == true)
            {
                m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.Closing;
                FireNewRadioEvent(m_objEventArgs);
                
            }

            bool bRetVal = false;

            try
            {
                m_netBundler.Close(ref m_strPortName);
                bRetVal = true;
                m_bOpen = false;
                System.Console.WriteLine("NetClose Succeeded!");
            }
            catch (Exception ex)
            {
                bRetVal = false;
                System.Console.WriteLine("NetClose exception: " + ex.Message);
            }

            return bRetVal;
        }

        /// <summary>
        /// Outputs are reset before the open check, so a closed radio returns an empty password and
        /// 0. The method returns true only for a non-empty password, although uEnabled may still be
        /// filled when it returns false.
        /// </summary>
        public bool NetGetRadioPassword(ref string strRadioPassword, ref ushort uEnabled)
        {
            m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.Writing;
            FireNewRadioEvent(m_objEventArgs);
            bool bRetVal = false;
            uEnabled = 0;
            strRadioPassword = "";

            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.GetRadioPassword(ref strRadioPassword, ref uEnabled);
                    if (strRadioPassword.Length > 0)
                    {
                        bRetVal = true;
                        System.Console.WriteLine("NetGetRadioPassword Succeeded!");
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("GetRadioPassword Exception: {0}", ex.Message);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// bRead maps to bundler mode 1 for a read and 0 for a write. A read succeeds only if a
        /// non-empty model number comes back, while a write succeeds whenever the bundler does not
        /// throw. This method raises no event.
        /// </summary>
        public bool NetReadWriteRadioModelNumber(ref string strRadioModelNumber, bool bRead)
        {
            bool bRetVal = false;

            if (m_bOpen == true)
            {
                try
                {
                    int iRead = 0;
                    if (bRead == true)
                        iRead = 1;   // Read mode
                    else
                        iRead = 0;   // Write mode

                    m_netBundler.ReadWriteRadioModelNumber(ref strRadioModelNumber, iRead);
                   
                    if (bRead == true)
                    {
                        if (strRadioModelNumber.Length > 0)
                        {
                            bRetVal = true;
                        }
                        System.Console.WriteLine("NetReadWriteRadioModelNumber: Read Succeded!");
                    }
                    else
                    {
                        System.Console.WriteLine("NetReadWriteRadioModelNumber: Write {0} Succeded", strRadioModelNumber);
                        bRetVal = true;
                    }
               }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetReadWriteRadioModelNumber Exception: {0}", ex.Message);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Works like NetReadWriteRadioModelNumber, but it raises an event with the last stored
        /// state after each success.
        /// </summary>
        public bool NetReadWriteRadioSerialNumber(ref string strRadioSerialNumber, bool bRead)
        {
            bool bRetVal = false;

            if (m_bOpen == true)
            {
                try
                {
                    int iRead = 0;
                    if (bRead == true)
                        iRead = 1;   // Read mode
                    else
                        iRead = 0;   // Write mode

                    m_netBundler.ReadWriteRadioSerialNumber(ref strRadioSerialNumber, iRead);
                    if (bRead == true)
                    {
                        if (strRadioSerialNumber.Length > 0)
                        {
                            bRetVal = true;
                            FireNewRadioEvent(m_objEventArgs);
                            System.Console.WriteLine("NetReadWriteRadioSerialNumber Succeeded!");
                        }
                    }
                    else
                    {
                        FireNewRadioEvent(m_objEventArgs);
                        System.Console.WriteLine("NetReadWriteRadioSerialNumber: Write {0} Succeded", strRadioSerialNumber);
                        bRetVal = true;
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetReadWriteRadioSerialNumber Exception: {0}", ex.Message);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// The UUID is cleared first, and true requires the bundler to return a non-empty string.
        /// </summary>
        public bool NetGetRadioUUID(ref string strRadioUUID)
        {
            bool bRetVal = false;
            strRadioUUID = "";

            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.GetRadioUUID(ref strRadioUUID);
                    if (strRadioUUID.Length > 0)
                    {
                        bRetVal = true;
                        System.Console.WriteLine("NetGetRadioUUID Succeeded!");
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetGetRadioUUID Exception: {0}", ex.Message);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// True only means the bundler did not throw; iErrorInfo is passed back unchanged for the
        /// caller to inspect and starts at 0 if the radio is closed.
        /// </summary>
        public bool NetUnlockSecurity(int iPartition, out int iErrorInfo)
        {
            bool bRetVal = false;
            iErrorInfo = 0;

            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.UnlockSecurity(iPartition, ref iErrorInfo);
                    bRetVal = true;
                    FireNewRadioEvent(m_objEventArgs);
                    System.Console.WriteLine("NetUnlockSecurity Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetUnlockSecurity Exception: {0}", ex.Message);
                }
            }
            return bRetVal;
        }
       
        /// <summary>
        /// Returns only the count of IDs through nNumIDs, starting at 0; the method does not hand
        /// any IDs back to the caller.
        /// </summary>
        public bool NetReadIshIDSet(UInt16 nPartitionNum, UInt16 nIshType, UInt16 nMaxNumSupportedIDs,
                                    UInt16 nOffset, out Int32 nNumIDs)
        {
            bool bRetVal = false;
            nNumIDs = 0;

            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.readIshIDSet(nPartitionNum, nIshType, nMaxNumSupportedIDs,
                                        nOffset, ref nNumIDs);
                    bRetVal = true;
                    FireNewRadioEvent(m_objEventArgs);
                    System.Console.WriteLine("NetReadIshIDSet Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetReadIshIDSet Exception: {0}", ex.Message);
                }
            }

            return bRetVal;
        }
       
        /// <summary>
        /// When the radio is open but the bundler throws, btArrCodePlugData keeps the caller's
        /// array, because it is replaced only after the call returns. When the radio is closed, it
        /// is replaced with an empty array. True requires non-empty output.
        /// </summary>
        public bool NetReadBytesFromRadio(UInt16 nPartitionNum, UInt16 nIshType, UInt16 nIshId, UInt16 nNumOfBytes,
                                    UInt16 nOffset, ref byte[] btArrCodePlugData, out Int32 iErrorInfo)
        {
            bool bRetVal = false;
            iErrorInfo = 0;
            Array output = null;

            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.NetReadBytesFromRadio(nPartitionNum, nIshType, nIshId, nNumOfBytes,nOffset, ref output,
                                        ref iErrorInfo);

                    btArrCodePlugData = new byte[output.Length];
                    if (output.Length > 0)
                    {
                        output.CopyTo(btArrCodePlugData, 0);
                        bRetVal = true;
                        System.Console.WriteLine("NetReadBytesFromRadio Succeeded!");
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetReadBytesFromRadio exception: {0}", ex.Message);
                }
            }
            else
            {
                btArrCodePlugData = new byte[0];
            }

            return bRetVal;
        }
       
        /// <summary>
        /// Announces Reading before the open check, clears the code, and returns true only for a
        /// non-empty flash code.
        /// </summary>
        public bool NetGetFlashCode(ref string strFlashCode)
        {
            m_objEventArgs.iCurRadState = (int)RadioEventArgs.eRadioStates.Reading;
            FireNewRadioEvent(m_objEventArgs);
            bool bRetVal = false;
            strFlashCode = "";
            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.GetFlashCode(ref strFlashCode);
                    if (strFlashCode.Length > 0)
                    {
                        bRetVal = true;
                        System.Console.WriteLine("NetGetFlashCode Succeeded!");
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetGetFlashCode Exception: {0}", ex.Message);
                }
            }
            return bRetVal;
        }
       
        /// <summary>
        /// bDelVoiceFiles maps to bundler flag 1 when true and 0 when false.
        /// </summary>
        public bool NetDelCodeplug(bool bDelVoiceFiles)
        {
            bool bRetVal = false;

            if (m_bOpen == true)
            {
                int iDelFlag = 0;
                if (bDelVoiceFiles == true)
                    iDelFlag = 1;

                try
                {
                    m_netBundler.DelCodeplug(iDelFlag);
                    bRetVal = true;
                    FireNewRadioEvent(m_objEventArgs);
                    System.Console.WriteLine("NetDelCodeplug Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetDelCodeplug exception: " + ex.Message);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// The range and partition values go straight to the bundler without checks; true only
        /// means no exception was thrown.
        /// </summary>
        public bool NetDelIshItem(int nStart, int nEnd, int nPartitionNum, int nIshType)
        {
            bool bRetVal = false;
            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.DelIshItem(nStart, nEnd, nPartitionNum, nIshType);
                    bRetVal = true;
                    FireNewRadioEvent(m_objEventArgs);
                    System.Console.WriteLine("NetDelIshItem Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetDelIshItem exception: " + ex.Message);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Like NetDelIshItem, but it takes no item type, and its range is passed through
        /// unchecked.
        /// </summary>
        public bool NetDelIshTypes(int nStart, int nEnd, int nPartitionNum)
        {
            bool bRetVal = false;

            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.DelIshTypes(nStart, nEnd, nPartitionNum);
                    bRetVal = true;
                    FireNewRadioEvent(m_objEventArgs);
                    System.Console.WriteLine("NetDelIshTypes Succeeded!");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetDelIshTypes exception: " + ex.Message);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Raises no event and writes no success message; it returns true only when the radio is
        /// open and the bundler call does not throw.
        /// </summary>
        public bool NetCbiRadio()
        {
            bool bRetVal = false;

            if (m_bOpen == true)
            {
                try
                {
                    m_netBundler.CbiRadio();
                    bRetVal = true;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("NetCbiRadio exception: " + ex.Message);
                }
            }

            return bRetVal;
        }
        #endregion Public Interface
    }
}
