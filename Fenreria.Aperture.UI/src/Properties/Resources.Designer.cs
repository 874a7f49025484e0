namespace Fenreria.Aperture.UI.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fenreria.Aperture.UI.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AddPartition {
            get {
                return ResourceManager.GetString("AddPartition", resourceCulture);
            }
        }
        
        public static string Angle {
            get {
                return ResourceManager.GetString("Angle", resourceCulture);
            }
        }
        
        public static string apertureTabHeader {
            get {
                return ResourceManager.GetString("apertureTabHeader", resourceCulture);
            }
        }
        
        public static string Auto {
            get {
                return ResourceManager.GetString("Auto", resourceCulture);
            }
        }
        
        public static string AutoAperture {
            get {
                return ResourceManager.GetString("AutoAperture", resourceCulture);
            }
        }
        
        public static string BeamWidth {
            get {
                return ResourceManager.GetString("BeamWidth", resourceCulture);
            }
        }
        
        public static string BeamWidthIndicator {
            get {
                return ResourceManager.GetString("BeamWidthIndicator", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CenterX {
            get {
                return ResourceManager.GetString("CenterX", resourceCulture);
            }
        }
        
        public static string CenterY {
            get {
                return ResourceManager.GetString("CenterY", resourceCulture);
            }
        }
        
        public static string Circle {
            get {
                return ResourceManager.GetString("Circle", resourceCulture);
            }
        }
        
        public static string ConvertsTheManualApertureIntoAPartition {
            get {
                return ResourceManager.GetString("ConvertsTheManualApertureIntoAPartition", resourceCulture);
            }
        }
        
        public static string eApertureShapeCircle {
            get {
                return ResourceManager.GetString("eApertureShapeCircle", resourceCulture);
            }
        }
        
        public static string eApertureShapeEllipse {
            get {
                return ResourceManager.GetString("eApertureShapeEllipse", resourceCulture);
            }
        }
        
        public static string eApertureShapeNone {
            get {
                return ResourceManager.GetString("eApertureShapeNone", resourceCulture);
            }
        }
        
        public static string eApertureShapeRectangle {
            get {
                return ResourceManager.GetString("eApertureShapeRectangle", resourceCulture);
            }
        }
        
        public static string eApertureShapeSquare {
            get {
                return ResourceManager.GetString("eApertureShapeSquare", resourceCulture);
            }
        }
        
        public static string Ellipse {
            get {
                return ResourceManager.GetString("Ellipse", resourceCulture);
            }
        }
        
        public static string EnableDisableTheAutoAperture {
            get {
                return ResourceManager.GetString("EnableDisableTheAutoAperture", resourceCulture);
            }
        }
        
        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        public static string HeightOfTheManualAperture {
            get {
                return ResourceManager.GetString("HeightOfTheManualAperture", resourceCulture);
            }
        }
        
        public static string HeightOfThePartition {
            get {
                return ResourceManager.GetString("HeightOfThePartition", resourceCulture);
            }
        }
        
        public static string ManualAperture {
            get {
                return ResourceManager.GetString("ManualAperture", resourceCulture);
            }
        }
        
        public static string ManualApertureAngleOfRotation {
            get {
                return ResourceManager.GetString("ManualApertureAngleOfRotation", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        public static string noPartitionsToCompare {
            get {
                return ResourceManager.GetString("noPartitionsToCompare", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string Partition {
            get {
                return ResourceManager.GetString("Partition", resourceCulture);
            }
        }
        
        public static string PartitionCrosshairs {
            get {
                return ResourceManager.GetString("PartitionCrosshairs", resourceCulture);
            }
        }

        public static string partitionHeightContent {
            get {
                return ResourceManager.GetString("partitionHeightContent", resourceCulture);
            }
        }
        
        public static string partitionHeightHeader {
            get {
                return ResourceManager.GetString("partitionHeightHeader", resourceCulture);
            }
        }
        
        public static string partitionMasterHeader {
            get {
                return ResourceManager.GetString("partitionMasterHeader", resourceCulture);
            }
        }
        
        public static string partitionWidthContent {
            get {
                return ResourceManager.GetString("partitionWidthContent", resourceCulture);
            }
        }
        
        public static string partitionWidthHeader {
            get {
                return ResourceManager.GetString("partitionWidthHeader", resourceCulture);
            }
        }
        
        public static string partitionXContent {
            get {
                return ResourceManager.GetString("partitionXContent", resourceCulture);
            }
        }
        
        public static string partitionYContent {
            get {
                return ResourceManager.GetString("partitionYContent", resourceCulture);
            }
        }
        
        public static string Pixels {
            get {
                return ResourceManager.GetString("Pixels", resourceCulture);
            }
        }
        
        public static string Rectangle {
            get {
                return ResourceManager.GetString("Rectangle", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveTheSelectedPartition {
            get {
                return ResourceManager.GetString("RemoveTheSelectedPartition", resourceCulture);
            }
        }
        
        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        public static string ResetsTheAngleAndSizeToEnsureItIsWithinTheFrame {
            get {
                return ResourceManager.GetString("ResetsTheAngleAndSizeToEnsureItIsWithinTheFrame", resourceCulture);
            }
        }

        public static string Shape {
            get {
                return ResourceManager.GetString("Shape", resourceCulture);
            }
        }
        
        public static string ShapeOfTheBeamWidthIndicator {
            get {
                return ResourceManager.GetString("ShapeOfTheBeamWidthIndicator", resourceCulture);
            }
        }
        
        public static string Square {
            get {
                return ResourceManager.GetString("Square", resourceCulture);
            }
        }
        
        public static string TheNameOfTheSelectedPartition {
            get {
                return ResourceManager.GetString("TheNameOfTheSelectedPartition", resourceCulture);
            }
        }
        
        public static string TheShapeOfTheManualAperture {
            get {
                return ResourceManager.GetString("TheShapeOfTheManualAperture", resourceCulture);
            }
        }

        public static string Units {
            get {
                return ResourceManager.GetString("Units", resourceCulture);
            }
        }
        
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        public static string WidthOfTheManualAperture {
            get {
                return ResourceManager.GetString("WidthOfTheManualAperture", resourceCulture);
            }
        }
        
        public static string XCenterPosition {
            get {
                return ResourceManager.GetString("XCenterPosition", resourceCulture);
            }
        }
        
        public static string XPos {
            get {
                return ResourceManager.GetString("XPos", resourceCulture);
            }
        }
        
        public static string XPositionOfTheManualApertureAposSCenter {
            get {
                return ResourceManager.GetString("XPositionOfTheManualApertureAposSCenter", resourceCulture);
            }
        }
        
        public static string XPositionOfTheManualApertureSCenter {
            get {
                return ResourceManager.GetString("XPositionOfTheManualApertureSCenter", resourceCulture);
            }
        }
        
        public static string YCenterPosition {
            get {
                return ResourceManager.GetString("YCenterPosition", resourceCulture);
            }
        }
        
        public static string YPos {
            get {
                return ResourceManager.GetString("YPos", resourceCulture);
            }
        }
        
        public static string YPositionOfTheManualApertureAposSCenter {
            get {
                return ResourceManager.GetString("YPositionOfTheManualApertureAposSCenter", resourceCulture);
            }
        }
        
        public static string YPositionOfTheManualApertureSCenter {
            get {
                return ResourceManager.GetString("YPositionOfTheManualApertureSCenter", resourceCulture);
            }
        }
    }
}
