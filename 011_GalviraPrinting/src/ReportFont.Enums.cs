/*
 * Defines font families and style flags that combine, such as Bold | Italic.
 */
using System;

namespace Galvira.Printing;

public enum ReportFontFamily
{
	SansSerif,
	Serif,
	Monospace
};

[Flags]
public enum ReportFontStyle
{
	Regular = 0,
	Bold = 1,
	Italic = 2
};
