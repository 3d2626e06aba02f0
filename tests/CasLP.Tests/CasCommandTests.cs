/*
 * Checks CasCommand in both directions. A Write to SpeedKey built from a body and an address is
 * turned into bytes by DataForSend, and the constructor that takes bytes must read back the same
 * fields or refuse a broken frame. ErrorToString must give each scale error code a name.
 */
using Xunit;

namespace QuaneRen.Devices.Scales.Cas.Tests
{
    /// <summary>
    /// Посылка весов: сборка, разбор, коды ошибок.
    /// </summary>
    public class CasCommandTests
    {
        /// <summary>
        /// The shared frame is 17 bytes: ten header bytes, the 4-byte body, then separator,
        /// checksum and CR, so 13 + 4.
        /// </summary>
        private static byte[] Frame()
        {
            CasCommand command = new CasCommand(Action.Write, DirName.SpeedKey, new byte[] { 3, 0, 0xF0, 0xFF });
            command.Address = 0x01020304;
            return command.DataForSend;
        }

        [Fact]
        public void FrameParsesBackToTheSameCommand()
        {
            byte[] frame = Frame();
            CasCommand parsed = new CasCommand(frame);

            // The address goes out low byte first (0x01020304 as 4, 3, 2, 1), and the body length
            // is two bytes, also low first. Index 15, the checksum, is left out of both checks.
            Assert.Equal(new byte[] { (byte)'W', (byte)'K', 4, 3, 2, 1, 0x2C, 4, 0, 0x3A, 3, 0, 0xF0, 0xFF, 0x3A }, frame[0..15]);
            Assert.Equal(new byte[] { 0x0D }, frame[16..]);
            Assert.Equal(Action.Write, parsed.Action);
            Assert.Equal(DirName.SpeedKey, parsed.DirName);
            Assert.Equal(0x01020304, parsed.Address);
            Assert.Equal(new byte[] { 3, 0, 0xF0, 0xFF }, parsed.Body);
        }

        [Fact]
        public void BadChecksumOrMissingCRIsNotAPacket()
        {
            byte[] badSum = Frame();
            // Adding one always changes the checksum byte (255 wraps to 0), so the sum no longer
            // matches while the CR is still in place.
            badSum[badSum.Length - 2]++;
            byte[] noCR = Frame();
            noCR[noCR.Length - 1] = 0;

            Assert.Equal(CultureStrings.PacketNotCorrect, Assert.Throws<DeviceException>(() => new CasCommand(badSum)).Message);
            Assert.Equal(CultureStrings.PacketNotCorrect, Assert.Throws<DeviceException>(() => new CasCommand(noCR)).Message);
        }

        [Fact]
        public void ErrorCodesAreNamed()
        {
            Assert.Equal(CultureStrings.NumberIsOver, CasCommand.ErrorToString(0x52));
            // A code with no name is written in decimal after the UnknownError text, so 17 gives
            // "...17" and not 0x11.
            Assert.Equal(CultureStrings.UnknownError + "17", CasCommand.ErrorToString(17));
        }
    }
}
