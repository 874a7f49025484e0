/*
 * Keeps a string-keyed registry of objects and forwards server-change callback registration,
 * removal and refresh to each registered object that supports them, skipping objects that are
 * themselves trunks. AddInterfaceX stores or replaces an entry, and GetInterfaceX returns null for
 * unknown keys. AddCallback and RemoveCallback ignore exceptions from individual objects and
 * return true if any object returned true.
 */
using System;
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.TreePattern
{
    /// <summary>
    /// Inheriting SingletonRefObject guarantees the object will survive 
    /// the default lifetime and pick up an infinite lifetime 
    /// </summary>
    public class CoreLogicTrunk : SingletonRefObject, ICoreLogicTrunk, ISupportInterfaceX, ISupportGetInterfaceX, ISupportServerChange
    {
        protected Dictionary<string, Object> _interfaceDict = new Dictionary<string, object>();
        #region ICoreLogicTrunk Members 

        public virtual void AddInterfaceX(string interfaceX, Object o)
        {
            if (o == null || String.IsNullOrEmpty(interfaceX))
            {
                throw new ArgumentException("Empty or Null arguments are not valid in AddInterfaceX()");
            }
            // The indexer overwrites instead of throwing, so adding "log" twice keeps only the
            // second object.
            _interfaceDict[interfaceX] = o;
        }

        public virtual Object GetInterfaceX(string interfaceX)
        {
            if (String.IsNullOrEmpty(interfaceX))
            {
                throw new ArgumentException("Empty or Null arguments are not valid in GetInterfaceX()");
            }
            // Unknown keys give null instead of a KeyNotFoundException.
            if (!_interfaceDict.ContainsKey(interfaceX)) { return null; }
            return _interfaceDict[interfaceX];
        }

        #endregion


        public virtual bool AddCallback(IServerChange callback)
        {
            bool ret = false;
            foreach (Object obj in _interfaceDict.Values)
            {
                if (obj is ISupportServerChange && !(obj is ICoreLogicTrunk))
                    try
                    {
                        // The results are ORed, so returns of false, true, false give true. An
                        // object that throws counts as false, and the loop moves on to the rest.
                        ret |= (obj as ISupportServerChange).AddCallback(callback);
                    }
                    catch (Exception) { }
            }
            return ret;
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            bool ret = false;
            foreach (Object obj in _interfaceDict.Values)
            {
                // As in AddCallback, the trunk itself is skipped so that a registered trunk does not
                // receive the removal forwarded back to itself.
                if (obj is ISupportServerChange && !(obj is ICoreLogicTrunk))
                    try
                    {
                        ret |= (obj as ISupportServerChange).RemoveCallback(callback);
                    }
                    catch (Exception) { }
            }
            return ret;
        }

        public virtual void EventRefresh(IServerChange callback)
        {
            foreach (Object obj in _interfaceDict.Values)
            {
                // There is no try block here, so the first exception ends the loop and later
                // objects are not refreshed.
                if (obj is ISupportServerChange && !(obj is ICoreLogicTrunk))
                    (obj as ISupportServerChange).EventRefresh(callback);
            }
        }
    }
}
