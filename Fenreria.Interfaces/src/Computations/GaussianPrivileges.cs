/*
 * Numbers Gaussian result privileges from 0 to 11; GAUSSIAN_PRIVILEGE is 0 here, whereas the same
 * name in ResultGroupPrivileges is 2.
 */
namespace Fenreria.Interfaces.Computations
{
  public enum GaussianPrivileges
  {
    GAUSSIAN_PRIVILEGE,
    GAUSSIAN_HEIGHT_PRIVILEGE,
    GAUSSIAN_MAJOR_PRIVILEGE,
    GAUSSIAN_MINOR_PRIVILEGE,
    GAUSSIAN_CENTROIDX_PRIVILEGE,
    GAUSSIAN_CENTROIDY_PRIVILEGE,
    GAUSSIAN_ITERATIONS_PRIVILEGE,
    GAUSSIAN_GOODNESS_PRIVILEGE,
    GAUSSIAN_ROUGHNESS_PRIVILEGE,
    GAUSSIAN_DELTAX_PRIVILEGE,
    GAUSSIAN_DELTAY_PRIVILEGE,
    GAUSSIAN_DELTA_PRIVILEGE
  }
}
