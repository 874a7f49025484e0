/*
 * Ribbon bar that edits the divergence calculation settings held by the result engine and shows
 * the stored values back to the user. The constructor fetches the settings manager, the off-axis
 * indicator and the translator state, and registers routers for their change events. Stored
 * settings reach the controls through CoreToUI, which converts microns into display units on the
 * UI thread. User edits go back through ApplySettingsToCore, which converts to microns and writes
 * a complete settings dictionary from a new thread. The shared _firedFromCore flag makes the
 * control handlers ignore values that code, not the user, has just written.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.ResultEngine;
using BG.Interfaces;
using BG.ResultEngine;
using Fenreria.Controls;
using Fenreria.Shared.Routers;
using DevComponents.WpfRibbon;
using EvsaLix.Configuration;

namespace Fenreria.Result.UI
{
	public partial class Divergence : RibbonBar, IVisibilityPersistence
	{
		private Grid _grid;
		private IManageProgrammableSettings _manager;
		/// <summary>
		/// True while code is writing control values, so the ValueChanged and selection handlers
		/// return early instead of sending those same values back to the core.
		/// </summary>
		private bool _firedFromCore = false;
		/// <summary>
		/// Its integer value is used as an index into _divergenceMethod.Items in both directions,
		/// so the enum order must match the order of the drop-down items.
		/// </summary>
		private DivergenceMethod _currDivergenceMethod;
		private ISupportGetInterfaceX _engine;
		private ITranslatorState _translatorState;
		private TranslatorStateRouter _translatorStateRouter;
		/// <summary>
		/// Converts raw engine beam-width values into display units when the two-point fields are
		/// filled from live results.
		/// </summary>
		private ITranslateResults _lengthTranslator;

		public Divergence(ISupportGetInterfaceX resultEngine, IResultTranslator resultTranslator)
		{
			InitializeComponent();

			_grid = _twoPointGrid;
			_engine = resultEngine;

			// The settings manager is also the object that accepts the calculation-change router;
			// a null lookup throws here, before any callback is registered.
			ISupportServerChange cltBase = (ISupportServerChange)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
			if (cltBase == null)
				throw new InvalidOperationException("BeamWidthUI is unable to get the result settings manager");
			_manager = (IManageProgrammableSettings)cltBase;

			// The router raises DivergenceSettingsChange, which rereads the stored settings
			// through CoreToUI.
			BGProgrammableCalculationChangeRouter router = new BGProgrammableCalculationChangeRouter();
			if (!cltBase.AddCallback(router))
				throw new InvalidOperationException("BeamWidthUI failed to register for setting change events");

			router.DivergenceSettingsChange += new Fenreria.Interfaces.Events.Void_Object(settingsRouter_DivergenceSettingsChange);

			// The off-axis indicator only switches the two-point labels between X/Y and M/m.
			ISupportServerChange cltBaseOffAxis = (ISupportServerChange)_engine.GetInterfaceX(ResultEngineInterfaces.OFF_AXIS_INDICATOR.ToString());
			if (cltBaseOffAxis == null)
				throw new InvalidOperationException("BeamWidthUI is unable to get the Off Axis Indicator from the results engine");

			AxisChangeRouter axisRouter = new AxisChangeRouter();
			if (!cltBaseOffAxis.AddCallback(axisRouter))
				throw new InvalidOperationException("BeamWidthUI is unable to register for axis change events");

			axisRouter.AxisChange += new Fenreria.Interfaces.Events.Void_Bool(axisRouter_AxisChange);

			// The translator state supplies the beam-width length units and the divergence angle
			// units used throughout this class.
			_translatorState = (ITranslatorState)resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString());
			if (_translatorState == null)
				throw new InvalidOperationException("DivergenceUI was unable to get the TranslatorState from the ResultTranslatorCLT");
			_translatorStateRouter = new TranslatorStateRouter();
			_translatorStateRouter.DivergenceAngleUnitsChange += new Fenreria.Interfaces.Events.Void_Object(_translatorStateRouter_DivergenceAngleUnitsChange);
			if(!_translatorState.AddCallback(_translatorStateRouter))
				throw new InvalidOperationException("DivergenceUI was unable to register for TranslatorState changes");

			_lengthTranslator = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.LENGTH_TRANSLATOR.ToString()) as ITranslateResults;
			TranslatedResultStateChangeRouter tranLengthRouter = new TranslatedResultStateChangeRouter();
			tranLengthRouter.StateChange += new Fenreria.Interfaces.Events.Void_Object(translatedResultStateChangeRouter_StateChange);
			_lengthTranslator.AddCallback(tranLengthRouter);

			// EventRefresh is called with each router after it is registered, so the handlers can
			// fill in units, values and angle selection at construction instead of waiting for the
			// first change.
			_lengthTranslator.EventRefresh(tranLengthRouter);

			_translatorState.EventRefresh(_translatorStateRouter);
		}

		private void settingsRouter_DivergenceSettingsChange(object sender)
		{
			CoreToUI();
		}

		private void CoreToUI()
		{
			// Settings missing a key fall back to 0, while a missing method key keeps the previous
			// _currDivergenceMethod.
			IPersistentStateDictionary currSettings = _manager.GetSettings(BGProgrammableCalculationNames.DIVERGENCE.ToString());

			//If the settings returned are null or empty return and wait for the next call to the router
			if (currSettings == null || currSettings.Keys.Count == 0)
				return;

			if (currSettings.ContainsKey(DivergenceSettings.DIVERGENCE_METHOD.ToString()))
				_currDivergenceMethod = (DivergenceMethod)currSettings[DivergenceSettings.DIVERGENCE_METHOD.ToString()];

			// Captured in a local so the dispatched lambda uses the method read from this settings
			// snapshot.
			DivergenceMethod tempDivergenceMethod = _currDivergenceMethod;

			double detectorDistance = 0;
			if (currSettings.ContainsKey(DivergenceSettings.DETECTOR_DISTANCE.ToString()))
				detectorDistance = (double)currSettings[DivergenceSettings.DETECTOR_DISTANCE.ToString()];

			double focalLength = 0;
			if (currSettings.ContainsKey(DivergenceSettings.FOCAL_LENGTH.ToString()))
				focalLength = (double)currSettings[DivergenceSettings.FOCAL_LENGTH.ToString()];

			double separationDistance = 0;
			if (currSettings.ContainsKey(DivergenceSettings.SEPARATION_DISTANCE.ToString()))
				separationDistance = (double)currSettings[DivergenceSettings.SEPARATION_DISTANCE.ToString()];

			double twoPointX = 0;
			if (currSettings.ContainsKey(DivergenceSettings.FIRST_POINT_X.ToString()))
				twoPointX = (double)currSettings[DivergenceSettings.FIRST_POINT_X.ToString()];

			double twoPointY = 0;
			if (currSettings.ContainsKey(DivergenceSettings.FIRST_POINT_Y.ToString()))
				twoPointY = (double)currSettings[DivergenceSettings.FIRST_POINT_Y.ToString()];

			double twoPointD = 0;
			if (currSettings.ContainsKey(DivergenceSettings.FIRST_POINT_D.ToString()))
				twoPointD = (double)currSettings[DivergenceSettings.FIRST_POINT_D.ToString()];

			// Invoke with Send priority runs the block synchronously on the UI thread, because
			// this method is called from router callbacks that may arrive on other threads.
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
				{
					_firedFromCore = true;
					// Focal length, detector distance and separation are always shown in inches,
					// while the three two-point values use the translator's current beam-width
					// units. For example, a stored 25400 microns shows as 1 inch.
					decimal convertToCurrUnits = (decimal)EvsaLix.Results.UnitHelper.GetMicronToLengthUnitMultiplier(EvsaLix.Results.Translation.LengthUnits.Inches);
					_focalLengthValue.Value = (decimal)focalLength * convertToCurrUnits;
					_distanceValue.Value = (decimal)detectorDistance * convertToCurrUnits;
					_twoPointValue.Value = (decimal)separationDistance * convertToCurrUnits;
					convertToCurrUnits = (decimal)EvsaLix.Results.UnitHelper.GetMicronToLengthUnitMultiplier(_translatorState.BeamWidthUnits);
					_twoPointXMValue.Value = (decimal)twoPointX * convertToCurrUnits;
					_twoPointYMValue.Value = (decimal)twoPointY * convertToCurrUnits;
					_twoPointDiameterValue.Value = (decimal)twoPointD * convertToCurrUnits;

					Visibility focalLengthVisibility = Visibility.Collapsed;
					Visibility distanceVisibility = Visibility.Collapsed;
					Visibility twoPointVisibility = Visibility.Collapsed;
					// At most one panel is made visible; a method outside these three cases leaves
					// all of them collapsed.
					switch (tempDivergenceMethod)
					{
						case DivergenceMethod.FarField2Point:
							twoPointVisibility = Visibility.Visible;
							break;
						case DivergenceMethod.FarFieldWideAngle:
							distanceVisibility = Visibility.Visible;
							break;
						case DivergenceMethod.FocalLength:
							focalLengthVisibility = Visibility.Visible;
							break;
					}

					SetMethodHeader((int)tempDivergenceMethod);

					_stackFL.Visibility = focalLengthVisibility;
					_stackFFWA.Visibility = distanceVisibility;
					_stack2P.Visibility = twoPointVisibility;
					// The two-point grid follows the same visibility as the two-point stack.
					_twoPointGrid.Visibility = twoPointVisibility;

					_firedFromCore = false;
				}
				)
			);
		}

		/// <summary>
		/// Checks only the item at index i, unchecks the rest, and copies that item's header into
		/// the drop-down header. A string header is reused directly. Otherwise the header is
		/// treated as a StackPanel, and its first one or two TextBlocks are rebuilt as new
		/// elements, because a WPF element can have only one logical parent and cannot also sit in
		/// the drop-down header.
		/// </summary>
		private void SetMethodHeader(int i)
		{
			//Set and toggle the checked item!!!
			int itemCounter = 0;
			foreach (ButtonDropDown methodButton in _divergenceMethod.Items)
			{
				if(i == itemCounter)
				{
					methodButton.IsChecked = true;
				}
				else
				{
					methodButton.IsChecked = false;
				}
				itemCounter++;
			}
			ButtonDropDown selectedItem = _divergenceMethod.Items[i] as ButtonDropDown;
			//set the text
			if (selectedItem.Header is string)
			{
				_divergenceMethod.Header = selectedItem.Header;
			}
			else  //set the image
			{
				StackPanel head = selectedItem.Header as StackPanel;
				StackPanel headCopy = new StackPanel();
				headCopy.Orientation = head.Orientation;
				TextBlock imageText = new TextBlock();
				TextBlock img = head.Children[0] as TextBlock;
				imageText.VerticalAlignment = img.VerticalAlignment;
				imageText.Text = img.Text;
				headCopy.Children.Add(imageText);
				if (head.Children.Count > 1)  //accounts for images under the letters.  Superscripts along with images.
				{
					TextBlock subText = new TextBlock();
					TextBlock sub = head.Children[1] as TextBlock;
					subText.Text = sub.Text;
					subText.FontWeight = sub.FontWeight;
					subText.VerticalAlignment = sub.VerticalAlignment;
					subText.FontSize = sub.FontSize;
					subText.Foreground = sub.Foreground;
					headCopy.Children.Add(subText);
				}
				_divergenceMethod.Header = headCopy;
			}
		}

		/// <summary>
		/// Click handler for the method items. The clicked item's position becomes the enum value.
		/// If the sender is not among the items, the current method is kept and the current
		/// settings are sent again. Panel visibility is not changed here.
		/// </summary>
		private void ChangeDivergenceMethod(object sender, RoutedEventArgs e)
		{
			if (_divergenceMethod == null || _firedFromCore)
				return;

			//find out which divergence method was requested
			for (int i = 0; i < _divergenceMethod.Items.Count; i++)
			{
				if (_divergenceMethod.Items[i] == sender)
				{

					_currDivergenceMethod = (DivergenceMethod)i;
					break;
				}
			}

			SetMethodHeader((int)_currDivergenceMethod);

			ApplySettingsToCore();
		}

		/// <summary>
		/// Each ValueChanged handler ignores changes made while _firedFromCore is set; otherwise it
		/// sends the full settings set, not just the one edited value.
		/// </summary>
		private void _focalLengthValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_firedFromCore)
				return;

			ApplySettingsToCore();
		}

		/// <summary>
		/// Reads all seven values every time and converts them with the inverse of the multipliers
		/// in CoreToUI, so a single edit rewrites the whole divergence dictionary. The control
		/// values are read on the calling UI thread. Only the AddSettings call runs on a new
		/// thread, so the UI does not wait for the core.
		/// </summary>
		private void ApplySettingsToCore()
		{
			//Grab the values from the controls
			double convertUnitsMultiplier = EvsaLix.Results.UnitHelper.GetLengthUnitToMicronMultiplier(EvsaLix.Results.Translation.LengthUnits.Inches);
			DivergenceMethod divergenceMethod = _currDivergenceMethod;
			double focalLength = (double)_focalLengthValue.Value * convertUnitsMultiplier;
			double detectorDistance = (double)_distanceValue.Value * convertUnitsMultiplier;
			double separationDistance = (double)_twoPointValue.Value * convertUnitsMultiplier;

			convertUnitsMultiplier = EvsaLix.Results.UnitHelper.GetLengthUnitToMicronMultiplier(_translatorState.BeamWidthUnits);
			double twoPointX = (double)_twoPointXMValue.Value * convertUnitsMultiplier;
			double twoPointY = (double)_twoPointYMValue.Value * convertUnitsMultiplier;
			double twoPointD = (double)_twoPointDiameterValue.Value * convertUnitsMultiplier;

			//Send them to the core
			new System.Threading.Thread(new System.Threading.ThreadStart(() =>
				{
					IPersistentStateDictionary currSettings = new PersistentStateDictionary();
					currSettings[DivergenceSettings.DIVERGENCE_METHOD.ToString()] = divergenceMethod;
					currSettings[DivergenceSettings.FOCAL_LENGTH.ToString()] = focalLength;
					currSettings[DivergenceSettings.DETECTOR_DISTANCE.ToString()] = detectorDistance;
					currSettings[DivergenceSettings.SEPARATION_DISTANCE.ToString()] = separationDistance;
					currSettings[DivergenceSettings.FIRST_POINT_X.ToString()] = twoPointX;
					currSettings[DivergenceSettings.FIRST_POINT_Y.ToString()] = twoPointY;
					currSettings[DivergenceSettings.FIRST_POINT_D.ToString()] = twoPointD;
					_manager.AddSettings(BGProgrammableCalculationNames.DIVERGENCE.ToString(), currSettings);

				}
				)).Start();
		}

		/// <summary>
		/// Same guard-then-send pattern as the other value handlers.
		/// </summary>
		private void _waistValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_firedFromCore)
				return;

			ApplySettingsToCore();
		}

		private void _twoPointValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_firedFromCore)
				return;

			ApplySettingsToCore();
		}

		private void _twoPointXMValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_firedFromCore)
				return;

			ApplySettingsToCore();
		}

		private void _twoPointYMValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_firedFromCore)
				return;

			ApplySettingsToCore();
		}

		private void _twoPointDiameterValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			if (_firedFromCore)
				return;

			ApplySettingsToCore();
		}

		/// <summary>
		/// Copies the current beam width X, Y and diameter results into the two-point fields. The
		/// engine is queried on a new thread, and the controls are then updated on the UI thread.
		/// </summary>
		private void _twoPointSetWidthButton_Click(object sender, RoutedEventArgs e)
		{
			if (_firedFromCore)
				return;

			//Grab the values from the results engine
			new System.Threading.Thread(new System.Threading.ThreadStart(() =>
				{
					// These start at 0, not null, so a result that is missing from the engine
					// leaves 0. Only a result whose Value is null stops the update.
					double? x = 0;
					double? y = 0;
					double? d = 0;
					ResultChangeRouter routernofire = new ResultChangeRouter();  //we need to add and then remove the callback to avoid firing of this code.  We only want the ProcessResult.
					// Locking _engine serializes these three reads with any other code that locks
					// the same engine object.
					lock (_engine)
					{
						IResult beamWidthXResult = (IResult)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".BeamWidthX");
						IResult beamWidthYResult = (IResult)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".BeamWidthY");
						IResult maxDiameterResult = (IResult)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".BeamWidth");

						if (beamWidthXResult != null)
						{
							beamWidthXResult.AddCallback(routernofire);
							x = beamWidthXResult.Value;
							beamWidthXResult.RemoveCallback(routernofire);
						}

						if (beamWidthYResult != null)
						{
							beamWidthYResult.AddCallback(routernofire);
							y = beamWidthYResult.Value;
							beamWidthYResult.RemoveCallback(routernofire);
						}

						if (maxDiameterResult != null)
						{
							maxDiameterResult.AddCallback(routernofire);
							d = maxDiameterResult.Value;
							maxDiameterResult.RemoveCallback(routernofire);
						}
					}

					// All three values must be present, otherwise nothing is written.
					if (x.HasValue && y.HasValue && d.HasValue)
					{
						Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
							{
								_firedFromCore = true;
								// Raw values are translated into display units, and
								// ApplySettingsToCore then converts them back to microns using the
								// beam-width units.
								_twoPointXMValue.Value = (decimal)_lengthTranslator.Translate((double)x.Value);
								_twoPointYMValue.Value = (decimal)_lengthTranslator.Translate((double)y.Value);
								_twoPointDiameterValue.Value = (decimal)_lengthTranslator.Translate((double)d.Value);

								// Called explicitly because _firedFromCore stops the ValueChanged
								// handlers from sending these programmatic edits.
								ApplySettingsToCore();

								_firedFromCore = false;
							}
						));
					}

				}
			)).Start();
		}

		/// <summary>
		/// When off-axis is true the labels read X and Y; otherwise they read M and m.
		/// </summary>
		private void axisRouter_AxisChange(bool offAxis)
		{
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
				{
					_twoPointTextXM.Text = offAxis ? "X:" : "M:";
					_twoPointTextYm.Text = offAxis ? "Y:" : "m:";
				}
			));
		}

		/// <summary>
		/// Runs when length translation state changes. It relabels the three two-point unit
		/// captions, then calls CoreToUI so the stored micron values are converted again into the
		/// new units.
		/// </summary>
		private void translatedResultStateChangeRouter_StateChange(object sender)
		{
			string units = EvsaLix.Results.UnitHelper.GetLengthUnitString(_translatorState.BeamWidthUnits);
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
				{
					_twoPointTextXMUnits.Text = units;
					_twoPointTextYmUnits.Text = units;
					_twoPointTextDUnits.Text = units;
				}
			));

			CoreToUI();
		}

		#region IVisibilityPersistence Members

		public string VisibilityPersistenceString
		{
			// The divergence privilege name is used as the key under which this bar's visibility
			// is persisted.
			get { return Fenreria.Interfaces.Computations.ResultGroupPrivileges.DIVERGENCE_PRIVILEGE.ToString(); }
		}

		#endregion

		/// <summary>
		/// Syncs the angle-unit drop-down with the translator state. The handler unsubscribes
		/// itself and sets _firedFromCore while it changes IsChecked and the header, so that
		/// neither the router nor UnitSelectionChanged re-enters during the update. Removing with a
		/// new delegate works because delegates compare equal by target and method.
		/// </summary>
		void _translatorStateRouter_DivergenceAngleUnitsChange(object sender)
		{
			EvsaLix.Results.Translation.AngleUnits angleUnits = _translatorState.DivergenceAngleUnits;
			_firedFromCore = true;
			_translatorStateRouter.DivergenceAngleUnitsChange -= new Fenreria.Interfaces.Events.Void_Object(_translatorStateRouter_DivergenceAngleUnitsChange);
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() =>
			{
				foreach (ButtonDropDown bdd in _unitSelection.Items)
				{
					// Items are matched by their Tag converted to int against the AngleUnits
					// value; a matching item's header is also shown on the drop-down.
					if (Convert.ToInt32(bdd.Tag) == (int)angleUnits)
					{
						bdd.IsChecked = true;
						_unitSelection.Header = bdd.Header;
					}
					else
						bdd.IsChecked = false;
				}
			}
			));
			_translatorStateRouter.DivergenceAngleUnitsChange += new Fenreria.Interfaces.Events.Void_Object(_translatorStateRouter_DivergenceAngleUnitsChange);
			_firedFromCore = false;
		}

		/// <summary>
		/// Turns the clicked item's Tag into an AngleUnits value and assigns it to the translator
		/// state on a new thread. The drop-down check marks are not changed here.
		/// </summary>
		private void UnitSelectionChanged(object sender, RoutedEventArgs e)
		{
			if (_firedFromCore)
				return;

			EvsaLix.Results.Translation.AngleUnits angleUnit = (EvsaLix.Results.Translation.AngleUnits)Convert.ToInt32((sender as ButtonDropDown).Tag);

			new System.Threading.Thread(new System.Threading.ThreadStart(() =>
				{
					_translatorState.DivergenceAngleUnits = angleUnit;
				}
			)).Start();
		}
	}
}
