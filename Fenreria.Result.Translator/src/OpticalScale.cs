/*
 * Holds an optical scale factor and whether it is enabled, and tells IOpticalScaleChange
 * subscribers when either one changes. Readers get the stored factor only while the scale is
 * enabled and 1.0 otherwise. Both values can be saved and restored through the persistent-state
 * dictionary.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    public class OpticalScale : IOpticalScale, ISupportServerChange, IPersistent
    {
        #region Fields

        private ServerChangeCollection<IOpticalScaleChange> _callbacks = new ServerChangeCollection<IOpticalScaleChange>();
        /// <summary>
        /// Stored factor, kept apart from the effective value reported by ScaleValue.
        /// </summary>
        private double _scaleValue = 1;
        private bool _enabled;

        #endregion

        #region Properties
        public double ScaleValue
        {
            get
            {
                // A disabled scale reports 1.0 even though the stored value stays as it is.
                if (!_enabled)
                {
                    return 1.0;
                }

                return _scaleValue;
            }
            set
            {
                if (_scaleValue == value)
                {
                    return;
                }

                // A zero or negative value is replaced by the current one; for example, setting -2
                // when the stored value is 3 keeps 3, and subscribers are still told if the scale
                // is enabled.
                if (value <= 0)
                {
                    value = _scaleValue;
                }

                _scaleValue = Math.Max(value, 0);
                // Subscribers are only told while the scale is enabled, because a disabled scale
                // reports 1.0 whatever is stored.
                if (_enabled)
                {
                    _callbacks.CallAll(cb => cb.ScaleValueChanged(this));
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                _callbacks.CallAll(cb => cb.EnableChanged(this));
                // Enabling or disabling switches the effective value between 1.0 and the stored
                // value, so a scale notification follows the enable notification.
                _callbacks.CallAll(cb => cb.ScaleValueChanged(this));
            }
        }
        #endregion

        #region ISupportServerChange
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IOpticalScaleChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IOpticalScaleChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Only IOpticalScaleChange callbacks get the current state; other types are ignored.
            if(!(callback as IOpticalScaleChange is IOpticalScaleChange cb))
            {
                return;
            }
            cb.EnableChanged(this);
            cb.ScaleValueChanged(this);
        }

        #endregion

        #region State management
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }

            // The scale is restored before Enabled, so at most one set of notifications goes out
            // when both change. The cast requires a boxed double, and missing keys leave the
            // current values unchanged.
            if (nodes.ContainsKey(OpticalScaleState.SCALE_VALUE.ToString()))
            {
                ScaleValue = (double) nodes[OpticalScaleState.SCALE_VALUE.ToString()];
            }
            if (nodes.ContainsKey(OpticalScaleState.ENABLED.ToString()))
            {
                Enabled = (bool) nodes[OpticalScaleState.ENABLED.ToString()];
            }
        }

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary nodes = new PersistentStateDictionary();
            nodes[OpticalScaleState.ENABLED.ToString()] = _enabled;
            // Saves the raw stored value, not the effective value that ScaleValue reports when
            // disabled.
            nodes[OpticalScaleState.SCALE_VALUE.ToString()] = _scaleValue;

            return nodes;
        }
        #endregion
    }
}
