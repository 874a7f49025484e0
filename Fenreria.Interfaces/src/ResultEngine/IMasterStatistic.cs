/*
 * Shared statistics control: enable flag, mode, frame count, a nullable capacity, time and elapsed
 * time, reset-on-start and Reset. StatisticCapacityFilled is a signal with no arguments.
 * IStatistic receives one through MasterStat.
 */
using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IMasterStatistic : ISupportServerChange
    {
        void Reset();
        bool Enabled { get; set; }
        StatisticMode Mode { get; set; }
        int FrameCount { get; set; }
        int? Capacity { get; set; }
        TimeSpan Time { get; set; }
        TimeSpan ElapsedTime { get; set; }
        bool ResetOnStart { get; set; }
        void StatisticCapacityFilled();
    }
}
