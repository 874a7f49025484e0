/*
 * Holds four image source strings (icon, logo, splash and menu icon), none of them required in
 * JSON. Two instances are equal only when every pair matches. A property that is null on both
 * sides counts as matching.
 */
using System;

namespace Fenreria.ApplicationName
{
    public class SerializableGraphicsInfo :
        IEquatable<SerializableGraphicsInfo>
    {
        public string IconSource
        {
            get;
            set;
        }

        public string LogoSource
        {
            get;
            set;
        }

        public string SplashSource
        {
            get;
            set;
        }

        public string MenuIconSource
        {
            get;
            set;
        }

        #region IEquatable Implementation

        public bool Equals(SerializableGraphicsInfo other)
        {
            return other != null && IconSource == other.IconSource && LogoSource == other.LogoSource 
                && SplashSource == other.SplashSource && MenuIconSource == other.MenuIconSource;
        }

        public override bool Equals(object obj)
        {
            // Non-matching types become null through the cast, so the typed overload returns
            // false.
            return Equals(obj as SerializableGraphicsInfo);
        }

        #endregion
    }
}
