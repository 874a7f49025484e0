using System.Reflection;
using System.Windows;
using EvsaLix.Composition;
using EvsaLix.UI.Views;

namespace RingCoreProfiler.UI.Composition
{
  /// <summary>
  /// Initialises the <see cref="Application" /> for cosmetic and theme reasons.
  /// </summary>
  internal class RingCoreAnalyzerWpfInitializer : IWpfInitializer
  {
    /// <summary>
    /// Initializes the specified application.
    /// </summary>
    /// <param name="application">The application.</param>
    public void Initialize(Application application)
    {
      // The path is relative to this assembly, so the XAML must be embedded as a resource in the
      // same assembly.
      var resource = XamlHelper.LoadResourceDictionary(typeof(RingCoreAnalyzerWpfInitializer).Assembly.GetResourceUri(@"Composition/RingCoreAnalyzer.xaml"));
      // Merged into the application resources, so these styles apply across the whole app.
      application.Resources.MergeResources(resource);
    }
  }
}
