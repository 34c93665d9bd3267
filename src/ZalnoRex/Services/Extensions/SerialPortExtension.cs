using System;
using System.IO.Ports;
using System.Linq;

namespace ZalnoRex.Services.Extensions
{
    public static class SerialPortExtension
    {
        public static void Write(this SerialPort serialPort, byte[] data)
        {
            serialPort.Write(data, 0, data.Length);
        }

        //Extension for System.IO.Ports that writes value of type ushort into COM port.
        public static void Write(this SerialPort serialPort, ushort data)
        {
            // GetBytes returns host order, little-endian on x86, so reversing sends the high byte
            // first; 0x1234 goes out as 0x12, 0x34.
            var bytes = BitConverter.GetBytes(data).Reverse().ToArray();
            serialPort.Write(bytes);
        }
    }
}
