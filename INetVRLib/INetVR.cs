/*
 * Declares the calls a remote PC can make on the radio: a session begun by NetOpen and ended by
 * NetClose, ISH list and codeplug transfers, identity reads and writes, security unlock and
 * deletes. Each call but NetOpen returns a bool success flag and passes data through ref and out
 * arguments.
 */
using System;

namespace INetVRLib
{
    /// <summary>
    /// Contract through which a remote PC calls the NetVR server that holds the radio
    /// </summary>
    public interface INetVR
    {
        /// <summary>
        /// Returns a code rather than a bool: the tests expect 0 when the local user answers Yes, 1
        /// when No, and 2 when the selected port gives no connection.
        /// </summary>
        int NetOpen(string strRemotePC);
        bool NetReadIshList(ref byte[] ishList, out byte[] btArrCodePlugData);
        bool NetWriteIshList(ref byte[] btArrCodePlugData);
        bool NetWriteCodePlug(uint uSupportedCgVersion, ref byte[] btArrCodePlugData);
        bool NetWriteToRadio(ref byte[] btArrCodePlugData);
        bool NetGetVersion(out byte[] btArrData, int iVerType, out byte[] btArrParam2Data);
        bool NetClose();
        bool NetGetRadioPassword(ref string strRadioPassword, ref ushort uEnabled);
        /// <summary>
        /// With bRead true the ref string receives the radio's value; with false its value is
        /// written to the radio.
        /// </summary>
        bool NetReadWriteRadioModelNumber(ref string strRadioModelNumber, bool bRead);
        bool NetReadWriteRadioSerialNumber(ref string strRadioSerialNumber, bool bRead);
        bool NetGetRadioUUID(ref string strRadioUUID);
        bool NetUnlockSecurity(int iPartition, out int iErrorInfo);
        bool NetReadIshIDSet(UInt16 nPartitionNum, UInt16 nIshType, UInt16 nMaxNumSupportedIDs,
                             UInt16 nOffset, out Int32 nNumIDs);
        bool NetReadBytesFromRadio(UInt16 nPartitionNum, UInt16 nIshType, UInt16 nIshId, UInt16 nNumOfBytes,
                                   UInt16 nOffset, ref byte[] btArrCodePlugData, out Int32 iErrorInfo);
        bool NetGetFlashCode(ref string strFlashCode);
        bool NetDelCodeplug(bool bDelVoiceFiles);
        bool NetDelIshItem(int nStart, int nEnd, int nPartitionNum, int nIshType);
        bool NetDelIshTypes(int nStart, int nEnd, int nPartitionNum);
        bool NetCbiRadio();
    }
}
