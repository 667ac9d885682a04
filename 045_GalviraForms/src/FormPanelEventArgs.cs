using System;

namespace Galvira.Forms
{
	/// <summary>
	/// Event arguments carrying the form object of a panel.
	/// </summary>
	public class FormPanelEventArgs : EventArgs
	{
		/// <summary>
		/// Held as object, so receivers must cast it to the form type they expect. The value may be
		/// null.
		/// </summary>
		private object m_aFormObject;

		// Properties
		public object FormObject
		{
			get
			{
				return m_aFormObject;
			}
		}

		// Constructors
		public FormPanelEventArgs( object aFormObject )
		{
			m_aFormObject = aFormObject;
		}
 	}
}
