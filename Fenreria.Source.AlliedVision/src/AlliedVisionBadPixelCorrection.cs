/*
 * Reads and writes a camera's bad pixel list through the file-access parameters of the Pleora raw
 * data source taken from the trunk at construction. Reading and writing follow the same sequence.
 * Any file left open is closed first. Then file 1 is selected, an open mode is set and the file is
 * opened. Data then moves in chunks no larger than the FileAccessLength maximum, with the device
 * reporting the new FileAccessOffset after each chunk, and the file is closed. The file holds
 * 32-bit words: two guard words, then one word per pixel with X in the upper 16 bits and Y in the
 * lower 16. PixelList reads the list once and caches it, and setting it writes to the device and
 * replaces the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Fenreria.Interfaces;
using Fenreria.Interfaces.AlliedVision;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IBadPixelCorrection = Fenreria.Interfaces.RawDataSource.IBadPixelCorrection;
using IBadPixelCorrectionChange = Fenreria.Interfaces.RawDataSource.IBadPixelCorrectionChange;

// ReSharper disable InconsistentNaming
namespace Fenreria.Source.AlliedVision
{
    public class AlliedVisionBadPixelCorrection : SingletonRefObject, IAlliedVisionBadPixelCorrection
    {
        #region Implementation

        /// <summary>
        /// Holds registered change listeners; no code here calls out through this collection, and
        /// EventRefresh notifies the passed callback directly instead.
        /// </summary>
        private readonly ServerChangeCollection<IBadPixelCorrectionChange> _callbackImp = new();

        private IPleoraRawDataSource _pleoraRawDataSource;
        /// <summary>
        /// Cache for PixelList: null until the first get reads the device, then reused until the
        /// setter replaces it.
        /// </summary>
        private IList<IPixel> _badPixelList;

        public AlliedVisionBadPixelCorrection(ISupportGetInterfaceX alliedVisionCoreLogicTrunk)
        {
            if (alliedVisionCoreLogicTrunk == null)
            {
                throw new ArgumentNullException(nameof(alliedVisionCoreLogicTrunk));
            }

            // The trunk looks interfaces up by name; the as cast gives null when the entry is
            // absent or of another type, which the check below turns into an exception, so the
            // other methods can rely on the source being set.
            _pleoraRawDataSource = (alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())) as IPleoraRawDataSource;

            if (_pleoraRawDataSource == null)
            {
                throw new ArgumentNullException($"{nameof(AlliedVisionBadPixelCorrection)} missing {nameof(IPleoraRawDataSource)}");
            }
        }

        private IList<IPixel> GetBadPixelList()
        {
            var badPixelList = new List<IPixel>();

            // Open the BAD_PIXEL_LIST file in read-only mode.

            int fileStatus = -1;
            // If a file is already open, it is closed first, so the selector, open mode and Open
            // below start from a closed file.
            _pleoraRawDataSource.UseEnumParameter("FileStatus", p => fileStatus = p.Value);
            if (fileStatus == (int)FileStatus.Open)
            {
                _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Close);
                _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());
            }
            // Selects file 1 with open mode 0 before issuing Open; SetBadPixelList selects the
            // same file but uses mode 1.
            _pleoraRawDataSource.UseEnumParameter("FileSelector", p => p.Value = 1/*FileSelector_BadPixel*/);
            _pleoraRawDataSource.UseEnumParameter("FileOpenMode", p => p.Value = 0/*FileOff*/);
            _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Open);
            _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());
            int status = -1;
            _pleoraRawDataSource.UseEnumParameter("FileOperationStatus", p => status = p.Value);
            // A failed open gives an empty list here, whereas the write path throws.
            if (status != (int)FileOperationStatus.Success)
            {
                return badPixelList;
            }

            // Get the file size.

            int fileSize = 0;
            _pleoraRawDataSource.UseIntegerParameter("FileSize", p => fileSize = (int)p.Value);

            // Adjust for the length, which must be a multiple of four bytes.

            fileSize = fileSize / 4 * 4;
            // The size was rounded down to whole 32-bit words, e.g. 4099 bytes becomes 4096; an
            // empty file gives an empty list.
            if (fileSize == 0)
            {
                return badPixelList;
            }

            // Get the max file access length.

            int maxFileAccessLength = 0;
            // The largest single transfer is the parameter's Max, not its current Value, and every
            // chunk is capped by it.
            _pleoraRawDataSource.UseIntegerParameter("FileAccessLength", p => maxFileAccessLength = (int)p.Max);

            // Set the initial values for the file access.

            int fileAccessOffset = 0;
            // E.g. fileSize 4096 and max 1024 give a first chunk of 1024; if the device advances
            // the offset by each chunk, reads happen at offsets 0, 1024, 2048 and 3072.
            int fileAccessLength = Math.Min(fileSize, maxFileAccessLength);

            // The data is organized as integers that need to be bit-shifted.

            int[] data = new int[fileSize / 4];

            // Each pass sets the chunk length, executes Read, copies the register buffer and then
            // asks the device for the new offset; the loop ends when that offset equals the
            // rounded file size.
            do
            {
                // Set the length of this file access.
                _pleoraRawDataSource.UseIntegerParameter("FileAccessLength", p => p.Value = fileAccessLength);

                // Read the data.

                _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Read);
                _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());
                _pleoraRawDataSource.UseEnumParameter("FileOperationStatus", p => status = p.Value);
                // Unlike a failed open, a failed chunk read throws.
                if (status != (int)FileOperationStatus.Success)
                {
                    throw new InvalidOperationException("FileOperationExecute failed");
                }
                // Get the data from the file.

                var byteList = new byte[fileAccessLength];
                // Buffer.BlockCopy counts offsets in bytes even for the int array, so the byte
                // offset fileAccessOffset places this chunk right after the previous one in data.
                _pleoraRawDataSource.UseRegisterParameter("FileAccessBuffer", p => p.Get(byteList, fileAccessLength));

                // Save that data.

                Buffer.BlockCopy(byteList, 0, data, fileAccessOffset, fileAccessLength);

                // If this is the first block, check the guard bytes.

                if (fileAccessOffset == 0 && (data[0] != (int)CheckBytes.FACEFEED || data[1] != (int)CheckBytes.DEADBEEF))
                {
                    // A first chunk without both guard words stops the reading early; the file is
                    // still closed below, and the repeated guard check there returns an empty
                    // list.
                    break;
                }

                // Adjust the offset.

                _pleoraRawDataSource.UseIntegerParameter("FileAccessOffset", p => fileAccessOffset = (int)p.Value);

                // Adjust the number of bytes for the next read operation.

                fileAccessLength = Math.Min(fileSize - fileAccessOffset, maxFileAccessLength);
            }
            while (fileAccessOffset != fileSize);

            // Close the file.

            _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Close);
            _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());

            // Check the guard bytes.

            if (data[0] != (int)CheckBytes.FACEFEED || data[1] != (int)CheckBytes.DEADBEEF)
            {
                return badPixelList;
            }

            // Convert the data to a bad pixel list.

            for (var i = 2; i < data.Length; i++)
            {
                // Each word after the guards splits into X from the upper 16 bits (arithmetic
                // shift) and Y from the lower 16; e.g. 0x00050003 gives Pixel(5, 3).
                badPixelList.Add(new Pixel(data[i] >> 16, data[i] & 0xFFFF));
            }

            return badPixelList;
        }

        /// <summary>
        /// Writes the given list to the device and returns that same list, which the PixelList
        /// setter stores as its cache.
        /// </summary>
        private IList<IPixel> SetBadPixelList(IList<IPixel> badPixelList)
        {
            // Open the BAD_PIXEL_LIST file in read-write mode.

            int fileStatus = -1;
            _pleoraRawDataSource.UseEnumParameter("FileStatus", p => fileStatus = p.Value);
            if (fileStatus == (int)FileStatus.Open)
            {
                _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Close);
                _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());
            }
            _pleoraRawDataSource.UseEnumParameter("FileSelector", p => p.Value = 1/*FileSelector_BadPixel*/);
            _pleoraRawDataSource.UseEnumParameter("FileOpenMode", p => p.Value = 1/*FileReadWrite*/);
            _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Open);
            _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());
            int status = -1;
            _pleoraRawDataSource.UseEnumParameter("FileOperationStatus", p => status = p.Value);
            if (status != (int)FileOperationStatus.Success)
            {
                throw new InvalidOperationException("FileOperationExecute failed");
            }

            // Convert the bad pixel list to data and add the guard bytes.

            var data = new int[badPixelList.Count + 2];

            data[0] = (int)CheckBytes.FACEFEED;
            data[1] = (int)CheckBytes.DEADBEEF;

            var j = 2;
            for (var i = 0; i < badPixelList.Count; i++)
            {
                // Shift binds tighter than |, so this is (X << 16) | Y; Y must fit in 16 bits or
                // its high bits merge into X. Pixel(5, 3) becomes 0x00050003, the inverse of the
                // unpacking in GetBadPixelList.
                data[j++] = badPixelList[i].X << 16 | badPixelList[i].Y;
            }

            // The data is organized as integers that need to be bit-shifted.

            int fileSize = data.Length * 4;

            // Get the max file access length.

            int maxFileAccessLength = 0;
            // The total is (Count + 2) * 4 bytes, e.g. 10 pixels give 48 bytes, written in chunks
            // capped by this Max as in the read path.
            _pleoraRawDataSource.UseIntegerParameter("FileAccessLength", p => maxFileAccessLength = (int)p.Max);

            // Set the initial values for the file access.

            int fileAccessOffset = 0;
            int fileAccessLength = Math.Min(fileSize, maxFileAccessLength);

            // Write the data.

            do
            {
                // Set the length of this file access.
                _pleoraRawDataSource.UseIntegerParameter("FileAccessLength", p => p.Value = fileAccessLength);

                // Put the data into the file.

                var byteList = new byte[fileAccessLength];
                // Here BlockCopy takes the next chunk from the int array at byte offset
                // fileAccessOffset.
                Buffer.BlockCopy(data, fileAccessOffset, byteList, 0, fileAccessLength);
                // The buffer is loaded before Write is executed, so the command has this chunk to
                // store.
                _pleoraRawDataSource.UseRegisterParameter("FileAccessBuffer", p => p.Set(byteList, fileAccessLength));

                // Write that data.

                _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Write);
                _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());
                _pleoraRawDataSource.UseEnumParameter("FileOperationStatus", p => status = p.Value);
                if (status != (int)FileOperationStatus.Success)
                {
                    throw new InvalidOperationException("FileOperationExecute failed");
                }

                // Adjust the offset.

                _pleoraRawDataSource.UseIntegerParameter("FileAccessOffset", p => fileAccessOffset = (int)p.Value);

                // Adjust the number of bytes for the next write operation.

                fileAccessLength = Math.Min(fileSize - fileAccessOffset, maxFileAccessLength);
            }
            while (fileAccessOffset != fileSize);

            // Read back the file size.

            _pleoraRawDataSource.UseIntegerParameter("FileSize", p => fileSize = (int)p.Value);

            // Close the file.

            _pleoraRawDataSource.UseEnumParameter("FileOperationSelector", p => p.Value = (int)FileOperationSelector.Close);
            _pleoraRawDataSource.UseCommandParameter("FileOperationExecute", p => p.Execute());

            return badPixelList;
        }

        #endregion

        #region IBadPixelCorrection

        /// <inheritdoc cref="IBadPixelCorrection.PixelList"/>
        public IList<IPixel> PixelList
        {
            get
            {
                // The device is read only on the first get; later gets return the cache, including
                // an empty list from a failed read, which is non-null and so is not retried.
                if (_badPixelList == null)
                {
                    _badPixelList = GetBadPixelList();
                }
                return _badPixelList;
            }
            set
            {
                // The device is written first; if SetBadPixelList throws, the cache keeps its
                // previous value. On success the cache holds the caller's list object itself.
                _badPixelList = SetBadPixelList(value);
            }
        }

        /// <summary>
        /// A constant, not read from the device.
        /// </summary>
        public int GetMaxBadPixel => 1024;

        public void SetBadPixelCorrection(bool onOff)
        {
        }

        /// <summary>
        /// A constant true; no code here changes it.
        /// </summary>
        public bool CorrectionEnabled => true;

        public bool SupportsRowColumnBadPixCorrection => false;
        #endregion

        #region ISupportServerChange

        /// <inheritdoc cref="ISupportServerChange.AddCallback"/>
        public bool AddCallback(IServerChange callback)
        {
            // The as cast hands null to the collection for callbacks that do not implement
            // IBadPixelCorrectionChange.
            return _callbackImp.AddCallback(callback as IBadPixelCorrectionChange);
        }

        /// <inheritdoc cref="ISupportServerChange.RemoveCallback"/>
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as IBadPixelCorrectionChange);
        }

        /// <inheritdoc cref="ISupportServerChange.EventRefresh"/>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public void EventRefresh(IServerChange callback)
        {
            var ic = callback as IBadPixelCorrectionChange;
            // Only the passed callback is notified, and only if it implements the change
            // interface; any other callback is ignored without error.
            ic?.OnOffChanged(this);
        }
        #endregion

        #region IPersistent
        public void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
        {
        }

        public EvsaLix.Configuration.IPersistentStateDictionary GetState()
        {
            // Each call returns a new empty dictionary, so no bad pixel state goes into the saved
            // configuration; the list is kept in the device file written by SetBadPixelList.
            return new EvsaLix.Configuration.PersistentStateDictionary();
        }

        #endregion
    }
}
