/*
 * Turns error and notice codes into message text and shows it in WPF message boxes. DisplayError
 * picks a caption and icon from the criticality, resolves the error code's text and passes the
 * composed message through the application dispatcher to DisplayBox, which shows a modal box owned
 * by the main window; with no running application it throws instead. The other display methods
 * call MessageBox.Show on the calling thread, and the DisplayBoxResult overloads return a fixed
 * answer when there is no application or main window. Each public method maps its message enum
 * through a private converter that joins resource strings with the caller's text.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EvsaLix.Application;
using Fenreria.Interfaces;
using Fenreria.Shared.UI.Properties;

namespace Fenreria.Shared.UI
{
    public static class ErrorDisplay
    {
        // These delegate will allow us to show MessageBox on the UI thread.
        private delegate void ErrorDelegate(DisplayBoxMessage dbMsg, string msg, string caption, MessageBoxButton btn, MessageBoxImage icon);

        /// <summary>
        /// The application info is resolved on first use and then cached, using Lazy's default
        /// thread-safe initialization. Only the incompatible-settings and incompatible-app-type
        /// texts read it, so other messages never trigger the lookup.
        /// </summary>
        private static readonly Lazy<IApplicationInfo> LazyApplicationInfo = new Lazy<IApplicationInfo>(EvsaLixApplication.FindApplicationInfo);

        private static IApplicationInfo ApplicationInfo
        {
            get { return LazyApplicationInfo.Value; }
        }
    
        /*============================================================================*/
        public static void DisplayError(
                ErrorCriticality    criticality     ,
                Exception           exc             ,
                ErrorMessage        errorMessage)
        /*----------------------------------------------------------------------------*/
        {
            // Set a Common Culture
            SetCulture();

            // errorType only ends up in the exception thrown when no application exists; it never
            // reaches the message box.
            string errorType	= string.Empty;
            string caption      = string.Empty;
            MessageBoxImage icon		= MessageBoxImage.Asterisk;
            // This is resolved on the calling thread after SetCulture, so the error text follows
            // the common culture. Codes without a case resolve the same way as ErrorMessage.None.
            string errorString  = DEEnumToResourceConverter(errorMessage);

            // Setup the dialog
            switch (criticality)
            {
                case ErrorCriticality.UserInteractionRequired:				
                {				
                    errorType   = "UserInteractionRequired: ";
                    caption     = Resources.errorClassUserInteractionRequired;
                    icon        = MessageBoxImage.Exclamation;
                }
                break;

                case ErrorCriticality.Critical:				
                {				
                    errorType   = "Critical: ";
                    caption     = Resources.errorClassCriticalError;
                    icon        = MessageBoxImage.Hand;
                }
                break;
    
                // Any criticality other than UserInteractionRequired and Critical lands here,
                // including values not named in the switch, and gets the information prefix,
                // caption and Asterisk icon.
                default:                    
                {
                    errorType   = "Information: ";
                    caption     = Resources.errorClassUserInformation;
                    icon        = MessageBoxImage.Asterisk;
                }
                break;
            }

            // Without a WPF Application there is no dispatcher to show a box on, so the details go
            // into a thrown Exception that keeps exc as its inner exception. For example, prefix
            // "Critical: ", exc.Message "M" and resolved text "T" give the message "Critical: M:
            // T".
            if (System.Windows.Application.Current == null)
            {
                // No message box can be displayed, so throw an exception.
                throw new Exception(errorType + exc.Message + ": " + errorString, exc);
            }
 
            // The box shows the exception message, with a colon, a line break and the resolved
            // text appended only when that text is not empty. The result is then marshalled with
            // Dispatcher.Invoke, which blocks the caller until DisplayBox returns.
            string messageText = exc.Message;
            if (errorString != string.Empty)
                messageText += ":\n" + errorString;

            // Display the MessageBox from UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ErrorDelegate(DisplayBox),
                                                        DisplayBoxMessage.None, messageText, caption,
                                                        MessageBoxButton.OK, icon);
        }

        /// <summary>
        /// DisplayBox dispatches to the UI thread itself and reads Application.Current without a
        /// null check, so it needs a running application. DisplayError always passes
        /// DisplayBoxMessage.None, which has no case in DBMEnumToResourceConverter, so the text
        /// shown is Resources.None followed by the composed message.
        /// </summary>
        public static void DisplayBox(DisplayBoxMessage dbMsg, string msg, string caption, MessageBoxButton btn, MessageBoxImage icon)
        {
            // Set a Common Culture
            SetCulture();

            // Send is the highest dispatcher priority, and the text is built inside the lambda.
            // When the call comes from DisplayError, SetCulture above has already run on the UI
            // thread, so the resource lookups in the lambda use the common culture.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, 
			new ThreadStart( () => MessageBox.Show(
                System.Windows.Application.Current.MainWindow, 
                DBMEnumToResourceConverter(dbMsg, msg), caption, 
				btn, icon) ));
        }
        
        /// <summary>
        /// Builds the text with DBWOEnumToResourceConverter and shows it modally over the given
        /// owner, directly on the calling thread. There is no dispatcher hop and no check for a
        /// running application, and the MessageBoxResult is discarded.
        /// </summary>
        public static void DisplayBoxWindowOwner(Window owner, DisplayBoxWindowOwnerMessage dbwoMsg, string msg, string caption, MessageBoxButton btn, MessageBoxImage icon)
        {
            // Set a Common Culture
            SetCulture();

            MessageBox.Show(owner, DBWOEnumToResourceConverter(dbwoMsg, msg), caption, btn, icon);
        }
        
        /// <summary>
        /// Behaves like the enum overload but shows the caller's string as it is, with no resource
        /// lookup.
        /// </summary>
        public static void DisplayBoxWindowOwner(Window owner, string dbwoMsg, string caption, MessageBoxButton btn, MessageBoxImage icon)
        {
            // Set a Common Culture
            SetCulture();

            MessageBox.Show(owner, dbwoMsg, caption, btn, icon);
        }
        
        /// <summary>
        /// Shows a modal box over the main window and returns the button the user pressed. Like
        /// DisplayBoxWindowOwner, it does not dispatch, so it runs on the calling thread.
        /// </summary>
        public static MessageBoxResult DisplayBoxResult(DisplayBoxResultMessage dbrMsg, string msg, string caption, MessageBoxButton btn, MessageBoxImage icon)
        {
            // Set a Common Culture
            SetCulture();

            if (System.Windows.Application.Current == null || System.Windows.Application.Current.MainWindow == null)
            {
                // With no application or main window, nothing is shown and a default answer is
                // returned: OK for OK and OKCancel, and No for any other button set. So a YesNo or
                // YesNoCancel caller takes its negative path.
                if (btn == MessageBoxButton.OK || btn == MessageBoxButton.OKCancel)
                    return MessageBoxResult.OK;
                else
                    return MessageBoxResult.No;
            }
            else
            {
                return MessageBox.Show(System.Windows.Application.Current.MainWindow, DBRMEnumToResourceConverter(dbrMsg, msg), caption, btn, icon); 
            }
        }

        /// <summary>
        /// This overload is for messages that name an application type: the three-argument
        /// converter renders persistedType into the text. The fallback when there is no window
        /// matches the other overload.
        /// </summary>
        public static MessageBoxResult DisplayBoxResult(DisplayBoxResultMessage dbrMsg, string msg, ApplicationTypes persistedType, string caption, MessageBoxButton btn, MessageBoxImage icon)
        {
            // Set a Common Culture
            SetCulture();

            if (System.Windows.Application.Current == null || System.Windows.Application.Current.MainWindow == null)
            {
                if (btn == MessageBoxButton.OK || btn == MessageBoxButton.OKCancel)
                    return MessageBoxResult.OK;
                else
                    return MessageBoxResult.No;
            }
            else
            {
                return MessageBox.Show(System.Windows.Application.Current.MainWindow, DBRMEnumToResourceConverter(dbrMsg, msg, persistedType), caption, btn, icon); 
            }
        }

        /*============================================================================*/
        private static void SetCulture()
        /*============================================================================*/
        {
            // Both CurrentCulture and CurrentUICulture are set, so formatting and
            // culture-dependent resource lookups on this thread use the culture from the
            // globalization lookup. It only affects the thread it runs on, which is why each
            // public entry point calls it first.
            CultureInfo culture = SPGlobalization.GetGlobalization().GetCulture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        //* =====================================================================================
        //* DEEnumToResourceConverter
        //* ===================================================================================== 
        private static string DEEnumToResourceConverter(ErrorMessage msg)
        {
            // None and any value without a case both return Resources.None, while SomeTestString
            // returns a fixed literal rather than a resource.
            switch (msg)
            {
                case ErrorMessage.None:	return Resources.None;
                case ErrorMessage.SomeTestString: return "Some Test String";
                case ErrorMessage.CannotCreate:	return Resources.CannotCreate;
                case ErrorMessage.SourceStartStopReSelectDS: return Resources.SourceStartStopReSelectDS;
                case ErrorMessage.UnableToLoad:	return Resources.UnableToLoad;
                case ErrorMessage.UnableToPrint: return Resources.UnableToPrint;
                case ErrorMessage.UnableToSave:	return Resources.UnableToSave;
                case ErrorMessage.ElevatedPrivilegesNeeded: return Resources.ElevatedPrivilegesNeeded;
                default: return Resources.None;
            }
        }
    
        //* =====================================================================================
        //* DBMEnumToResourceConverter
        //* ===================================================================================== 
        private static string DBMEnumToResourceConverter(DisplayBoxMessage dbMsg, string msg)
        {
            // Most cases ignore msg, and those that use it place it at a fixed spot; for example,
            // ExportingBadFile gives the resource text, a blank line, then msg. The default case,
            // which DisplayError always reaches through DisplayBoxMessage.None, puts
            // Resources.None before msg.
            switch (dbMsg)
            {
                case DisplayBoxMessage.BetaExpiration:			    return Resources.BetaExpiration;
                case DisplayBoxMessage.DataSourceFormatError:		return Resources.DataSourceFormatError;
                case DisplayBoxMessage.ErrorReadingData:            return Resources.ErrorReadingData;
                case DisplayBoxMessage.ExportingBadFile:            return Resources.ExportingBadFile + "\n\n" + msg;
                case DisplayBoxMessage.ExportingBadFrameNum:        return Resources.ExportingBadFrameNum;
                case DisplayBoxMessage.ExportingNoFileName:         return Resources.ExportingNoFileName;
                case DisplayBoxMessage.ExportingNoImage:            return Resources.ExportingNoImageA + "\n" + Resources.ExportingNoImageB + "\n" + Resources.ExportingNoImageC + "\n" + Resources.ExportingNoImageD;
                // This case also reads the lazily resolved application info, so it triggers the
                // first lookup if no earlier message has.
                case DisplayBoxMessage.IncompatibleSettingsInDataFile:  return Resources.IncompatibleDataSettingsA + "\n\n" + Resources.IncompatibleDataSettingsB + " " + msg + "\n" + Resources.IncompatibleDataSettingsC + " " + ApplicationInfo.ApplicationType.ToString();
                case DisplayBoxMessage.NotValidDataFile:            return Resources.NotValidDataFile;
                case DisplayBoxMessage.NoFileFound:				    return Resources.NoFileFoundA + ":\n" + msg + "\n\n" + Resources.NoFileFoundB;
                case DisplayBoxMessage.NotValidFile:				return Resources.NotValidFileA + " " + msg + "\n" + Resources.NotValidFileB;
                case DisplayBoxMessage.SetupFileSaveErrored:	    return Resources.SetupFileSaveErrored + " \"" + msg + "\"";
                case DisplayBoxMessage.FutureFileDetected:	        return Resources.FutureFileDetected + "\n\n" + msg;
                // Unlisted values still show the caller's text, prefixed with Resources.None.
                default: return Resources.None + msg;
            }
        }

        //* =====================================================================================
        //* DBRMEnumToResourceConverter
        //* ===================================================================================== 
        private static string DBRMEnumToResourceConverter(DisplayBoxResultMessage dbrMsg, string msg, ApplicationTypes persistedType)
        {
            // Only IncompatibleAppType uses the persisted type's label and the current
            // application's display name; any other value returns Resources.None followed by msg.
            string appString = ConvertToAppString(persistedType);
            if (dbrMsg == DisplayBoxResultMessage.IncompatibleAppType)
                return Resources.IncompatibleAppTypeA + "\n" + msg + "\n\n" + Resources.IncompatibleAppTypeB + " " + appString + "\n" + Resources.IncompatibleAppTypeC + " " + ApplicationInfo.DisplayName;
            else
                return Resources.None + msg;
        }
        
        /// <summary>
        /// Maps the persisted application type to a fixed label: two enum values have their own
        /// labels, and every other value, including unlisted ones, gets the label in the default
        /// branch.
        /// </summary>
        private static string ConvertToAppString(ApplicationTypes appType)
        {
            string sApp = string.Empty;
            switch (appType)
            {
                case ApplicationTypes.BeamGage: sApp = "BeamGage® Professional"; break;
                case ApplicationTypes.BeamMic: sApp = "BeamMic™"; break;
                default: sApp = "BeamGage® Standard"; break;
            }

            return sApp;
        }

        //* =====================================================================================
        //* DBRMEnumToResourceConverter
        //* ===================================================================================== 
        private static string DBRMEnumToResourceConverter(DisplayBoxResultMessage dbrMsg, string msg)
        {
            // These are the question texts for DisplayBoxResult. Cases that embed msg quote or
            // bracket it, and two cases treat msg as fields packed with '$'.
            switch (dbrMsg)
            {
                case DisplayBoxResultMessage.DataFileWriteProtect:  return Resources.DataFileWriteProtectA + "\n" + Resources.DataFileWriteProtectB + "\n" + Resources.DataFileWriteProtectC;
                case DisplayBoxResultMessage.FailedToLoadDataSource:
                {
                    // msg holds a name and an optional serial number separated by '$'. "Cam$42"
                    // gives the name "Cam" and the serial "42", while "Cam" alone yields one
                    // element and the serial line is skipped. Split always returns at least one
                    // element, so aString[0] exists, and anything after a second '$' is ignored.
                    string[] aString = msg.Split('$');
                    string sTemp = Resources.FailedToLoadDataSourceHeader + " \n" + Resources.FailedToLoadDataSourceName + " " + aString[0] + "\n";
                    if (aString.Length > 1)
                        sTemp += Resources.FailedToLoadDataSourceSerialNumber + " " + aString[1];
                    sTemp += "\n\n" + Resources.FailedToLoadDataSourceEndingA + "\n" + Resources.FailedToLoadDataSourceEndingB;
                    return sTemp;}
                case DisplayBoxResultMessage.ImageBaseFile:         return Resources.ImageBaseFileA + "\n<" + msg + ">\n\n" + Resources.ImageBaseFileB;
                case DisplayBoxResultMessage.ImageBaseFileReadOnly: return Resources.ImageBaseFileReadOnlyA + "\n<" + msg + ">\n\n" + Resources.ImageBaseFileReadOnlyB;
                case DisplayBoxResultMessage.ImageUnavailable:      return Resources.ImageUnavailableA + "\n" + Resources.ImageUnavailableB + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.LegacyFile:            return Resources.LegacyFileA + " \"" + msg + "\"" + Resources.LegacyFileB + "\n" + Resources.LegacyFileC;
                case DisplayBoxResultMessage.LogDefault:            return Resources.LoggerMsgDefault + "\n" + Resources.LoggerMsgEndingA + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.LogFileInUse:          return Resources.LoggerMsgTheFile + " \"" + msg + "\" " + Resources.LoggerMsgFileInUse + "\n" + Resources.LoggerMsgEndingA + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.LogInvalidFileName:    return Resources.LoggerMsgTheFile + " \"" + msg + "\" " + Resources.LoggerMsgInvalidFileName + "\n" + Resources.LoggerMsgEndingA + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.LogNoFileName:         return Resources.LoggerMsgNoFileName + "\n" + Resources.LoggerMsgEndingA + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.LogReadOnly:           return Resources.LoggerMsgTheFile + " \"" + msg + "\" " + Resources.LoggerMsgReadOnly + "\n" + Resources.LoggerMsgEndingA + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.LogFileError:          return Resources.LoggerMsgFileError + " \"" + msg + "\"\n" + Resources.LoggerMsgEndingA + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.LogNoSelection:        return Resources.LoggerMsgNoSelection + "\n" + Resources.LoggerMsgEndingA + "\n" + Resources.LoggerMsgEndingB;
                case DisplayBoxResultMessage.MainClosingChangeDetected: 
                {
                    // This uses the same '$' packing: the first field is quoted in the opening
                    // line and the optional second field is appended as it is after the prompt.
                    // With no '$', the text ends after the second resource line.
                    string[] aString = msg.Split('$');
                    string sTemp = Resources.MainClosingChangeDetectedSaveSetupA + " \"" + aString[0] + "\"\n\n" + Resources.MainClosingChangeDetectedSaveSetupB + "\n";
                    if (aString.Length > 1)
                        sTemp += aString[1];
                    return sTemp;}
                case DisplayBoxResultMessage.MainClosingNoSetupSaveCurrent: return Resources.MainClosingNoSetupSaveCurrent;
                case DisplayBoxResultMessage.MainSaveReadOnlyFile:      return Resources.MainSaveReadOnlyFileA + " " + msg + " " + Resources.MainSaveReadOnlyFileB + "\n\n" + Resources.MainSaveReadOnlyFileC;
                case DisplayBoxResultMessage.FrameBufferSlotProtected:  return Resources.FrameBufferSlotWriteProtectedA + "\n" + Resources.FrameBufferSlotWriteProtectedB;
                case DisplayBoxResultMessage.SetupFileCorrupt:          return Resources.SetupFileCorrupt + " \"" + msg + "\"";
                case DisplayBoxResultMessage.SetupFileNotFound:         return Resources.SetupFileNotFound + " \"" + msg + "\"";
                // Unlisted values fall back to Resources.None followed by msg, the same as the
                // other converters.
                default: return Resources.None + msg;
            }
        }
        
        //* =====================================================================================
        //* DBWOEnumToResourceConverter
        //* ===================================================================================== 
        private static string DBWOEnumToResourceConverter(DisplayBoxWindowOwnerMessage dbwoMsg, string msg)
        {
            // Both known cases put the caller's msg first and the resource explanation after a
            // blank line. Any other value returns Resources.None followed by msg.
            switch (dbwoMsg)
            {
                case DisplayBoxWindowOwnerMessage.ConsoleServiceUnavailable:    return msg + "\n\n" + Resources.ConsoleServiceUnavailable;
                case DisplayBoxWindowOwnerMessage.DataSourceUnavailable:        return msg + "\n\n" + Resources.DataSourceUnavailable;
                default: return Resources.None + msg;
            }
        }
    }
}
