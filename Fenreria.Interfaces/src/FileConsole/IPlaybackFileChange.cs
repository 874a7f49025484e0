/*
 * One-way playback notifications for the file name, record positions and totals, an empty file
 * name and a missing file; errors arrive as the Exception itself instead of a sender.
 */
using System;
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.FileConsole
{
    public interface IPlaybackFileChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void PlaybackFileNameChanged(object sender);

        [OneWay]
        void StartRecordChanged(object sender);

        [OneWay]
        void CurrentRecordChanged(object sender);

        [OneWay]
        void NumberOfRecordsChanged(object sender);

        [OneWay]
        void TotalRecordsChanged(object sender);

        [OneWay]
        void EmptyFileName(object sender);

        [OneWay]
        void PlaybackErrorOccurred(Exception error);

        [OneWay]
        void FileNotFoundChanged(object sender);
    }
}
