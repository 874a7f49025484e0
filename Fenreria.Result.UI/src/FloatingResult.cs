/*
 * Shows one result as a label on a floating canvas, with its live value, units, optional
 * statistics and a pass/fail colour, plus a hover close button and a context menu. The constructor
 * resolves the partition manager and subscribes routers for partition and display-option changes.
 * CreateGUIElement builds the controls, looks up the translated result on a background task,
 * registers a router whose callbacks fill the cached strings, binds the label to Description and
 * ForegroundBrush, then refreshes and adds the panel to the container's canvas. Statistics are
 * added and removed through the context menu or SetState. GetState and SetState persist location,
 * options, partition and chosen statistics, and Dispose removes the registered callbacks.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.UI.Properties;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fenreria.Result.UI
{
	/// <summary>
	/// PropertyChanged is raised only for Description and ForegroundBrush, the two properties the
	/// label binds to, so any new displayed value must raise one of them.
	/// </summary>
	public class FloatingResult : INotifyPropertyChanged, IDisposable, IPersistent
	{
		private StackPanel _stackPanel;
		private ButtonDropDown _closeButton;
		private Label _label;
		private Point _location;
		private PassFailColorConverter passFailConverter;
		protected double _fontSize = 1d;
		private PassFail _passed;

		private FloatingResultContainer _container;

		private ISupportInterfaceX _resultTranslator;
		private ITranslatedResult _translatedResult;
		private TranslatedResultChangeRouter _translatedResultChangeRouter;
		/// <summary>
		/// This dictionary and _statisticRouters always hold the same keys: both are added to and
		/// removed from together, and Dispose indexes the routers with this dictionary's keys.
		/// </summary>
		private Dictionary<string, ITranslatedResult> _statisticResults = new Dictionary<string, ITranslatedResult>();
		private Dictionary<string, TranslatedResultChangeRouter> _statisticRouters = new Dictionary<string, TranslatedResultChangeRouter>();

		private string _displayedPartitionName = string.Empty;
		private string _displayName = string.Empty;
		private string _resultValue = string.Empty;
		/// <summary>
		/// A null statistic string means that statistic is not shown; once selected it holds a
		/// formatted number or "---", and RemoveStatistic sets it back to null.
		/// </summary>
		private string _units = default;
		private string _mean = default;
		private string _max = default;
		private string _min = default;
		private string _stdDev = default;
		private string _sampleSize = default;

		/// <summary>
		/// These titles are built once in the constructor and each already starts with the culture
		/// list separator and a space.
		/// </summary>
		private string _minTitle = default;
		private string _maxTitle = default;
		private string _meanTitle = default;
		private string _stdDevTitle = default;
		private string _sampleSizeTitle = default;

		private IResultDisplayOptions _displayOptions;
		private ResultDisplayOptionsChangeRouter _displayOptionsRouter;

		private ContextMenu _popupMenu;
		private MenuItem _statsMenu;
		private MenuItem selectAllMenuItem;

		private string _partitionName;
		private IPartition _partition;
		private IPartitionManager _partitionManager;
		private PartitionsChangeRouter _partitionChangeRouter;

		public string ResultName { get; set; }

		/// <summary>
		/// resultEngine and resultTranslator must be non-null, the engine must expose a partition
		/// manager, the callback registration must succeed, and displayOptions must implement
		/// ISupportServerChange; otherwise construction throws.
		/// </summary>
		public FloatingResult(ISupportInterfaceX resultEngine, ISupportInterfaceX resultTranslator, string partitionName, string resultName, IResultDisplayOptions displayOptions, FloatingResultContainer container)
		{
			Guid guid = Guid.NewGuid();
			ID = guid.ToString();

			if (resultEngine == null) { throw new ArgumentNullException(nameof(resultEngine)); }
			_resultTranslator = resultTranslator ?? throw new InvalidOperationException("resultTranslator cannot be null");
			_container = container;

			_partitionManager = resultEngine.GetInterfaceX(nameof(ResultEngineInterfaces.PARTITION_MANAGER)) as IPartitionManager;
			if (_partitionManager == null) { throw new InvalidOperationException("FloatingResult is unable to find the PartitionManager"); }
			ResultName = resultName;
			// PartitionName is assigned only after _partitionManager and ResultName, because its
			// setter uses both.
			PartitionName = partitionName;
			_partitionChangeRouter = new PartitionsChangeRouter();
			_partitionChangeRouter.PartitionNameChange += new Void_Object(PartitionNameChanged);
			_partitionChangeRouter.NumPartitionsChange += new Void_Object(NumPartitionsChanged);
			if (!_partitionManager.AddCallback(_partitionChangeRouter)) { throw new InvalidOperationException("Failed to add partitionChangeRouter as Callback to partitionManager"); }
			_partitionManager.EventRefresh(_partitionChangeRouter);

			//Get culture list separator. For US, this is comma. For France and others, it is a semi-colon.
			//The culture list separator is used to separate elements in a CSV file, and as a result
			//we should not use it in displayed strings.
			string listSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

			//Strings are coded as follows in English.
			//Mean: 123, Max: 234, Min: 5, StdDev: 55,  SampleSize,  123
			_minTitle = listSeparator + " " + Resources.ResourceManager.GetString("Min") + ": ";
			// For example, with a ',' separator and resource text "Max", the title is ", Max: ".
			_maxTitle = listSeparator + " " + Resources.ResourceManager.GetString("Max") + ": ";
			_meanTitle = listSeparator + " " + Resources.ResourceManager.GetString("Mean") + ": ";
			_stdDevTitle = listSeparator + " " + Resources.ResourceManager.GetString("StdDev") + ": ";
			_sampleSizeTitle = listSeparator + " " + Resources.ResourceManager.GetString("SampleSize") + ": ";

			_displayOptions = displayOptions;
			_displayOptionsRouter = new ResultDisplayOptionsChangeRouter();
			// Void_Object takes an object, so this binds the FormatChanged(object) overload, which
			// copies the display format into the translated result, not the string overload.
			_displayOptionsRouter.FormatChanged += new Void_Object(FormatChanged);
			_displayOptionsRouter.FontColorChanged += new Void_Object(FontColorChanged);
			(_displayOptions as ISupportServerChange).AddCallback(_displayOptionsRouter);
		}

		/// <summary>
		/// Fires when partitions are added or removed; a result tied to a partition whose name is
		/// no longer listed removes itself, while a full-frame result (_partition null) is never
		/// removed here.
		/// </summary>
		private void NumPartitionsChanged(object sender)
		{
			if ((_partition != null) && (!(sender as IPartitionManager).GetPartitionNames().Contains(_partitionName)))
			{
				_container.RemoveFloatingResult(this);
			}
		}

		/// <summary>
		/// Reads the current name of the held partition and routes it through the PartitionName
		/// setter, which recomputes the displayed prefix.
		/// </summary>
		private void PartitionNameChanged(object sender)
		{
			if (_partition != null)
			{
				PartitionName = (sender as IPartitionManager).NameOf(_partition);
			}
		}

		private void PassedChanged(PassFail passFail)
		{
			Passed = passFail;
		}

		/// <summary>
		/// Called by the translated result; stores the new format and redraws, but cached value and
		/// statistic strings keep their old formatting until their next callback.
		/// </summary>
		private void FormatChanged(string str)
		{
			_displayOptions.Format = str;
			OnPropertyChanged(nameof(Description));
		}

		/// <summary>
		/// _translatedResult is still null if CreateGUIElement never ran, hence the
		/// null-conditional call.
		/// </summary>
		public void Dispose()
		{
			_translatedResult?.RemoveCallback(_translatedResultChangeRouter);

			foreach (string statisticName in _statisticResults.Keys)
			{
				_statisticResults[statisticName].RemoveCallback(_statisticRouters[statisticName]);
			}

			_partitionManager.RemoveCallback(_partitionChangeRouter);

			clearStatsMenu();
		}

		/// <summary>
		/// Repeated names are ignored; the lookup key ends in ResultName, the statistic name and
		/// the partition ID, e.g. ".Width.Mean.FULL_FRAME" for result Width, statistic Mean and no
		/// partition.
		/// </summary>
		public void AddStatistic(string statisticName)
		{
			if (_statisticResults.ContainsKey(statisticName)) { return; }

			ITranslatedResult newStatResult = (ITranslatedResult)_resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.STATISTIC.ToString() + "." + ResultName + "." + statisticName + "." + GetPartitionID());

			TranslatedResultChangeRouter newStatRouter = new TranslatedResultChangeRouter();

			// Only these five names are accepted; any other throws before anything is registered
			// or recorded.
			switch (statisticName)
			{
				case "Min":
					newStatRouter.ResultChange += MinChanged;
					break;
				case "Max":
					newStatRouter.ResultChange += MaxChange;
					break;
				case "Mean":
					newStatRouter.ResultChange += MeanChanged;
					break;
				case "StdDev":
					newStatRouter.ResultChange += StdDevChanged;
					break;
				case "SampleSize":
					newStatRouter.ResultChange += SampleSizeChanged;
					break;
				default:
					throw new NotImplementedException("need to handle specific stats");
			}

			// The router is registered and recorded before EventRefresh, so the refresh's first
			// value reaches MinChanged and the others and the statistic is tracked for removal.
			newStatResult.AddCallback(newStatRouter);
			_statisticResults.Add(statisticName, newStatResult);
			_statisticRouters.Add(statisticName, newStatRouter);

			newStatResult.EventRefresh(newStatRouter);
		}

		private void MinChanged(double? value)
		{
			// A null value shows "---"; any non-null string makes Description include the Min
			// segment.
			_min = value == null ? "---" : ((double)value).ToString(_displayOptions.Format);
			OnPropertyChanged(nameof(Description));
		}

		private void MaxChange(double? value)
		{
			_max = value == null ? "---" : ((double)value).ToString(_displayOptions.Format);
			OnPropertyChanged(nameof(Description));
		}

		private void MeanChanged(double? value)
		{
			_mean = value == null ? "---" : ((double)value).ToString(_displayOptions.Format);
			OnPropertyChanged(nameof(Description));
		}

		private void StdDevChanged(double? value)
		{
			_stdDev = value == null ? "---" : ((double)value).ToString(_displayOptions.Format);
			OnPropertyChanged(nameof(Description));
		}

		private void SampleSizeChanged(double? value)
		{
			// "n0" gives a whole number with group separators, e.g. 1234.0 becomes "1,234" in an
			// English culture.
			_sampleSize = value == null ? "---" : ((double)value).ToString("n0");
			OnPropertyChanged(nameof(Description));
		}

		/// <summary>
		/// Unknown names are ignored; the callback is removed before both dictionary entries, then
		/// the matching string is nulled so Description drops that segment.
		/// </summary>
		private void RemoveStatistic(string statisticName)
		{
			if (!_statisticResults.ContainsKey(statisticName)) { return; }

			_statisticResults[statisticName].RemoveCallback(_statisticRouters[statisticName]);

			_statisticResults.Remove(statisticName);
			_statisticRouters.Remove(statisticName);

			switch (statisticName)
			{
				case "Min":
					_min = null;
					break;
				case "Max":
					_max = null;
					break;
				case "Mean":
					_mean = null;
					break;
				case "StdDev":
					_stdDev = null;
					break;
				case "SampleSize":
					_sampleSize = null;
					break;
				default:
					throw new NotImplementedException("need to handle specific stats");
			}
			OnPropertyChanged(nameof(Description));
		}

		private void _label_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// The menu is rebuilt on every opening, so its checkmarks follow the current
			// _statisticResults.
			_label.ContextMenu = CreateFloatingResultContextMenu();
		}

		private ContextMenu CreateFloatingResultContextMenu()
		{
			if (_popupMenu == null)
			{
				_popupMenu = new ContextMenu();
			}
			else
			{
				_popupMenu.Items.Clear();
			}

			_popupMenu.Items.Add(CreateDisplayMenuItem());

			// Needs _translatedResult, which CreateGUIElement assigns only after its first
			// background task completes.
			if (_translatedResult.Result.StatisticsSupported)
			{
				_popupMenu.Items.Add(CreateStatisticsMenuItem());
			}

			return _popupMenu;
		}

		private void ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			// Clearing and nulling the statistics submenu here makes the next opening build fresh
			// items.
			clearStatsMenu();
			_popupMenu.Items.Clear();
		}

		object CreateDisplayMenuItem()
		{
			MenuItem menuItem = new MenuItem();
			menuItem.Header = Resources.DisplayOptions;
			menuItem.IsCheckable = false;
			menuItem.StaysOpenOnClick = false;
			menuItem.Click += ResultDisplayOptionsMenuItem_Click;
			return menuItem;
		}

		private void ResultDisplayOptionsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// ShowDialog blocks until the dialog closes; changes it makes to _displayOptions come
			// back through the display-options router.
			ResultDisplayOptionsDialog dialog = new ResultDisplayOptionsDialog(_displayOptions);
			dialog.Owner = Application.Current.MainWindow;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.ShowDialog();
		}

		private void clearStatsMenu()
		{
			if (selectAllMenuItem != null)
			{
				selectAllMenuItem.Click -= SelectAllMenuItem_Click;
			}
			if (_statsMenu != null)
			{
				// Handlers are detached from each item before clearing, and separators are skipped
				// because they are not MenuItems.
				foreach (object control in _statsMenu.Items)
				{
					if (control is MenuItem)
					{
						(control as MenuItem).Checked -= menuItem_Checked;
						(control as MenuItem).Unchecked -= menuItem_Unchecked;
					}
				}
				_statsMenu.Items.Clear();
			}
			_statsMenu = null;
		}

		object CreateStatisticsMenuItem()
		{
			if (_statsMenu == null)
			{
				_statsMenu = new MenuItem();
			}
			_statsMenu.Header = Resources.StatisticsStr;

			// An existing populated submenu is returned as is; after ContextMenuClosing it is
			// null, so items are normally rebuilt.
			if (_statsMenu.Items.Count > 0)
			{
				return _statsMenu;
			}

			selectAllMenuItem = new MenuItem();
			selectAllMenuItem.Header = Resources.SelectAllStatsStr;
			selectAllMenuItem.IsCheckable = true;
			selectAllMenuItem.StaysOpenOnClick = true;
			UpdateSelectAllMenuItem();
			_statsMenu.Items.Add(selectAllMenuItem);

			_statsMenu.Items.Add(new Separator());

			// Items follow the same order in which Description appends the statistics.
			_statsMenu.Items.Add(CreateStatisticMenuItem("Mean"));
			_statsMenu.Items.Add(CreateStatisticMenuItem("StdDev"));
			_statsMenu.Items.Add(CreateStatisticMenuItem("Max"));
			_statsMenu.Items.Add(CreateStatisticMenuItem("Min"));
			_statsMenu.Items.Add(CreateStatisticMenuItem("SampleSize"));

			return _statsMenu;
		}

		private void UpdateSelectAllMenuItem()
		{
			// Removing before adding keeps exactly one Click subscription however often this runs;
			// the item is checked only when all five accepted statistics are active.
			selectAllMenuItem.Click -= SelectAllMenuItem_Click;
			selectAllMenuItem.IsChecked = _statisticResults.Count == 5;
			selectAllMenuItem.Click += SelectAllMenuItem_Click;
		}

		private void SelectAllMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			MenuItem parentMenu = menuItem.Parent as MenuItem;
			bool isChecked = menuItem.IsChecked;
			// Setting IsChecked on each sibling raises its Checked or Unchecked handler, which
			// calls AddStatistic or RemoveStatistic; items already in the target state raise
			// nothing.
			foreach (object control in parentMenu.Items)
			{
				if (control is MenuItem && control != menuItem)
				{
					(control as MenuItem).IsChecked = isChecked;
				}
			}
			UpdateSelectAllMenuItem();
		}

		/// <summary>
		/// Tag holds the untranslated name that the handlers pass on, while Header shows the
		/// localized text.
		/// </summary>
		private MenuItem CreateStatisticMenuItem(string statisticName)
		{
			MenuItem menuItem = new MenuItem();
			menuItem.Header = Resources.ResourceManager.GetString(statisticName);
			menuItem.Tag = statisticName;
			menuItem.IsCheckable = true;
			menuItem.StaysOpenOnClick = true;

			if (_statisticResults.ContainsKey(statisticName))
			{
				// IsChecked is set before the handlers are attached, so reflecting an active
				// statistic does not call AddStatistic again.
				menuItem.IsChecked = true;
			}

			menuItem.Checked += new RoutedEventHandler(menuItem_Checked);
			menuItem.Unchecked += new RoutedEventHandler(menuItem_Unchecked);

			return menuItem;
		}

		private void menuItem_Unchecked(object sender, RoutedEventArgs e)
		{
			RemoveStatistic((sender as MenuItem).Tag as string);
			UpdateSelectAllMenuItem();
		}

		private void menuItem_Checked(object sender, RoutedEventArgs e)
		{
			AddStatistic((sender as MenuItem).Tag as string);
			UpdateSelectAllMenuItem();
		}

		/// <summary>
		/// Removal goes through the container, which is also used when the partition disappears.
		/// </summary>
		void CloseClick(object sender, RoutedEventArgs e)
		{
			_container.RemoveFloatingResult(this);
		}

		void MouseLeave(object sender, MouseEventArgs e)
		{
			HideCloseButton();
		}

		void MouseEnter(object sender, MouseEventArgs e)
		{
			ShowCloseButton();
		}

		public void ShowCloseButton()
		{
			// Fades the close button to full opacity over 250 ms; it starts at opacity 0, so it
			// appears only on hover.
			var animation = new System.Windows.Media.Animation.DoubleAnimation(1.0, TimeSpan.FromMilliseconds(250));
			_closeButton.BeginAnimation(UIElement.OpacityProperty, animation);
		}

		public void HideCloseButton()
		{
			var animation = new System.Windows.Media.Animation.DoubleAnimation(0.0, TimeSpan.FromMilliseconds(250));
			_closeButton.BeginAnimation(UIElement.OpacityProperty, animation);
		}

		private void DisplayNameChanged(string str)
		{
			// Uses a localized resource when one matches the incoming name, else the name itself.
			DisplayName = Resources.ResourceManager.GetString(str) ?? str;
		}

		private void UnitsChanged(string str)
		{
			Units = str;
		}

		private void ResultChanged(double? value)
		{
			ResultValue = value == null ? "---" : ((double)value).ToString(_displayOptions.Format);
		}

		private void OResultChanged(object o)
		{
			// Non-numeric results are shown with plain ToString, ignoring the display format.
			ResultValue = o == null ? "---" : o.ToString();
		}

		private void DateTimeResultChanged(DateTime? dt)
		{
			ResultValue = dt == null ? "---" : ((DateTime)dt).ToString(_displayOptions.DateTimeFormat);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string info)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
		}

		public string Description
		{
			get
			{
				// Builds prefix, name, value, units, then statistics in fixed order; e.g. name
				// "Width", value "12.50", units "mm" and mean "12.40" with a ',' separator give
				// "Width: 12.50 mm, Mean: 12.40".
				StringBuilder sb = new StringBuilder(DisplayedPartitionName);

				//If the result is a comment, omit
				//the Comment display name and the colon.
				if (_displayName != Resources.Comment)
				{
					sb.Append(_displayName);
					sb.Append(": ");
				}
				sb.Append(_resultValue);
				sb.Append(" ");
				// A null _units appends nothing, so only the trailing space remains.
				sb.Append(_units);

				if (_mean != null)
				{
					sb.Append(_meanTitle);
					sb.Append(_mean);
				}
				if (_stdDev != null)
				{
					sb.Append(_stdDevTitle);
					sb.Append(_stdDev);
				}
				if (_max != null)
				{
					sb.Append(_maxTitle);
					sb.Append(_max);
				}
				if (_min != null)
				{
					sb.Append(_minTitle);
					sb.Append(_min);
				}
				if (_sampleSize != null)
				{
					sb.Append(_sampleSizeTitle);
					sb.Append(_sampleSize);
				}

				return sb.ToString();
			}
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				// Equal values are skipped so the label is not redrawn needlessly; each setter
				// notifies Description because that is the bound property.
				if (_displayName == value) { return; }
				_displayName = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public string ResultValue
		{
			get
			{
				return _resultValue;
			}
			set
			{
				if (_resultValue == value) { return; }
				_resultValue = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public string Units
		{
			get
			{
				return _units;
			}
			set
			{
				if (_units == value) { return; }
				_units = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public Point Location
		{
			set
			{
				// Before the panel exists the value is only stored, e.g. when SetState runs first.
				if (GUIElement == null)
				{
					_location = value;
					return;
				}

				//Set location to the given value adjusted to
				//ensure it stays in the FloatingResultCanvas Bounds.
				double canvasWidth = _container.FloatingResultCanvas.ActualWidth;
				// A canvas width of 0 means it is not laid out yet, so clamping is skipped.
				if (canvasWidth > 0)
				{
					// With canvas width 800 and panel width 120, X 750 becomes 680; X -40 becomes
					// -18, so only the close button can leave the left edge.
					value.X = Math.Min(value.X, canvasWidth - _stackPanel.ActualWidth);
					value.X = Math.Max(value.X, -_closeButton.Width);
					// Y is kept between 0 and the canvas height minus the panel height.
					value.Y = Math.Max(0, value.Y);
					value.Y = Math.Min(_container.FloatingResultCanvas.ActualHeight - _stackPanel.ActualHeight, value.Y);
				}
				_location = value;
				Canvas.SetLeft(_stackPanel, _location.X);
				Canvas.SetTop(_stackPanel, _location.Y);
			}
			get
			{
				return _location;
			}
		}

		public double FontSize { get { return _fontSize; } }
		public FrameworkElement GUIElement { get { return _stackPanel; } }

		/// <summary>
		/// Returns the existing panel on later calls, so the controls, callbacks and canvas entry
		/// are created once.
		/// </summary>
		public async Task<System.Windows.FrameworkElement> CreateGUIElement()
		{
			if (this._stackPanel != null)
			{
				return this._stackPanel;
			}

			_stackPanel = new StackPanel();
			_stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
			_stackPanel.MouseEnter += MouseEnter;
			_stackPanel.MouseLeave += MouseLeave;

			_closeButton = new ButtonDropDown();
			_closeButton.Height = 18;
			_closeButton.Width = 18;

			Image closeImage = new Image();
			closeImage.Height = 16;
			closeImage.Width = 16;
			closeImage.Margin = new Thickness(-2, -2, -2, -2);
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.UriSource = new Uri("pack://application:,,,/Fenreria.Result.UI;component/Resources/Images/Clear.png", UriKind.RelativeOrAbsolute);
			bitmapImage.EndInit();
			closeImage.Source = bitmapImage;
			_closeButton.Image = closeImage;
			_closeButton.Click += CloseClick;
			_closeButton.Opacity = 0;
			_stackPanel.Children.Add(_closeButton);

			_label = new Label();
			// The plain name shows until the Description binding replaces the content.
			_label.Content = ResultName;
			_stackPanel.Children.Add(_label);

			_popupMenu = new ContextMenu();
			_label.ContextMenu = _popupMenu;
			_label.ContextMenuOpening += _label_ContextMenuOpening;
			_label.ContextMenuClosing += ContextMenuClosing;

			// The translated result is looked up and its router registered off the calling thread;
			// the rest of the method resumes after the await.
			_translatedResult = await Task.Run(() =>
			{
				ITranslatedResult frameInfo = (ITranslatedResult)_resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT.ToString() + "." + ResultName + "." + GetPartitionID());

				// A format stored in the display options wins; only a null one takes the result's
				// default format.
				if (_displayOptions.Format == null) { _displayOptions.Format = frameInfo.Format; }

				_translatedResultChangeRouter = new TranslatedResultChangeRouter();
				_translatedResultChangeRouter.ResultChange += ResultChanged;
				_translatedResultChangeRouter.DateTimeResultChange += DateTimeResultChanged;
				_translatedResultChangeRouter.OResultChange += OResultChanged;
				_translatedResultChangeRouter.FormatChange += FormatChanged;
				_translatedResultChangeRouter.UnitsChange += UnitsChanged;
				_translatedResultChangeRouter.DisplayNameChange += DisplayNameChanged;
				_translatedResultChangeRouter.PassedChange += PassedChanged;
				frameInfo.AddCallback(_translatedResultChangeRouter);
				return frameInfo;
			});

			Binding descBinding = new Binding("Description");
			descBinding.Source = this;
			descBinding.Mode = BindingMode.OneWay;
			_label.SetBinding(ContentControl.ContentProperty, descBinding);

			descBinding = new Binding("FontSize");
			descBinding.Source = this._displayOptions;
			_label.SetBinding(Label.FontSizeProperty, descBinding);

			// The converter must exist before the ForegroundBrush binding, because that getter
			// dereferences it.
			passFailConverter = new PassFailColorConverter(_displayOptions.FontColor);
			Binding passedBinding = new Binding("ForegroundBrush");
			passedBinding.Source = this;
			passedBinding.Mode = BindingMode.OneWay;
			_label.SetBinding(Label.ForegroundProperty, passedBinding);

			// The refresh runs after the bindings are set, so the initial values and pass/fail
			// state reach the label.
			await Task.Run(() =>
			{
				_translatedResult.EventRefresh(_translatedResultChangeRouter);
			});

			_container.FloatingResultCanvas.Children.Add(_stackPanel);

			return _stackPanel;
		}

		/// <summary>
		/// Returns the partition's ID, or "FULL_FRAME" when none is resolved; it is read only when
		/// a result or statistic is looked up.
		/// </summary>
		private string GetPartitionID()
		{
			if (_partition != null)
			{
				return _partitionManager.IDOf(_partition);
			}
			return nameof(MasterFrameName.FULL_FRAME);
		}

		//IPersistent Implementation
		public void SetState(IPersistentStateDictionary nodes)
		{
			// Each section has its own try so that one bad entry does not stop the others.
			try
			{
				if (nodes.ContainsKey(FloatingResultStateNames.Location.ToString()))
				{
					Location = (Point)nodes[FloatingResultStateNames.Location.ToString()];
				}
			}
			catch { }

			IPersistentStateDictionary optionsNode = (IPersistentStateDictionary)nodes[FloatingResultStateNames.DisplayOptions.ToString()];
			if (optionsNode != null)
			{
				try
				{
					(_displayOptions as IPersistent).SetState(optionsNode);
				}
				catch { }
			}

			try
			{
				if (nodes.ContainsKey(FloatingResultStateNames.PartitionName.ToString()))
				{
					PartitionName = (string)nodes[FloatingResultStateNames.PartitionName.ToString()];
				}
			}
			catch { }

			// Statistics are restored after the partition name so their lookup keys use the
			// restored partition ID; an unknown name throws and ends this loop.
			try
			{
				//Restore statistics.
				IPersistentStateDictionary statsNode = nodes[FloatingResultStateNames.Statistics.ToString()] as IPersistentStateDictionary;
				if (statsNode != null)
				{
					foreach (string statisticName in statsNode.Keys)
					{
						AddStatistic(statisticName);
					}
				}
			}
			catch { }
		}

		public IPersistentStateDictionary GetState()
		{
			// Statistics are saved with the name as both key and value; SetState reads only the
			// keys.
			PersistentStateDictionary result = new PersistentStateDictionary();

			PersistentStateDictionary statsNode = new PersistentStateDictionary();
			foreach (string statisticName in _statisticResults.Keys)
			{
				statsNode.Add(statisticName, statisticName);
			}
			result.Add(FloatingResultStateNames.Statistics.ToString(), statsNode);
			result.Add(FloatingResultStateNames.Location.ToString(), Location);
			result.Add(FloatingResultStateNames.DisplayOptions.ToString(), (_displayOptions as IPersistent).GetState());
			result.Add(FloatingResultStateNames.PartitionName.ToString(), PartitionName);

			return result;
		}

		public PassFail Passed
		{
			get
			{
				return _passed;
			}
			set
			{
				// Only ForegroundBrush is notified, since the pass/fail state affects only the
				// colour.
				if (_passed == value) { return; }
				_passed = value;
				OnPropertyChanged(nameof(ForegroundBrush));
			}
		}

		private void FormatChanged(object sender)
		{
			// Display options can change before CreateGUIElement has set _translatedResult, so
			// this returns early then.
			if ((_translatedResult == null) || (_displayOptions == null)) { return; }
			_translatedResult.Format = _displayOptions.Format;
		}

		private void FontColorChanged(object sender)
		{
			if (passFailConverter != null)
			{
				// Updates the converter's default colour, which is null before CreateGUIElement;
				// the notification then makes any binding re-read the brush.
				passFailConverter.DefaultColor = (sender as IResultDisplayOptions).FontColor;
			}
			OnPropertyChanged(nameof(ForegroundBrush));
		}

		public Brush ForegroundBrush
		{
			// Builds a new brush on every read from the converter's colour for Passed, so the
			// converter must already exist.
			get { return new SolidColorBrush((Color)passFailConverter.Convert(Passed, null, null, null)); }
		}

		/// <summary>
		/// A fresh GUID string per instance; it is not included in GetState.
		/// </summary>
		public string ID { get; }

		private string DisplayedPartitionName
		{
			get { return _displayedPartitionName; }
			set
			{
				if (value == _displayedPartitionName) { return; }
				_displayedPartitionName = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public string PartitionName
		{
			get
			{
				return _partitionName;
			}
			set
			{
				// If no partition matches the name, _partition becomes null and _partitionName
				// keeps its previous value.
				if (value == _partitionName) { return; }
				//Since name's change (ex., whitespace is removed), we need to 
				//get partition by the given name and then get the actual name of the partition.
				_partition = _partitionManager.GetPartition(value);
				if (_partition != null)
				{
					_partitionName = _partitionManager.NameOf(_partition);
				}
				// The prefix is empty for the "Full Frame" partition or results whose name starts
				// with "frameInfo"; otherwise it is the requested name plus " - ", e.g. "Zone A -
				// ".
				DisplayedPartitionName = (_partitionName == "Full Frame") || ResultName.StartsWith("frameInfo") ? string.Empty : value + " - ";
			}
		}
	}
}
