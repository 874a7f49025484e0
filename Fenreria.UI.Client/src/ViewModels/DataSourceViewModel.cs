using System;
using System.Reactive.Linq;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// Base of the screens of the current data source: the data source and licensing controllers, and the source
    /// selected, kept in step with the controller.
    /// </summary>
    public class DataSourceViewModel : ViewModelBase
    {
        private IDSInfo _dataSource;

        public DataSourceViewModel(IDataSourceController dataSourceController, ILicensingController licensingController)
        {
            DataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            // Not checked for null, unlike the data source controller.
            Controller = licensingController;
            // StartWith makes DataSource hold the current source from construction on, rather than
            // waiting for the next selection.
            DataSourceController.DataSourceSelected.StartWith(DataSourceController.CurrentDataSource)
                .Subscribe(SetDataSource)
                .DisposeWith(this);
        }

        protected IDataSourceController DataSourceController { get; }

        protected ILicensingController Controller { get; }

        public IDSInfo DataSource
        {
            get => _dataSource;
            private set
            {
                // DataSourceName is raised only when the source actually changes. Selecting the
                // same instance again raises nothing.
                if (UpdateProperty(ref _dataSource, value))
                {
                    NotifyOfPropertyChange(nameof(DataSourceName));
                }
            }
        }

        public string DataSourceName => DataSource?.DataSourceName;

        protected void SetDataSource(IDSInfo dataSource) => DataSource = dataSource;
    }
}
