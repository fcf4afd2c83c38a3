// Stand-in for the support framework's HP.SupportFramework.Common.AppProperties.SupportAssistantCommon:
// the host's language and country settings, taken from the Windows culture settings.
using System.Globalization;
using System.Threading;

namespace HP.SupportFramework.Common.AppProperties
{
    public static class SupportAssistantCommon
    {
        public static string UILanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public static string UILanguageFromThread()
        {
            return Thread.CurrentThread.CurrentUICulture.Name;
        }

        public static string HPSFCountry()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        public static bool IsBidirectionalLanguage()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }
    }
}
