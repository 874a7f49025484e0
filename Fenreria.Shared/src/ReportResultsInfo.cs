/*
 * Holds one row of a results report as display strings: a name, a value and units, plus optional
 * minimum, maximum, mean and standard deviation. The properties are get-only, so the constructors
 * are the only place they are set.
 */
namespace Fenreria.Shared
{
    using System.Reactive.Subjects;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using Fenreria.Interfaces;

    public class ReportResultsInfo
    {
        public string Name { get; }
        public string Value { get; }
        public string Units { get; }
        public string Minimum { get; }
        public string Maximum { get; }
        public string Mean { get; }
        public string StdDeviation { get; }

        /// <summary>
        /// Leaves every property null.
        /// </summary>
        public ReportResultsInfo()
        {
            
        }

        /// <summary>
        /// A call with just three strings binds here rather than to the overload with optional
        /// arguments, so the four statistics stay null instead of a single space.
        /// </summary>
        public ReportResultsInfo(string name, string value, string units)
        {
            this.Name = name;
            this.Value = value;
            this.Units = units;
        }
        public ReportResultsInfo(string name, string value, string units, string min=" ", string max=" ", string mean=" ", string stddev=" ")
        {
            this.Name = name;
            this.Value = value;
            this.Units = units;
            this.Minimum = min;
            this.Maximum = max;
            this.Mean = mean;
            this.StdDeviation = stddev;
        }
        /// <summary>
        /// When IsISO is true the name gets " (ISO)" appended, so "Width" becomes "Width (ISO)".
        /// </summary>
        public ReportResultsInfo(string name, string value, string units, bool IsISO, string min = " ", string max = " ", string mean = " ", string stddev = " ")
        {
            if (IsISO)
                this.Name = name + " (ISO)";
            else
                this.Name = name;
            this.Value = value;
            this.Units = units;
            this.Minimum = min;
            this.Maximum = max;
            this.Mean = mean;
            this.StdDeviation = stddev;
        }
    }

}
