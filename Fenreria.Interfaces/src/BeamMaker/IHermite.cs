/*
 * Holds two read-write integer term counts, NTerms and MTerms, and pairs each with a getter that
 * hands back its minimum, maximum and default through out parameters.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    
    public interface IHermite : ISupportServerChange        
    {
        int NTerms { get; set; }
        int MTerms { get; set; }

        void GetNTermsRange( out int iMin, out int iMax, out int iDefault );
        void GetMTermsRange( out int iMin, out int iMax, out int iDefault );
   }
}
