using System;
using System.IO;
using System.Reflection;
using EvsaLix.Application;
using Fenreria.ApplicationName;
using Newtonsoft.Json;
using Xunit;

namespace Fenreria.Tests.Contracts
{
    /// <summary>
    /// A private-branded build describes itself in Branding/branding.json beside its library (074).
    /// </summary>
    public class BrandedApplicationInfoTests
    {
        /// <summary>
        /// Fixing the product type and the file version here leaves the branding file as the only
        /// thing the tests vary.
        /// </summary>
        private sealed class BrandedInfo : PrivateBrandedApplicationInfo
        {
            public override ApplicationTypes ApplicationType => ApplicationTypes.BeamGage;

            protected override Version GetFileVersion() => new Version(6, 2);
        }

        /// <summary>
        /// Json.NET accepts the single-quoted names and strings, which keeps the text readable
        /// inside a verbatim C# string.
        /// </summary>
        private const string Branding = @"{
  'DisplayName': 'Acme Profiler', 'Prefix': 'ACM',
  'CompanyInfo': { 'DisplayName': 'Acme', 'Url': 'https://acme.invalid/', 'HelpUrl': '' },
  'DataFileInfo': { 'DisplayName': 'Acme data', 'DefaultDirectory': '${documents}/Acme/Data', 'Extensions': [ 'acData', 'bgData' ] },
  'SetupFileInfo': { 'DisplayName': 'Acme setup', 'DefaultDirectory': '${documents}/Acme/Setups', 'Extensions': [ 'acSetup' ] },
  'UserGuideInfo': { 'EnglishUserGuideSource': '${runningDir}/Acme Guide.pdf' },
  'SettingsDirectory': '${userSettings}/Acme', 'ApplicationDataDirectory': '${appData}/Acme'
}";

        private static void WithBranding(string json, Action test)
        {
            // The file goes into a Branding folder in the running directory of the test assembly,
            // where the branded info looks for it.
            var folder = Path.Combine(typeof(BrandedInfo).Assembly.GetRunningDirectory(), "Branding");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "branding.json"), json);
            try
            {
                test();
            }
            finally
            {
                // Deleted even when the test fails, so no branding file is left behind for the
                // next test.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BrandedInfo_IsReadFromTheBrandingFileWithItsFolderVariablesFilledIn()
        {
            WithBranding(Branding, () =>
            {
                var info = new BrandedInfo();
                var documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                Assert.Equal("Acme Profiler", info.DisplayName);
                Assert.Equal("ACM", info.Prefix);
                Assert.Equal("Acme", info.CompanyInfo.DisplayName);
                Assert.Equal(new Uri("https://acme.invalid/"), info.CompanyInfo.Url);
                // An empty HelpUrl reads as no link at all rather than as an empty Uri.
                Assert.Null(info.CompanyInfo.HelpUrl);
                // ${documents} is filled in with the Personal folder, and the rest of the path
                // keeps its forward slashes.
                Assert.Equal(documents + "/Acme/Data", info.DataFileInfo.DefaultDirectory);
                Assert.Equal(new[] { "acData", "bgData" }, info.DataFileInfo.Extensions);
                Assert.Equal("acSetup", info.SetupFileInfo.PrimaryExtension);
                Assert.Equal(new Uri(typeof(PrivateBrandedApplicationInfo).Assembly.GetRunningDirectory() + "/Acme Guide.pdf"),
                    info.UserGuideInfo.EnglishUserGuideSource);
            });
        }

        [Fact]
        public void BrandedInfo_WithoutARequiredEntryFailsWhenFirstRead()
        {
            // Dropping the setup file's Extensions entry must not fail the constructor; the error
            // comes on the first property read.
            WithBranding(Branding.Replace("'Extensions': [ 'acSetup' ] ", ""), () =>
            {
                var info = new BrandedInfo();

                Assert.Throws<JsonSerializationException>(() => info.DisplayName);
            });
        }
    }
}
