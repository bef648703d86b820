using System.IO;
using System.Text;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    public class CRC32UtilTests
    {
        /// <summary>
        /// "123456789" is the standard CRC-32 check input; every overload must give 0xCBF43926.
        /// The stream overload is the one saveToCeeFile names the .cee files with.
        /// </summary>
        [Fact]
        public void EveryOverloadGivesTheStandardCheckValue()
        {
            CRC32Util crc = new CRC32Util();
            byte[] bytes = Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0xCBF43926L, crc.getCRC32("123456789"));
            Assert.Equal(0xCBF43926L, crc.getCRC32(bytes));
            using (BufferedStream stream = new BufferedStream(new MemoryStream(bytes)))
            {
                Assert.Equal(0xCBF43926L, crc.getCRC32(stream));
            }
        }
    }
}
