/*
 * Reports and changes the license state of the selected data source through interfaces fetched
 * from its raw data source trunk. LicenseChange fires whenever a data source is selected and after
 * each successful License call. IsLicensed gives a three-state answer and never throws for a
 * missing trunk. License and the public ValidateLicenseKey both obtain the key interface through
 * GetLicenseInterface, which throws when the trunk or the interface is absent.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using EvsaLix.Application;
using EvsaLix.Extensions;
using EvsaLix.UI.Controllers;
using Fenreria.Interfaces.DataSource;
using static Fenreria.Interfaces.RawDataSource.RawDataSourceInterfaces;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    public class LicensingController : DisposableBase, ILicensingController
    {
        private readonly Subject<Unit> _licenseChangeSubject = new Subject<Unit>();
        private readonly IApplicationInfo _applicationInfo;
        private readonly IDataSourceController _dataSourceController;

        public LicensingController(IDataSourceController dataSourceController, IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));

            _dataSourceController.DataSourceSelected.Subscribe(_ => { _licenseChangeSubject.OnNext(Unit.Default); })
                .DisposeWith(this);

            // Ties the subject's lifetime to this controller so it is disposed along with the
            // selection subscription.
            AddDisposable(_licenseChangeSubject);
        }

        public IObservable<Unit> LicenseChange
        {
            get { return _licenseChangeSubject; }
        }

        /// <summary>
        /// Returns null when no data source or trunk is available yet. Returns true when the trunk
        /// exposes no licensing interface. Otherwise it asks the license about this application's
        /// type.
        /// </summary>
        public bool? IsLicensed()
        {
            if (_dataSourceController.CurrentDataSource == null || _dataSourceController.RawDataSourceTrunk == null)
            {
                return null;
            }

            // This asks for IRawDataSourceLicense, while GetLicenseInterface asks for
            // IRawDataSourceLicenseKey under the same LICENSING name.
            if (!_dataSourceController.RawDataSourceTrunk.TryGetInterface(LICENSING.ToString(), out IRawDataSourceLicense license))
            {
                return true;
            }

            return license.IsLicensed(_applicationInfo.ApplicationType);
        }

        /// <summary>
        /// The key is passed on without calling ValidateLicenseKey first, and a missing trunk or
        /// interface surfaces as InvalidOperationException.
        /// </summary>
        public LicenseResult License(string licenseKey)
        {
            var licensing = GetLicenseInterface();

            if (licensing.LicenseThisDataSource(licenseKey, out var error))
            {
                _licenseChangeSubject.OnNext(Unit.Default);

                // The error text from the out parameter is also handed to Success, so any message
                // produced alongside a successful licensing reaches the caller.
                return LicenseResult.Success(error);
            }

            return LicenseResult.Failure(error);
        }

        /// <summary>
        /// Returns null when the key is acceptable and a user-facing message otherwise.
        /// </summary>
        public string ValidateLicenseKey(string licenseKey)
        {
            var licensing = GetLicenseInterface();
            
            return ValidateLicenseKey(licenseKey, licensing);
        }

        private IRawDataSourceLicenseKey GetLicenseInterface()
        {
            if (_dataSourceController.RawDataSourceTrunk == null)
            {
                throw new InvalidOperationException("No raw data source trunk is available.");
            }

            IRawDataSourceLicenseKey licensing = _dataSourceController.RawDataSourceTrunk.GetInterface<IRawDataSourceLicenseKey>(LICENSING.ToString()) ?? throw new InvalidOperationException("The raw data source trunk did not provide a license interface.");
            return licensing;
        }

        private static string ValidateLicenseKey(string licenseKey, IRawDataSourceLicenseKey licensing)
        {
            // The length check runs first, so KeyIsValid only sees non-null 8-character keys;
            // "ABC" gets the length message without calling the interface.
            if (licenseKey == null || licenseKey.Length != 8)
            {
                return "The license key must be 8 characters in length.";
            }

            if (!licensing.KeyIsValid(licenseKey))
            {
                return "The license key is invalid.";
            }

            return null;
        }
    }
}
