namespace Galvira.AppBase
{
using System;
using System.Collections.Generic;
using System.IO;
using Galvira;


public class AppThemeFactoryImplBase : IAppThemeFactory
{
	/// <summary>
	/// The scale setting is clamped nowhere here; these limits only describe the slider range.
	/// </summary>
	public const double MINFONTSCALE = 1.0;
	public const double MAXFONTSCALE = 1.25;
	public const int FONTSCALETICKS = 6;


	public static AppThemeFactoryImpl Singleton
	{
		get
		{
			// Lazy creation is not locked, so concurrent first calls may build more than one
			// instance.
			if (g_aSingleton == null)
			{
				g_aSingleton = new AppThemeFactoryImpl();
			}
			return g_aSingleton;
		}
	}	private static AppThemeFactoryImpl g_aSingleton;


	/// <summary>
	/// 	Loads the specified theme from an asset.
	/// </summary>
	public virtual AppThemeImpl LoadTheme(string sAssetName)
	{
		if (string.IsNullOrEmpty(sAssetName))
			return null;

		AppThemeImpl aTheme;
		try
		{
			aTheme = new AppThemeImpl();
			if (!aTheme.Load(sAssetName))
			{
				aTheme = null;
			}
		}
		catch (Exception x)
		{
			App.Singleton.Logging.Exception(x, "LoadTheme("+sAssetName+")");
			aTheme = null;
		}
		return aTheme;
	}


	/// <summary>
	/// 	Returns a choice list of available themes for "ThemeAssetName"
	/// </summary>
	public virtual AppThemeChoice[] GetAllThemeChoices()
	{
		List<AppThemeChoice> aChoiceList = new List<AppThemeChoice>();
		// The pattern matches only top-level files in the app folder, and each file is loaded by
		// its bare name as an asset.
		string[] vsThemes = Directory.GetFiles(App.Singleton.AppPath, "Theme*.xml");
		if (vsThemes != null && vsThemes.Length > 0)
		{
			foreach(string sThemePath in vsThemes)
			{
				// Files that fail to parse are skipped, so the list holds only loadable themes,
				// ordered as the directory returns them.
				AppTheme theTheme = _TryLoadTheme(Path.GetFileName(sThemePath));
				if (theTheme != null)
				{
					aChoiceList.Add(new AppThemeChoice(theTheme));
				}
			}
		}

		// An empty array, not null, is returned when nothing loads.
		return aChoiceList.ToArray
			();
	}


	/// <summary>
	/// 	Applies the specified theme asset name (saves, applies, etc.).
	/// </summary>
	/// <remarks>
	/// 	Default implementation does nothing (and returns false).
	/// </remarks>
	public virtual bool ApplyThemeChoice(string sAssetName)
	{
		return false;
	}


	/// <summary>
	/// 	Determines whether a theme choice can be applied via ApplyThemeChoice().
	/// </summary>
	public virtual bool CanApplyThemeChoice
	{
		get { return false; }
	}


	/// <summary>
	/// 	Gets a value indicating that the app supports font scaling.
	/// </summary>
	public virtual bool SupportsFontScale
	{
		get { return false; }
	}

	/// <summary>
	/// 	Gets the minimum font scale.
	/// </summary>
	public virtual double MinFontScale
	{
		get { return MINFONTSCALE; }
	}

	/// <summary>
	/// 	Gets the maximum font scale.
	/// </summary>
	public virtual double MaxFontScale
	{
		get { return MAXFONTSCALE; }
	}

	/// <summary>
	/// 	Gets the number of tick marks to show for the font scale slider.
	/// </summary>
	/// <remarks>
	/// 	The default value is FONTSCALETICKS (or 6).
	/// </remarks>
	public virtual int FontScaleTicks
	{
		get { return FONTSCALETICKS; }
	}


	/// <summary>
	///  Applies the font scale.
	/// </summary>
	public virtual void ApplyFontScale(double nFontScale)
	{
		//nop
	}

	/// <summary>
	/// 	Determines whether the font scale setting can be applied via ApplyFontScale().  This
	/// 	feature is only supported on some platforms.
	/// </summary>
	public virtual bool CanApplyFontScale
	{
		get { return false; }
	}

	private static AppTheme _TryLoadTheme(string sAssetName)
	{
		AppTheme aTheme;
		try
		{
			aTheme = new AppTheme();
			// Loading also reads the font scale setting and may apply branding, although only the
			// names are kept.
			if (!aTheme.Load(sAssetName))
			{
				aTheme = null;
			}
		}
		catch (Exception x)
		{
			App.Singleton.Logging.Exception(x, "_TryLoadTheme");
			aTheme = null;
		}
		return aTheme;
	}
}
}
