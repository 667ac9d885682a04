/*
 * Appends diagnostic text to a log file, but only while diagnostics are switched on. The switch is
 * kept in the app settings as the time it was turned on, and it lapses at the next midnight;
 * turning it off also deletes the log. The first message a process writes is preceded by a header
 * with the current time and app build. I/O failures while writing or deleting are swallowed.
 */
using System;
using Galvira.AppBase;
using System.IO;

namespace Galvira.Cloud
{
    public static class CloudDiagnostics
    {
        //===Static methods=====================================================

        public static string FileName
        {
            get
            {
                // Resolved on first read; setting null or empty makes the next read fall back to
                // the default file in the wallet files folder.
                if (String.IsNullOrEmpty(g_sFileName))
                    g_sFileName = Path.Combine(Galvira.Swat.WalletManager.Singleton.DefaultWalletFilesPath, g_sDefaultFileName);
                return g_sFileName;
            }
            set { g_sFileName = value; }
        }

        public static bool Enabled  // Diagnostics stay enabled until the end of the day
        {
            get
            {
                var dtWhenEnabled = App.Singleton.Settings.GetDateTimeValue(CLOUDDIAGNOSTICSENABLEDDATE, DateTime.MinValue);
                // Enabling stores DateTime.Now, so the check passes only on that same calendar
                // day. If it is enabled at 14:00 today, the value is later than today's midnight;
                // tomorrow, Today moves past it and this returns false. Disabling stores MinValue,
                // which is never later than Today.
                return (dtWhenEnabled > DateTime.Today);
            }
            set
            {
                var dtWhenEnabled = value ? DateTime.Now : DateTime.MinValue;
                App.Singleton.Settings.SetDateTimeValue(CLOUDDIAGNOSTICSENABLEDDATE, dtWhenEnabled, false);
                if (!value)
                    Delete();
            }
        }

        public static void Delete()
        {
            try
            {
                File.Delete(FileName);
            }
            catch { }
        }

        public static void Exception(Exception x, string sMessage)
        {
            CloudDiagnostics.Message(String.Format("Exception {0}\r\n", sMessage) + x.ToString());
        }

        public static void Exception(Exception x)
        {
            CloudDiagnostics.Message(x.GetType().FullName + CRLF + x.ToString());
        }

        public static void Message(string sMessage)
        {
            if (!Enabled)
                return;
            StreamWriter oStreamWriter = null;
            try
            {
                string s = String.Empty;
                // The header flag is static, so it is cleared at most once per process, and only
                // after a successful write; if the write throws, the next message tries the header
                // again.
                if (g_fIsFirstMessage)
                {
                    s = "---------- " + DateTime.Now.ToString("s");
                    var sBuild = App.Singleton.AppBuild;
                    if (!String.IsNullOrEmpty(sBuild))
                        s += " " + sBuild;
                    s += " ----------\r\n";
                }
                s += (sMessage + CRLF);
                oStreamWriter = File.AppendText(FileName);
                oStreamWriter.Write(s);
                g_fIsFirstMessage = false;
            }
            catch { }
            finally
            {
                if (oStreamWriter != null)
                    oStreamWriter.Close();
            }
        }


        //===Static data========================================================
        private static bool g_fIsFirstMessage = true;
        private static string g_sFileName =null;
        private static string g_sDefaultFileName = "CloudDiagnostics.Txt";

        private const string CLOUDDIAGNOSTICSENABLEDDATE = "CloudDiagnosticsEnabledDate";
        private const string CRLF = "\r\n";
    }
}
