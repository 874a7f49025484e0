using System.Collections.Generic;
using System.Threading.Tasks;
using EvsaLix.Profiling;

namespace EvsaLix.Results.Apertures
{
    /// <summary>
    /// A region of the frame that results are computed in.
    /// </summary>
    public interface IAperture
    {
        ApertureName Name { get; }

        void Visit(IApertureVisitor visitor);
    }

    /// <summary>
    /// Dispatches on the kind of aperture.
    /// </summary>
    public interface IApertureVisitor
    {
        void Accept(OneDimensionalAperture oneDimensionalAperture);

        void Accept(OneDimensionalAutoAperture oneDimensionalAutoAperture);

        void Accept(FullAperture fullAperture);
    }

    /// <summary>
    /// The whole frame.
    /// </summary>
    public sealed class FullAperture : IAperture
    {
        public FullAperture(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public ApertureName Name => ApertureName.Full;

        public void Visit(IApertureVisitor visitor) => visitor.Accept(this);
    }

    /// <summary>
    /// A span of a line that the user placed.
    /// </summary>
    public sealed class OneDimensionalAperture : IAperture
    {
        public OneDimensionalAperture(ApertureName name)
        {
            Name = name;
        }

        public ApertureName Name { get; }

        public void Visit(IApertureVisitor visitor) => visitor.Accept(this);
    }

    /// <summary>
    /// A span of a line that follows the beam.
    /// </summary>
    public sealed class OneDimensionalAutoAperture : IAperture
    {
        public OneDimensionalAutoAperture(ApertureName name)
        {
            Name = name;
        }

        public ApertureName Name { get; }

        public void Visit(IApertureVisitor visitor) => visitor.Accept(this);
    }

    /// <summary>
    /// Holds the apertures that the user defined.
    /// </summary>
    public interface IApertureControl
    {
        event AsyncEventHandler ApertureAdded;

        event AsyncEventHandler ApertureRemoved;

        Task<IReadOnlyList<ApertureName>> GetAperturesList();

        Task<IAperture> GetAperture(ApertureName apertureName);
    }

    /// <summary>
    /// Cuts the scan lines of an aperture out of processed data.
    /// </summary>
    public interface IApertureScanLineBuilder
    {
        IScanLineCollection CreateScanLineCollection(IProcessedData data, IAperture aperture);
    }
}
