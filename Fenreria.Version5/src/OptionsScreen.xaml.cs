/*
 * Builds and runs a modal options dialog. The constructor pulls required services from the host
 * interface by key and builds the page list. A left-hand list of ButtonDropDown items switches
 * between the About, Privileges and Factory group boxes through CheckListBox. Any edit to the
 * password or a checkbox changes Close into OK/Cancel. On closing, only a true DialogResult writes
 * the two checkbox values back to the host. The upgrade handler checks a typed code against a key
 * derived from the camera serial, sets a flag on the raw source and reconnects it on a background
 * thread.
 */
namespace Fenreria.BeamGage.UI
{
   using Fenreria.Interfaces;
   using System;
   using System.ComponentModel;
   using System.Diagnostics;
   using System.IO;
   using System.Reflection;
   using System.Security.Principal;
   using System.Text;
   using System.Threading;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using Fenreria.Interfaces.Applications;
   using Fenreria.Interfaces.DataServer;
   using Fenreria.Interfaces.DataSource;
   using Fenreria.Interfaces.DataSourceManager;
   using Fenreria.Interfaces.PGRCamera;
   using Fenreria.Interfaces.RawDataSource;
   using Fenreria.Interfaces.Setup;
   using DevComponents.WpfRibbon;
   using Fenreria.Shared;
   using Fenreria.TreePattern.Interfaces;
   using EvsaLix.Application;

   /// <summary>
   /// Options Screen
   /// </summary>
   public partial class OptionsScreen : Window
   {
      /// <summary>
      /// Beamgage Interface
      /// </summary>
      private IBeamGage _beamGage;

      /// <summary>
      /// Settings Helper
      /// </summary>
      private ISettingsHelper _settingsHelper;

      /// <summary>
      /// Setup
      /// </summary>
      private ISetupManager _setupManager;

      /// <summary>
      /// DataSource Core Logic
      /// </summary>
      private ICoreLogicTrunk _dataSourceCoreLogicTrunk;

      /// <summary>
      /// SourceStartStop
      /// </summary>
      private ISourceStartStop _sourceStartStop;

      /// <summary>
      /// RawDataSource
      /// </summary>
      private IRawDataSource _rawDataSource;

      /// <summary>
      /// Source Select Connect
      /// </summary>
      private ISourceSelectConnect _sourceSelectConnect;

      /// <summary>
      /// Construct a new OptionsScreen instance
      /// </summary>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
      public OptionsScreen(IBeamGage beamGage)
      {
         // Set before InitializeComponent and before any Properties.Resources text is read, so
         // every resource string read later in this class follows the globalization culture.
         Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
         _beamGage = beamGage;
         InitializeComponent();
         var info = beamGage.ApplicationInfo;
         if (info.ApplicationType == ApplicationTypes.FactoryTest)
         {
            // Prefixes the display name and strips "BeamGage" from the XAML title. For example, a
            // title of "BeamGage Options" with display name "Tester" becomes "Tester  Options",
            // with two spaces because the leading space is kept.
            Title = info.DisplayName + " " + Title.Replace("BeamGage", "");
         }

         // Each service is looked up by the enum's string name and cast with as. A missing or
         // wrong-typed service becomes null and the constructor throws, so the window cannot exist
         // without settings, setup, the data-source trunk and start/stop.
         _settingsHelper = _beamGage.GetInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString()) as ISettingsHelper;
         if (_settingsHelper == null)
         {
            throw new InvalidOperationException("Expecting an ISettingsHelper from _BeamGage trunk");
         }

         _setupManager = _beamGage.GetInterfaceX(PersisterInterfaces.SETUP_MANAGER.ToString()) as ISetupManager;
         if (_setupManager == null)
         {
            throw new InvalidOperationException("Expecting an ISetupManager from _BeamGage trunk");
         }

         _dataSourceCoreLogicTrunk = _beamGage.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
         if (_dataSourceCoreLogicTrunk == null)
         {
            throw new InvalidOperationException("Expecting an ICoreLogicTrunk for DSTrunk from _BeamGage trunk");
         }

