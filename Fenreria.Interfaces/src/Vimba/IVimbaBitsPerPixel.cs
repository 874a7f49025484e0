/*
 * Combines bits per pixel, server change support and persistence, and adds a read-only
 * DataEncoding for the bit encoding.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;


namespace Fenreria.Interfaces.Vimba
{
    public interface IVimbaBitsPerPixel : IBitsPerPixel, ISupportServerChange, IPersistent
    {
        DataEncoding BitEncoding
        {
            get;
        }
    }
}
