/*
 * A named, typed result holding a nullable numeric Value and an object OValue. It has settable
 * nullable Min and Max bounds, a read-only Passed verdict, and a string-keyed dictionary of
 * statistics. It also carries ISO, group and display flags.
 */
using System.Collections.Generic;
using System.Windows;
using EvsaLix.Results;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResult : ISupportServerChange
    {
        string Name { get; set; }

        double? Value { get; set; }

        object OValue { get; set; }

        ResultType ResultType { get; set; }

        /// <summary>
        /// One overload takes a statistic name and the other takes none; RemoveStat later removes a
        /// statistic by name.
        /// </summary>
        IStatistic NewStatistic();
        IStatistic NewStatistic(string name);


        Dictionary<string, IStatistic> Statistics { get; }

        void RemoveStat(string name);

        double? Min { get; set; }

        double? Max { get; set; }

        PassFail Passed { get; }

        void SetPartitionName(ISupportInterfaceX engine, string partition);
        int CallbackCount { get; }

        bool ISO { get; set; }
        string ISOReference { get; set; }

        bool StatisticsSupported { get; set; }

        void Hide();

        bool Displayable { get; }

        string Group { get; set; }

        bool IsDead { get; }
        bool PassFailEnabled { get; set; } // Currently used to determine if pass/fail should be configured(IF it has been implemented)
    }
}
