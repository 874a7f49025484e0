using DriverManager;
using Xunit;

namespace Fenreria.Tests.DriverManager
{
    /// <summary>
    /// The driver manager's command line, as App.OnStartup hands it to ArgumentParser.
    /// </summary>
    public class ArgumentParserTests
    {
        private static ArgumentParser Parse(params string[] args)
        {
            var parser = new ArgumentParser();
            parser.Parse(args);
            return parser;
        }

        [Fact]
        public void SilentInstall_TakesTheFlagsAndKeepsTheSeriesNamesInOrder()
        {
            // "-s", "-u" and "-l" set flags; everything else is a series name, kept in order and
            // in its own case.
            var parser = Parse("-s", "SP932U", "-u", "sp300", "-l");

            Assert.True(parser.Silent);
            Assert.True(parser.Upgrade);
            Assert.True(parser.LaunchAfter);
            Assert.False(parser.Help);
            Assert.Equal(new[] { "SP932U", "sp300" }, parser.SeriesToInstall);
        }

        [Theory]
        [InlineData("-h")]
        [InlineData("-help")]
        public void Help_IsAskedWithEitherForm(string arg)
        {
            var parser = Parse(arg);

            Assert.True(parser.Help);
            Assert.Empty(parser.SeriesToInstall);
        }

        [Fact]
        public void Flags_AreCaseSensitive_SoOtherCasesAreSeriesNames()
        {
            // Flags match only in lower case, so these upper-case forms are taken as series names.
            var parser = Parse("-S", "-U", "-H");

            Assert.False(parser.Silent);
            Assert.False(parser.Upgrade);
            Assert.False(parser.Help);
            Assert.Equal(new[] { "-S", "-U", "-H" }, parser.SeriesToInstall);
        }

        [Theory]
        [InlineData("-log=\"C:\\Logs\\Driver Manager\"", "C:\\Logs\\Driver Manager")]
        [InlineData("-log='C:\\Logs'", "C:\\Logs")]
        [InlineData("-log=a=b", "a")]
        public void LogPath_IsTheTextUpToTheNextEqualsSign_WithoutQuotes(string arg, string expected)
        {
            var parser = Parse(arg);

            Assert.Equal(expected, parser.LogPath);
            // A log argument is never counted as a series name.
            Assert.Empty(parser.SeriesToInstall);
        }

        [Fact]
        public void ParsingAgain_ReplacesTheSeriesNames()
        {
            var parser = Parse("SP300");
            // A second parse replaces the earlier series names instead of adding to them.
            parser.Parse(new[] { "SP504S" });

            Assert.Equal(new[] { "SP504S" }, parser.SeriesToInstall);
        }
    }
}
