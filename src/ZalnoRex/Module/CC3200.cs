/*
 * Drives the module's ROM bootloader over a serial line with framed commands. Connect opens the
 * port, sends breaks until the module acknowledges one, and caches the version. SwitchToBootloader
 * needs that cached version, so it must run after Connect. WriteFile erases, opens, writes in
 * 4096-byte chunks and closes one file. Every command goes through SendCommand and waits for a
 * two-byte ACK, and every framed answer comes through ReadFrame, which ACKs it in turn.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using ZalnoRex.Services.Extensions;
using Serilog;

namespace ZalnoRex.Module
{
    /// <summary>
    /// Talks to the ROM bootloader of a CC3200/CC32xx module over its UART.
    /// </summary>
    public class CC3200
    {
        private const byte OpcodeStartUpload = 0x21;
        private const byte OpcodeFinishUpload = 0x22;
        private const byte OpcodeGetLastStatus = 0x23;
        private const byte OpcodeFileChunk = 0x24;
        private const byte OpcodeEraseFile = 0x2E;
        private const byte OpcodeGetVersionInfo = 0x2F;
        private const byte OpcodeSwitchUartToAppsMcu = 0x33;
        private const byte StatusSuccess = 0x40;
        /// <summary>
        /// Each FileChunk command carries at most this many data bytes after its 4-byte offset.
        /// </summary>
        private const int ChunkSize = 4096;
        /// <summary>
        /// Expected after every command sent, and sent back after each frame that is received.
        /// </summary>
        private static readonly byte[] Ack = { 0x00, 0xCC };
        /// <summary>
        /// OpenFlags puts the index of the chosen size into the flags, not the size itself.
        /// </summary>
        private static readonly int[] BlockSizes = { 256, 1024, 4096, 16384, 65536 };

        private readonly SerialPort serialPort;
        private VersionCc version;

        public CC3200(string portName, int baudRate)
        {
            this.serialPort = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            this.serialPort.Handshake = Handshake.None;
            // A read that gets no byte within 2 s throws TimeoutException; only Break catches it,
            // and every other read passes it to the caller.
            this.serialPort.ReadTimeout = 2000;
        }

        public void Connect()
        {
            this.serialPort.Open();
            Break();
            this.version = GetVersion();
        }

        /// <summary>
        /// A CC3200 answers on its application processor first and is switched to the network
        /// processor's bootloader; CC32xx parts already answer there.
        /// </summary>
        public void SwitchToBootloader()
        {
            if (!this.version.IsCC3200)
            {
                Log.Information("No switch needed for chip {0}", this.version.Chipset);
                return;
            }

            // 26666667 ticks is one second.
            SendCommand(OpcodeSwitchUartToAppsMcu, ToBigEndian(26666667));
            Thread.Sleep(1000);
            Break();
            // The version is read again so that it describes the processor that answers after the
            // switch.
            this.version = GetVersion();
        }

        public void WriteFile(byte[] data, string fileName)
        {
            byte[] name = Encoding.ASCII.GetBytes(fileName);

            // The file may not exist yet, so the erase status is only logged.
            SendCommand(OpcodeEraseFile, new byte[4].Concat(name).Concat(new byte[1]).ToArray());
            Log.Information($"Erase {fileName}: status {GetLastStatus():X2}");

            SendCommand(OpcodeStartUpload,
                ToBigEndian(OpenFlags(data.Length)).Concat(new byte[4]).Concat(name).Concat(new byte[2]).ToArray());
            // The four-byte reply to the open command is read raw, not as a frame, and is neither
            // checked nor acknowledged.
            ReadBytes(4);

            // For 10000 bytes the chunks start at 0, 4096 and 8192, and the last one holds 1808
            // bytes. Each offset goes big-endian before its chunk, and the status must be
            // StatusSuccess after every chunk. An empty file sends no chunk.
            for (int offset = 0; offset < data.Length; offset += ChunkSize)
            {
                byte[] chunk = data.SubArray(offset, Math.Min(ChunkSize, data.Length - offset));
                SendCommand(OpcodeFileChunk, ToBigEndian(offset).Concat(chunk).ToArray());
                CheckStatus($"Writing {fileName} at {offset}");
            }

            // Unsigned file: the signature is 256 times 0x46.
            SendCommand(OpcodeFinishUpload,
                new byte[63].Concat(Enumerable.Repeat((byte)0x46, 256)).Concat(new byte[1]).ToArray());
            // The close payload is 63 zero bytes, the 256-byte signature and one zero byte, 320
            // bytes in all. A failed close throws just as a failed chunk does.
            CheckStatus($"Closing {fileName}");
            Log.Information($"Written {fileName}: {data.Length} bytes");
        }

        public void Disconnect()
        {
            this.serialPort.Close();
        }

        /// <summary>
        /// Holds a break on the line and waits for the ACK, up to five times.
        /// </summary>
        private void Break()
        {
            for (int attempt = 1; attempt <= 5; attempt++)
            {
                // Stale input is cleared first so that a leftover byte is not read as the ACK. A
                // wrong two-byte answer makes ReadAck throw IOException, so it is retried like a
                // timeout.
                this.serialPort.DiscardInBuffer();
                this.serialPort.BreakState = true;
                Thread.Sleep(200);
                this.serialPort.BreakState = false;
                try
                {
                    ReadAck();
                    return;
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                {
                    Log.Warning($"No answer to break {attempt}: {ex.Message}");
                }
            }
            throw new IOException("The module does not answer on " + this.serialPort.PortName);
        }

        private VersionCc GetVersion()
        {
            SendCommand(OpcodeGetVersionInfo, new byte[0]);
            VersionCc versionCc = new VersionCc(ReadFrame());
            Log.Information($"Bootloader version {versionCc.BootLoaderVersion}");
            return versionCc;
        }

        private byte GetLastStatus()
        {
            SendCommand(OpcodeGetLastStatus, new byte[0]);
            // The status is the first byte of the answer. ReadFrame rejects lengths below 3, which
            // guarantees that this byte exists.
            return ReadFrame()[0];
        }

        private void CheckStatus(string step)
        {
            byte status = GetLastStatus();
            if (status != StatusSuccess)
            {
                throw new IOException($"{step} failed with status {status:X2}");
            }
        }

        /// <summary>
        /// Frame: length (its own 2 bytes, opcode and data), checksum of opcode and data, opcode,
        /// data. The module ACKs it.
        /// </summary>
        private void SendCommand(byte opcode, byte[] data)
        {
            byte[] payload = new[] { opcode }.Concat(data).ToArray();
            // The length counts its own two bytes and the payload, but not the checksum. For
            // example, GetVersionInfo with no data sends length 3, checksum 0x2F, then opcode
            // 0x2F.
            this.serialPort.Write((ushort)(payload.Length + 2));
            this.serialPort.Write(new[] { Checksum(payload) });
            this.serialPort.Write(payload);
            ReadAck();
        }

        private byte[] ReadFrame()
        {
            byte[] header = ReadBytes(3);
            // The length is big-endian and includes its own two bytes, so length - 2 data bytes
            // follow the checksum byte; a length of 3 carries one data byte.
            int length = (header[0] << 8) | header[1];
            if (length < 3)
            {
                throw new IOException($"Bad frame length {length}");
            }
            byte[] data = ReadBytes(length - 2);
            if (Checksum(data) != header[2])
            {
                throw new IOException("Bad frame checksum");
            }
            // A frame is acknowledged only after its checksum matches.
            this.serialPort.Write(Ack);
            return data;
        }

        private void ReadAck()
        {
            byte[] answer = ReadBytes(2);
            if (!answer.SequenceEqual(Ack))
            {
                throw new IOException($"No ACK from the module: {answer[0]:X2} {answer[1]:X2}");
            }
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            // A serial read can return fewer bytes than asked for, so the loop keeps reading into
            // the next offset until the buffer is full. Any single Read can still time out.
            for (int read = 0; read < count;)
            {
                read += this.serialPort.Read(buffer, read, count - read);
            }
            return buffer;
        }

        /// <summary>
        /// Write mode, create if missing, with the smallest block size that holds the file in at
        /// most 255 blocks.
        /// </summary>
        private static int OpenFlags(int length)
        {
            // For 300000 bytes, sizes 256 and 1024 need 1172 and 293 blocks, while 4096 needs 74,
            // giving index 2 and flags 0x3000 | 0x200 | 74 = 0x324A. An empty file gives index 0,
            // 0 blocks and 0x3000. If no size fits, FindIndex returns -1 and the next line throws
            // IndexOutOfRangeException.
            int index = Array.FindIndex(BlockSizes, size => (length + size - 1) / size <= 255);
            int blocks = (length + BlockSizes[index] - 1) / BlockSizes[index];
            return 0x3000 | index << 8 | blocks;
        }

        private static byte Checksum(byte[] data)
        {
            // The int sum is cut to its low byte; for example, 0x80 + 0x90 = 0x110 gives 0x10.
            return (byte)data.Sum(b => b);
        }

        private static byte[] ToBigEndian(int value)
        {
            // On a little-endian host the reversal puts the most significant byte first, so 4096
            // becomes 00 00 10 00.
            return BitConverter.GetBytes(value).Reverse().ToArray();
        }
    }
}
