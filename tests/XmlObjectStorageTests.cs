/*
 * Round-trips a StoredSettings object through XmlObjectStorage: it is saved to a temp file and
 * loaded into a fresh instance. The property marked ExcludeFromStorage is not restored, so the
 * loaded object keeps that property's default of 0.
 */
using System.Collections.Generic;
using System.IO;
using BRIVONOR.Lib.Configuration;
using Xunit;

namespace BRIVONOR.Tests
{
    public class StoredSettings
    {
        public string Name { get; set; }
        public double Speed { get; set; }
        public List<int> Lanes { get; set; }
        /// <summary>
        /// The marked property is left out of storage, so the saved 7 does not come back.
        /// </summary>
        [ExcludeFromStorage]
        public int Transient { get; set; }
    }

    public class XmlObjectStorageTests
    {
        [Fact]
        public void SavedObjectLoadsIntoFreshOne()
        {
            string path = Path.Combine(Path.GetTempPath(), "storage-test.xml");
            StoredSettings saved = new StoredSettings { Name = "job", Speed = 12.5, Lanes = new List<int> { 1, 3 }, Transient = 7 };
            new XmlObjectStorage(true).Save(saved, path, false);

            // Load returns object, so the result is cast back to StoredSettings.
            StoredSettings loaded = (StoredSettings)new XmlObjectStorage(true).Load(new StoredSettings(), path);
            Assert.Equal("job", loaded.Name);
            Assert.Equal(12.5, loaded.Speed);
            Assert.Equal(new List<int> { 1, 3 }, loaded.Lanes);
            Assert.Equal(0, loaded.Transient);
        }
    }
}
