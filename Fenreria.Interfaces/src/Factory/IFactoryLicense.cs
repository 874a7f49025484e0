/*
 * Raw data source license and key, plus a factory license as a char array and a factory demo
 * period.
 */
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Interfaces.Factory
{
    public interface IFactoryLicense: IRawDataSourceLicenseKey,IRawDataSourceLicense
    {
        char[] FactoryLicense { get; }
        IDemoPeriod FactoryDemoLicense { get; }
    }
}
