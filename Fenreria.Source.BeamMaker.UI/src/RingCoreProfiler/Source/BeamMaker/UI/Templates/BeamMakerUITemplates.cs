using System;
using EvsaLix.UI.Templating;

namespace RingCoreProfiler.Source.BeamMaker.UI.Templates
{
  public class BeamMakerUITemplates
  {
    /// <summary>
    /// Absolute pack URI; the template is found only while the assembly is named
    /// Fenreria.Source.BeamMaker.UI and the file is at Templates/BeamMaker.xaml.
    /// </summary>
    public static UITemplate BeamMaker { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.Source.BeamMaker.UI;component/Templates/BeamMaker.xaml", UriKind.Absolute));
  }
}
