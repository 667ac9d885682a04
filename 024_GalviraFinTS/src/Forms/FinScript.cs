/*
 * Runs one banking operation on a worker thread while the calling UI thread shows a FinDocketForm
 * and keeps processing messages. StartScript wires the docket, the credential and TAN forms and a
 * FinBanking session together, disables the parent form, and starts _ThreadStart. It then polls
 * m_fThreadActive until the worker, after calling the derived OnRunScript and then TermDialog,
 * clears it. Afterwards the docket is finished and held open until the user closes it, unless
 * AutoCloseDocket is set. The trace is captured before the session is disposed, so Trace stays
 * readable.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Base class for FinTS scripts
	/// </summary>
	public abstract class FinScript
	{
		// Instance Data

		private FinDocketForm m_aDocket;
		private FinBanking m_aBanking;
		private bool m_fThreadActive;
		private string m_sCapturedTrace;
		private FinDialogResult m_aResult;

        // Static Data

        private static bool g_fAutoCloseDocket;

        // Interface

        public static bool AutoCloseDocket
        {
            // Static, so the setting applies to every script instance in the process.
            get { return g_fAutoCloseDocket; }
            set { g_fAutoCloseDocket = value; }
        }

		/// <summary>
		/// Blocks until the user closes the docket, or with AutoCloseDocket until the worker ends;
		/// the outcome is then available in Result.
		/// </summary>
		public void StartScript(IWin32Window aParentWindow, string sDocketHeading, FinContact aContact)
        {
            if ((sDocketHeading == null) || (aContact == null))
            {
                throw new ArgumentNullException();
            }

            Form aParent = null;

            if (aParentWindow != null)
            {
                aParent = Control.FromHandle(aParentWindow.Handle) as Form;
            }

            m_aDocket = new FinDocketForm();
            m_aResult = null;

            FinCredentialForm aCredentialForm = new FinCredentialForm(m_aDocket);

            FinTanProcForm aTanProcForm = new FinTanProcForm(m_aDocket);

            FinCredentialManager aCredentialManager = new FinCredentialManager(
                new FinBankingPinStore(),
                aCredentialForm,
                aTanProcForm,
                aTanProcForm);
            
            m_aBanking = new FinBanking(aContact, aCredentialManager, m_aDocket);
            m_sCapturedTrace = null;

            m_aDocket.InitDocket(sDocketHeading);

            m_aDocket.ShowDocket(aParentWindow);

			if (aParent != null)
			{
				aParent.Enabled = false;
			}
			
			Thread aScriptThread = new Thread(new ThreadStart(_ThreadStart));

			m_fThreadActive = true;

			aScriptThread.Start();

			// The worker's docket Append uses Invoke, which only completes while this thread
			// processes messages, so the loop pumps them every 20 ms instead of joining at once.
			while (m_fThreadActive)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}

			aScriptThread.Join();
			aScriptThread = null;

			if ((m_aDocket.State & FinDocketState.Visible) != 0)
			{
                if (!g_fAutoCloseDocket)
                {
                    if (m_aDocket.State != FinDocketState.Finished)
                    {
                        m_aDocket.Finish(this.Trace);
                    }

                    while (m_aDocket.State != FinDocketState.Closed)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                }
			}

			if (m_aDocket.State != FinDocketState.Closed)
			{
				m_aDocket.Close();
			}

			if (aParent != null)
			{
				aParent.Enabled = true;
				aParent.Activate();
			}

			// The trace is copied before Dispose, so Trace still returns it once m_aBanking is
			// null.
			m_sCapturedTrace = m_aBanking.TraceText;
			m_aBanking.Dispose();
			m_aBanking = null;

			m_aDocket.Dispose();
			m_aDocket = null;
		}

        public string Trace
        {
            get
            {
                return ((m_aBanking != null ? m_aBanking.TraceText : null) ?? m_sCapturedTrace);
            }
        }

        public void ClearTrace()
        {
            if (m_aBanking != null)
            {
                m_aBanking.ClearTrace();
            }

            m_sCapturedTrace = null;
        }

		public FinDialogResult Result
		{
			get { return m_aResult; }
		}

		protected abstract FinDialogResult OnRunScript(FinBanking aBanking);

        protected IFinDocket Docket
		{
			get { return m_aDocket; }
		}

		/// <summary>
		/// Also writes a trace line: segment HIKIM, code 20 and text t give 'HIKIM: 0020 t', and an
		/// empty segment or a code of 0 drops that part.
		/// </summary>
		protected void DocketAppend(string sSegmentType, int nStatusCode, string sMessageText)
		{
			if (m_aDocket != null)
			{
				m_aDocket.Append(sSegmentType, nStatusCode, sMessageText);
			}

			string sTraceText = string.Empty;

			if (string.IsNullOrEmpty(sSegmentType) == false)
			{
				sTraceText = sTraceText + sSegmentType + ": ";
			}

			if (nStatusCode != 0)
			{
				sTraceText = sTraceText + nStatusCode.ToString("D4") + " ";
			}

			sTraceText = sTraceText + sMessageText;

			if (m_aBanking != null)
			{
				m_aBanking.TraceAppend(sTraceText);
			}
		}

        protected FinDocketState DocketState
        {
            get { return m_aDocket.State; }
        }

		private void _ThreadStart()
		{
			try
			{
				m_aResult = this.OnRunScript(m_aBanking);
			}
			catch (Exception aException)
			{
				m_aResult = new FinDialogResult(aException);
			}

			// TermDialog runs even after a failure. An exception from it replaces the result only
			// if there was none or it was a success, so an earlier error is kept.
			try
			{
				if ((m_aResult != null) && (m_aResult.IsSuccess == false))
				{
					m_aDocket.Append(null, (int)m_aResult.Code, m_aResult.ErrorText);
				}

				m_aBanking.TermDialog();
			}
			catch (Exception aException)
			{
				if ((m_aResult == null) || m_aResult.IsSuccess)
				{
					m_aResult = new FinDialogResult(aException);
				}
			}
			m_fThreadActive = false;
		}
	}
}
