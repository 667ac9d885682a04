/*
 * Names four chevron directions, each valued as a separate single bit.
 */
using System.Windows;
using System.Windows.Controls;

namespace Galvira.Windows
{
    public enum ShinyChevronDirection
    {
        Left = 1,
        Up = 2,
        Right = 4,
        Down = 8
    }
}
