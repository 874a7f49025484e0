using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// Where the user guides are: English, Japanese and Chinese, and a local copy of the guide.
    /// </summary>
    [Serializable]
    public sealed class ApplicationUserGuideInfo
    {
        public ApplicationUserGuideInfo(Uri englishUserGuideSource, Uri japaneseUserGuideSource = null, Uri chineseUserGuideSource = null, Uri localUserGuideSource = null)
        {
            EnglishUserGuideSource = englishUserGuideSource;
            JapaneseUserGuideSource = japaneseUserGuideSource;
            ChineseUserGuideSource = chineseUserGuideSource;
            LocalUserGuideSource = localUserGuideSource;
        }

        public Uri EnglishUserGuideSource { get; }

        public Uri JapaneseUserGuideSource { get; }

        public Uri ChineseUserGuideSource { get; }

        public Uri LocalUserGuideSource { get; }
    }
}
