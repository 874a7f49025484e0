/*
 * Writes translated results to a delimited text log: a header row naming the displayed results,
 * then one row per WriteFrame call holding the frame timestamp and each result's formatted value,
 * and, on CloseFile, a statistics table. The constructor gets the translator, the name enumerator,
 * the result engine and the timestamp result from the logging trunk, and subscribes to list-change
 * and name-change events, which only mark the header as needed. OrderOutputNames records group and
 * in-group positions once, and GroupAndFlattenResults uses them to order the displayed results
 * into _flattenedResults. Header, PushResultsIntoOutput and DoStatistics all walk that same list,
 * so header, row and statistics columns line up. Each write reopens the file in append mode and
 * closes it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;

using Fenreria.TreePattern.Interfaces;

using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;

namespace Fenreria.Logger
{
    /// <summary>
    /// Logger option that records all displayed results to a CSV log file
    /// </summary>
    public class ResultsPersister : LoggingPersisterBase, IResultsPersister
    {
#region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsPersister"/> class.
        /// </summary>
        /// <param name="loggingTrunk">The logging trunk is required for access to the results engine in order to listen for the proper events.</param>
        /// <exception cref="InvalidOperationException">
        /// loggingTrunk
        /// or
        /// Results Persister constructor unable to get the results translator
        /// or
        /// Results Persister constructor unable to get the results enumerator
        /// or
        /// Results persister failed to find a route to the Frame Info Timestamp.
        /// </exception>
        public ResultsPersister(ISupportGetInterfaceX loggingTrunk)
        {
			if (loggingTrunk == null)
			{
				throw new InvalidOperationException("ResultsPersister constructor expects the logging trunk");
			}

			// The translator supplies the displayed and statistics result lists and, through
			// GetInterfaceX, the enumerator, the result engine and individual results.
			_translator = loggingTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as IResultTranslator;
			if (_translator == null)
			{
				throw new InvalidOperationException("ResultsPersister constructor unable to get the results translator");
			}

			ISupportServerChange translatorChange = _translator as ISupportServerChange;

			// Registering _listRouter with the translator is what routes list changes to
			// TranslatedResultsListChange, so the handler below is attached only after
			// registration succeeds.
			if (translatorChange.AddCallback(_listRouter) == false)
			{
				throw new InvalidOperationException("ResultsPersister constructor failed to register for result list change events");
			}

			_listRouter.TranslatedResultsListChange += ResultsListChanged;

			_enumerator = _translator.GetInterfaceX(ResultTranslatorInterfaces.ENUMERATOR.ToString()) as IEnumerateResultNames;
			if (_enumerator == null)
			{
				throw new InvalidOperationException("ResultsPersister constructor unable to get the results enumerator");
			}

            // Group order is read once, here; a result name the enumerator did not report at this
            // point is later placed after all grouped results.
            OrderOutputNames();

			ISupportServerChange enumRouter = _enumerator as ISupportServerChange;

			if (enumRouter.AddCallback(_nameChangeRouter) == false)
			{
				throw new InvalidCastException("ResultsPersister failed to register for result name change events");
			}

			_nameChangeRouter.DisplayNamesChange += DisplayNamesChanged;

			ISupportGetInterfaceX trunk = _translator.GetInterfaceX(ResultTranslatorInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;

			if (trunk == null)
			{
				throw new InvalidOperationException("ResultsPersister failed find a the ResultEngine");
			}

			// The timestamp is held separately so WriteFrame can turn it into the date and time
			// columns, while the timestamp result's own column is skipped in the header and in
			// each row.
			_timeStamp  = trunk.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".frameInfoTimestamp") as IResult;
			if (_timeStamp == null)
			{
				throw new InvalidOperationException("ResultPerssiter failed to get the timestamp result");
			}

            // The first two header columns are date and time, matching the two fields WriteFrame
            // formats from the timestamp with _listSeparator between them.
            _dateTimeDisplay = Properties.Resources.resultsLogHeaderDate + _listSeparator + Properties.Resources.resultsLogHeaderTime;
		}

        /// <summary>
        /// Determine the inherent order these results table
        /// </summary>
        private void OrderOutputNames()
        {
            // Example: groups [A, B], with A holding [x, y] and B holding [z], give group order
            // {A:0, B:1}, in-group order {A:{x:0, y:1}, B:{z:0}} and result-to-group {x:A, y:A,
            // z:B}.
            IList<string> groupList = _enumerator.EnumerateGroups;
            int groupIndex = 0;


            foreach (string groupName in groupList)
            {
                // Dictionary.Add throws on a duplicate key, so a repeated group name or a result
                // name listed twice, in one group or across groups, makes the constructor throw.
                _groupOrderMap.Add(groupName, groupIndex++); 
                int index = 0;

                IList<GroupedResultDefinition> resultList = _enumerator.EnumerateResultsInGroup(groupName);
                Dictionary<string, int> resultOrderMap = new Dictionary<string, int>();
                _resultsOrderByGroupMap.Add(groupName, resultOrderMap);
                foreach (GroupedResultDefinition rezDef in resultList)
                {
                    _resultsToGroupMap.Add(rezDef.Identifier.Name, groupName);
                    resultOrderMap.Add(rezDef.Identifier.Name, index++);
                }
            }
        }

		/// <summary>
		/// Finalizes an instance of the <see cref="ResultsPersister"/> class.
		/// </summary>
		~ResultsPersister()
		{
            // _flattenedResults is initialized to an empty list, so this loop normally runs over
            // whatever the last header rebuild produced.
            if (_flattenedResults == null)
            {
                return;
            }    
			foreach (ITranslatedResult rez in _flattenedResults)
			{
                ISupportServerChange routerParent = rez as ISupportServerChange;
				// Removes the _dummyRouter callback that WriteFrame adds when it re-fetches
				// results for another partition.
				routerParent.RemoveCallback(_dummyRouter);
			}
		}

#endregion

#region public properties

		/// <summary>
		/// The set only property PartitionID changes the output to the results collected from a different partition.
		/// </summary>
		/// <value>
		/// The partition identifier.
		/// </value>
		public string PartitionID { set { _partitionID = value; } }

#endregion

#region private and protected methods and attributes

#region private methods and attribute

		/// <summary>
		/// Results lists change event handler. Sets the header to being recreated on the next frame write.
		/// </summary>
		/// <param name="sender">The results translator.</param>
		void ResultsListChanged(object sender)
		{
			// Only a flag is set here; the list is regrouped, and the header written, on the next
			// WriteFrame.
			_headerNeeded = true;
		}

		/// <summary>
		/// Display names change event handler
		/// </summary>
		void DisplayNamesChanged()
		{
			// If a rebuild is already pending there is nothing to compare; otherwise the header
			// text is rebuilt from the current display names and rewritten only if it differs from
			// the last one.
			if (_headerNeeded == false)
			{
				// Reading Header also overwrites _header with the new text, so the next comparison
				// is against this one.
				_headerNeeded = _header != Header;
			}
		}

		/// <summary>
		/// Writes the frame. This is determined by the time stamp changing for the displayed results. The header is rewritten if needed.
		/// </summary>
		/// <param name="notUsed">The not used.</param>
		/// <returns></returns>
		public override PersisterStatus WriteFrame(object notUsed)
		{
			// Nothing in this class sets _status back to GOOD, so after a failed file open every
			// later call returns at once.
			if (_status != PersisterStatus.GOOD)
			{
				return _status;
			}

			if (_headerNeeded)
			{
				IList<ITranslatedResult> results = _translator.DisplayedResultList;
				// With nothing displayed the frame is skipped entirely and _headerNeeded stays
				// true, so the rebuild is tried again on the next frame.
				if(results.Count == 0)
				{
					return _status;
				}

                // The third dot-separated part of a result name is its partition. Only the first
                // result is checked; when it differs from _partitionID, every displayed result is
                // replaced by its counterpart in that partition.
                string id = results[0].ResultName;
				string[] components = id.Split(new char[] { '.' });
				if (components[2] != _partitionID)
				{
                    List<string> resultNames = new List<string>();
                    foreach (ITranslatedResult result in results)
                    {
                        components = result.ResultName.Split(new char[] { '.' });
                        // Example: a name with parts p, Power and P1, with _partitionID P2,
                        // becomes "Power.P2" and is later looked up as the RESULT prefix followed
                        // by ".Power.P2".
                        resultNames.Add(components[1] + "." + _partitionID);
                    }

                    // Callbacks are removed from the old results before the list is cleared, while
                    // they can still be reached.
                    foreach(ITranslatedResult zombieResult in results)
                    {
                        ISupportServerChange routerDaddy = zombieResult as ISupportServerChange;
                        routerDaddy.RemoveCallback(_dummyRouter);
                    }

                    // The list returned by DisplayedResultList is cleared and refilled in place,
                    // keeping the original order of results.
                    results.Clear();
                    foreach(string name in resultNames)
                    {
                        ITranslatedResult frankenRK = _translator.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + "." + name) as ITranslatedResult;
                        ISupportServerChange watchingDad = frankenRK as ISupportServerChange;
                        watchingDad.AddCallback(_dummyRouter);
                        results.Add(frankenRK);
                    }
				}

				// The header rebuild reorders the results by group; the flag stays set so the
				// header itself is written below.
				_flattenedResults = GroupAndFlattenResults(results);
			}

			StreamWriter writer;
			try
			{
				// The file is opened in append mode for every frame, so rows written by earlier
				// calls are kept.
				writer = new StreamWriter(_fileName, true, Encoding.UTF8);
			}
			catch
			{
				_status = PersisterStatus.FAILURE;
				return _status;
			}

			if (_headerNeeded)
			{
				// _newHeader is true once a header has been written since InitializeFile, so a
				// later header (after a list or name change) is separated from the previous block
				// by a blank line.
				if (_newHeader)
				{
					writer.WriteLine();
				}
				writer.WriteLine(Header);
				_headerNeeded = false;
				_newHeader = true;
			}

			StringBuilder sb = new StringBuilder();
            // The timestamp value is cast to long and read as DateTime binary form, then written
            // as month/day/year and 24-hour time with milliseconds, split by _listSeparator to
            // fill the two date and time columns.
            DateTime date = DateTime.FromBinary((long)_timeStamp.Value.Value);
            sb.Append(date.ToString("MM/dd/yyyy" + _listSeparator + "HH:mm:ss.fff"));
			PushResultsIntoOutput(sb);
			writer.WriteLine(sb.ToString());
			writer.Close();
			return _status;
		}

        /// <summary>
        /// Groups the and flattens results. 
        /// </summary>
        /// <param name="results">The translated results.</param>
        /// <returns>A list of results orded by the groups first and then inside the group by 
        /// the naming standard as set by the Result Subscriber</returns>
        protected IList<ITranslatedResult> GroupAndFlattenResults(IList<ITranslatedResult> results)
        {
            // Builds one slot array per group, sized to that group's result count, so each result
            // can be dropped into its recorded in-group position.
            int groupCount = _groupOrderMap.Count;

            List<ITranslatedResult[]> groupedResults = new List<ITranslatedResult[]>(groupCount);
            List<ITranslatedResult> ungroupedResults = new List<ITranslatedResult>();

            foreach (KeyValuePair<string, int> groupEntry in _groupOrderMap)
            {
                int resultCount = _resultsOrderByGroupMap[groupEntry.Key].Count;
                ITranslatedResult[] resultsOfGroup = new ITranslatedResult[resultCount];
                // An array whose group index is at or beyond the current count is appended;
                // otherwise it is inserted at its index.
                if (groupedResults.Count <= groupEntry.Value)
                {
                    groupedResults.Add(resultsOfGroup);
                }
                else
                {
                    groupedResults.Insert(groupEntry.Value, resultsOfGroup); 
                }
            }

            foreach(ITranslatedResult result in results)
            {
                // Names unknown to the enumerator at construction time cannot be placed in a group
                // slot and are collected separately.
                bool isUnsortable = !_resultsToGroupMap.ContainsKey(result.ResultOnlyName);

                if (isUnsortable == true)
                {
                    ungroupedResults.Add(result);
                    continue;
                }

                string groupName = _resultsToGroupMap[result.ResultOnlyName];
                int groupIndex = _groupOrderMap[groupName];
                ITranslatedResult[] groupArray = groupedResults[groupIndex];
                int resultIndex = _resultsOrderByGroupMap[groupName][result.ResultOnlyName];
                // A second result with the same ResultOnlyName overwrites the first in its slot,
                // so only one of them survives.
                groupArray[resultIndex] = result;
            }

            // Empty slots are dropped, so a group with none of its results displayed adds nothing.
            // With the maps from OrderOutputNames, results [z, q, x] flatten to x, z, then q.
            List<ITranslatedResult> ret = groupedResults.SelectMany(g => g.Where(r => r != null)).ToList();

            // Ungrouped results follow the grouped ones, sorted by name with string.CompareTo.
            ungroupedResults.Sort((a, b) => a.ResultOnlyName.CompareTo(b.ResultOnlyName));
            ret.AddRange(ungroupedResults);

            return ret;
        }

        /// <summary>
        /// Initializes the log file, header needs to be (re)created when this method is called
        /// </summary>
        /// <param name="header">The Results Subscriber specific header dictionary, not used internally</param>
        /// <param name="logFileAccessMode">How an existing file is treated.</param>
        /// <returns>Operational Status</returns>
        public override PersisterStatus InitializeFile(IDictionary<string, object> header, LogFileAccessMode logFileAccessMode)
        {
            // A fresh or reopened file always gets a header on the next frame, and no blank line
            // in front of it.
            _headerNeeded = true;
            _newHeader = false;
            return base.InitializeFile(header, logFileAccessMode);
        }

		/// <summary>
		/// Completes the log file. Statistics are appended if a translated result list is provided.
		/// </summary>
        /// <returns>
        /// Operational Status
        /// </returns>
        public override PersisterStatus CloseFile()
		{
			if (_status != PersisterStatus.GOOD)
			{
				return _status;
			}

			// With no log file there is nothing to append statistics to, so it returns without
			// writing.
			if (File.Exists(_fileName) == false)
			{
				return _status;
			}

            // The result is stored in _status, so failing to open the file for statistics also
            // makes later calls return early.
            _status = DoStatistics(_translator.DisplayedStatsList);

			return _status;
		}

        protected virtual PersisterStatus DoStatistics(IList<ITranslatedResult> list)
        {
            // An empty statistics list writes no table at all, not even its header.
            if (list.Count == 0)
            {
                return _status;
            }

            bool needStdDev = false;
            bool needMean = false;
            bool needMax = false;
            bool needMin = false;
            bool needCount = false;

            Dictionary<string, IDictionary> statsParser = new Dictionary<string, IDictionary>();
            string value = string.Empty;
            foreach (ITranslatedResult result in list)
            {
                // Statistic names carry the result name in the second part and the statistic kind
                // in the third; names with fewer than three parts are ignored.
                string[] components = result.ResultName.Split(new char[] { '.' });
                if (components.Length >= 3)
                {
                    switch (components[2])
                    {
                        case "Mean":
                            needMean = true;
                            break;
                        case "StdDev":
                            needStdDev = true;
                            break;
                        case "Max":
                            needMax = true;
                            break;
                        case "Min":
                            needMin = true;
                            break;
                        case "SampleSize":
                            needCount = true;
                            break;
                    }

                    // A format starting with "n" becomes "f" with the same precision, for example
                    // "n2" becomes "f2", so values are written without group separators; a null
                    // value is written as "---".
                    value = result.Value?.ToString(result.Format.StartsWith("n") ? ("f" + result.Format.Substring(1)) : result.Format) ?? "---";
                    // statsParser maps each result name to its statistic kinds and formatted
                    // values. Any third part is stored, but only the five known kinds set a column
                    // flag and are written.
                    if (statsParser.ContainsKey(components[1]))
                    {
                        statsParser[components[1]][components[2]] = value;
                    }
                    else
                    {
                        Dictionary<string, string> rezParser = new Dictionary<string, string>
                        {
                            { components[2], value }
                        };
                        statsParser[components[1]] = rezParser;
                    }
                }
            }

            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(_fileName, true, Encoding.UTF8);
            }
            catch
            {
                // This return does not set _status itself; CloseFile stores it.
                return PersisterStatus.FAILURE;
            }

            // Columns appear only for statistics present somewhere in the list, in the order Mean,
            // StdDev, Max, Min, SampleSize, matching the cell order below.
            writer.WriteLine(StatsHeader(needStdDev, needMean, needMax, needMin, needCount));
            IDictionary rezDictory;
            StringBuilder sb = new StringBuilder();
            // Rows follow the frame column order and are written only for results whose
            // ResultOnlyName matches a second name part seen above.
            foreach (ITranslatedResult result in _flattenedResults)
            {
                if (result != null && statsParser.ContainsKey(result.ResultOnlyName))
                {
                    sb.Append(_enumerator.GetDisplayName(result.ResultOnlyName));
                    rezDictory = statsParser[result.ResultOnlyName];
                    if (needMean)
                    {
                        // A missing statistic still adds a separator, leaving an empty cell.
                        // Example: if Power has Mean and Max but Temp has only Mean, Temp's Max
                        // cell is empty.
                        sb.Append(rezDictory.Contains("Mean") ? _listSeparator + rezDictory["Mean"] : _listSeparator);
                    }
                    if (needStdDev)
                    {
                        sb.Append(rezDictory.Contains("StdDev") ? _listSeparator + rezDictory["StdDev"] : _listSeparator);
                    }
                    if (needMax)
                    {
                        sb.Append(rezDictory.Contains("Max") ? _listSeparator + rezDictory["Max"] : _listSeparator);
                    }
                    if (needMin)
                    {
                        sb.Append(rezDictory.Contains("Min") ? _listSeparator + rezDictory["Min"] : _listSeparator);
                    }
                    if (needCount)
                    {
                        sb.Append(rezDictory.Contains("SampleSize") ? _listSeparator + rezDictory["SampleSize"] : _listSeparator);
                    }
                    sb.AppendLine();
                }
            }
            writer.Write(sb.ToString());

            writer.Close();

            return _status;
        }

        protected string StatsHeader(bool stdDev, bool mean, bool max, bool min, bool count)
        {
            // Parameters arrive in the order stdDev, mean, but the columns are appended Mean first
            // to match DoStatistics.
            string header = Properties.Resources.resultsLogStatsName;

            if (mean)
            {
                header += _listSeparator + Properties.Resources.resultsLogStatsMean;
            }

            if (stdDev)
            {
                header += _listSeparator + Properties.Resources.resultsLogStatsStdDev;
            }

            if (max)
            {
                header += _listSeparator + Properties.Resources.resultsLogStatsMax;
            }

            if (min)
            {
                header += _listSeparator + Properties.Resources.resultsLogStatsMin;
            }

            if (count)
            {
                header += _listSeparator + Properties.Resources.resultsLogStatsSampleCount;
            }

            return header;
        }

        private string Header
        {
            get
            {
                // Building the header also stores it in _header, which DisplayNamesChanged
                // compares against.
                _header = _dateTimeDisplay;

                foreach(ITranslatedResult result in _flattenedResults)
                {
                    // The timestamp result is left out because the date and time columns already
                    // carry it.
                    if (result.ResultName.StartsWith(ResultEngineInterfaces.RESULT.ToString() + ".frameInfoTimestamp") == true)
                    {
                        continue;
                    }

                    _header += _listSeparator + _enumerator.GetDisplayName(result.Result.Name);

                    // Units follow the display name after a space, for example a name and its unit
                    // in one cell; a result with empty units gets the name alone.
                    string units = result.Units;
                    if (units != string.Empty)
                    {
                        _header += " " + units;
                    }
                }

                return _header;
            }
        }

        /// <summary>
        /// Iterates through list of results pushing Formated values into the line being built for log file.
        /// </summary>
        /// <param name="outputBuilder">Output string builder.</param>
        private void PushResultsIntoOutput(StringBuilder outputBuilder)
        {
            // Must skip exactly the entries that Header skips, so that each value lands under its
            // own header column.
            foreach (ITranslatedResult result in _flattenedResults)
            {
                if (result == null)
                {
                    continue;
                }

                if (result.ResultName.StartsWith(ResultEngineInterfaces.RESULT.ToString() + ".frameInfoTimestamp"))
                {
                    continue;
                }

                // Comment results carry text in OValue rather than a numeric Value; a null comment
                // is written as "---".
                if (result.ResultName.StartsWith(ResultEngineInterfaces.RESULT.ToString() + ".frameInfoComment") == true)
                {
                    outputBuilder.Append(_listSeparator + (result.OValue == null ? "---" : (result.OValue as string)));
                    continue;
                }

                // Uses the same "n" to "f" format swap and "---" placeholder as the statistics
                // table.
                outputBuilder.Append(_listSeparator + (result.Value?.ToString(result.Format.StartsWith("n") ? ("f" + result.Format.Substring(1)) : result.Format) ?? "---"));
            }
        }
#endregion

#region protected methods and attributes

        /// <summary>
        /// Starts true so the first frame after construction writes a header.
        /// </summary>
        protected bool _headerNeeded = true;
		protected bool _newHeader = false;
		protected string _header = string.Empty;
		protected IResultTranslator _translator;
		public IEnumerateResultNames _enumerator;
		readonly ResultEnumeratorChangeRouter _nameChangeRouter = new ResultEnumeratorChangeRouter();
		readonly TranslatedResultListRouter _listRouter = new TranslatedResultListRouter();
		protected IResult _timeStamp;
		/// <summary>
		/// Default partition used by WriteFrame. Changing it does not mark the header as needed, so
		/// the switch takes effect at the next header rebuild.
		/// </summary>
		private string _partitionID = MasterFrameName.FULL_FRAME.ToString();

		/// <summary>
		/// Callback target registered on results re-fetched for another partition and removed from
		/// them on the next switch or in the finalizer.
		/// </summary>
		protected TranslatedResultChangeRouter _dummyRouter = new TranslatedResultChangeRouter();

        /// <summary>
        /// The three maps are filled once by OrderOutputNames and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, int> _groupOrderMap = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _resultsToGroupMap = new Dictionary<string, string>();
        private readonly Dictionary<string, Dictionary<string, int>> _resultsOrderByGroupMap = new Dictionary<string, Dictionary<string, int>>();


        /// <summary>
        /// Ordered result list shared by the header, frame rows and statistics; replaced at every
        /// header rebuild.
        /// </summary>
        protected IList<ITranslatedResult> _flattenedResults = new List<ITranslatedResult>();
        protected string _dateTimeDisplay;

        #endregion

        #endregion
    }
}
