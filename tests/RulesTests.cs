using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace ForBrowser.Tests
{
    public class RulesTests
    {
        private static string Hex(byte[] b) => string.Concat(b.Select(x => x.ToString("x2")));

        /// <summary>
        /// The hash line as the report reads it: the text after the first ": " split on "," gives
        /// the path and " MD5=x[ SHA256=y]".
        /// </summary>
        [Fact]
        public void HashLineSplitsIntoPathAndHashesAsTheReportReadsIt()
        {
            string sDir = TestEnv.NewWorkDir();
            string sFile = Path.Combine(sDir, "page.html");
            File.WriteAllText(sFile, "<html>evidence</html>");
            byte[] bData = File.ReadAllBytes(sFile);

            GlobalVar.Prop_Gen_Sha256 = "True";
            string sLine = UtilString.AddHashes(sFile);
            Assert.EndsWith("\r\n", sLine);
            string[] hashRow = sLine.TrimEnd().Substring(sLine.IndexOf(": ") + 2).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(sFile, hashRow[0]);
            string[] sHashes = hashRow[1].Split(new[] { " SHA256=" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(" MD5=" + Hex(MD5.Create().ComputeHash(bData)), sHashes[0]);
            Assert.Equal(Hex(SHA256.Create().ComputeHash(bData)), sHashes[1]);
            // The same text hashed in memory gives the hashes of the file WriteAllText writes.
            Assert.Equal(hashRow[1].Trim(), UtilString.CalculateHashesOnString("<html>evidence</html>"));

            GlobalVar.Prop_Gen_Sha256 = "False";
            Assert.DoesNotContain("SHA256", UtilString.AddHashes(sFile));
            // A file that is not there still gives a line, and no exception.
            Assert.Contains(": " + sFile + ".missing, ", UtilString.AddHashes(sFile + ".missing"));
        }

        [Fact]
        public void FormSettingsPropertiesAreReplacedNotDuplicated()
        {
            TestEnv.NewWorkDir();
            ALConf.PropWrite("FormSettingsFile.txt", "formmain.Width", "640");
            ALConf.PropWrite("FormSettingsFile.txt", "formmain.Height", "480");
            ALConf.PropWrite("FormSettingsFile.txt", "formmain.Width", "800");
            Assert.Equal("800", ALConf.PropRead("FormSettingsFile.txt", "formmain.Width"));
            Assert.Equal("480", ALConf.PropRead("FormSettingsFile.txt", "formmain.Height"));
            Assert.Equal(2, File.ReadAllLines("FormSettingsFile.txt").Count(l => l.Length > 0));
            Assert.Equal(string.Empty, ALConf.PropRead("FormSettingsFile.txt", "formmain.X"));
        }
    }
}
