using System;
using System.Resources;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// A tool tip with a header and a longer description, each read when first shown.
    /// </summary>
    public class ContextualToolTip
    {
        public Lazy<string> Header { get; set; }

        public Lazy<string> Description { get; set; }
    }

    /// <summary>
    /// Gives the tool tip of a ribbon item by its name, or null when it has none.
    /// </summary>
    public interface IToolTipBuilder
    {
        ContextualToolTip BuildToolTip(string name);
    }

    /// <summary>
    /// Tool tips from a part's resources: "&lt;name&gt;_ToolTipHeader" and "&lt;name&gt;_ToolTipDescription".
    /// </summary>
    public class ResourceToolTipBuilder : IToolTipBuilder
    {
        private readonly ResourceManager _resourceManager;

        public ResourceToolTipBuilder(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager ?? throw new ArgumentNullException(nameof(resourceManager));
        }

        public ContextualToolTip BuildToolTip(string name)
        {
            var header = _resourceManager.GetString(name + "_ToolTipHeader");
            var description = _resourceManager.GetString(name + "_ToolTipDescription");
            if (header == null && description == null)
            {
                return null;
            }

            return new ContextualToolTip
            {
                Header = new Lazy<string>(() => header),
                Description = new Lazy<string>(() => description)
            };
        }
    }
}
