using System;
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Logger
{
    /// <summary>
    /// Subscribes to the loggers set in the Logger Subscription dialog box
    /// as a way to control the data that is getting logged.
    /// </summary>
    public interface ILoggerSubscription : ISupportServerChange
    {
        /// <summary>
        /// The spelling "Supscription" is part of the contract; renaming it breaks every
        /// implementer and remote client.
        /// </summary>
        Dictionary<LogSubscriptionModes, string> SupscriptionModes { get; }
        LogSubscriptionModes LogMode { get; set; }

        Dictionary<LogPassFailModes, string> PassFailModes { get; }
        LogPassFailModes PassFailMode { get; set; }

        bool StopRun { get; set; }

        /// <summary>
        /// NumFrames and Time go with the NUM_FRAMES and TIMED modes of LogMode.
        /// </summary>
        uint NumFrames { get; set; }
        uint Time { get; set; }
        /// <summary>
        /// Read-only; derived by the implementer, not set by callers.
        /// </summary>
        uint Remainder { get; }

        /// <summary>
        /// Write-only: the logger this subscription controls is injected here.
        /// </summary>
        ILogger RegisteredLogger { set; }
        /// <summary>
        /// The action is passed in so the subscription decides whether it runs; the bool result
        /// reports that decision.
        /// </summary>
        bool LogIfEnabled(Action logAction);

    }
}
