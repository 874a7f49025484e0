/*
 * Shows one 3D model whose geometry and material are supplied from outside. The visual's content
 * is a single GeometryModel3D; the Geometry setter writes straight into it, and the Material
 * dependency property pushes each new value into it through its change callback.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace Fenreria.BeamDisplay.UI
{
    class Beam3D : ModelVisual3D
    {
        // Constructor
        public Beam3D()
        {
            // The model is attached once here, so later geometry and material changes alter this
            // same model rather than replacing Content.
            base.Content = _content;
        }

        Geometry3D _geometry;
        GeometryModel3D _content = new GeometryModel3D();

        public Geometry3D Geometry
        {
            set
            {
                _content.Geometry = value;
                _geometry = value;
            }
        }
        
        public Material Material
        {
            get { return (Material)GetValue(MaterialProperty); }
            set { SetValue(MaterialProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Material.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaterialProperty =
            DependencyProperty.Register("Material", typeof(Material), typeof(Beam3D), new PropertyMetadata(null, OnMaterialChanged));

        internal static void OnMaterialChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Beam3D me = (Beam3D)sender;
            me._content.Material = me.Material;
        }

        /// <summary>
        /// Reapplies the cached geometry to the model; if none has been set, the model keeps its
        /// current geometry.
        /// </summary>
        internal static void OnGeometryChanged(DependencyObject d)
        {
            Beam3D me = (Beam3D)d;

            if (me._geometry != null)
            {
                me._content.Geometry = me._geometry;
            }
        }
    }
}
