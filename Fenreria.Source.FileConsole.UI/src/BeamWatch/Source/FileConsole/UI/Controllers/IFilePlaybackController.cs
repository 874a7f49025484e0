/*
 * Defines the contract a file-console view uses to control playback. Each current value (file,
 * frame range, file details, frame rate, loop flag, enable flags) is paired with an observable
 * that reports its changes. Commands switch playback and rate control on and off, choose the mode,
 * set the range and rate, and load a file asynchronously.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;

using Fenreria.UI.Client.Configuration;

using EvsaLix.Extensions.ValueTypes;

// ReSharper disable CheckNamespace

namespace BeamWatch.Source.FileConsole.UI.Controllers
{
    /// <summary>
    /// In the controller, Manual advances playback one record after each finished frame
    /// distribution, and DataSource clears the playback rate's Manual flag.
    /// </summary>
    public enum FileConsolePlaybackMode {
        DataSource,
        Manual
    }

    public interface IFilePlaybackController : IDisposable {
        double         FrameRate           { get; }
        string         File                { get; }
        bool           IsPlaybackEnabled    { get; }
        bool           IsRateControlEnabled { get; }

        IObservable<bool>   RateControlEnabledChange { get; }
        IObservable<bool>   PlaybackEnabledChange    { get; }
        IObservable<string> FileChange               { get; }
        IObservable<double> FrameRateChange          { get; }
        IObservable<Unit>   FileMissing              { get; }
        IObservable<Exception> PlaybackError         { get; }

        FrameRange          FrameRange       { get; }
        DataFileDetails     FileDetails      { get; }

        IObservable<DataFileDetails> FileDetailsChange { get; }
        IObservable<FrameRange>      FrameRangeChange { get; }

        /// <summary>
        /// Writes go to the playback source directly, and LoopPlaybackChange reports changes made
        /// from either side.
        /// </summary>
        bool           LoopPlayback  { get; set; }
        IObservable<bool> LoopPlaybackChange { get; }

        FileConsolePlaybackMode Mode { get; }

        void DisablePlayback();
        void DisableRateControl();
        void EnablePlayback();
        void EnableRateControl();
        void SetFrameRange(FrameRange frameRange);
        void SetFrameRate(double frameRate);
        void SetMode(FileConsolePlaybackMode mode);
        /// <summary>
        /// The returned task completes when the source confirms the new name and faults if the file
        /// is reported missing.
        /// </summary>
        Task StartFilePlaybackAsync(string file);
    }
}
