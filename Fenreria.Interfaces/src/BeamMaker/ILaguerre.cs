/*
 * Defines a mode type choice and an interface holding LTerms, PTerms and ModeType, with range
 * getters for both term counts.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    using Fenreria.TreePattern.Interfaces;
    
    /// <summary>
    /// Values are set explicitly, so Laguerre = 0 is default(LModeType) and reordering the members
    /// does not renumber them.
    /// </summary>
    public enum LModeType
    {
        Laguerre = 0,
        SinSqrCosSqr = 1
    };

    public interface ILaguerre : ISupportServerChange        
    {
        int LTerms { get; set; }
        int PTerms { get; set; }
        LModeType ModeType { get; set; }

        void GetLTermsRange( out int iMin, out int iMax, out int iDefault );
        void GetPTermsRange( out int iMin, out int iMax, out int iDefault );
   }
}