         // Start/stop and select-connect come from the data-source trunk, not the host, so they
         // depend on the trunk lookup above succeeding first.
         _sourceStartStop = _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
         if (_sourceStartStop == null)
         {
            throw new InvalidOperationException("Expecting an ISourceStartStop from DSTrunk");
         }

         // Select-connect and the raw source are optional: a null at either step or any exception
         // leaves _rawDataSource null. PopulateAboutInformation checks both fields before reading
         // them.
         _sourceSelectConnect = _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as ISourceSelectConnect;
         if (_sourceSelectConnect != null && _sourceSelectConnect.RawDataSourceTrunk != null)
         {
            try
            {
               _rawDataSource = _sourceSelectConnect.RawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as IRawDataSource;
            }
            catch (Exception)
            {
            }
         }

         this.Closing += this.Options_Closing;
         // Pairs with WriteWindowSettings in Options_Closing, which runs on every close.
         _settingsHelper.ReadWindowSettings(this);
         protectCheckBox.IsChecked = _beamGage.ProtectUserInterface;
         // Calling the handler with null arguments works because it ignores them. It selects the
         // About page and fills its text at startup.
         aboutButton_Click(null, null);
         englishModeCheckBox.IsChecked = _beamGage.EnglishMode;

         //See if the user is an administrator
         var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

         // The Privileges page is removed for factory-test builds or users outside the
         // Administrators role. The foreach casts every item, so the list must hold only
         // ButtonDropDown items. The break stops the enumeration right after the collection is
         // changed. CheckListBox later iterates the reduced list.
         if (info.ApplicationType == ApplicationTypes.FactoryTest || !principal.IsInRole(WindowsBuiltInRole.Administrator))
         {
            foreach (ButtonDropDown item in this.myListBox.Items)
            {
               if (item.Name == "privilegeButton")
               {
                  this.myListBox.Items.Remove(item);
                  break;
               }
            }
         }

