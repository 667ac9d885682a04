/*
 * Event data that passes one object, stored as given, to panel event handlers.
 */
using System;

namespace Galvira.Forms
{
	public class FormPanelEventArgs : EventArgs
	{
		private object m_aFormObject;

		public object FormObject
		{
			get
			{
				return m_aFormObject;
			}
		}

		public FormPanelEventArgs(object aFormObject)
		{
			m_aFormObject = aFormObject;
		}
	}
}
