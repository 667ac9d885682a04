/*
 * Lists the kinds of print element, with Undefined as the zero default.
 */
namespace Galvira.Printing;

public enum PrintElementType
{
	Undefined,
	Text,
	Line,
	Rectangle,
	Image,
};
