/*
 * Builds readable trace text for result processors, cursors, calculations and results, and holds
 * the shared trace source. Each public Get*Trace method writes the caller's message on one line,
 * then a tab and a single key=value line from a private Add*Trace helper, and trims the result.
 */
using System;
using System.Diagnostics;
using System.Text;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    internal static class ResultTrace
    {
        static ResultTrace()
        {
            // Created once in the static constructor, so every caller shares the same TraceSource
            // named Fenreria.Results.Trace.
            Source = new TraceHelper( new TraceSource("Fenreria.Results.Trace") );
        }

        internal static TraceHelper Source { get; }


        #region Result Processor

        public static string GetResultProcessorTrace(string message, IResultProcessor resultProcessor)
        {
            var sb = new StringBuilder();
            sb.AppendLine(message);
            sb.Append("\t");
            AddResultProcessorTrace( resultProcessor, sb );

            // Trim drops the newline left by the final AppendLine, so the text ends on the detail
            // line, e.g. "Added" then a tab and "partition=p1;processorKey=k;priority=2".
            return sb.ToString().Trim();
        }

        private static void AddResultProcessorTrace(IResultProcessor resultProcessor, StringBuilder traceBuilder)
        {
            traceBuilder.AppendLine( $"partition={GetPartitionName(resultProcessor.Partition)};processorKey={resultProcessor.UniqueKey};priority={resultProcessor.ComputingPriority}" );
        }

        private static string GetPartitionName(IPartition partition)
        {
            try
            {
                // Partitions that are not INamedPartition show as "n/a"; an exception thrown while
                // reading the name is swallowed and also gives "n/a", so a failing name getter
                // does not break the trace.
                return partition is INamedPartition named ? named.Name : "n/a";
            }
            catch
            {
                return "n/a";
            }
        }

        #endregion

        #region Cursor

        public static string GetCursorTrace(string message, ICursor cursor)
        {
            var sb = new StringBuilder();
            sb.AppendLine(message);
            sb.Append("\t");
            AddCursorTrace(cursor, sb);

            return sb.ToString().Trim();
        }

        private static void AddCursorTrace( ICursor cursor, StringBuilder traceBuilder )
        {
            traceBuilder.AppendLine( $"partition={GetPartitionName(cursor.Partition)};onAxis={cursor.OnAxis}" );
        }

        #endregion

        #region Calculation

        public static string GetCalculationTrace(string message, ICalculation calculation, bool withResults = true)
        {
            var sb = new StringBuilder();
            sb.AppendLine(message);
            sb.Append("\t");
            AddCalculationTrace(calculation, sb);

            // With withResults set, a "results=" header follows the calculation line and each
            // entry of calculation.Results.Values is added on its own line, indented three tabs
            // under it.
            if (withResults)
            {
                sb.AppendLine("\t\tresults=");
                foreach (var result in calculation.Results.Values)
                {
                    sb.Append("\t\t\t");
                    AddResultTrace(result, sb);
                }
            }

            return sb.ToString().Trim();
        }

        #endregion

        #region Result

        public static string GetResultTrace(string message, IResult result)
        {
            var sb = new StringBuilder();
            sb.AppendLine(message);
            sb.Append("\t");
            AddResultTrace(result, sb);

            return sb.ToString().Trim();
        }

        private static void AddCalculationTrace(ICalculation calculation, StringBuilder traceBuilder)
        {
            traceBuilder.AppendLine( $"calculation={calculation.Name};partition={calculation.PartitionName};isCurrent={calculation.IsCurrent};isDead={calculation.IsDead}" );
        }

        private static void AddResultTrace(IResult result, StringBuilder traceBuilder)
        {
            // One line per result with its name, type, callback count, dead flag and Displayable
            // value; used both alone and nested under a calculation trace.
            traceBuilder.AppendLine( $"result={result.Name};type={result.ResultType};callbackCount={result.CallbackCount};isDead={result.IsDead};displayed={result.Displayable}" );
        }

        #endregion

    }
}
