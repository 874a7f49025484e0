/*
 * Exposes a camera's phosphor-coated flag. Reads come from the API object, while writes read,
 * modify and write back one byte of the permanent buffer, reporting failure through Error instead
 * of throwing.
 */
using System;
using Fenreria.Interfaces.Quabevel;
using Fenreria.TreePattern;


namespace Fenreria.Source.QuabevelCamera
{
    public class PhosphorCoated : SingletonRefObject, IPhosphorCoated, IReadPhosphorCoated
    {
        private IQuabevelAPI _lucamAPI;

        public PhosphorCoated(IQuabevelAPI api) => _lucamAPI = api ?? throw new ArgumentNullException(nameof(api));

        public PhosphorCoatedErrors Error { get; private set; }

        public bool IsCoated
        {
            get => ((IReadPhosphorCoated)_lucamAPI).IsCoated;
            set
            {
                // Writing the current value does nothing and leaves Error unchanged.
                if (value == IsCoated) return;
                Error = PhosphorCoatedErrors.None;
                var data = new byte[1];
                if (!_lucamAPI.LucamPermanentBufferRead(0xFFFF, ref data))
                {
                    Error = PhosphorCoatedErrors.Failed;
                    return;
                }

                // Only bit 0 changes: true clears it and false sets it, so 0x07 becomes 0x06 for
                // true.
                data[0] = value ? (byte)(data[0] & 0xFE) : (byte)(data[0] | 0x01);

                if (!_lucamAPI.LucamPermanentBufferWrite(data, 0xFFFF))
                    Error = PhosphorCoatedErrors.Failed;
            }
        }
    }
}
