// Stand-in for FTDI's D2XX managed wrapper (FTD2XX_NET.dll, class FTDI over the native ftd2xx.dll), which no
// package registry serves. It holds only the members Core's D2XXPort calls, and it finds no devices: the program
// then searches the serial ports alone.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        /// <summary>
        /// Fixed at false in this stub, whereas the real wrapper's IsOpen turns true once a device
        /// has been opened.
        /// </summary>
        public bool IsOpen
        {
            get { return false; }
        }

        /// <summary>
        /// Always gives a count of zero with FT_OK in this stub, whereas the real wrapper reports
        /// how many FTDI devices are attached.
        /// </summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            return devicelist.Length == 0 ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = "";
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS SetLatency(byte Latency)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS GetLatency(ref byte Latency)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Purge(uint purgemask)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS ResetDevice()
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Close()
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }
    }
}
