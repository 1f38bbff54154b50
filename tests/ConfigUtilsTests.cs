/*
 * This test writes a configuration with clsXmlWriter to a temporary file and reads it back with
 * clsXmlReader. It checks a simple entry, a SovrapLen list of numbers and one Pco entry. It then
 * checks that asking for a missing tag sets the valid flag to 0 and gives a null SovrapLen.
 */
using System.IO;
using ConfigUtils;
using Xunit;

namespace BRIVONOR.Tests
{
    public class ConfigUtilsTests
    {
        [Fact]
        public void WrittenPcoConfigIsReadBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "configutils-test.xml");
            clsXmlWriter writer = new clsXmlWriter();
            writer.SetFilePath(path);
            writer.CreateDocument();
            writer.AddSimpleEntry("MachineName", "Press 1");
            writer.AddSovrapLen("SovrapLen", 2, new double[] { 1.5, 2.25 });
            writer.OpenPcoConfigTag("PcoConfig");
            writer.OpenPcoTag(0);
            writer.AddPcoConfig("127.0.0.2", "pco.exe", "work", 3, 4096);
            writer.ClosePcoTag();
            writer.ClosePcoConfigTag();
            writer.SaveDocument();

            clsXmlReader reader = new clsXmlReader();
            reader.LoadDocument(path);
            int valid = 0;
            Assert.Equal("Press 1", reader.GetTagValue("MachineName", ref valid));
            Assert.Equal(1, valid);
            Assert.Equal(new double[] { 1.5, 2.25 }, reader.GetSovrapLen("SovrapLen"));
            // The two numbers written with AddPcoConfig come back as strings, in the order
            // written, among the five fields.
            Assert.Equal(new[] { "127.0.0.2", "pco.exe", "work", "3", "4096" }, reader.GetPcoConfig("PcoConfig", 0));
            reader.GetTagValue("Missing", ref valid);
            // The flag passed by ref was 1 after the previous read, so this checks that a miss
            // sets it back to 0.
            Assert.Equal(0, valid);
            Assert.Null(reader.GetSovrapLen("Missing"));
        }
    }
}
