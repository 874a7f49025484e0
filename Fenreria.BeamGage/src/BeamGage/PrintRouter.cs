/*
 * Holds a per-instance identifier: a new GUID string is generated when the object is created, and
 * UniqueKey returns that same value for the object's lifetime.
 */
using System;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.TreePattern;
using System.Windows;

namespace Fenreria.BeamGage
{
    public class PrintRouter : SingletonRefObject
    {
        private string _uniqueKey = System.Guid.NewGuid().ToString();

        public PrintRouter() : base()
        {
            
        }

        #region Global
        public void Update()
        {
            
        }

        public string UniqueKey
        {
            get
            {
                return _uniqueKey;
            }
        }
        #endregion
    }
}
