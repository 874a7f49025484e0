/*
 * Wraps an IVideoTrigger supplied at construction, which must not be null, and forwards video
 * trigger level reads and writes to it.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;

namespace Fenreria.Automation
{
    public class AutomationDataSourceVideoTrigger : SingletonRefObject, IADataSourceVideoTrigger
    {
        private readonly IVideoTrigger _coreTrigger;

        public AutomationDataSourceVideoTrigger(IVideoTrigger coreTrigger)
        {
            _coreTrigger = coreTrigger ?? throw new ArgumentNullException(nameof(coreTrigger));
        }

        public List<string> SupportedVideoTriggerLevels =>
            _coreTrigger.GetSupportedVideoTriggerLevels();

        public string VideoTriggerLevel
        {
            // A read fetches the supported level list anew and indexes it with
            // VideoTriggerLevelIndex; a write passes the string unchanged.
            get => _coreTrigger.GetSupportedVideoTriggerLevels()[_coreTrigger.VideoTriggerLevelIndex];
            set => _coreTrigger.VideoTriggerLevel = value;
        }
    }
}
