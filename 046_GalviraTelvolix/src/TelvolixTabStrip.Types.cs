using System;
using System.Windows.Forms;
using Microsoft.Win32;



namespace Galvira.Telvolix
{
    //
    // Types of events provided by the TelvolixTabStrip.
    //

    /// <summary>
    /// Represents a method that handles an event associated with 
    /// the <see cref="TelvolixTabStrip"/> control.
    /// </summary>
    public delegate void TelvolixTabStripEventHandler(object aSender, TelvolixTabStripEventArgs aEventArgs);


    /// <summary>
    /// Cause of a specific event raised by <see cref="TelvolixTabStrip"/>.
    /// </summary>
    public enum TelvolixTabStripEventCause
    {
        /// <summary>
        /// Occurred in the program.
        /// </summary>
        Program,

        /// <summary>
        /// Occurred as a result of a user action via the mouse.
        /// </summary>
        Mouse
    }




    /// <summary>
    /// Defines instructions for truncating strings, paths, or drawing text.
    /// </summary>
    [Flags]
    public enum TelvolixTruncateTextOptions
    {
        /// <summary>
        /// The string is truncated without ellipsis.
        /// </summary>
        None                    = 0x0000,

        /// <summary>
        /// Truncation is done with ellipsis (...) characters.
        /// </summary>
        AddEllipsis             = 0x0001,

        /// <summary>
        /// Truncation is done at the right of the string. (Default.)
        /// </summary>
        TruncateRight           = 0x0000,

        /// <summary>
        /// Truncation is done at the left of the string.
        /// </summary>
        TruncateLeft            = 0x0002
    }
}
