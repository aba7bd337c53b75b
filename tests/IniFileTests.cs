/*
 * Checks IniReadValue against a temporary FUB.ini and deletes the folder afterwards.
 */
using System.IO;
using IDCard.misc;
using Xunit;

namespace tests
{
    public class IniFileTests
    {
        [Fact]
        public void ReadsFubAndDlrAndGivesEmptyForWhatIsMissing()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "FUB.ini");
            // FUB appears in two sections, so reading "ABC 123" proves the [Other] value is
            // skipped; "DLR = Shop-9" checks that spaces around the equals sign are trimmed.
            File.WriteAllLines(path, new[] { "[Other]", "FUB=wrong", "[FUB]", "FUB=ABC 123", "DLR = Shop-9" });

            IniFile fub = new IniFile(path);
            Assert.Equal("ABC 123", fub.IniReadValue("FUB", "FUB"));
            Assert.Equal("Shop-9", fub.IniReadValue("FUB", "DLR"));
            Assert.Equal("", fub.IniReadValue("FUB", "DATE"));
            Assert.Equal("", fub.IniReadValue("NONE", "FUB"));
            Assert.Equal("", new IniFile(Path.Combine(dir, "missing.ini")).IniReadValue("FUB", "FUB"));
            Directory.Delete(dir, true);
        }
    }
}
