/// TelvolixDatePicker.NativeControl.cs
/// The rest of TelvolixDatePicker: creating the wrapped native date/time control, the date value
/// and its range, written from what TelvolixForm and the first part of the class use.
/// Until the native control exists the value, check state and range are kept here and handed to
/// it once it is created.

using System;

namespace Galvira.Telvolix
{
    public partial class TelvolixDatePicker
    {
        private const string DATETIMEPICK_CLASS = "SysDateTimePick32";

        private DateTime m_tValue = DateTime.Today;
        private bool m_fChecked = true;

        #region Value support

        /// <summary>
        /// Sets the date, clamped to MinDate..MaxDate; fChecked false clears the check box (no
        /// date) while keeping the date shown.
        /// </summary>
        public void SetDate(bool fChecked, DateTime tDate)
        {
            m_fChecked = fChecked;
            m_tValue = _Clamp(tDate);
            _SetSystemTime();
        }

        /// <summary>
        /// Gets the date; returns false when the check box is cleared, i.e. no date is chosen.
        /// </summary>
        public bool GetDate(out DateTime tDate)
        {
            if (m_aWin32DateTimePicker.HWnd != IntPtr.Zero)
            {
                _GetSystemTime();
            }
            tDate = m_tValue;
            return m_fChecked;
        }

        #endregion

        #region Native control

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            TelvolixWin32.InitCommonControls(TelvolixWin32.ICC_DATE_CLASSES);
            m_aWin32 = TelvolixWin32.FromControl(this);
            m_aWin32DateTimePicker = TelvolixWin32.CreateWindow(
                DATETIMEPICK_CLASS,
                "",
                TelvolixWin32.WS_CHILD | TelvolixWin32.WS_VISIBLE | TelvolixWin32.WS_TABSTOP | m_nStyles,
                0,
                0,
                this.Width,
                this.Height,
                m_aWin32);
            _SetMinMaxDateRange();
            _SetSystemTime();
        }

        // Keeps the value inside the range and hands the range to the native control. Bounds at
        // DateTime.MinValue or MaxValue mean no limit and are not passed on.
        private void _SetMinMaxDateRange()
        {
            m_tValue = _Clamp(m_tValue);
            if (m_aWin32DateTimePicker.HWnd == IntPtr.Zero)
            {
                return;
            }
            int nFlags = 0;
            if (m_tMinDate != DateTime.MinValue) nFlags |= GDTR_MIN;
            if (m_tMaxDate != DateTime.MaxValue) nFlags |= GDTR_MAX;
            unsafe
            {
                ushort* vRange = stackalloc ushort[16];
                _ToSystemTime(m_tMinDate, vRange);
                _ToSystemTime(m_tMaxDate, vRange + 8);
                m_aWin32DateTimePicker.SendMessage(DTM_SETRANGE, nFlags, vRange);
            }
        }

        private void _SetSystemTime()
        {
            if (m_aWin32DateTimePicker.HWnd == IntPtr.Zero)
            {
                return;
            }
            unsafe
            {
                ushort* vTime = stackalloc ushort[8];
                _ToSystemTime(m_tValue, vTime);
                // GDT_NONE clears the check box; the date given is then ignored by the control.
                m_aWin32DateTimePicker.SendMessage(DTM_SETSYSTEMTIME, m_fChecked ? GDT_VALID : GDT_NONE, vTime);
            }
        }

        private void _GetSystemTime()
        {
            unsafe
            {
                ushort* vTime = stackalloc ushort[8];
                int nResult = m_aWin32DateTimePicker.SendMessage(DTM_GETSYSTEMTIME, 0, vTime);
                if (nResult == GDT_VALID)
                {
                    m_fChecked = true;
                    m_tValue = new DateTime(vTime[0], vTime[1], vTime[3], vTime[4], vTime[5], vTime[6], vTime[7]);
                }
                else if (nResult == GDT_NONE)
                {
                    m_fChecked = false;
                }
            }
        }

        // SYSTEMTIME: year, month, day of week, day, hour, minute, second, milliseconds.
        private static unsafe void _ToSystemTime(DateTime tDate, ushort* vTime)
        {
            vTime[0] = (ushort)tDate.Year;
            vTime[1] = (ushort)tDate.Month;
            vTime[2] = (ushort)tDate.DayOfWeek;
            vTime[3] = (ushort)tDate.Day;
            vTime[4] = (ushort)tDate.Hour;
            vTime[5] = (ushort)tDate.Minute;
            vTime[6] = (ushort)tDate.Second;
            vTime[7] = (ushort)tDate.Millisecond;
        }

        private DateTime _Clamp(DateTime tDate)
        {
            if (tDate < m_tMinDate) return m_tMinDate;
            if (tDate > m_tMaxDate) return m_tMaxDate;
            return tDate;
        }

        #endregion
    }
}
