/*
 * Adds nothing to UltracalRouter and inherits all of its events and its key.
 */
namespace Fenreria.Shared
{
    public class UltracalSingleInstanceRouter : UltracalRouter
    {

    }
}
