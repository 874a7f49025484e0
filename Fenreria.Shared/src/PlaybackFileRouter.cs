/*
 * Relays playback file notices to subscribers: file name, start, current, count and total records,
 * buffer start index, missing name, missing file and errors. Each method raises one event
 * synchronously on the caller's thread. Only PlaybackErrorOccurred passes an Exception instead of
 * the sender. The router keeps no playback position itself.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.FileConsole;
using Fenreria.TreePattern.Interfaces;
using Fenreria.TreePattern;
using System;

namespace Fenreria.Shared
{
    public class PlaybackFileRouter : SingletonRefObject, IPlaybackFileChange, IServerChange, IUniqueKey
    {
        public string UniqueKey => _uniqueKey;
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        public void PlaybackFileNameChanged(object sender)
        {
            PlaybackFileNameChange?.Invoke(sender);
        }

        public event Void_Object PlaybackFileNameChange;

        public void StartRecordChanged(object sender)
        {
            StartRecordChange?.Invoke(sender);
        }

        public event Void_Object StartRecordChange;

        public void CurrentRecordChanged(object sender)
        {
            // The current record is reported through NextRecordChange, so subscribers that follow
            // the record position attach to that event.
            NextRecordChange?.Invoke(sender);
        }

        public event Void_Object NextRecordChange;

        public void NumberOfRecordsChanged(object sender)
        {
            NumberOfRecordsChange?.Invoke(sender);
        }

        public event Void_Object NumberOfRecordsChange;

        public void TotalRecordsChanged(object sender)
        {
            TotalRecordsChange?.Invoke(sender);
        }

        public event Void_Object TotalRecordsChange;

        public void BufferStartIndexChanged(object sender)
        {
            BufferStartIndexChange?.Invoke(sender);
        }

        public event Void_Object BufferStartIndexChange;

        public void EmptyFileName(object sender)
        {
            // An empty file name is reported as NoFileName, and nothing here checks the name
            // itself.
            NoFileName?.Invoke(sender);
        }

        public event Void_Object NoFileName;

        public void PlaybackErrorOccurred(Exception error)
        {
            // The exception is handed to handlers, not thrown. With no subscriber it is lost.
            PlaybackError?.Invoke(error);
        }

        public event Void_Error PlaybackError;

        public void FileNotFoundChanged(object sender)
        {
            FileNotFoundChange?.Invoke(sender);
        }

        public event Void_Object FileNotFoundChange;
    }
}
