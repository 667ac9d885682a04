/*
 * Stores a chosen file path as the component's text, along with display settings: a file type
 * name, allowed and excluded extension lists, and a Temporary flag. Setting the path raises
 * FileSelected and reports the value to the owning form. Changing either extension list raises
 * AllowedFileTypesChanged and asks the form to revalidate. Validation adds one rule to the base
 * checks: a non-empty path must name an existing file.
 */
using System;
using System.IO;
using Galvira.AppBase;


namespace Galvira.Forms
{
	/// <summary>
	/// Base class for FormFilePicker component.
	/// </summary>
	public abstract class FormFilePickerComponent : FormComponentImpl
	{
		private string m_sFilePath;
		private bool m_fTemporary;
		private string m_sFileTypeName;
		private string[] m_vAllowedFileTypes;
		private string[] m_vExcludeFileTypes;

		public event EventHandler FileSelected;
		public event EventHandler FileTypeNameChanged;
		public event EventHandler AllowedFileTypesChanged;

		public FormFilePickerComponent( FormPanelImpl aPanel )
			: base( aPanel )
		{
		}

		// Properties
		public string FilePath
		{
			get
			{
				return m_sFilePath;
			}
			set
			{
				string sValue = value;

				// A string equal to the current path raises no event and no form notification.
				if ( sValue != m_sFilePath )
				{
					m_sFilePath = sValue;
					OnFileSelected( EventArgs.Empty );
					Form.FormComponentValueChanged( this );
				}
			}
		}

		/// <summary>
		/// Text and FilePath share one field, so setting Text also raises FileSelected.
		/// </summary>
		public sealed override string Text
		{
			get
			{
				return this.FilePath;
			}
			set
			{
				this.FilePath = value;
			}
		}

		/// <summary>
		/// If true, the file is temporary.
		/// </summary>
		public bool Temporary
		{
			get
			{
				return m_fTemporary;
			}
			set
			{
				// Only stored: no event is raised and the form is not revalidated.
				m_fTemporary = value;
			}
		}

		/// <summary>
		/// Localized name of file type, e.g. "Picture"
		/// </summary>
		public string FileTypeName
		{
			get
			{
				return m_sFileTypeName;
			}
			set
			{
				if ( value != m_sFileTypeName )
				{
					m_sFileTypeName = value;
					OnFileTypeNameChanged( EventArgs.Empty );
				}
			}
		}

		public string[] AllowedFileTypes
		{
			get
			{
				return m_vAllowedFileTypes;
			}
			set
			{
				// This is a reference comparison. Editing the current array in place raises
				// nothing, so a new array must be assigned for listeners to be told.
				if ( m_vAllowedFileTypes != value )
				{
					m_vAllowedFileTypes = value;
					OnAllowedFileTypesChanged( EventArgs.Empty );
					Form.FormRevalidateComponents();
				}
			}
		}

		/// <summary>
		/// File extensions to exclude from displaying in choose-file dialog.
		/// </summary>
		public string[] ExcludeFileTypes
		{
			get
			{
				return m_vExcludeFileTypes;
			}
			set
			{
				if ( m_vExcludeFileTypes != value )
				{
					m_vExcludeFileTypes = value;
					// Excluded types report through the same AllowedFileTypesChanged event; there
					// is no separate event for them.
					OnAllowedFileTypesChanged( EventArgs.Empty );
					Form.FormRevalidateComponents();
				}
			}
		}

		// Methods
		public override bool Validate()
		{
			if ( !base.Validate() )
			{
				return false;
			}

			string sFilePath = this.Text;

			// A null or empty path passes. File.Exists also returns false for a directory or a
			// path the process cannot check, so those fail here too.
			if ( !string.IsNullOrEmpty( sFilePath ) && !File.Exists( sFilePath ) )
			{
				// The error text is looked up by key through Txt.Get.
				ErrorText = Txt.Get( "FormFilePickerComponent_FileNotFound" );
				return false;
			}

			return true;
		}

		protected virtual void OnFileSelected( EventArgs e )
		{
			if ( FileSelected != null )
			{
				FileSelected( this, e );
			}
		}

		protected virtual void OnFileTypeNameChanged( EventArgs e )
		{
			if ( FileTypeNameChanged != null )
			{
				FileTypeNameChanged( this, e );
			}
		}

		protected virtual void OnAllowedFileTypesChanged( EventArgs e )
		{
			if ( AllowedFileTypesChanged != null )
			{
				AllowedFileTypesChanged( this, e );
			}
		}
	}
}
