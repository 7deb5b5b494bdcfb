using System;
using INetVRLib;

namespace NetVRExample
{
    /// <summary>
    /// A remote PC's use of NetVR: opens the radio, reads its numbers, writes an ISH list and reads it back
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string strPort = "8085";
            if (args.Length > 0)
                strPort = args[0];
            // GetObject only makes a proxy. Nothing is sent until the first call, NetOpen.
            INetVR netVR = (INetVR)Activator.GetObject(typeof(INetVR), "tcp://localhost:" + strPort + "/NetVRServer");

            // 0 means the server's user accepted. After 1 or 2, the calls below return false.
            System.Console.WriteLine("NetOpen: {0}", netVR.NetOpen(Environment.MachineName));

            string strModel = "", strSerial = "";
            System.Console.WriteLine("Model number: {0} {1}", netVR.NetReadWriteRadioModelNumber(ref strModel, true), strModel);
            System.Console.WriteLine("Serial number: {0} {1}", netVR.NetReadWriteRadioSerialNumber(ref strSerial, true), strSerial);

            // Two items of partition 1, type 2: partition, type, id, length (UInt16 little-endian), then the bytes
            byte[] btArrIshList = { 1, 0, 2, 0, 1, 0, 2, 0, 0xAA, 0xBB, 1, 0, 2, 0, 2, 0, 1, 0, 0xCC };
            System.Console.WriteLine("NetWriteIshList: {0}", netVR.NetWriteIshList(ref btArrIshList));

            // Asks for ids 1 and 2 of partition 1, type 2. Each request is 6 bytes and has no
            // length field.
            byte[] btArrAsked = { 1, 0, 2, 0, 1, 0, 1, 0, 2, 0, 2, 0 };
            byte[] btArrRead;
            bool bRead = netVR.NetReadIshList(ref btArrAsked, out btArrRead);
            System.Console.WriteLine("NetReadIshList: {0} {1}", bRead, BitConverter.ToString(btArrRead));

            System.Console.WriteLine("NetClose: {0}", netVR.NetClose());
        }
    }
}
