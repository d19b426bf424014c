using System;
using System.IO;
using Ionic.Zip;
using Shell;
using Xunit;

namespace Tests
{
    public class ZipExtractorTests
    {
        [Fact]
        public void RefusesAnEntryOutsideTheFolderAndExtractsNothing()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string target = Path.Combine(root, "out");
            string archive = Path.Combine(root, "backup.zip");
            Directory.CreateDirectory(root);
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "secret";
                zip.AddEntry("inside.txt", "a");
                zip.AddEntry("../escaped.txt", "b");
                zip.Save(archive);
            }
            Assert.Throws<InvalidDataException>(() => ZipExtractor.ExtractAll(archive, target, ExtractExistingFileAction.OverwriteSilently, "secret"));
            // All entries are checked before any is written.
            Assert.False(File.Exists(Path.Combine(target, "inside.txt")));
            Assert.False(File.Exists(Path.Combine(root, "escaped.txt")));
            Directory.Delete(root, true);
        }
    }
}
