/*
 * Beam display adapter fed by a frame computer manager. While subscribed, it is registered with
 * the manager as an immediate frame computer, and each frame it receives becomes the base
 * adapter's current frame and is published. Registration happens after the base subscriptions are
 * added, and removal happens before they are removed.
 */
using System;
using System.Windows;
using EvsaLix.UI.BeamDisplay;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Results;


namespace Fenreria.UI.Client.BeamDisplay
{
    /// <summary>
    /// Identified by a per-instance GUID, and it reports display priority.
    /// </summary>
    public class FrameComputerBeamDisplayAdapter : CommonBeamDisplayAdapter, IFrameComputer, IUniqueKey
    {
        readonly IManageFrameComputersImmediate _manageFrameComputers;
        /// <summary>
        /// Holds the most recent frame passed to ReceiveFrame, null included.
        /// </summary>
        IFrame lastReceivedFrame;

        /// <summary>
        /// These overloads pass null for the apertures that are not given and reach the
        /// five-argument constructor.
        /// </summary>
        public FrameComputerBeamDisplayAdapter(
            IManageFrameComputersImmediate frameComputerManager,
            ICursor cursor,
            IResultsProvider resultsProvider
            )
            : this(frameComputerManager, cursor, resultsProvider, null, null)
        {
        }
        public FrameComputerBeamDisplayAdapter(
            IManageFrameComputersImmediate frameComputerManager,
            ICursor cursor,
            IResultsProvider resultsProvider,
            IAutoAperture autoAperture
            )
            : this(frameComputerManager, cursor, resultsProvider, autoAperture, null)
        {
        }

        public FrameComputerBeamDisplayAdapter(
            IManageFrameComputersImmediate frameComputerManager,
            ICursor cursor,
            IResultsProvider resultsProvider,
            IManualAperture manualAperture
            )
            : this(frameComputerManager, cursor, resultsProvider, null, manualAperture)
        {
        }


        public FrameComputerBeamDisplayAdapter(
            IManageFrameComputersImmediate frameComputerManager,
            ICursor cursor,
            IResultsProvider resultsProvider,
            IAutoAperture autoAperture,
            IManualAperture manualAperture
            )
            : base(cursor, resultsProvider, autoAperture, manualAperture)
        {
            _manageFrameComputers = frameComputerManager;
        }


        /// <summary>
        /// A new GUID for each instance, fixed for that instance's lifetime.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The computing priorities which apply.
        /// </summary>
        public FrameComputingPriority ComputingPriority
        {
            get
            {
                return FrameComputingPriority.DISPLAY;
                }
        }

        /// <summary>
        /// Stores the frame and forwards it to UpdateFrame, which publishes it and, in Auto
        /// tracking, refreshes the cursor.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            lastReceivedFrame = frame;
            UpdateFrame(lastReceivedFrame);
        }

        /// <summary>
        /// Does no work; frames are handled when ReceiveFrame is called.
        /// </summary>
        public void ComputeFrame()
        {
        }

        /// <summary>
        /// Registers with the manager only after the base callbacks are in place.
        /// </summary>
        protected override void AddSubscriptions()
        {
            base.AddSubscriptions();
            _manageFrameComputers.AddFrameComputerImmediate(this);
        }

        /// <summary>
        /// Reverse order: the adapter leaves the manager before the base callbacks are removed.
        /// </summary>
        protected override void RemoveSubscriptions()
        {
            _manageFrameComputers.RemoveFrameComputerImmediate(this);
            base.RemoveSubscriptions();
        }
    }
}
