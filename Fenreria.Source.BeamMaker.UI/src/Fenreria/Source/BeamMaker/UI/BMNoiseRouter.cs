/*
 * Relays NoiseDBChange, NoiseTypeChange and OffsetDCChange notifications to subscribed handlers.
 * It passes the sender through unchanged and does nothing when an event has no subscribers. Like
 * the access router, it is identified by a client name from its constructor and a GUID string key.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.BeamMaker;

namespace Fenreria.Source.BeamMaker.UI
{
	public class BMNoiseRouter :
		SingletonRefObject,
		INoiseChange
    {
        #region INoiseChange Members

        public event Void_Object NoiseDBChange;
        public event Void_Object NoiseTypeChange;
        public event Void_Object OffsetDCChange;

        #endregion

        #region INoiseChange Members

        public void NoiseDBChanged(object sender)
        {
            if (NoiseDBChange != null)
            {
                NoiseDBChange(sender);
            }
        }

        public void NoiseTypeChanged(object sender)
        {
            if (NoiseTypeChange != null)
            {
                NoiseTypeChange(sender);
            }
        }

        public void OffsetDCChanged(object sender)
        {
            if (OffsetDCChange != null)
            {
                OffsetDCChange(sender);
            }
        }
        #endregion

        private string _callbackKey;
        private string _clientName;

        #region IUniqueKey Members

        public string UniqueKey
        {
            get { return _callbackKey; }
        }

        #endregion

        public BMNoiseRouter( string name )
        {
            _clientName         = name;
            // The key is made fresh in the constructor, so two routers built with the same name
            // still have different UniqueKey values.
            _callbackKey        = Guid.NewGuid().ToString();
        }

        #region IRouterChange Members

        public string ClientName
        {
            get { return _clientName; }
        }

        #endregion
    }
}
