using EvsaLix.Results.Translation;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A translator of result values (Translate, TranslateToBase, Units, DefaultFormat) that the
    /// result translator trunk hands out by name; it tells its listeners when its units change.
    /// </summary>
    public interface ITranslateResults : IResultValueTranslator, ISupportServerChange
    {
    }
}
