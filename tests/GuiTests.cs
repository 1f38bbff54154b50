/*
 * Tests for the shared localization and unit singletons and for saving and reloading an on-screen
 * keyboard layout. The localization tests change process-wide state (the language folder and the
 * unit system) and put it back in finally blocks, so later tests see the starting setup. The
 * language test writes a key file and a translation file to a temp folder and points the language
 * singleton at it. The layout test writes a layout to an XML file and reads it back.
 */
using System.Drawing;
using System.IO;
using BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard;
using BRIVONOR.Lib.Gui.Localization;
using Xunit;

namespace BRIVONOR.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void TranslationIsLookedUpThroughKeyAndTranslationFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "language-test");
            Directory.CreateDirectory(dir);
            // The key file maps ids to English texts, and the translation file names keys.xml and
            // translates only id 1, so "Reel" is left without a translation.
            File.WriteAllText(Path.Combine(dir, "keys.xml"),
                "<?xml version=\"1.0\"?>\n<Keys>\n  <Key id=\"1\">Job Overview</Key>\n  <Key id=\"2\">Reel</Key>\n</Keys>\n");
            File.WriteAllText(Path.Combine(dir, "german.translation"),
                "<?xml version=\"1.0\"?>\n<Translations language=\"Deutsch\" keyfile=\"keys.xml\">\n  <Translation id=\"1\">Auftragsübersicht</Translation>\n</Translations>\n");

            // The cast reaches LanguageFilePath and SelectedLanguage, which the Instance
            // property's type does not expose.
            Language language = (Language)Language.Instance;
            string oldPath = language.LanguageFilePath;
            try
            {
                language.LanguageFilePath = dir;
                // The listed name is the file's language attribute, "Deutsch", not the file name.
                Assert.Contains("Deutsch", language.AvailableLanguages);
                language.SelectedLanguage = "Deutsch";
                // The lookup runs from the English text to id 1 through keys.xml, then to that
                // id's translation.
                Assert.Equal("Auftragsübersicht", Language.Instance["Job Overview"]);
                // A key with no translation comes back wrapped in "??" markers.
                Assert.Equal("??Reel??", Language.Instance["Reel"]);
                Assert.Equal("Reel", Language.Instance["Reel", true]);
            }
            finally
            {
                language.LanguageFilePath = oldPath;
            }
        }

        [Fact]
        public void UnitsConvertBothWays()
        {
            UnitConverters units = UnitConverters.Instance;
            try
            {
                // ToUser turns an SI value into the selected unit: 0.25 m shows as 250 mm.
                Assert.Equal(250.0, units[UnitType.LengthMilliMeter].ToUser(0.25), 9);
                Assert.Equal("mm", units[UnitType.LengthMilliMeter].Unit);
                units.SelectedUnitSystem = UnitSystem.Imperial;
                // Under Imperial the same 1 m shows as 3.2808 ft, which is 1/0.3048.
                Assert.Equal(3.280839895, units[UnitType.LengthMeter].ToUser(1.0), 6);
                // The millimetre type now means inches, so 1 user unit is 0.0254 m.
                Assert.Equal(0.0254, units[UnitType.LengthMilliMeter].ToSI(1.0), 9);
                Assert.Equal("ft", units[UnitType.LengthMeter].Unit);
            }
            finally
            {
                units.SelectedUnitSystem = UnitSystem.Metric;
            }
        }
    }

    public class KeyboardLayoutTests
    {
        [Fact]
        public void LayoutSavedToXmlLoadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "keyboard-layout-test.xml");
            KeyboardLayout layout = new KeyboardLayout();
            layout.Name = "keypad";
            layout.BackgroundColor = Color.FromArgb(255, 10, 20, 30);
            layout.Keys.Add(new KeyboardLayout.KeyLayout(7, new Rectangle(5, 6, 40, 30)));
            layout.Keys[0].UpBackColor = (ColorRef)Color.Red;
            layout.Save(path);

            KeyboardLayout loaded = KeyboardLayout.FromXml(path);
            Assert.Equal("keypad", loaded.Name);
            // Colors are compared by ARGB because Color equality also compares the name and
            // known-color state, which a value read back from a file does not keep.
            Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), loaded.BackgroundColor.ToArgb());
            Assert.Equal(new Rectangle(5, 6, 40, 30), loaded.GetKeyLayout(7).Rect);
            Assert.Equal(Color.Red.ToArgb(), ((Color)loaded.GetKeyLayout(7).UpBackColor).ToArgb());
        }
    }
}
