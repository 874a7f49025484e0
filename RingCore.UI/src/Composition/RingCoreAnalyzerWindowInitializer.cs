using System;
using System.Windows;
using System.Windows.Media.Imaging;
using EvsaLix;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.UI.Shell;

namespace RingCoreProfiler.UI.Composition
{
  /// <summary>
  /// Initialises the <see cref="Window"/> for cosmetic and theme reasons.
  /// </summary>
  internal class RingCoreAnalyzerWindowInitializer : IWpfWindowInitializer
  {
    private readonly IApplicationInfo _applicationInfo;

    /// <summary>
    /// Initializes a new instance of the <see cref="RingCoreAnalyzerWindowInitializer" /> class.
    /// </summary>
    /// <param name="applicationInfo">The application information.</param>
    /// <exception cref="System.ArgumentNullException">applicationInfo</exception>
    public RingCoreAnalyzerWindowInitializer(IApplicationInfo applicationInfo)
    {
      // A null argument fails at construction time rather than at the first window.
      this._applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
    }

    /// <summary>
    /// Initializes the specified application.
    /// </summary>
    /// <param name="window">The window.</param>
    public void Initialize(Window window)
    {
      // Both images are optional. A null source leaves the window's existing icon or logo as it
      // is.
      if (this._applicationInfo.GraphicsInfo.IconSource != null)
      {
        window.Icon = new BitmapImage(this._applicationInfo.GraphicsInfo.IconSource);
      }

      // Only a ribbon window has a logo, so other window types, such as a dummy shell's, are
      // skipped.
      if (window is ShellRibbonWindow shellWindow &&
          this._applicationInfo.GraphicsInfo.LogoSource != null)
      {
        shellWindow.Logo = new BitmapImage(this._applicationInfo.GraphicsInfo.LogoSource);
      }
    }
  }
}
