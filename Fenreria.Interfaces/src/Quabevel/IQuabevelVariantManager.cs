namespace Fenreria.Interfaces.Quabevel
{
    public interface IQuabevelVariantManager
    {
        /// <summary>
        /// Apply Phospor to the camera configuration if it is a phosphor coated.  Else initialize to  Standard or NonPhosphor camera.
        /// </summary>
        bool ApplyPhosphor();
        /// <summary>
        /// Turn this OFF if it was turned ON.
        /// </summary>
        bool RemovePhosphor();

    }
}
