/*
 * Decodes a fixed 28-byte reply into a bootloader version string and chip family flags. The
 * constructor checks the length, then reads the bootloader bytes before the hardware flags,
 * because the flag checks read the stored bootloader bytes.
 */
using System;
using ZalnoRex.Services.Extensions;
using Serilog;

namespace ZalnoRex.Module
{
    public class VersionCc
    {
        public VersionCc(byte[] message)
        {
            // A null message fails on Length before this check, and any length other than 28
            // throws.
            if (message.Length != 28)
            {
                throw new ArgumentException(
                    $"The length of the message must be 28 and is {message.Length}");
            }

            Message = message;
            ReadBootloaderVersion();
            ReadHardwareVersion();
        }

        private byte[] Message { get; }

        private byte[] BootLoader { get; set; }

        public string BootLoaderVersion { get; set; }

        public bool IsCC3200 { get; set; }

        public bool IsCC32xx { get; set; }

        public bool IsCC3220sf { get; set; }

        public bool IsCC3235s { get; set; }

        public bool IsCC3235sf { get; set; }

        public int Chipset { get; set; }

        private void ReadBootloaderVersion()
        {
            var bootloader = Message.SubArray(0, 4);
            Array.Reverse(bootloader);
            BootLoader = bootloader;
            BootLoaderVersion =
                $"{bootloader[0]}.{bootloader[1]}.{bootloader[2]}.{bootloader[3]}";
        }

        private void ReadHardwareVersion()
        {
            Log.Information($"Detecting versions: {Message[16]} {BootLoader[2]}");
            IsCC3200 = (Message[16] & 0x10) > 0 && BootLoader[2] >= 4;
            // Unlike IsCC3200, this ignores the bootloader, so a byte 16 of 0x19 sets it whatever
            // the version.
            IsCC32xx = (Message[16] & 0x10) > 0;
            IsCC3235s = Message[16] == 0x18 && BootLoader[2] == 0x00;
            IsCC3220sf = Message[16] == 0x19 && BootLoader[2] == 0x01;
            IsCC3235sf = Message[16] == 0x19 && BootLoader[2] == 0x00;
            Chipset = Message[16];
        }
    }
}
