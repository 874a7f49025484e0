/*
 * Carries data manager notices to subscribers: load and save errors, frame processed and a working
 * signal. Each method raises its event with the sender passed in, so errors reach handlers as
 * events, not as exceptions.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class DataManagerRouter : SingletonRefObject, IDataManagerChange, IServerChange, IUniqueKey
    {
        public void DataManagerLoadError(object sender)
        {
            DataManagerLoadErred?.Invoke(sender);
        }

        public void DataManagerSaveError(object sender)
        {
            DataManagerSaveErred?.Invoke(sender);
        }

        public void FrameProcessed(object sender)
        {
            // FrameProcessed raises DataManagerFrameProcessed and can fire once per frame.
            // Handlers run on the caller's thread and hold it up while they run.
            DataManagerFrameProcessed?.Invoke(sender);
        }

        public void DataManagerWorking(object sender)
        {
            Working?.Invoke(sender);
        }


        public string UniqueKey => _uniqueKey;
        private readonly string _uniqueKey = Guid.NewGuid().ToString();



        public event Void_Object DataManagerLoadErred;
        public event Void_Object DataManagerSaveErred;
        public event Void_Object DataManagerFrameProcessed;
        public event Void_Object Working;
    }
}
