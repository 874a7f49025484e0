/*
 * Extends a raw data source with server change support, disposal and a firmware version, plus two
 * checks that take a frame by ref, so they may replace the caller's frame reference.
 */
using System;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Vimba
{
    public interface IVimbaRawDataSource: IRawDataSource, ISupportServerChange, IDisposable
    {
        void CheckVideoTrigger(ref IRawFrame rawFrame);

        void CheckPowerMeter(ref IRawFrame frame);

        string FirmwareVersion
        {
            get;
        }
    }
}
