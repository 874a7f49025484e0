using System;
using System.IO;
using EvsaLix.Application;
using Xunit;

namespace Fenreria.Tests.EvsaLix
{
    public class CustomCalculationsFolderTests
    {
        [Fact]
        public void TheMainProgramsCustomCalculations_LieInItsDocumentsFolder()
        {
            // As the result factory (031) finds the folder it loads calculation libraries from.
            var info = EvsaLixApplication.FindApplicationInfo();

            Assert.Equal("BeamGage® Professional", info.DisplayName);
            // Custom calculations live in CustomCalculations under the user documents folder, and
            // so under Personal.
            Assert.Equal(Path.Combine(info.DirectoryInfo.UserDocuments, "CustomCalculations"), info.GetCustomCalculationsDirectory());
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Personal), info.GetCustomCalculationsDirectory());
        }
    }
}
