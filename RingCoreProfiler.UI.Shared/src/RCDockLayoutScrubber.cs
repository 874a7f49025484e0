/*
 * Checks a saved dock layout for a $DockLayoutManager property that holds an Items property. It
 * returns the XML re-serialized, or null when that structure is missing. The default layout comes
 * from embedded UTF-8 bytes and goes through the same check.
 */
using EvsaLix.UI.Docking;
using RingCoreProfiler.UI.Resources.Properties;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace RingCoreProfiler.UI.Shared
{
    public sealed class RCDockLayoutScrubber : IDockLayoutScrubber
    {
        public string DefaultLayout
        {
            get
            {
                return ScrubLayout(Encoding.UTF8.GetString(RCResource.DefaultDockLayout));
            }
        }

        public string ScrubLayout(string layout)
        {
            using (var reader = new StringReader(layout))
            {
                // Malformed XML makes Load throw, and nothing here catches it.
                var doc = XDocument.Load(reader);
                var dockLayoutManager = doc.Root?
                    .Elements("property")
                    .FirstOrDefault(e => e.Attribute("name")?.Value == "$DockLayoutManager");

                var items = dockLayoutManager?
                    .Elements("property")
                    .FirstOrDefault(e => e.Attribute("name")?.Value == "Items");
                if (items == null)
                    return null;

                return doc.ToString();
            }
        }

    }
}
