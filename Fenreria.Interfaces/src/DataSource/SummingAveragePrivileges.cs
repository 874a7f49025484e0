/*
 * Privilege keys for summing, averaging and convolution.
 */
namespace Fenreria.Interfaces.DataSource
{
    public enum SummingAveragePrivileges
    { 
        SUMMING_PRIVILEGE,
        AVERAGE_PRIVILEGE,
        CONVOLUTION_PRIVILEGE
    }
}
