/*
 * Builds 28-byte version answers and checks how VersionCc reads them. The first four bytes give
 * the bootloader version in reverse order, byte 16 gives the chip id, and shorter answers are
 * rejected.
 */
using System;
using Xunit;
using ZalnoRex.Module;

namespace ZalnoRex.Tests
{
    public class ModuleTests
    {
        private static VersionCc Version(byte chip, params byte[] bootloader)
        {
            var message = new byte[28];
            bootloader.CopyTo(message, 0);
            message[16] = chip;
            return new VersionCc(message);
        }

        [Fact]
        public void VersionCcTellsTheChip()
        {
            // Bytes 0, 4, 1, 2 read back as 2.1.4.0.
            var cc3200 = Version(0x10, 0, 4, 1, 2);
            Assert.Equal("2.1.4.0", cc3200.BootLoaderVersion);
            Assert.True(cc3200.IsCC3200 && cc3200.IsCC32xx);

            var cc3220sf = Version(0x19, 0, 1, 0, 0);
            Assert.False(cc3220sf.IsCC3200);
            Assert.True(cc3220sf.IsCC32xx && cc3220sf.IsCC3220sf);

            Assert.Throws<ArgumentException>(() => new VersionCc(new byte[27]));
        }
    }
}
