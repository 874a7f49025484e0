using Fenreria.TreePattern.Interfaces;

// The screens that the data source manager (086) creates from this assembly on its data source trunk:
// the frame selection and the capture tab.
[assembly: NamedObject("CONTROLS_RIBBON_FRAME_SELECTION", "Fenreria.Capture.UI.FrameSelectionGUI")]
[assembly: NamedObject("CONTROLS_RIBBON_CAPTURE", "Fenreria.Capture.UI.CaptureRibbonDockUI")]
