/*
 * Turns calls on the histogram view-model change interface into events. Each of the six XChanged
 * methods raises the matching XChange event with the sender it was given, so one party calls the
 * router and any number of listeners subscribe. Calls with no subscriber do nothing. Besides the
 * events, the only state is the UniqueKey string made once per instance.
 */
using System;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Events;

namespace Fenreria.Shared.Routers.Charts
{
    public class HistogramViewModelChangeRouter : IHistogramViewModelChange
    {
        /// <summary>
        /// A new Guid string per router instance, fixed for its lifetime, so UniqueKey tells
        /// routers apart rather than describing the data they relay.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        public event Void_Object AutoScaleChange;

        public event Void_Object XZoomChange;

        public event Void_Object YZoomChange;

        public event Void_Object PanDownChange;

        public event Void_Object PanUpChange;

        public event Void_Object ResetPanZoomChange;

        #region Implementation of IHistogramViewModelChange

        /// <inheritdoc />
        public void AutoScaleChanged(object sender)
        {
            // The null check means a change raised before anyone subscribes is simply dropped, not
            // queued for later subscribers.
            if (AutoScaleChange != null) AutoScaleChange(sender);
        }

        /// <inheritdoc />
        public void XZoomChanged(object sender)
        {
            if (XZoomChange != null) XZoomChange(sender);
        }

        /// <inheritdoc />
        public void YZoomChanged(object sender)
        {
            if (YZoomChange != null) YZoomChange(sender);
        }

        /// <inheritdoc />
        public void PanDownChanged(object sender)
        {
            if (PanDownChange != null) PanDownChange(sender);
        }

        /// <inheritdoc />
        public void PanUpChanged(object sender)
        {
            if (PanUpChange != null) PanUpChange(sender);
        }

        /// <inheritdoc />
        public void ResetPanZoomChanged(object sender)
        {
            if (ResetPanZoomChange != null) ResetPanZoomChange(sender);
        }

        #endregion

        #region Implementation of IStringKey

        /// <inheritdoc />
        public string UniqueKey { get { return _uniqueKey; } }

        #endregion
    }
}
