/*
 * Lists horizontal text alignments; the text block printer always passes Left.
 */
namespace Galvira.Printing;

public enum ReportTextAlignment
{
	Left,
	Center,
	Right
};
