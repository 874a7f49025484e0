/*
 * Contract of a logger that has seven log kinds, from binary to 3D image, matching the LogType
 * values other than NONE. Each kind has its own on/off flag and file name. It also reports status,
 * type and the log file list, takes a stop request, and sets how an existing file is opened.
 */
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Logger
{
    public interface ILogger : ISupportServerChange
    {
        #region Properties

        bool BinaryLoggingOn { get; set; }  

        string BinaryFileName { get; set; }

        bool NonBinaryLoggingOn { get; set; }

        string NonBinaryFileName { get; set; }

        bool ResultsLoggingOn { get; set; }

        string ResultsFileName { get; set; }

        bool CursorLoggingOn { get; set; }

        string CursorFileName { get; set; }

        bool SummingLoggingOn { get; set; }

        string SummingFileName { get; set; }

        bool Image2DLoggingOn { get; set; }

        string Image2DFileName { get; set; }   

        bool Image3DLoggingOn { get; set; }

        string Image3DFileName { get; set; }

        string ErrorFileName { get; }

        #endregion

        #region Operations

        /// <summary>
        /// LogStatus names several values twice: for example OK equals GOOD and
        /// MatchingFileNameFound equals FILE_EXISTS, so either name tests the same status.
        /// </summary>
        LogStatus Status { get; }
        
        LogType Type { get; }

        bool IssueStop { set; }

        void AllowReceive();

        IReadOnlyList<string> LogFileList { get; }

        /// <summary>
        /// LogFileAccessMode has only three distinct values, NONE, OVERWRITE and APPEND, so aliases
        /// such as Create or SaveEach compare equal to one of them.
        /// </summary>
        LogFileAccessMode ExistingLogFileAccessMode { get; set; }

        bool ResetExistingLogFileAccessMode { get; set; }

        #endregion
    }
}
