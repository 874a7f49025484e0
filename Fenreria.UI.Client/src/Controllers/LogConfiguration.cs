/*
 * Immutable settings for one log file: its name, its overwrite mode, whether the source stops on
 * completion, and one flag per kind of logging. The flags are switched on by the LogType values
 * passed to the constructor, and any type not passed leaves its flag false.
 */
using System;
using Fenreria.Interfaces.Logger;
using static Fenreria.Interfaces.Logger.LogType;
using OverwriteMode = Fenreria.Interfaces.Logger.LogFileAccessMode;

namespace Fenreria.UI.Client.Controllers
{
    public class LogConfiguration
    {
        public LogConfiguration(string fileName, OverwriteMode overwriteMode, bool stopSourceOnCompletion, params LogType[] logTypes)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            OverwriteMode = overwriteMode;
            StopSourceOnCompletion = stopSourceOnCompletion;

            // An empty list leaves every flag false. A repeated type just sets its flag again, and
            // any value without a case here is ignored.
            foreach (var type in logTypes)
            {
                switch (type)
                {
                    case BINARY:
                        EnableBinaryLogging = true;
                        break;
                    // NONBINARY maps to the ASCII flag; for example, passing BINARY and NONBINARY
                    // sets EnableBinaryLogging and EnableAsciiLogging and nothing else.
                    case NONBINARY:
                        EnableAsciiLogging = true;
                        break;
                    case RESULTS:
                        EnableResultsLogging = true;
                        break;
                    case CURSOR:
                        EnableCursorLogging = true;
                        break;
                    case SUMMING:
                        EnableSummingLogging = true;
                        break;
                    case IMAGE2D:
                        Enable2DImageLogging = true;
                        break;
                    case IMAGE3D:
                        Enable3DImageLogging = true;
                        break;
                }
            }
        }

        public string FileName { get; }

        public OverwriteMode OverwriteMode { get; }

        public bool EnableBinaryLogging { get; }

        public bool EnableAsciiLogging { get; }

        public bool EnableResultsLogging { get; }

        public bool EnableSummingLogging { get; }

        public bool EnableCursorLogging { get; }

        public bool Enable2DImageLogging { get; }

        public bool Enable3DImageLogging { get; }

        public bool StopSourceOnCompletion { get; }
    }
}
