/*
 * Builds the file playback ribbon group on demand. It adds a data source page holding a "Playback"
 * group bound to FilePlaybackViewModel, with sort order 100, a caption from resources and the
 * FilePlayback template.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.UI.Views;
using BeamWatch.Source.FileConsole.UI.Properties;
using BeamWatch.Source.FileConsole.UI.Templates;
using BeamWatch.Source.FileConsole.UI.ViewModels;

namespace BeamWatch.Source.FileConsole.UI
{
    /// <summary>
    /// Define a procedure to build out the File Playback
    /// </summary>
    public class FilePlaybackLoader : OnDemandRibbonUILoader
    {
        #region Overrides of OnDemandRibbonUILoader

        public override async Task Load(IRibbonUIBuilder builder)
        {
            // Nothing follows the await, so ConfigureAwait(false) only lets the builder's
            // continuation run off the caller's context.
            await builder.BuildWithDataSourcePage(pb => pb.BuildGroup<FilePlaybackViewModel>("Playback", gb => gb.WithSortOrder(100).WithCaption(Resource.Playback).WithTemplate(FileConsoleUITemplates.FilePlayback))).ConfigureAwait(false);
        }

        #endregion
    }
}
