// STAND-IN for NEXTGENLib, the COM interop library of the radio's driver: the radio and its driver
// are a device that can't be had here. One radio per process, kept in memory, that every bundler
// and virtual radio works on; its identity is read from radio.txt beside the assembly.
// Only the members that NetVRServer calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NEXTGENLib
{
    public interface INetRcmpBundler
    {
        void Open(int iPortSelection, ref string strPort, int iFlags);
        void NetOpen(int iPortSelection, ref string strPort, int iFlags);
        void Close(ref string strPort);
        void NetReadIshList(byte[] btArrIshList, ref Array dataRead);
        void NetWriteIshList(byte[] btArrIshList);
        void NetGetVersion(ref Array param1, int iVerType, ref Array param2);
        void GetRadioPassword(ref string strRadioPassword, ref ushort uEnabled);
        void ReadWriteRadioModelNumber(ref string strRadioModelNumber, int iRead);
        void ReadWriteRadioSerialNumber(ref string strRadioSerialNumber, int iRead);
        void GetRadioUUID(ref string strRadioUUID);
        void UnlockSecurity(int iPartition, ref int iErrorInfo);
        void readIshIDSet(ushort nPartitionNum, ushort nIshType, ushort nMaxNumSupportedIDs, ushort nOffset, ref int nNumIDs);
        void NetReadBytesFromRadio(ushort nPartitionNum, ushort nIshType, ushort nIshId, ushort nNumOfBytes,
                                   ushort nOffset, ref Array output, ref int iErrorInfo);
        void GetFlashCode(ref string strFlashCode);
        void DelCodeplug(int iDelFlag);
        void DelIshItem(int nStart, int nEnd, int nPartitionNum, int nIshType);
        void DelIshTypes(int nStart, int nEnd, int nPartitionNum);
        void CbiRadio();
    }

    public interface RcmpBundler : INetRcmpBundler
    {
    }

    public class RcmpBundlerClass : RcmpBundler
    {
        // The one radio: codeplug items keyed by partition, ISH type and ISH id
        private static readonly SortedDictionary<long, byte[]> m_mapItems = new SortedDictionary<long, byte[]>();
        private static readonly Dictionary<string, string> m_mapIdentity = ReadIdentity();
        internal static uint m_uCodeplugVersion = 0;

        private bool m_bSession = false;

        private static Dictionary<string, string> ReadIdentity()
        {
            Dictionary<string, string> mapIdentity = new Dictionary<string, string>();
            foreach (string strLine in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "radio.txt")))
            {
                int iEquals = strLine.IndexOf('=');
                if (iEquals > 0)
                    mapIdentity[strLine.Substring(0, iEquals).Trim()] = strLine.Substring(iEquals + 1).Trim();
            }
            return mapIdentity;
        }

        private static long Key(int iPartition, int iIshType, int iIshId)
        {
            return ((long)iPartition << 32) | ((long)iIshType << 16) | (uint)iIshId;
        }

        private void CheckSession()
        {
            if (!m_bSession)
                throw new COMException("No radio session is open");
        }

        public void Open(int iPortSelection, ref string strPort, int iFlags)
        {
            if (iPortSelection != 10)   // only F_PLATWND_PORT_SELECTION_USB has a radio
                throw new COMException("No radio answers on port " + strPort);
            m_bSession = true;
        }

        public void NetOpen(int iPortSelection, ref string strPort, int iFlags)
        {
            Open(iPortSelection, ref strPort, iFlags);
        }

        public void Close(ref string strPort)
        {
            m_bSession = false;
        }

        public void NetReadIshList(byte[] btArrIshList, ref Array dataRead)
        {
            CheckSession();
            BinaryReader reader = new BinaryReader(new MemoryStream(btArrIshList));
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            while (reader.BaseStream.Position + 6 <= btArrIshList.Length)
            {
                ushort nPartition = reader.ReadUInt16(), nIshType = reader.ReadUInt16(), nIshId = reader.ReadUInt16();
                byte[] btArrItem;
                if (m_mapItems.TryGetValue(Key(nPartition, nIshType, nIshId), out btArrItem))
                {
                    writer.Write(nPartition);
                    writer.Write(nIshType);
                    writer.Write(nIshId);
                    writer.Write((ushort)btArrItem.Length);
                    writer.Write(btArrItem);
                }
            }
            dataRead = stream.ToArray();
        }

        public void NetWriteIshList(byte[] btArrIshList)
        {
            CheckSession();
            BinaryReader reader = new BinaryReader(new MemoryStream(btArrIshList));
            while (reader.BaseStream.Position + 8 <= btArrIshList.Length)
            {
                ushort nPartition = reader.ReadUInt16(), nIshType = reader.ReadUInt16(), nIshId = reader.ReadUInt16();
                m_mapItems[Key(nPartition, nIshType, nIshId)] = reader.ReadBytes(reader.ReadUInt16());
            }
        }

        public void NetGetVersion(ref Array param1, int iVerType, ref Array param2)
        {
            CheckSession();
            string strVersion;
            if (iVerType == 0)
                strVersion = m_mapIdentity["Firmware"];
            else if (iVerType == 1)
                strVersion = m_uCodeplugVersion.ToString();
            else
                throw new COMException("Unknown version type " + iVerType);
            param1 = System.Text.Encoding.ASCII.GetBytes(strVersion);
            param2 = new byte[0];
        }

        public void GetRadioPassword(ref string strRadioPassword, ref ushort uEnabled)
        {
            CheckSession();
            strRadioPassword = m_mapIdentity["Password"];
            uEnabled = ushort.Parse(m_mapIdentity["PasswordEnabled"]);
        }

        private void ReadWrite(string strName, ref string strValue, int iRead)
        {
            CheckSession();
            if (iRead == 1)
                strValue = m_mapIdentity[strName];
            else
                m_mapIdentity[strName] = strValue;
        }

        public void ReadWriteRadioModelNumber(ref string strRadioModelNumber, int iRead)
        {
            ReadWrite("Model", ref strRadioModelNumber, iRead);
        }

        public void ReadWriteRadioSerialNumber(ref string strRadioSerialNumber, int iRead)
        {
            ReadWrite("Serial", ref strRadioSerialNumber, iRead);
        }

        public void GetRadioUUID(ref string strRadioUUID)
        {
            ReadWrite("UUID", ref strRadioUUID, 1);
        }

        public void GetFlashCode(ref string strFlashCode)
        {
            ReadWrite("FlashCode", ref strFlashCode, 1);
        }

        public void UnlockSecurity(int iPartition, ref int iErrorInfo)
        {
            CheckSession();
            iErrorInfo = 0;
        }

        public void readIshIDSet(ushort nPartitionNum, ushort nIshType, ushort nMaxNumSupportedIDs, ushort nOffset, ref int nNumIDs)
        {
            CheckSession();
            int iCount = m_mapItems.Keys.Count(lKey => (lKey >> 16) == Key(nPartitionNum, nIshType, 0) >> 16);
            nNumIDs = Math.Max(0, Math.Min(nMaxNumSupportedIDs, iCount - nOffset));
        }

        public void NetReadBytesFromRadio(ushort nPartitionNum, ushort nIshType, ushort nIshId, ushort nNumOfBytes,
                                          ushort nOffset, ref Array output, ref int iErrorInfo)
        {
            CheckSession();
            byte[] btArrItem;
            if (!m_mapItems.TryGetValue(Key(nPartitionNum, nIshType, nIshId), out btArrItem))
            {
                iErrorInfo = 1;
                output = new byte[0];
                return;
            }
            iErrorInfo = 0;
            output = btArrItem.Skip(nOffset).Take(nNumOfBytes).ToArray();
        }

        private void Remove(Func<long, bool> shouldRemove)
        {
            CheckSession();
            foreach (long lKey in m_mapItems.Keys.Where(shouldRemove).ToList())
                m_mapItems.Remove(lKey);
        }

        public void DelCodeplug(int iDelFlag)
        {
            Remove(lKey => true);
        }

        public void DelIshItem(int nStart, int nEnd, int nPartitionNum, int nIshType)
        {
            Remove(lKey => lKey >= Key(nPartitionNum, nIshType, nStart) && lKey <= Key(nPartitionNum, nIshType, nEnd));
        }

        public void DelIshTypes(int nStart, int nEnd, int nPartitionNum)
        {
            Remove(lKey => lKey >= Key(nPartitionNum, nStart, 0) && lKey <= Key(nPartitionNum, nEnd, 0xFFFF));
        }

        public void CbiRadio()
        {
            CheckSession();
        }
    }

    public interface IVirtualRadio
    {
        void SetBundlerPointer(RcmpBundler bundler);
        void NetWriteCodeplug(uint uSupportedCgVersion, byte[] btArrCodePlugData);
        void WriteToRadio(byte[] btArrCodePlugData);
    }

    public class VirtualRadioClass : IVirtualRadio
    {
        private RcmpBundler m_bundler;

        public void SetBundlerPointer(RcmpBundler bundler)
        {
            m_bundler = bundler;
        }

        public void NetWriteCodeplug(uint uSupportedCgVersion, byte[] btArrCodePlugData)
        {
            WriteToRadio(btArrCodePlugData);
            RcmpBundlerClass.m_uCodeplugVersion = uSupportedCgVersion;
        }

        public void WriteToRadio(byte[] btArrCodePlugData)
        {
            m_bundler.DelCodeplug(0);
            m_bundler.NetWriteIshList(btArrCodePlugData);
        }
    }
}
