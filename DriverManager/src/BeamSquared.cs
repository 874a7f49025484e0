/*
 * Groups the SP204S, SP120X, PointGrey and Talnezo series under one composite entry and supplies
 * that entry's display name, detail text and image. The member types are exposed through
 * TargetTypes.
 */
using DriverManager.Properties;
using System;
using System.Collections.Generic;

namespace DriverManager
{
    /// <summary>
    /// Semantic encapsulation of BeamSquared series device driver
    /// Made up of the SP204S, SP120X, PointGrey and Talnezo drivers
    /// </summary>
    public class BeamSquared : CompositeCameraSeries
    {
        private const string DISPLAY_NAME = "BeamSquared";
        /// <summary>
        /// The list returned here is the same instance each time, so a caller that modifies it
        /// changes the composite's membership.
        /// </summary>
        public override List<Type> TargetTypes => SERIES_TYPES;
        /// <summary>
        /// Field initializers run before the base constructor, so this value is already set when
        /// CameraSeries reads BaseText into _baseText.
        /// </summary>
        private readonly string BASE_TEXT = Resources.BeamSquaredDetailText;
        private readonly List<Type> SERIES_TYPES = new List<Type>()
        {
            typeof(SP204S),
            typeof(SP120X),
            typeof(PointGrey),
            typeof(Talnezo),
        };
        public BeamSquared(MainWindow window) : base(window)
        {

        }
        public override string DisplayName => DISPLAY_NAME;
        public override string BaseText => BASE_TEXT;
        protected override Uri GetImageUri()
        {
            return new Uri("/DriverManager;component/Resources/Images/BeamSquared.png", UriKind.Relative);
        }
    }
}
