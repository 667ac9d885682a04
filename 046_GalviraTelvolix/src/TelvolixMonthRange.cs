using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Galvira.Telvolix
{


/// <summary>
/// Selects a range of months and displays calendar months and years.
/// </summary>
/// 
/// <remarks>
/// A single-click selects one month. A drag operation selects a range
/// of months. The arrow keys move the keyboard focus, and Enter or Space
/// selects the focused month.
///
/// <para>
/// MonthRange displays a row of fixed-width month cells.
/// </para>
/// </remarks>


public class TelvolixMonthRange: Control
{
    // *** constructors

    public TelvolixMonthRange()
    {
        m_tHotBackColor = SystemColors.HotTrack;
        m_tHotForeColor = this.ForeColor;
        m_tSelectionBackColor = SystemColors.Highlight;
        m_tSelectionForeColor = SystemColors.HighlightText;
        m_tSelectionBorderColor = this.ForeColor;
        m_tMinMonth = MINMONTH;
        m_tMaxMonth = MAXMONTH;
        // The selection starts as the current month alone, with focus and the left edge on it.
        m_tSelectionStart = _NormalizeDate(System.DateTime.Today);
        m_tSelectionEnd = m_tSelectionStart;
        m_tFocusedMonth = m_tSelectionStart;
        m_nMonthItemWidth = TelvolixDC.ScaleX(56);

        this.DoubleBuffered = true;
        this.SetStyle(ControlStyles.UserPaint, true);
        this.SetStyle(ControlStyles.Selectable, true);

        this.Enabled = true;
        m_tLeftMonth = m_tFocusedMonth;

        // Computes the visible cell count, which EnsureVisible and _GetBounds depend on.
        PerformLayout();

        // Accessibility

        this.AccessibleRole = AccessibleRole.List;
        this.AccessibleDefaultActionDescription = "Select focused minth";
        this.AccessibleName = "MonthRange";
        this.AccessibleDescription = "Chooses a month range";
    }


    /// <summary>
    /// Gets or sets the font used to display the year always shown in
    /// January.
    /// </summary>

    public Font YearFont
    {
        get { return m_aYearFont; }
        set
        {
            m_aYearFont = value;
            Invalidate();
        }
    }


    /// <summary>
    /// Gets or sets the background color for mouse hover month.
    /// </summary>

    public Color HotBackColor
    {
        get { return m_tHotBackColor; }
        set
        {
            if (value != m_tHotBackColor)
            {
                m_tHotBackColor = value;
                Invalidate();
            }
        }
    }


    /// <summary>
    /// Gets or sets the foreground color for mouse hover month.
    /// </summary>

    public Color HotForeColor
    {
        get { return m_tHotForeColor; }
        set
        {
            if (value != m_tHotForeColor)
            {
                m_tHotForeColor = value;
                Invalidate();
            }
        }
    }


    /// <summary>
    /// Gets or sets the background color for selected month.
    /// </summary>

    public Color SelectionBackColor
    {
        get { return m_tSelectionBackColor; }
        set
        {
            if (value != m_tSelectionBackColor)
            {
                m_tSelectionBackColor = value;
                Invalidate();
            }
        }
    }


    /// <summary>
    /// Gets or sets the foreground color for selected month.
    /// </summary>

    public Color SelectionForeColor
    {
        get { return m_tSelectionForeColor; }
        set
        {
            if (value != m_tSelectionForeColor)
            {
                m_tSelectionForeColor = value;
                Invalidate();
            }
        }
    }


    /// <summary>
    /// Gets or sets the border color of the selected month range.
    /// </summary>

    public Color SelectionBorderColor
    {
        get { return m_tSelectionBorderColor; }
        set
        {
            if (value != m_tSelectionBorderColor)
            {
                m_tSelectionBorderColor = value;
                Invalidate();
            }
        }
    }


    // *** "read-only" properties ***

    public DateTime MouseDownMonth
    {
        get { return m_tMouseDownMonth; }
    }


    /// <summary>
    /// Gets the "read-only" start date of selected month range.
    /// </summary>

    public DateTime SelectionStart
    {
        get { return m_tSelectionStart; }
    }


    /// <summary>
    /// Gets the "read-only" end date of selected month range.
    /// </summary>

    public DateTime SelectionEnd
    {
        get { return m_tSelectionEnd; }
    }


    /// <summary>
    /// Gets the "read-only" number of months in selected range.
    /// </summary>

    public int SelectionMonths
    {
        get { return _TotalMonths(m_tSelectionStart, m_tSelectionEnd); }
    }


    /// <summary>
    /// Assigns the starting and ending month of the selection.
    /// </summary>

    public void SelectMonthRange(DateTime tStartDate, DateTime tEndDate)
    {
        // The arguments may arrive in either order. They are swapped so that start never exceeds
        // end.
        if (tEndDate < tStartDate)
        {
            DateTime t = tStartDate;
            tStartDate = tEndDate;
            tEndDate = t;
        }
        DateTime tStart = _NormalizeDate(tStartDate);
        DateTime tEnd = _NormalizeDate(tEndDate);

        // Both the start and the end are kept within MinMonth..MaxMonth.
        if (tStart < m_tMinMonth)
        {
            tStart = m_tMinMonth;
        }
        if (tStart > m_tMaxMonth)
        {
            tStart = m_tMaxMonth;
        }
        if (tEnd > m_tMaxMonth)
        {
            tEnd = m_tMaxMonth;
        }
        if (tEnd < m_tMinMonth)
        {
            tEnd = m_tMinMonth;
        }

        m_tSelectionStart = tStart;
        m_tSelectionEnd = tEnd;

        Invalidate();

        // SelectionChanged is raised on every call, even when the range is unchanged. Focus moves
        // to the start only after the event.
        OnSelectionChanged(EventArgs.Empty);
        FocusedMonth = m_tSelectionStart;
    }


    /// <summary>
    /// Gets or sets the earliest month that is displayed or can be
    /// selected.
    /// </summary>
    /// 
    /// <remarks>
    /// The value is normalized to the first day of its month and clipped
    /// to the supported range of months.
    /// Adjusts <see cref="MaxMonth"/> and the selection as necessary.
    /// </remarks>

    public DateTime MinMonth
    {
        get
        {
            return m_tMinMonth;
        }
        set
        {
            DateTime t = _NormalizeDate(value);

            // The value is clamped to MINMONTH..MAXMONTH before it is compared, so values outside
            // that span are never stored.
            if (t < MINMONTH)
            {
                t = MINMONTH;
            }
            if (t > MAXMONTH)
            {
                t = MAXMONTH;
            }

            if (t != m_tMinMonth)
            {
                m_tMinMonth = t;
                // MaxMonth is pulled along so that MinMonth <= MaxMonth always holds after this
                // setter.
                if (m_tMinMonth > m_tMaxMonth)
                {
                    m_tMaxMonth = m_tMinMonth;
                }
                _ClipSelection();
                // Layout re-anchors the left month to the new limits.
                PerformLayout();
            }
        }
    }


    /// <summary>
    /// Gets or sets the latest month that is displayed or can be
    /// selected.
    /// </summary>
    /// 
    /// <remarks>
    /// The value is normalized to the first day of its month and clipped
    /// to the supported range of months.
    /// Adjusts <see cref="MinMonth"/> and the selection as necessary.
    /// </remarks>

    public DateTime MaxMonth
    {
        get
        {
            return m_tMaxMonth;
        }
        set
        {
            DateTime t = _NormalizeDate(value);

            if (t < MINMONTH)
            {
                t = MINMONTH;
            }
            if (t > MAXMONTH)
            {
                t = MAXMONTH;
            }

            if (t != m_tMaxMonth)
            {
                m_tMaxMonth = t;
                // MinMonth is pulled along so that MinMonth <= MaxMonth always holds after this
                // setter.
                if (m_tMinMonth > m_tMaxMonth)
                {
                    m_tMinMonth = m_tMaxMonth;
                }
                _ClipSelection();
                PerformLayout();
            }
        }
    }


    /// <summary>
    /// Gets or sets the keyboard focus month within the range.
    /// </summary>

    public DateTime FocusedMonth
    {
        get
        {
            return m_tFocusedMonth;
        }
        set
        {
            if (value != m_tFocusedMonth)
            {
                // MinValue means no focused month. Only the old and new cells are repainted, not
                // the whole strip.
                if (m_tFocusedMonth != System.DateTime.MinValue)
                {
                    _Invalidate(m_tFocusedMonth);
                }

                m_tFocusedMonth = value;

                if (m_tFocusedMonth != System.DateTime.MinValue)
                {
                    _Invalidate(m_tFocusedMonth);
                }

                EnsureVisible(m_tFocusedMonth);
            }
        }
    }


    /// <summary>
    /// Moves the keyboard focus to the previous month.
    /// </summary>

    public void FocusPreviousMonth()
    {
        DateTime tFocus = m_tFocusedMonth;

        // When nothing is focused, focus starts at the selection start. At MinMonth the focus
        // stays where it is.
        if (m_tFocusedMonth == System.DateTime.MinValue)
        {
            tFocus = m_tSelectionStart;
        }
        else if (m_tFocusedMonth > m_tMinMonth)
        {
            tFocus = m_tFocusedMonth.AddMonths(-1);
        }

        FocusedMonth = tFocus;
    }


    /// <summary>
    /// Moves the keyboard focus to the next month.
    /// </summary>

    public void FocusNextMonth()
    {
        DateTime tFocus = m_tFocusedMonth;

        // When nothing is focused, focus starts at the selection end. At MaxMonth the focus stays
        // where it is.
        if (m_tFocusedMonth == System.DateTime.MinValue)
        {
            tFocus = m_tSelectionEnd;
        }
        else if (m_tFocusedMonth < m_tMaxMonth)
        {
            tFocus = m_tFocusedMonth.AddMonths(1);
        }

        FocusedMonth = tFocus;
    }


    /// <summary>
    /// Scrolls the calendar view if necessary for the specified month
    /// to become visible.
    /// </summary>

    public void EnsureVisible(DateTime tDate)
    {
        // Clamp to the limits, so a month outside them scrolls to the nearest end.
        tDate = _NormalizeDate(tDate);

        if (tDate < m_tMinMonth)
        {
            tDate = m_tMinMonth;
        }
        if (tDate > m_tMaxMonth)
        {
            tDate = m_tMaxMonth;
        }

        // A left month that is partly scrolled off also counts as hidden. Resetting the offset to
        // zero shows it whole.
        if (tDate < m_tLeftMonth ||
            (tDate == m_tLeftMonth && m_nScrollX != 0))
        {
            m_tLeftMonth = tDate;
            m_nScrollX = 0;
            Invalidate();
            return;
        }

        DateTime tRight = m_tLeftMonth.AddMonths(m_nMonthItemCount - 1);
        // This is zero or negative: the amount by which the cells overrun the control's width.
        int nVisibleWidth = this.Width - m_nMonthItemCount * m_nMonthItemWidth;

        if (tDate > tRight ||
            (tDate == tRight && m_nScrollX != nVisibleWidth))
        {
            // Shift the window so that tDate becomes the rightmost cell, and use the negative
            // offset to align that cell's right edge with the control's edge. Example: Width 150
            // and cell width 56 give 3 cells and an offset of 150 - 168 = -18.
            m_tLeftMonth = tDate.AddMonths(1 - m_nMonthItemCount);
            m_nScrollX = nVisibleWidth;
            Invalidate();
        }
    }


    // *** overrides ***

    protected override void OnGotFocus(EventArgs e)
    {
        // The focus rectangle is painted only while Focused, so the focused cell needs a repaint
        // here to show it.
        if (m_tFocusedMonth == System.DateTime.MinValue)
        {
            FocusedMonth = m_tSelectionStart;
        }
        else
        {
            _Invalidate(m_tFocusedMonth);
        }

        base.OnGotFocus(e);
    }


    protected override void OnLostFocus(EventArgs e)
    {
        // Repaint so that the focus rectangle disappears.
        if (m_tFocusedMonth != System.DateTime.MinValue)
        {
            _Invalidate(m_tFocusedMonth);
        }

        base.OnLostFocus(e);
    }


    protected override bool IsInputKey(Keys nKey)
    {
        // These keys are claimed as input so that dialog navigation does not consume them before
        // OnKeyDown.
        switch (nKey)
        {
            case Keys.Return:
            case Keys.Space:
            case Keys.Left:
            case Keys.Right:
                return true;
        }
        return base.IsInputKey(nKey);
    }


    protected override void OnKeyDown(KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            case Keys.Left:
                FocusPreviousMonth();
                e.Handled = true;
                break;

            case Keys.Right:
                FocusNextMonth();
                e.Handled = true;
                break;

            case Keys.Return:
            case Keys.Space:
                // Enter or Space selects just the focused month.
                if (m_tFocusedMonth != System.DateTime.MinValue)
                {
                    SelectMonthRange(m_tFocusedMonth, m_tFocusedMonth);
                }
                e.Handled = true;
                break;
        }
        base.OnKeyDown(e);
    }


    protected override void OnClick(EventArgs e)
    {
        // A click gives the control keyboard focus so that the arrow keys work afterwards.
        Focus();

        _Invalidate(m_tFocusedMonth);
        base.OnClick(e);
    }


    protected override void OnMouseDown(MouseEventArgs e)
    {
        m_tMouseDownMonth = _GetMonthAt(e.X);

        // MinValue means the press was outside the cells. Only the left button starts a drag.
        // Capture keeps mouse moves and the release arriving after the pointer leaves the control.
        if (m_tMouseDownMonth > System.DateTime.MinValue &&
            (e.Button & MouseButtons.Left) != 0)
        {
            m_tHotAnchorMonth = m_tMouseDownMonth;
            Capture = true;
        }

        base.OnMouseDown(e);
    }


    protected override void OnMouseMove(MouseEventArgs e)
    {
        DateTime tDate = _GetMonthAt(e.X);

        // Outside the control _GetMonthAt returns MinValue. During a captured drag, the hot month
        // then stays at the last cell inside.
        if (tDate > System.DateTime.MinValue)
        {
            m_tHotDragMonth = tDate;
            Invalidate();
        }

        base.OnMouseMove(e);
    }


    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (m_tHotAnchorMonth > System.DateTime.MinValue)
        {
            Capture = false;

            DateTime tStartDate;
            DateTime tEndDate;
            if (m_tHotAnchorMonth < m_tHotDragMonth)
            {
                tStartDate = m_tHotAnchorMonth;
                tEndDate = m_tHotDragMonth;
            }
            else
            {
                tStartDate = m_tHotDragMonth;
                tEndDate = m_tHotAnchorMonth;
            }

            // prepare to leave hot mode anyway

            m_tHotAnchorMonth = System.DateTime.MinValue;

            SelectMonthRange(tStartDate, tEndDate);
        }

        // When no cell is hovered, m_tHotDragMonth is MinValue, and focus becomes MinValue too.
        FocusedMonth = m_tHotDragMonth;

        Invalidate();

        base.OnMouseUp(e);
    }


    protected override void OnMouseLeave(EventArgs e)
    {
        // Clear the hover highlight once the pointer leaves.
        m_tHotDragMonth = System.DateTime.MinValue;

        Invalidate();

        base.OnMouseLeave(e);
    }


    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);

        // Ceiling division, so a partly visible cell at the right still counts. Example: (150 +
        // 55) / 56 = 3 cells for a width of 150.
        m_nMonthItemCount = (Width+m_nMonthItemWidth-1) / m_nMonthItemWidth;

        // adjust the first displayed month for layout changes

        if (m_tLeftMonth.AddMonths(m_nMonthItemCount) > m_tMaxMonth)
        {
            m_tLeftMonth = m_tMaxMonth.AddMonths(-m_nMonthItemCount);
            m_nScrollX = Width - m_nMonthItemCount * m_nMonthItemWidth;
            Invalidate();
        }

        // The left month never goes before MinMonth. This check runs after the MaxMonth
        // adjustment, so MinMonth wins when both apply.
        if (m_tLeftMonth < m_tMinMonth)
        {
            m_tLeftMonth = m_tMinMonth;
            m_nScrollX = 0;
            Invalidate();
        }

        // Keep the focused month in view after a resize.
        EnsureVisible(m_tFocusedMonth);
    }


    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        int w = Width;

        g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

        int x = m_nScrollX;
        DateTime tMonth = m_tLeftMonth;

        // Cells are drawn from the scroll offset until one starts past the right edge, so the last
        // cell may be cut off.
        while (x < w)
        {
            _PaintMonth(g, x, tMonth);
            x += m_nMonthItemWidth;
            tMonth = tMonth.AddMonths(1);
        }
    }


    // *** events ***

    /// <summary>
    /// Occurs when the selection range changes.
    /// </summary>

    public event EventHandler SelectionChanged;


    /// <summary>
    /// Raises the <see cref="SelectionChanged"/> event.
    /// </summary>

    protected internal virtual void OnSelectionChanged(EventArgs e)
    {
        if (SelectionChanged != null)
        {
            SelectionChanged(this, e);
        }
    }


    // *** helpers ***

    // limit range to [m_tMinMonth, m_tMaxMonth]

    private void _ClipSelection()
    {
        System.DateTime tStart = m_tSelectionStart;
        System.DateTime tEnd = m_tSelectionEnd;

        if (tStart < m_tMinMonth)
        {
            tStart = m_tMinMonth;
        }
        if (tEnd > m_tMaxMonth)
        {
            tEnd = m_tMaxMonth;
        }
        // If the whole selection lay outside the limits, it collapses to the single month tStart.
        if (tEnd < tStart)
        {
            tEnd = tStart;
        }
        // SelectMonthRange is called only on an actual change, so clipping raises SelectionChanged
        // only then.
        if (tStart != m_tSelectionStart || tEnd != m_tSelectionEnd)
        {
            SelectMonthRange(tStart, tEnd);
        }
    }


    // draw single month in a single cell

    private void _PaintMonth(Graphics g, int x, DateTime t)
    {
        string sMonth = t.ToString("MMM");
        string sYear = t.Year.ToString();

        // normalize hover range

        DateTime tHotStart, tHotEnd;

        // While the left button is held, the hot range runs from the anchor to the dragged month,
        // in either order. Otherwise only the hovered month is hot.
        if (m_tHotAnchorMonth > System.DateTime.MinValue)
        {
            // tracking state
            if (m_tHotAnchorMonth < m_tHotDragMonth)
            {
                tHotStart = m_tHotAnchorMonth;
                tHotEnd = m_tHotDragMonth;
            }
            else
            {
                tHotStart = m_tHotDragMonth;
                tHotEnd = m_tHotAnchorMonth;
            }
        }
        else
        {
            // the anchor month is the hot drag month
            tHotStart = m_tHotDragMonth;
            tHotEnd = m_tHotDragMonth;
        }

        // hot month, selected month

        bool bHotMonth = (t >= tHotStart && t <= tHotEnd);
        bool bSelectedMonth = (t >= m_tSelectionStart && t <= m_tSelectionEnd);

        int nRowHeight = this.Height;

        Color cBackground = Color.Empty;
        Color cForeground = this.ForeColor;

        // The hover colors take precedence over the selection colors when a month is both hot and
        // selected.
        if (bHotMonth)
        {
            cBackground = m_tHotBackColor;
            cForeground = m_tHotForeColor;
        }
        else if (bSelectedMonth)
        {
            cBackground = m_tSelectionBackColor;
            cForeground = m_tSelectionForeColor;
        }

        if (bHotMonth || bSelectedMonth)
        {
            Brush br = new SolidBrush(cBackground);
            g.FillRectangle(br, x, 0, m_nMonthItemWidth, nRowHeight);
            br.Dispose();
        }

        // With no year font, the control font is used. The month label is placed below a row that
        // is as tall as the year font.
        Font font = m_aYearFont ?? this.Font;
        int nFontHeight = font.Height;

        // The year goes on every January and on the cell whose left edge falls in [0, cell width).
        // With a negative offset that is the second cell, because the first is partly hidden.
        if ((x >= 0 && x < m_nMonthItemWidth) || t.Month == 1)
        {
            // center year label

            TextRenderer.DrawText(
                g,
                sYear,
                font,
                new Rectangle(x, 0, m_nMonthItemWidth, nFontHeight),
                cForeground,
                TextFormatFlags.HorizontalCenter |
                TextFormatFlags.NoClipping |
                TextFormatFlags.VerticalCenter |
                TextFormatFlags.NoPadding);
        }

        // center month label

        TextRenderer.DrawText(
            g,
            sMonth,
            this.Font,
            new Rectangle(x, nFontHeight, m_nMonthItemWidth, nRowHeight-nFontHeight),
            cForeground,
            TextFormatFlags.HorizontalCenter |
            TextFormatFlags.NoClipping |
            TextFormatFlags.VerticalCenter |
            TextFormatFlags.NoPadding);

        // Top and bottom lines on every selected cell join into one outline. Vertical edges are
        // drawn only at the first and last selected month, which closes the box.
        if (bSelectedMonth && !m_tSelectionBackColor.IsEmpty)
        {
            Pen p = new Pen(m_tSelectionBorderColor);
            g.DrawLine(p, x, 0, x+m_nMonthItemWidth-1, 0);
            g.DrawLine(p, x, nRowHeight-1, x+m_nMonthItemWidth-1, nRowHeight-1);

            if (t == m_tSelectionStart)
            {
                g.DrawLine(p, x, 1, x, nRowHeight-2);
            }
            if (t == m_tSelectionEnd)
            {
                g.DrawLine(p, x+m_nMonthItemWidth-1, 1, x+m_nMonthItemWidth-1, nRowHeight-2);
            }

            p.Dispose();
        }

        // focus rect

        if (t == m_tFocusedMonth && this.Focused)
        {
            Rectangle rc = new Rectangle(x, 0, m_nMonthItemWidth, nRowHeight);
            rc.Inflate(-1, -1);

            ControlPaint.DrawFocusRectangle(g, rc);
        }
    }


    // returns the month at the clicked position, or MinValue

    private DateTime _GetMonthAt(int x)
    {
        if (x < 0 || x >= this.Width)
        {
            return System.DateTime.MinValue;
        }

        // Subtracting the offset, which is zero or negative, turns the mouse x into a strip
        // coordinate. Example: offset -18 and x = 40 give 58 / 56 = 1, the second visible month.
        int nVisibleIndex = (x-m_nScrollX) / m_nMonthItemWidth;
        return m_tLeftMonth.AddMonths(nVisibleIndex);
    }


    // returns the bounding rectangle of a month

    private Rectangle _GetBounds(DateTime tMonth)
    {
        DateTime tRight = m_tLeftMonth.AddMonths(m_nMonthItemCount-1);

        // Months outside the visible cells get an empty rectangle.
        if (tMonth < m_tLeftMonth || tMonth > tRight)
        {
            return Rectangle.Empty;
        }

        // _TotalMonths counts both ends inclusively, so one less gives the zero-based cell index.
        int nVisibleIndex = _TotalMonths(m_tLeftMonth, tMonth) - 1;
        int x = m_nScrollX + nVisibleIndex * m_nMonthItemWidth;

        return new Rectangle(x, 0, m_nMonthItemWidth, this.Height);
    }


    // invalidates just the month

    private void _Invalidate(DateTime tMonth)
    {
        Rectangle rc = _GetBounds(tMonth);
        this.Invalidate(rc);
    }


    // returns the first day of the month

    private static DateTime _NormalizeDate(DateTime tDate)
    {
        // Drops the day and time, so all stored months are day 1 and compare by month alone.
        return new DateTime(tDate.Year, tDate.Month, 1);
    }


    // returns the inclusive months from the start date to the end date

    private static int _TotalMonths(DateTime tStartDate, DateTime tEndDate)
    {
        // Inclusive count. Example: start November, end February of the next year gives 12 + (2 -
        // 11) + 1 = 4.
        return (tEndDate.Year-tStartDate.Year)*12 +
            (tEndDate.Month-tStartDate.Month) +
            1;
    }


    // *** members ***

    static private DateTime MINMONTH = new DateTime(1900, 1, 1);
    /// <summary>
    /// Like every stored month, the upper limit is the first day of its month.
    /// </summary>
    static private DateTime MAXMONTH = new DateTime(2099, 12, 1);

    private Font m_aYearFont;
    private Color m_tHotBackColor;
    private Color m_tHotForeColor;
    private Color m_tSelectionBackColor;
    private Color m_tSelectionForeColor;
    private Color m_tSelectionBorderColor;
    private DateTime m_tMinMonth;
    private DateTime m_tMaxMonth;
    private DateTime m_tSelectionStart;
    private DateTime m_tSelectionEnd;
    private int m_nMonthItemWidth;
    private int m_nMonthItemCount;
    private DateTime m_tFocusedMonth;
    private DateTime m_tHotAnchorMonth;
    private DateTime m_tHotDragMonth;

    // left-most visible month

    private DateTime m_tLeftMonth;

    // horizontal offset of the left-most visible month:
    // zero or negative

    private int m_nScrollX;

    // left-clicked month in mouse-down/mouse-up sequence

    private DateTime m_tMouseDownMonth;
}


} // Galvira.Telvolix