         // The default false starts the dialog with a single Close button and Cancel hidden.
         ManageButtons();
         // The Factory page is shown only when Fenreria.Factory.UI.dll sits beside the entry
         // assembly and the factory is not already open.
         if (!new FileInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/Fenreria.Factory.UI.dll").Exists)
         {
            factoryButton.Visibility = Visibility.Collapsed;
         }

         if (_beamGage.FactoryOpen)
         {
            factoryButton.Visibility = Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Options Screen Form Closing
      /// </summary>
      /// <param name="sender">Sender Object</param>
      /// <param name="e">Cancel Event Args</param>
      private void Options_Closing(object sender, CancelEventArgs e)
      {
         // Window settings are saved whatever the outcome.
         _settingsHelper.WriteWindowSettings(this);
         // DialogResult is a nullable bool. Only true, set through OkButton_Click, commits the
         // checkboxes. Any other close discards their changes and clears the password box.
         if (DialogResult == true)
         {
            _beamGage.ProtectUserInterface = (bool)protectCheckBox.IsChecked;
            _beamGage.EnglishMode = (bool)englishModeCheckBox.IsChecked;
         }
         else
         {
            password.Clear();
         }
      }

      /// <summary>
      /// Reselect Data Source
      /// </summary>
      private void ReselectDataSource()
      {

         // Runs on its own thread because it polls and sleeps. IsBackground lets the application
         // exit without waiting for it.
         var thread = new Thread(() =>
         {

            // The source info and the process list are captured before Reset, so the same source
            // can be selected again afterwards. If no matching process exists, the wait is
            // skipped.
            var rawDataSourceInfo = _rawDataSource.DataSourceInfo;
            var consumer = _dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            var processes = Process.GetProcessesByName("Fenreria.DataServer");
            consumer.Reset();
            // The loop only ends once one of the Fenreria.DataServer processes seen before Reset has exited.
            while (processes.Length > 0 && !Array.Exists(processes, p => p.HasExited))
            {
               Thread.Sleep(50);
            }
            
            // Reconnects using the info captured at the start of the thread.
            _sourceSelectConnect.SelectDataSource(rawDataSourceInfo);
         });
         thread.IsBackground = true;
         thread.Start();
      }

      /// <summary>
      /// Upgrade SP907 Click Event
      /// </summary>
      /// <param name="sender">Sender Object</param>
      /// <param name="e">Routed Event Args</param>
      private void UpgradeSP907_Click(object sender, RoutedEventArgs e)
      {
         // For example, serial number 12345 gives "SP92812345Fenreria".
         var serial = "SP928" + _rawDataSource.DataSourceInfo.SerialNumber + "Fenreria";
         // The typed code is upper-cased before the check, so input is case-insensitive. The
         // application type is passed too.
         var key = Cryptography.ComputeLicense(serial);
         if (Cryptography.DeviceUserID(key, upgradeText.Text.ToUpper(), _beamGage.ApplicationInfo.ApplicationType))
         {
            // It's a match, so upgrade the camera
            var rawDataSource = _rawDataSource as IPGR2RawDataSource;
            // Only sources that implement IPGR2RawDataSource can be upgraded. For any other source
            // type, a matching code does nothing.
            if (rawDataSource != null)
            {
               // upgrade now
               if (Application.Current != null && Application.Current.MainWindow != null)
               {
                  Application.Current.MainWindow.Cursor = Cursors.Wait;
               }

               // The flag is set before ReselectDataSource starts, so the reconnect happens with
               // it already set. ReselectDataSource returns as soon as its thread starts.
               rawDataSource.IsSP928 = true;

               ReselectDataSource();

               if (Application.Current != null && Application.Current.MainWindow != null)
               {
                  Application.Current.MainWindow.Cursor = Cursors.Arrow;
               }

               // Reuses the OK path: DialogResult becomes true, the dialog closes and the checkbox
               // values are committed.
               OkButton_Click(sender, e);
            }
         }
      }

      /// <summary>
      /// Ok Button Click Event
      /// </summary>
      /// <param name="sender">Sender Object</param>
      /// <param name="e">Routed Event Args</param>
      private void OkButton_Click(object sender, RoutedEventArgs e)
      {
         // For a window shown with ShowDialog, setting DialogResult closes it and raises
         // Options_Closing, which commits the checkbox values.
         DialogResult = true;
      }

      /// <summary>
      /// Manage the Ripple button visibility
      /// </summary>
      /// <param name="button">ripple button</param>
      private void CheckListBox(ButtonDropDown button)
      {
         // Buttons are compared by reference, so exactly the group box of the given button is
         // visible. Only that button is then marked checked in the list.
         aboutGroupBox.Visibility = button == aboutButton ? Visibility.Visible : Visibility.Collapsed;
         privilegesGroupBox.Visibility = button == privilegeButton ? Visibility.Visible : Visibility.Collapsed;
         factoryGroupBox.Visibility = button == factoryButton ? Visibility.Visible : Visibility.Collapsed;

         foreach (ButtonDropDown menu in myListBox.Items)
         {
            menu.IsChecked = menu == button;
         }
      }

      /// <summary>
      /// About button
      /// </summary>
      /// <param name="sender">Sender Object</param>
      /// <param name="e">Routed Event Args</param>
      private void aboutButton_Click(object sender, RoutedEventArgs e)
      {
         CheckListBox(aboutButton);
         PopulateAboutInformation(aboutTextBox);
      }
      /// <summary>
      /// Populate the passed in text box with all the about stuff
      /// </summary>
      /// <param name="aboutTextBox">TextBox that will be filled with About Informaiton</param>
      private void PopulateAboutInformation(TextBox aboutTextBox)
      {
         // The box is writable only while it is rebuilt. Its text is assigned once from the
         // builder and then locked again.
         aboutTextBox.Clear();
         aboutTextBox.IsReadOnly = false;

         StringBuilder builder = new StringBuilder();
         builder.Append(_beamGage.ApplicationInfo.DisplayName);
         builder.Append(Environment.NewLine);
         builder.Append(_beamGage.ApplicationInfo.Copyright);
         builder.Append(Environment.NewLine);
         builder.Append(Properties.Resources.optionsScreenVersionText + " ");
         builder.Append(_beamGage.ApplicationInfo.GetFullVersion());
         builder.Append(Environment.NewLine);
         builder.Append(Environment.NewLine);
         builder.Append(Properties.Resources.optionsScreenOSText + " ");
         builder.Append(Environment.OSVersion);
         builder.Append(Environment.NewLine);
         builder.Append(Properties.Resources.optionsScreenCLRVersionText + " ");
         builder.Append(Environment.Version);
         builder.Append(Environment.NewLine);
         builder.Append(Properties.Resources.optionsScreenMachineNameText + " ");
         builder.Append(Environment.MachineName);
         builder.Append(Environment.NewLine);
         builder.Append(Environment.NewLine);

         // A data source counts as present only if both lookups in the constructor succeeded.
         // Otherwise the text reads "no data source selected" and "stopped".
         bool dataSource = ((this._sourceSelectConnect != null) && (this._rawDataSource != null));
         builder.Append(Properties.Resources.optionsScreenDataSourceText + " ");
         string text = Properties.Resources.optionsScreenNoDataSourceSelected;
         if (dataSource)
         {
            text = _rawDataSource.DataSourceInfo.DisplayName(false);
         }
         builder.Append(text);
         builder.Append(Environment.NewLine);

         builder.Append(Properties.Resources.optionsScreenStatusText + " ");
         string status = Properties.Resources.optionsScreenStoppedText;
         // Only Running shows as running. Every other status, or no source, shows the stopped
         // text.
         if (dataSource && _sourceStartStop.Status == DataSourceStatus.Running)
         {
            status = Properties.Resources.optionsScreenRunningText;
         }
         builder.Append(status);
         builder.Append(Environment.NewLine);

         builder.Append(Properties.Resources.optionsScreenSetupText + " ");
         string fileName = _setupManager.CurrentWorkingFile;
         // An empty file name shows the "no setup selected" text instead.
         if (fileName == string.Empty)
         {
            fileName = Properties.Resources.optionsScreenNoSetupSelected;
         }
         builder.Append(fileName);
         builder.Append(Environment.NewLine);

         aboutTextBox.Text = builder.ToString();
         aboutTextBox.IsReadOnly = true;
      }

      /// <summary>
      /// Priviallege button
      /// </summary>
      /// <param name="sender">Sender Object</param>
      /// <param name="e">Routed Event Args</param>
      private void privilegeButton_Click(object sender, RoutedEventArgs e)
      {
         CheckListBox(privilegeButton);
         // The three resource lines are joined with "\n" and end with a blank line.
         priveledgeGroupBoxTextBox1.Text = Properties.Resources.privelegeTextBox1A + "\n"
                                         + Properties.Resources.privelegeTextBox1B + "\n"
                                         + Properties.Resources.privelegeTextBox1C + "\n\n";
      }

      /// <summary>
      /// Only switches the page. The group box content comes from the markup.
      /// </summary>
      private void factoryButton_Click(object sender, RoutedEventArgs e)
      {
         CheckListBox(factoryButton);
      }

      private void password_PasswordChanged(object sender, RoutedEventArgs e)
      {
         // A password edit, like either checkbox click below, turns the buttons into OK/Cancel.
         // Nothing here switches them back to Close, even if the change is undone.
         ManageButtons(true);
      }

      private void englishModeCheckBox_Click(object sender, RoutedEventArgs e)
      {
         ManageButtons(true);
      }

      private void protectCheckBox_Click(object sender, RoutedEventArgs e)
      {
         ManageButtons(true);
      }

      /// <summary>
      /// Manage Buttons
      /// </summary>
      /// <param name="changed">Indicates whether the state has changed</param>
      private void ManageButtons(bool changed = false)
      {
         // With changed false, Cancel is hidden and OK reads "Close". With true, Cancel is shown
         // and OK reads "OK".
         CancelBtn.Visibility = changed ? Visibility.Visible : Visibility.Collapsed;
         OKBtn.Content = changed ? "OK" : "Close";
      }

      private void UpgradeText_OnGotMouseCapture(object sender, RoutedEventArgs e)
      {
         // Selects all text when the upgrade box captures the mouse, so a newly typed code
         // replaces the old one.
         upgradeText.SelectAll();
      }
   }
}
