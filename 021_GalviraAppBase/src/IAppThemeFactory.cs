/*
 * Declares the platform theme factory's contract: loading a theme asset, listing and applying
 * theme choices, and font scaling within a min/max range and tick count.
 */
namespace Galvira.AppBase;
    public interface IAppThemeFactory
    {
        AppThemeImpl LoadTheme(string sAssetName);

        AppThemeChoice[] GetAllThemeChoices();
        bool ApplyThemeChoice(string sAssetName);
        bool CanApplyThemeChoice { get; }

        bool SupportsFontScale { get; }
        double MinFontScale { get; }
        double MaxFontScale { get; }
        int FontScaleTicks { get; }
        void ApplyFontScale(double nFontScale);
        bool CanApplyFontScale { get; }
    }
