/*
 * Links two combo boxes to the Hermite term counts on the server, with each combo's selected index
 * being the count itself. Selecting an item writes that index to the server at once, while router
 * callbacks carry server changes back through the dispatcher under a flag per combo, so those
 * updates are not written back. Unlike the other bars, this one has no initialization events and
 * does not manage its own visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Win32;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces;

namespace Fenreria.Source.BeamMaker.UI 
{
	/// <summary>
	/// Interaction logic for HermiteVC.xaml
	/// </summary>

	public partial class HermiteVC : DevComponents.WpfRibbon.RibbonBar, IVisibilityPersistence
	{
		private ICoreLogicTrunk _bmTrunk;
		private Fenreria.Interfaces.DataServer.IConsumer _consumer;

		/// <summary>
		/// Its NTerms and MTerms callbacks are attached before the router is registered and
		/// refreshed, so the initial values reach the combos.
		/// </summary>
		Fenreria.Shared.BeamMaker.BMHermiteRouter __hermiteRouter = new Fenreria.Shared.BeamMaker.BMHermiteRouter(nameof(HermiteVC));

		/// <summary>
		/// Each flag is true only while the matching combo is being set from a server value.
		/// </summary>
		bool _bNTermsFiredByServer, _bMTermsFiredByServer;

		public HermiteVC(ICoreLogicTrunk trunk)
		{
			InitializeComponent();

			if (trunk==null)
				throw new ArgumentException("Valid trunk object required to create HermiteVC");
			_bmTrunk = trunk;
            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as Fenreria.Interfaces.DataServer.IConsumer;

			__hermiteRouter.NTermsChange += new Void_Object(__hermiteRouter_NTermsChanged);
			__hermiteRouter.MTermsChange += new Void_Object(__hermiteRouter_MTermsChanged);

			_bmTrunk.AddCallback(__hermiteRouter);
			_bmTrunk.EventRefresh(__hermiteRouter);
		}
		public void Control_NTermsChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_bNTermsFiredByServer)
				return;
			if (_bmTrunk == null)
				return;

			try
			{
			    IHermite hermite = _bmTrunk.GetInterfaceX(BeamMakerInterfaces.HERMITE.ToString()) as IHermite;
				// The index is the term count, e.g. the fourth item gives NTerms 3; -1 means
				// nothing is selected and is not sent.
				int curIndex = (sender as ComboBox).SelectedIndex;
				if (curIndex!=-1)
				    hermite.NTerms = curIndex;
			}
			catch (Exception re)
			{
				_consumer.CoreErrorHandler(re);
			}
		}
        public void __hermiteRouter_NTermsChanged(object sender)
		{
			if (!(sender is IHermite))
				throw new ArgumentException("IHermite Expected!");

            int nTerms = 0;
			try
			{
				// Read on the callback thread; only the int is passed to the dispatcher.
				nTerms	= (sender as IHermite).NTerms;
			}
            catch (Exception re)
            {
                _consumer.CoreErrorHandler(re);
                return;
            }

			comboboxNTerms.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
				new ThreadStart(delegate
					{
						_bNTermsFiredByServer = true;
						// Setting SelectedIndex raises Control_NTermsChanged synchronously; the
						// flag makes it return without writing.
						comboboxNTerms.SelectedIndex = nTerms;
						_bNTermsFiredByServer = false;
					}
				)
			);
		}
		public void Control_MTermsChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_bMTermsFiredByServer)
				return;
			if (_bmTrunk == null)
				return;

			try
			{
			    IHermite hermite = _bmTrunk.GetInterfaceX(BeamMakerInterfaces.HERMITE.ToString()) as IHermite;
				// Same index-as-count mapping as for NTerms, with -1 skipped.
				int curIndex = (sender as ComboBox).SelectedIndex;
				if (curIndex!=-1)
				    hermite.MTerms = curIndex;
			}
            catch (Exception re)
            {
                _consumer.CoreErrorHandler(re);
            }
		}
        public void __hermiteRouter_MTermsChanged(object sender)
		{
			if (!(sender is IHermite))
				throw new ArgumentException("IHermite Expected!");

			int mTerms = 0;
			try
			{
				mTerms = (sender as IHermite).MTerms;
			}
			catch (Exception re)
			{
				_consumer.CoreErrorHandler(re);
				return;
			}

			comboboxMTerms.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
				new ThreadStart(delegate
					{
						_bMTermsFiredByServer = true;
						// Guarded by its own flag, so an MTerms update never blocks an NTerms
						// edit, and the other way round.
						comboboxMTerms.SelectedIndex = mTerms;
						_bMTermsFiredByServer = false;
					}
				)
			);
		}
		#region IVisibilityPersistence Members

		/// <summary>
		/// Key under which this bar's visibility is persisted.
		/// </summary>
		public string VisibilityPersistenceString
		{
			get { return BeamMakerVisibility.HERMITEVC.ToString(); }
		}

		#endregion
	}
}
