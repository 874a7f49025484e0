/*
 * Enums for a file-style register map interface: the file to select, the operation, the open mode,
 * status values and two check-byte constants, plus the public camera trigger sources.
 */
using Fenreria.Interfaces.Pleora;
using Fenreria.TreePattern;

namespace Fenreria.Source.AlliedVision
{
    #region Helper RegisterStructure Reader/Writer
    // Enums and structures used for interfacing with the register map interface
    internal enum FileSelector 
    { 
        UserData = 1,
	    UserData2= 2,
	    UserData3= 3,
	    UserData4= 4,
	    DPC_000 = 0x2000,
        LUT_000 = 0x3000
    }
    internal enum FileOperationSelector { Open, Close, Read, Write }
    internal enum FileOpenMode { Read, Write }
    internal enum FileOperationStatus { Success, Failure }
    internal enum FileStatus { Closed, Open }
    internal enum CheckBytes :int 
    {
        /// <summary>
        /// unchecked is required because 0xFACEFEED and 0xDEADBEEF exceed int.MaxValue; the cast
        /// keeps the bit pattern as a negative int.
        /// </summary>
        FACEFEED = unchecked((int)0xFACEFEED),
        DEADBEEF = unchecked((int)0xDEADBEEF)
    }
    public enum TriggerSource : int
    {
        Freerun = 0,
        Line1 = 1,
        Line2 = 2,
        FixedRate = 9,
    }
    #endregion
}
