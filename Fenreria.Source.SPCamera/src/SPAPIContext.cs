/*
 * Holds the native capture context pointer in a mutable property; the parameterless constructor
 * starts it at zero, which SPCameraAPI treats as having no context.
 */
using Fenreria.Interfaces.SP;
using System;

namespace Fenreria.Source.SPCamera
{
    [Serializable]
    public class SPAPIContext : ISPAPIContext
    {
        private IntPtr _pointer;

        public SPAPIContext()
        {
            _pointer = IntPtr.Zero;
        }

        public SPAPIContext(IntPtr pointer)
        {
            _pointer = pointer;
        }

        public IntPtr Pointer
        {
            get { return _pointer; }
            set { _pointer = value; }
        }
    }
}
