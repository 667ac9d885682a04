/*
 * Turns Firebase ML Vision text results into the platform-independent TextRecogDocument tree.
 * ConvertVisionDocument walks the blocks, each block walks its lines, and each line walks its
 * elements, so one call rebuilds the whole hierarchy with text and corner points at every level.
 * Barcodes map onto a single element carrying their raw value. Every corner set goes through
 * _ConvertCornerPoints.
 */
namespace Galvira.VisionML;

using System.Drawing;
using System.Collections.Generic;
using Firebase.ML.Vision.Text;

using FirebaseVisionBarcode = Firebase.ML.Vision.Barcode.FirebaseVisionBarcode;

/// <summary>
/// The TextRecogDocumentHelper class contains helpers which are used to convert Firebase Vision objects into
/// cross-platform objects that can be used with the same platform-independent components.
/// </summary>
public static class TextRecogDocumentHelper
{
    #region Conversion helpers

    public static TextRecogDocument ConvertVisionDocument(FirebaseVisionText aVisionText, int nWidth, int nHeight)
    {
        // Convert Firebase text block data.
        var lstBlocks = new List<TextRecogBlock>();
        foreach (FirebaseVisionText.TextBlock tBlock in aVisionText.TextBlocks)
        {
            lstBlocks.Add(ConvertVisionBlock(tBlock));
        }

        // The image width and height are passed through unchanged; nothing here derives them from
        // the recognized text.
        return new TextRecogDocument(lstBlocks.ToArray(), nWidth, nHeight);
    }

    public static TextRecogBlock ConvertVisionBlock(FirebaseVisionText.TextBlock aVisionBlock)
    {
        PointF[] vCornerPoints = _ConvertCornerPoints(aVisionBlock.GetCornerPoints());

        // Convert Firebase text line data.
        var lstLines = new List<TextRecogLine>();
        foreach (var tTextLine in aVisionBlock.Lines)
        {
            lstLines.Add(ConvertVisionLine(tTextLine));
        }

        // The block's Text is kept as Firebase reports it, not rebuilt from the converted lines.
        return new TextRecogBlock(vCornerPoints, aVisionBlock.Text, lstLines.ToArray());
    }

    public static TextRecogLine ConvertVisionLine(FirebaseVisionText.Line aVisionLine)
    {
        PointF[] vCornerPoints = _ConvertCornerPoints(aVisionLine.GetCornerPoints());

        // Convert Firebase text element data.
        var lstElements = new List<TextRecogElement>();
        foreach (var tElement in aVisionLine.Elements)
        {
            lstElements.Add(ConvertVisionElement(tElement));
        }

        return new TextRecogLine(vCornerPoints, aVisionLine.Text, lstElements.ToArray());
    }

    public static TextRecogElement ConvertVisionElement(FirebaseVisionText.Element aVisionElement)
    {
        return new TextRecogElement(_ConvertCornerPoints(aVisionElement.GetCornerPoints()), aVisionElement.Text);
    }

    /// <summary>
    /// Returns an element rather than a block, so a barcode fits where a single recognized word
    /// would.
    /// </summary>
    public static TextRecogElement ConvertVisionBarcode(FirebaseVisionBarcode aVisionBarcode)
    {
        return new TextRecogElement(_ConvertCornerPoints(aVisionBarcode.GetCornerPoints()), aVisionBarcode.RawValue);
    }

    public static PointF ConvertVisionPoint(Android.Graphics.Point tVisionPoint)
    {
        // Integer pixel coordinates widen to float exactly, e.g. (12, 40) becomes (12f, 40f).
        return new PointF(tVisionPoint.X, tVisionPoint.Y);
    }

#endregion

    #region Private methods

    private static PointF[] _ConvertCornerPoints(Android.Graphics.Point[] vVisionCornerPoints)
    {
        // Expects at least four source points; only the first four are copied, and a shorter array
        // throws IndexOutOfRangeException.
        PointF[] vCornerPoints = new PointF[4];
        for (int i = 0; i < 4; i++)
        {
            vCornerPoints[i] = ConvertVisionPoint(vVisionCornerPoints[i]);
        }
        return vCornerPoints;
    }

    #endregion
}
