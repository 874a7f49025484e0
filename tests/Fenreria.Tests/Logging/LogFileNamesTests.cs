using Fenreria.Logger.UI;
using Xunit;

namespace Fenreria.Tests.Logging
{
    /// <summary>
    /// The file names that the logging tab's file set bar (092) hands the logger for every kind of log.
    /// </summary>
    public sealed class LogFileNamesTests
    {
        [Fact]
        public void ATypedNameGoesFromItsDriveOn_ABrowsedFileLosesUpToTwoExtensionsButNotTheDotsOfItsFolders()
        {
            Assert.Equal(@"C:\data\run1", LogFileNames.FromDrive(@"C:\data\run1"));
            Assert.Equal(@"D:\data\run1", LogFileNames.FromDrive(@"C:\data\D:\data\run1"));
            Assert.Equal(@"\\server\logs\run1", LogFileNames.FromDrive(@"\\server\logs\run1"));

            Assert.Equal(@"C:\run.s\run1", LogFileNames.WithoutExtensions(@"C:\run.s\run1.dat.gz"));
            Assert.Equal(@"C:\run.s\run1.a", LogFileNames.WithoutExtensions(@"C:\run.s\run1.a.b.c"));
            Assert.Equal(@"C:\run.s\run1", LogFileNames.WithoutExtensions(@"C:\run.s\run1"));
        }
    }
}
