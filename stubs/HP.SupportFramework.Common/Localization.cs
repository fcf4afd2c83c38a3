// Stand-in for the support framework's HP.SupportFramework.Localization.Translations, which BelnoBex
// only constructs.
namespace HP.SupportFramework.Localization
{
    public class Translations
    {
    }
}
