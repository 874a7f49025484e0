using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System;
using System.Runtime.ExceptionServices;


namespace Fenreria.Shared
{
	public class Log
	{
		/// <summary>
		/// Any failure here is swallowed, and the file name may already be set even though the file
		/// could not be created.
		/// </summary>
		public static void Initialize( string filename )
		{
			// An empty name leaves the log uninitialized, so later writes throw.
			if( filename == string.Empty )
			{
				_logFileName = string.Empty;
				return;
			}

			string directory = Path.GetDirectoryName( filename );
			try
			{
				if( ! string.IsNullOrWhiteSpace( directory ) )
				{
					Directory.CreateDirectory( directory );
				}
				// The suffix is appended to the given name, so "run" becomes "run.bgLog".
				_logFileName = filename + ".bgLog";
				bool bAlreadyExisted = File.Exists( _logFileName );

				// Opening with append set to false empties any existing log, so every Initialize
				// starts a fresh file.
				StreamWriter sw = new StreamWriter( _logFileName, false );
				sw.Close();
				// An existing file keeps its current permissions; only a newly created file is
				// opened to all users.
				if( bAlreadyExisted )
				{
					return;
				}

				FileSecurity fsec;
				FileSystemAccessRule allowRule = new FileSystemAccessRule(
						new SecurityIdentifier( WellKnownSidType.WorldSid, null ),
						FileSystemRights.Read | FileSystemRights.Write, AccessControlType.Allow );
				fsec = File.GetAccessControl( _logFileName );
				fsec.SetAccessRule( allowRule );
				File.SetAccessControl( _logFileName, fsec );
			}
			catch
			{
			}
		}

		public static void NewLine()
		{
			// If the file is used by another process, just skip this line.
			// There may be other threads using the file, also.
			// Use a try/catch to cover all these cases.
			if( _logFileName == String.Empty )
			{
				throw new InvalidOperationException( "Attempt to write to an uninitialized log" );
			}

			// A fresh writer per line releases the file right away, letting other writers get
			// their turn.
			try
			{
				using( StreamWriter sw = new StreamWriter( _logFileName, true ) )
				{
					sw.WriteLine( "" );
				}
			}
			catch( IOException )
			{
			}
			catch( UnauthorizedAccessException )
			{
			}
		}

		public static void WriteLine( string line )
		{
			// If the file is used by another process, just skip this line.
			// There may be other threads using the file, also.
			// Use a try/catch to cover all these cases.
			if( _logFileName == String.Empty )
			{
				throw new InvalidOperationException( "Attempt to write to an uninitialized log" );
			}

			try
			{
				using( StreamWriter sw = new StreamWriter( _logFileName, true ) )
				{
					sw.WriteLine( line );
				}
			}
			catch( IOException )
			{
			}
			catch( UnauthorizedAccessException )
			{
			}
		}

		//--------- Member Variables ---------//

		private static string _logFileName = String.Empty;	
	}
}
