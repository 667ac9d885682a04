/*
 * Declares a single callback that renders one print element onto a page.
 */
namespace Galvira.Printing;

public interface IRenderPage
{
	void RenderElement(PrintPage aPage, PrintElement aElement);
}
