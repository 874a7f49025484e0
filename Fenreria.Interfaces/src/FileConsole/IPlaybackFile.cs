/*
 * Persistent playback file settings: a file name with a recent list, start, current and count of
 * records against a read-only total, and ways to abort or reset a run.
 */
using EvsaLix.Configuration;
using System;
using System.Collections;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IPlaybackFile : IPersistent, ISupportServerChange
    {
        string PlaybackFileName { get; set; }
        IList PlaybackFileRecentList { get; }
        ulong StartRecord { get; set; }
        ulong CurrentRecord { get; set; }
        ulong NumberOfRecords { get; set; }
        ulong TotalRecords { get; }
        void AbortRun();
        /// <summary>
        /// Separate aborts for a missing file and for an exception, whose failed file name is kept
        /// for UpdateFileList.
        /// </summary>
        void FileNotFoundAbortRun();
        void ErrorAbortRun(Exception ex);
        void ResetRun();
        string FailedFileName { get; }
        void UpdateFileList(string missingFile);
    }
}
