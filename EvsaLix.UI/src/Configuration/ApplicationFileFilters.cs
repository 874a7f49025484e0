using System.Collections.Generic;
using System.Linq;
using EvsaLix.Application;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// The file dialogs' filters of a program's setup and data files: all the extensions it reads, and the primary
    /// one it writes.
    /// </summary>
    public static class ApplicationFileFilters
    {
        public static IReadOnlyList<FileFilter> GetAllDataFileFilters(this IApplicationInfo applicationInfo) => All(applicationInfo.DataFileInfo);

        public static IReadOnlyList<FileFilter> GetPrimaryDataFileFilters(this IApplicationInfo applicationInfo) => Primary(applicationInfo.DataFileInfo);

        public static IReadOnlyList<FileFilter> GetAllSetupFileFilters(this IApplicationInfo applicationInfo) => All(applicationInfo.SetupFileInfo);

        public static IReadOnlyList<FileFilter> GetPrimarySetupFileFilters(this IApplicationInfo applicationInfo) => Primary(applicationInfo.SetupFileInfo);

        /// <summary>
        /// The first filter lists every extension together, and one filter per extension follows
        /// only when there are several. Two extensions give three filters; one extension gives just
        /// one.
        /// </summary>
        private static IReadOnlyList<FileFilter> All(ApplicationFileInfo files) =>
            new[] { new FileFilter(files.DisplayName, files.Extensions.ToArray()) }
                .Concat(files.Extensions.Count > 1 ? files.Extensions.Select(e => new FileFilter(files.DisplayName, e)) : Enumerable.Empty<FileFilter>())
                .ToList();

        /// <summary>
        /// Always a single filter, of the primary extension only, since that is the one written.
        /// </summary>
        private static IReadOnlyList<FileFilter> Primary(ApplicationFileInfo files) =>
            new[] { new FileFilter(files.DisplayName, files.PrimaryExtension) };
    }
}
