/*
 * Names where a segment sits in a segmented button: alone, first, middle or last.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Galvira.Windows
{
    public enum ShinySegmentedButtonSegment
    {
        SingleSegment,
        FirstSegment,
        MiddleSegment,
        LastSegment
    }
}
