using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The statistics of one result over the frames: its minimum, maximum, mean, standard
    /// deviation and sample size, from the values it took while enabled. The master statistic
    /// of the partition enables, resets and bounds it; once the capacity is reached the oldest
    /// value makes room for the newest, and the master is told the capacity was filled.
    /// </summary>
    public abstract class StatisticBase : Calculation, IStatistic
    {
        /// <summary>
        /// Registered on the result; derived statistics subscribe ResultChange to it while enabled.
        /// </summary>
        protected readonly ResultChangeRouter _router = new ResultChangeRouter();
        private readonly MasterStatisticChangeRouter _masterRouter = new MasterStatisticChangeRouter();
        private readonly List<double> _values = new List<double>();
        private readonly IResult _result;
        private IMasterStatistic _master;

        protected StatisticBase(IResult result, ISupportInterfaceX engine, int capacity)
        {
            _result = result ?? throw new ArgumentNullException(nameof(result));
            Capacity = capacity;
            // Spreads and means are in the unit of the result itself; the size is a count.
            Min = AddResult("Min", result.ResultType);
            Max = AddResult("Max", result.ResultType);
            Mean = AddResult("Mean", result.ResultType);
            StdDev = AddResult("StdDev", result.ResultType);
            SampleSize = AddResult("SampleSize", ResultType.ResultInt);
            SetPartitionName(engine);
            _result.AddCallback(_router);
            _masterRouter.EnableChange += sender => Enabled = ((IMasterStatistic)sender).Enabled;
            _masterRouter.CapacityChange += sender => Capacity = ((IMasterStatistic)sender).Capacity;
            _masterRouter.ResetChange += sender => Reset();
        }

        public IResult Min { get; }
        public IResult Max { get; }
        public IResult Mean { get; }
        public IResult StdDev { get; }
        public IResult SampleSize { get; }
        public IList<double> ValueList => _values;
        public int? Capacity { get; set; }
        public abstract bool Enabled { get; set; }

        public IMasterStatistic MasterStat
        {
            set
            {
                _master?.RemoveCallback(_masterRouter);
                _master = value;
                if (_master != null)
                {
                    _master.AddCallback(_masterRouter);
                    _master.EventRefresh(_masterRouter);
                }
            }
        }

        /// <summary>
        /// A new value of the result while enabled.
        /// </summary>
        protected void ResultChange(double? value)
        {
            NextValue(value);
        }

        public void NextValue(double? val)
        {
            if (val != null)
            {
                _values.Add(val.Value);
                if (Capacity != null && _values.Count > Capacity)
                {
                    _values.RemoveAt(0);
                }

                if (Capacity != null && _values.Count == Capacity)
                {
                    _master?.StatisticCapacityFilled();
                }
            }

            Calculate();
        }

        public void RemoveValue(int index)
        {
            _values.RemoveAt(index);
            Calculate();
        }

        public void Reset()
        {
            _values.Clear();
            Calculate();
        }

        /// <summary>
        /// The standard deviation is that of a sample (n - 1); it needs two values.
        /// </summary>
        public override void Calculate()
        {
            var n = _values.Count;
            var mean = n > 0 ? _values.Average() : (double?)null;
            Min.Value = n > 0 ? _values.Min() : (double?)null;
            Max.Value = n > 0 ? _values.Max() : (double?)null;
            Mean.Value = mean;
            StdDev.Value = n > 1 ? Math.Sqrt(_values.Sum(v => (v - mean.Value) * (v - mean.Value)) / (n - 1)) : (double?)null;
            SampleSize.Value = n;
            _upToDate = true;
        }

        public override void Dispose()
        {
            Enabled = false;
            MasterStat = null;
            _result.RemoveCallback(_router);
            base.Dispose();
        }
    }
}
