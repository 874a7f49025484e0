/*
 * Describes one data source by its machine, name, serial number, model number, file name, network
 * settings and option flags, and gives it a text identity. ToString joins machine, name, serial
 * and file with "~", with the options value in front when the options equal FILE_FORMAT_V10.
 * CompareTo and Equals both compare that text ordinally, so model number, subnet mask and gateway
 * play no part in equality or ordering. DisplayName builds a separate, human-facing label.
 */
using System;
using System.Text;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Shared
{
	[Serializable]
	public class DSInfo : Fenreria.Interfaces.DataSource.IDSInfo, System.IComparable
	{
        #region fields
        private		string	    _machineName;
		private		string		_dataSourceName;
		private		string		_modelNumber;   // ModelNumber for backer database maintenance
		private	    string		_serialNumber;
	    /// <summary>
	    /// No constructor sets the subnet mask or the gateway, so both stay null until they are
	    /// assigned.
	    /// </summary>
	    private		string	    _subnetMask;
	    private		string	    _gateway;
	    private		string	    _fileName;
	    private		DSOptions	_options;
	    #endregion

	    #region contructors

	    public DSInfo()
	    {
		    _dataSourceName	= string.Empty;
		    _serialNumber		= string.Empty;
		    _machineName		= string.Empty;
            _modelNumber      = string.Empty; // ModelNumber for backer database maintenance
		    _options			= DSOptions.None;
		    _fileName		    = string.Empty;
	    }

        public DSInfo(string dataSourceName, string serialNumber, string modelNumber)
        {
            _dataSourceName = dataSourceName;
            _serialNumber = serialNumber;
            _modelNumber = modelNumber;
            // Takes the local machine name, so DisplayName(false) shows no machine prefix for this
            // object.
            _machineName = System.Environment.MachineName;
            _options = DSOptions.None;
            _fileName = "";   
        }

		public DSInfo(string machineName, string dataSourceName, string serialNumber, string fileName,string modelNumber)
		{
			_machineName		= machineName;
			_dataSourceName		= dataSourceName;
			_serialNumber		= serialNumber;
            _modelNumber        = modelNumber; // ModelNumber for backer database maintenance
			_options			= DSOptions.None;
			_fileName			= fileName;
        }

		#endregion

		public string MachineName
		{
			get { return _machineName; }
			set { _machineName = value; }
		}

		public string DataSourceName
		{
			get { return _dataSourceName; }
			set { _dataSourceName = value; }
		}

		public string ModelNumber
		{
			get { return _modelNumber; }
			set { _modelNumber = value; }
		}

		public string SerialNumber
		{
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		public string SubnetMask
		{
			get { return _subnetMask; }
			set { _subnetMask = value; }
		}

		public string Gateway
		{
			get { return _gateway; }
			set { _gateway = value; }
		}

		public DSOptions Options
		{
			get { return _options; }
			set { _options = value; }
		}

        /// <summary>
        /// Builds "machine/name #serial". The machine prefix appears only when this is not a
        /// network query and the machine differs from the local one. The serial suffix is dropped
        /// when IsBeamMaker or IsFileConsole reports true, or when the serial is null. For example,
        /// machine "LAB2" seen from another host, name "Gauge" and serial "123" give "LAB2/Gauge
        /// #123".
        /// </summary>
        public string DisplayName(bool isNetworkQuery)
        {
            var sb = new StringBuilder();

            if (!isNetworkQuery && _machineName != null && _machineName != System.Environment.MachineName)
                sb.Append(_machineName + "/");

            if (_dataSourceName != null)
                sb.Append(_dataSourceName);

            if (this.IsBeamMaker() || this.IsFileConsole() || _serialNumber == null)
                return sb.ToString();

            return sb.Append(" #" + _serialNumber).ToString();
        }

        /// <summary>
        /// Returns 0 only when both ToString forms match; other IDSInfo objects are ordered by
        /// their ToString forms.
        /// </summary>
        public int CompareTo(object obj)
        {
            // If we have bogus comparitor object, then return that we
            // sort before everything.
            if (obj == null)
                return -2;

            // Any IDSInfo, not only a DSInfo, is compared through its own ToString, so another
            // implementation with the same text counts as equal.
            if (obj is IDSInfo)
				return string.CompareOrdinal(ToString(), obj.ToString());

			return -1;
		}

		public override bool Equals(object o)
		{
			return CompareTo(o) == 0;
		}

		public override string ToString()
		{
            // Null fields become empty text in both forms. For example, machine "PC1", name
            // "Gauge", serial "42" and file "" give "PC1~Gauge~42~".
            if (_options == DSOptions.FILE_FORMAT_V10)
            {
                return string.Format("{0}~{1}~{2}~{3}~{4}", _options, _machineName, _dataSourceName, _serialNumber, _fileName);
            }
            return _machineName + "~" + _dataSourceName + "~" + _serialNumber + "~" + _fileName;
		}
	}
}
