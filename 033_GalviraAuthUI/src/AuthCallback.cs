/*
 * Turns interface callbacks into .NET events: AuthCallback keeps the AuthCredential given at
 * construction and, when a UI reports through IAuthCallback, raises the matching event with args
 * carrying that credential and the reported result. Both interface methods are implemented
 * explicitly, so they are reachable only through an IAuthCallback reference.
 */
using System;

namespace Galvira.AuthUI
{
	public interface IAuthCallback
	{
		void GetCredentialFinished(bool fSuccess, bool fFromHHD);
		void SelectObjectFinished(object aObject);
	}


	public class AuthCallback : IAuthCallback
	{
		private AuthCredential m_aCredential;

		/// <summary>
		/// Null is not rejected; the same instance is passed on in every event this object raises.
		/// </summary>
		public AuthCallback(AuthCredential aCredential)
		{
			m_aCredential = aCredential;
		}

		#region IAuthCallback implementation

		void IAuthCallback.GetCredentialFinished(bool fSuccess, bool fFromHHD)
		{
			// With no handler attached the notification is dropped without error.
			if (GetCredentialFinished != null)
				GetCredentialFinished(this, new AuthCallbackGetCredentialFinishedEventArgs(m_aCredential, fSuccess, fFromHHD));
		}

		void IAuthCallback.SelectObjectFinished(object aObject)
		{
			if (SelectObjectFinished != null)
				SelectObjectFinished(this, new AuthCallbackSelectObjectFinishedEventArgs(m_aCredential, aObject));
		}

		#endregion

		#region Event Sources

		public event EventHandler<AuthCallbackGetCredentialFinishedEventArgs> GetCredentialFinished;
		public event EventHandler<AuthCallbackSelectObjectFinishedEventArgs> SelectObjectFinished;

		#endregion
	}


	/// <summary>
	/// Values are fixed in the constructor and exposed read-only.
	/// </summary>
	public class AuthCallbackGetCredentialFinishedEventArgs : EventArgs
	{
		private AuthCredential m_aCredential;
		private bool m_fSuccess;
		private bool m_fFromHHD;

		public AuthCallbackGetCredentialFinishedEventArgs(AuthCredential aCredential, 
			bool fSuccess, bool fFromHHD)
		{
			m_aCredential = aCredential;
			m_fSuccess = fSuccess;
			m_fFromHHD = fFromHHD;
		}

		public AuthCredential Credential
		{
			get { return m_aCredential; }
		}

		public bool Success
		{
			get { return m_fSuccess; }
		}

		public bool FromHHD
		{
			get { return m_fFromHHD; }
		}
	}


	public class AuthCallbackSelectObjectFinishedEventArgs : EventArgs
	{
		private AuthCredential m_aCredential;
		private object m_aSelectedObject;

		public AuthCallbackSelectObjectFinishedEventArgs(AuthCredential aCredential, object aSelectedObject)
		{
			m_aCredential = aCredential;
			m_aSelectedObject = aSelectedObject;
		}

		public AuthCredential Credential
		{
			get { return m_aCredential; }
		}

		public object SelectedObject
		{
			get { return m_aSelectedObject; }
		}
	}
}
