/*
 * Converts WPF Point, Point3D and Vector3D values to and from comma-separated invariant-culture
 * strings for HDF5 storage, and hands every other type to the base binder. PreferSerializeAsString
 * tells the base binder which types take the string path. SerializeAsString and
 * TryDeserializeFromString then do the conversion through TupleToString and TupleFromString. A
 * string that does not parse into the right number of values falls through to the base binder
 * instead of throwing here.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Globalization;
using Fenreria.Interfaces;

namespace Fenreria.HDF5Persister
{
    public class CommonHDF5SerializationBinder : global::EvsaLix.Configuration.HDF5.HDF5SerializationBinder
    {
        // WPF's 3D types are told by their namespace and handled in methods of their own, so that
        // the other types are written and read where WPF's 3D assembly (PresentationCore) is not
        // there: under Mono, which runs the data server and its file source here.
        private static bool IsMedia3D(Type type) => type.Namespace == "System.Windows.Media.Media3D";

        /// <summary>
        /// Returns null for any Media3D type other than Point3D and Vector3D, so the pattern match
        /// in SerializeAsString fails and the base binder handles that type.
        /// </summary>
        private static string Media3DToString(Type type, object value)
        {
            if (type == typeof(Point3D))
            {
                Point3D pt3D = (Point3D)value;
                return TupleToString(pt3D.X, pt3D.Y, pt3D.Z);
            }

            if (type == typeof(Vector3D))
            {
                Vector3D vect3D = (Vector3D)value;
                return TupleToString(vect3D.X, vect3D.Y, vect3D.Z);
            }
            return null;
        }

        private static bool IsPointOrVector3D(Type type) => type == typeof(Point3D) || type == typeof(Vector3D);

        /// <summary>
        /// Returns null when the type is neither Point3D nor Vector3D, or when the string is not
        /// exactly three numbers; TryDeserializeFromString then falls back to the base binder.
        /// </summary>
        private static object Media3DFromString(Type type, string stringValue)
        {
            if (type == typeof(Point3D))
            {
                double[] results = TupleFromString(stringValue, 3);
                if (results != null)
                {
                    return new Point3D(results[0], results[1], results[2]);
                }
            }
            if (type == typeof(Vector3D))
            {
                double[] results = TupleFromString(stringValue, 3);
                if (results != null)
                {
                    return new Vector3D(results[0], results[1], results[2]);
                }
            }
            return null;
        }

        public override string SerializeAsString(Type type, object value)
        {
            if (IsMedia3D(type) && Media3DToString(type, value) is string media3D)
            {
                return media3D;
            }

            if (type == typeof(Point))
            {
                Point pt = (Point)value;
                return TupleToString(pt.X, pt.Y);
            }

            return base.SerializeAsString(type, value);
        }

        public override bool PreferSerializeAsString(Type type)
        {
            if (type == typeof(Point))
            {
                return true;
            }
            // IsPointOrVector3D sits behind IsMedia3D so that, for types outside the 3D namespace,
            // the code that refers to Point3D and Vector3D is never reached.
            if (IsMedia3D(type) && IsPointOrVector3D(type))
            {
                return true;
            }
            
            return base.PreferSerializeAsString(type);
        }

        public override object TryDeserializeFromString(Type type, string stringValue)
        {
            // Note - this should be (,) but there's a couple of backgrounds out there that aren't written correctly - parsing for (;) so that it doesn't break backwards compat.
            if (type == typeof(Point))
            {
                // A legacy value "1,5;2,5" first becomes "1.5;2.5" and then "1.5,2.5", which
                // parses as Point(1.5, 2.5).
                if (stringValue.Contains(";"))
                {
                    stringValue = stringValue.Replace(",", ".").Replace(";", ",");
                }

                // If parsing fails, the Media3D check below is false for Point, so the string ends
                // up with the base binder.
                double[] results = TupleFromString(stringValue, 2);
                if (results != null)
                {
                    return new Point(results[0], results[1]);
                }
            }
            if (IsMedia3D(type) && Media3DFromString(type, stringValue) is object media3D)
            {
                return media3D;
            }
            return base.TryDeserializeFromString(type, stringValue);
        }

        /// <summary>
        /// The invariant culture keeps "." as the decimal mark, so (1.5, -2) is always written as
        /// "1.5,-2" whatever the machine's locale.
        /// </summary>
        private static string TupleToString(params double[] values)
        {
            string[] strings = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                strings[i] = values[i].ToString(CultureInfo.InvariantCulture);
            }
            return String.Join(",", strings);
        }

        /// <summary>
        /// Returns null unless the string splits into exactly n parts that each parse as a double;
        /// for example, "1,2" with n = 3 gives null.
        /// </summary>
        private static double[] TupleFromString(string value, int n)
        {
            string[] stringValues = value.Split(',');
            if(stringValues.Length != n)
            {
                return null;
            }
            double[] doubleValues = new double[n];
            int i = 0;
            foreach (string s in stringValues)
            {
                // The i++ index fills doubleValues in step with the split parts, and the first
                // part that fails to parse ends the loop.
                if (!Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValues[i++]))
                {
                    return null;
                }
            }
            return doubleValues;
        }
    }
}
