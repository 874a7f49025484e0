using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// The application's images: window icon, logo, splash screen and menu icon.
    /// </summary>
    [Serializable]
    public sealed class ApplicationGraphicsInfo
    {
        public ApplicationGraphicsInfo(Uri iconSource, Uri logoSource, Uri splashSource, Uri menuIconSource = null)
        {
            IconSource = iconSource;
            LogoSource = logoSource;
            SplashSource = splashSource;
            MenuIconSource = menuIconSource;
        }

        public Uri IconSource { get; }

        public Uri LogoSource { get; }

        public Uri SplashSource { get; }

        public Uri MenuIconSource { get; }
    }
}
