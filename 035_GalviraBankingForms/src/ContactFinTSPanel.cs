/*
 * Builds and drives the edit form for a FinTS online contact, whose layout depends on the security
 * media type fixed at construction. OnFormCreate adds every component once and hides the TAN,
 * key-file and profile controls. OnFormFillIn shows the controls that match the media type, copies
 * the contact's values into them and calls _AdjustToBankCode to relabel fields from bank info.
 * OnFormValidate checks the bank code and the communication address. OnFormReadOut writes the
 * fields back before ContactPanel stores the password and name, and each bank code edit reruns the
 * bank-specific adjustments and revalidation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.Sepa;
using Galvira.FinModel;
using Galvira.FinTS;
using Model = Galvira.FinModel.Model;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	#region ContactFinTSPanel	

	/// <summary>
	/// Panel UI for a <see cref="ContactFinTS"/>.
	/// </summary>
	internal sealed class ContactFinTSPanel : ContactPanel
	{
		//---------------------------------------------------------------
		public ContactFinTSPanel(Model aModel, OnlineContactSecurityMediaType nSecMediaType, 
			IBankingFormHost aParentBankingFormHost)
			: base(aModel, aParentBankingFormHost)
		{
			// Stored once: every later choice of which controls to add, show, validate or read
			// depends on this value, not on the media type of the contact passed to fill-in.
			m_nSecMediaType = nSecMediaType;
		}


		//---------------------------------------------------------------
		protected override void OnFormCreate()
		{
			AddContactNameComponent();
			// The bank code field is numeric, mandatory and capped at 30 characters, and every
			// edit runs BankCodeTextComp_TextChanged, so the labels follow the code as it is
			// typed.
			m_aBankCodeTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_BankCodeLabel"),
				FormTextInputMode.Numeric, FormAccessory.None);
			m_aBankCodeTextComp.Squeeze = true;
			m_aBankCodeTextComp.Mandatory = true;
			m_aBankCodeTextComp.MaxLength = 30;
			m_aBankCodeTextComp.TextChanged += new EventHandler(BankCodeTextComp_TextChanged);

			AddHeader(Txt.Get("ContactFinTSPanel_UserSubtitle"));
			// Kept in a field because _AdjustToBankCode replaces its text with bank-specific
			// advice.
			m_aAdviceComp = AddSmallText(Txt.Get("ContactFinTSPanel_Advice"));
			m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_UserIDLabel"),
				FormTextInputMode.Default, FormAccessory.None);
			m_aUserIDTextComp.Mandatory = true;
			m_aUserIDTextComp.MaxLength = 30;
			m_aCustIDTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_CustIDLabel"),
				FormTextInputMode.Default, FormAccessory.None);
			m_aCustIDTextComp.MaxLength = 30;
			AddContactPasswordComponent();

			// Kept in a field so OnFormFillIn can relabel this header for each security media
			// type.
			m_aBankHeaderComp = AddHeader(Txt.Get("ContactFinTSPanel_BankSubtitle"));
			// The TAN selectors start hidden; OnFormFillIn reveals them only for TanList contacts.
			m_aTanProcSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_TanProcLabel"));
			m_aTanProcSelectorComp.Mandatory = true;
			m_aTanProcSelectorComp.Visible = false;
			m_aTanMediaNameSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_TanMediaLabel"));              
			m_aTanMediaNameSelectorComp.Visible = false;

			m_aKeyFileSelectorComp = AddFilePickerComponent(Txt.Get("ContactFinTSPanel_KeyFileLabel"));
            m_aKeyFileSelectorComp.AllowedFileTypes = KeyFiles.KeyFileSuffixes;
			m_aKeyFileSelectorComp.Visible = false;

			m_aKeyProfileSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_KeyProfileLabel"));
			m_aKeyProfileSelectorComp.Mandatory = true;
			m_aKeyProfileSelectorComp.Visible = false;
			// Starts disabled; OnFormFillIn enables it only for KeyFile, SmartCard and None, and
			// OnFormReadOut writes a profile back only while it is enabled.
			m_aKeyProfileSelectorComp.Enabled = false;

			// OnFormValidate applies the http/https rules to this address for TanList contacts and
			// a bare host-name check for every other type.
			m_aCommAddressTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_CommAddressLabel"),
				FormTextInputMode.Url, FormAccessory.None);

			//-----------------------------------------------------------
			AddHeader(Txt.Get("ContactFinTSPanel_OptionsSubtitle"));

			m_aPreferSwiftCheckBoxComp = AddCheckBoxComponent(string.Empty, Txt.Get("ContactFinTSPanel_PreferSwiftLabel"));
			m_aPreferHKEKACheckBoxComp = AddCheckBoxComponent(string.Empty, Txt.Get("ContactFinTSPanel_PreferHKEKALabel"));
			m_aHvbDistOrderCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("ContactFinTSPanel_HvbDistOrderLabel"));

			AddSyncTool();
			// The tool set depends on the media type: only TanList gets the TAN generator tool,
			// and SmartCard gets the init and INI letter tools but no password change or key
			// export.
			if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
			{
				_AddSyncTanGeneratorTool();
			}
			
			// None and KeyFile add the same password tool; SmartCard does not.
			if (m_nSecMediaType == OnlineContactSecurityMediaType.None || m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
			{
				AddChangePasswordTool();
			}

			if (m_nSecMediaType == OnlineContactSecurityMediaType.None || m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile ||
				m_nSecMediaType == OnlineContactSecurityMediaType.SmartCard)
			{
				AddInitTool();
				AddIniLetterTool();
			}
			
			if (m_nSecMediaType == OnlineContactSecurityMediaType.None || m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
			{
				AddExportKeysTool();
			}
		}


		//---------------------------------------------------------------
		private void BankCodeTextComp_TextChanged(object aSender, EventArgs e)
		{
			// Labels are adjusted only for a code the model accepts as a German bank code, so
			// partial input keeps the current labels, while revalidation runs on every keystroke.
			if (Galvira.FinModel.Model.IsValidGermanBankCode(m_aBankCodeTextComp.Text))
			{
				_AdjustToBankCode();
			}

			FormRevalidateComponents();
		}


		//---------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			// The base fills the title, name, password and sync tool state before the
			// FinTS-specific fields are set.
			base.OnFormFillIn(aObject);

			OnlineContactFinTS aContact = (OnlineContactFinTS)aObject;
			FinContact aFinContact = aContact.FinContact;

			// List available security profiles
			FinSecurityProfile[] aProfiles = _DetermineAvailableProfiles(aContact);
			// The list from _DetermineAvailableProfiles always contains the contact's current
			// profile, so setting Text to that profile finds a matching entry.
			m_aKeyProfileSelectorComp.SetObjects(aProfiles);
			m_aKeyProfileSelectorComp.Text = aFinContact.SecurityProfile.ToString();

			//-----------------------------------------------------------
			switch (m_nSecMediaType)
			{
				// Each case sets every media control's visibility explicitly; an unknown type
				// hides them all and leaves the profile selector disabled, so its value is never
				// read out.
				case OnlineContactSecurityMediaType.TanList:
				{
					m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_PinTanSubHeader");
					m_aTanProcSelectorComp.Visible = true;
					m_aTanMediaNameSelectorComp.Visible = true;
					m_aKeyFileSelectorComp.Visible = false;
					m_aKeyProfileSelectorComp.Visible = false;
					break;
				}

				case OnlineContactSecurityMediaType.KeyFile:
				{
					m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_KeyFileSubHeader");
					m_aTanProcSelectorComp.Visible = false;
					m_aTanMediaNameSelectorComp.Visible = false;
					m_aKeyFileSelectorComp.Visible = true;
					m_aKeyProfileSelectorComp.Visible = true;
					m_aKeyProfileSelectorComp.Enabled = true;					
					break;
				}

				case OnlineContactSecurityMediaType.SmartCard:
				{
					m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_SmartCardSubHeader");
					m_aTanProcSelectorComp.Visible = false;
					m_aTanMediaNameSelectorComp.Visible = false;
					m_aKeyFileSelectorComp.Visible = false;
					m_aKeyProfileSelectorComp.Visible = true;
					m_aKeyProfileSelectorComp.Enabled = true;
					break;
				}

				case OnlineContactSecurityMediaType.None:
				{
					m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_VoidSubHeader");
					m_aTanProcSelectorComp.Visible = false;
					m_aTanMediaNameSelectorComp.Visible = false;
					m_aKeyFileSelectorComp.Visible = false;
					m_aKeyProfileSelectorComp.Visible = true;
					m_aKeyProfileSelectorComp.Enabled = true;
					break;
				}

				default:
				{
					m_aTanProcSelectorComp.Visible = false;
					m_aTanMediaNameSelectorComp.Visible = false;
					m_aKeyFileSelectorComp.Visible = false;
					m_aKeyProfileSelectorComp.Visible = false;
					break;
				}
			}

			//-----------------------------------------------------------
			m_aBankCodeTextComp.Text = aContact.BankCode;
			m_aUserIDTextComp.Text = aContact.UserID;
			m_aCustIDTextComp.Text = aContact.CustomerID;
			m_aCommAddressTextComp.Text = aContact.Internet;
			// The address is always shown and validated, but it is editable only for expert-mode
			// contacts.
			m_aCommAddressTextComp.Enabled = aContact.ExpertModeContact;

			//-----------------------------------------------------------
			if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
			{
				String sTanProcID = aContact.TanProcedure;
				// The list is filled before the selection is made, so a stored procedure that is
				// missing from the supported list is appended first and can then be selected.
				_PopulateTanProcs(aContact, sTanProcID);
				m_aTanProcSelectorComp.SelectedObject = sTanProcID;

				m_aTanMediaNameSelectorComp.SetObjects(aContact.FinContact.TanMedias);
				// The media name is set as text, so a stored name that is not among TanMedias is
				// still shown.
				m_aTanMediaNameSelectorComp.Text = aContact.SecurityMediaID;
			}
			if (m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
			{
				m_aKeyFileSelectorComp.FilePath = aContact.SecurityMediaID;
			}

			//-----------------------------------------------------------
			m_aPreferSwiftCheckBoxComp.Checked = aContact.PreferMT940;
			m_aPreferHKEKACheckBoxComp.Checked = aContact.PreferHKEKA;
			
			m_aHvbDistOrderCheckBox.Checked = aContact.HvbDistOrder;

			//-----------------------------------------------------------
			_AdjustToBankCode();
		}


		//---------------------------------------------------------------
		protected override void OnFormReadOut(object aObject)
		{
			// The base runs last, so its closing contacts FireChanged call happens after all FinTS
			// fields have been written.
			OnlineContactFinTS aContact = (OnlineContactFinTS)aObject;
			FinContact aFinContact = aContact.FinContact;

			//-----------------------------------------------------------
			aContact.BankCode = m_aBankCodeTextComp.Text;
			aContact.UserID = m_aUserIDTextComp.Text;

			aContact.CustomerID = m_aCustIDTextComp.Text;
			// Version is always overwritten with this fixed value, whatever was stored before.
			aContact.Version = 300;

			//-----------------------------------------------------------
			aContact.Internet = Model.Trim(m_aCommAddressTextComp.Text);

			//-----------------------------------------------------------
			if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
			{
				// The selected object can be null, which is the code of the classic TAN entry
				// added by _PopulateTanProcs.
				aContact.TanProcedure = (string)m_aTanProcSelectorComp.SelectedObject;
				aContact.SecurityMediaID = Model.Trim(m_aTanMediaNameSelectorComp.Text);
			}

			if (m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile )
			{
				aContact.SecurityMediaID = m_aKeyFileSelectorComp.FilePath;
			}

			// Only KeyFile, SmartCard and None panels enable the profile selector in OnFormFillIn.
			// Pin and unknown types keep the stored profile untouched.
			if (m_aKeyProfileSelectorComp.Enabled)
			{
				// Because of the as cast, a missing selection leaves the stored code and version
				// unchanged instead of throwing.
				FinSecurityProfile aProfile = m_aKeyProfileSelectorComp.SelectedObject as FinSecurityProfile;
				if (aProfile != null)
				{
					aFinContact.SecurityProcCode = aProfile.SecurityProcCode;
					aFinContact.SecurityProcVersion = aProfile.SecurityProcVersion;
				}
			}

			//-----------------------------------------------------------
			aContact.PreferMT940 = m_aPreferSwiftCheckBoxComp.Checked;
			aContact.PreferHKEKA = m_aPreferHKEKACheckBoxComp.Checked;

			// When the bank code hides the checkbox, the flag is stored as false even if the box
			// was checked.
			aContact.HvbDistOrder = m_aHvbDistOrderCheckBox.Visible && m_aHvbDistOrderCheckBox.Checked;

			//-----------------------------------------------------------
			base.OnFormReadOut(aObject); // do base last
		}


		//---------------------------------------------------------------
		protected override string OnFormValidate(object aObject)
		{
			// The base name checks come first, the FinTS checks run only if those pass, and only
			// the first error found is returned.
			String sError = base.OnFormValidate(aObject);
			if (sError == null)
			{
				// The bank code is checked before the address, so an invalid code hides any
				// address error.
				if (!Model.IsValidGermanBankCode(m_aBankCodeTextComp.Text))
				{
					sError = Txt.Get("ContactFinTSPanel_ErrorBankCode");
				}
				else
				{
					// Check HBCI URL prefix
					string sUrl = Model.Trim(m_aCommAddressTextComp.Text);
					if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
					{
						// For a malformed or relative address the Uri constructor throws, aUri
						// stays null and its scheme is null, so the check below reports the HTTP
						// error.
						Uri aUri = null;
						try
						{
							aUri = new Uri(sUrl);
						}
						catch
						{
						}
						string sScheme = aUri?.Scheme;
						if (sScheme != Uri.UriSchemeHttps &&
							(sScheme != Uri.UriSchemeHttp || (aUri?.Host != "localhost" && aUri?.Host != "127.0.0.1")))
						{
							sError = Txt.Get("ContactFinTSPanel_ErrorHTTPAddress");
						}
					}
					else if (Uri.CheckHostName(sUrl) == UriHostNameType.Unknown)
					{
						sError = Txt.Get("ContactFinTSPanel_ErrorTCPAddress");
					}
				}
			}
			return sError;
		}


		//---------------------------------------------------------------
		private void _AddSyncTanGeneratorTool()
		{
		}


		//---------------------------------------------------------------
		private void _PopulateTanProcs(OnlineContactFinTS aContact, String sTanProcID)
		{
			// Builds parallel lists for the selector, in which index i of each list describes the
			// same procedure.
			List<String> aTanProcCodes = new List<String>();
			List<String> aTanProcNames = new List<String>();
			// When the contact reports no supported procedures, a single classic TAN entry with a
			// null code is offered.
			if (aContact.GetSupportedTanProcedures(aTanProcCodes, aTanProcNames) == 0) // en-clair TAN
			{
				aTanProcCodes.Add(null);
				aTanProcNames.Add(Txt.Get("ContactFinTSPanel_ClassicTAN"));
			}

			// Keep a procedure that is not among the supported ones
			if (sTanProcID != null && !aTanProcCodes.Contains(sTanProcID))
			{
				// The ID doubles as its own display name, since no name is known for it.
				aTanProcCodes.Add(sTanProcID);
				aTanProcNames.Add(sTanProcID);
			}

			// Only the names are displayed; the codes are what SelectedObject returns and what
			// OnFormFillIn selects by.
			m_aTanProcSelectorComp.SetItems(aTanProcNames.ToArray(), (object[])aTanProcCodes.ToArray());
		}


		//---------------------------------------------------------------
		private void _AdjustToBankCode()
		{
			// Advice and labels are reset to their defaults first, so switching from a bank with
			// custom labels to one without leaves no stale text.
			String sBankCode = m_aBankCodeTextComp.Text;

			//-----------------------------------------------------------
			// hvbPIN only available in HVB mode
			m_aHvbDistOrderCheckBox.Visible = ModelOEM.Business && 
				(sBankCode == "70020270" || sBankCode == "36020030");			
			
			//-----------------------------------------------------------
			m_aAdviceComp.Text = Txt.Get("ContactFinTSPanel_Advice");
			m_aUserIDTextComp.Label = Txt.Get("ContactFinTSPanel_UserIDLabel");
			m_aCustIDTextComp.Label = Txt.Get("ContactFinTSPanel_CustIDLabel");
			// Bank info lookups apply only to TanList contacts; all other media keep the default
			// texts.
			if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
			{
				// If the bank code matches any bank on the current list then use its labels.
				SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo("DE", sBankCode);
				if (aBankInfo != null)
				{
					// Fill in any advice attribute if any
					String sAttrText = aBankInfo.GetAttribute("FinAdvice");
					if (sAttrText != null)
					{
						m_aAdviceComp.Text = sAttrText;
					}
					else
					{
						m_aAdviceComp.Text = Txt.Get("ContactFinTSPanel_Advice");
					}

					// Fill in any user label attribute if any
					String sAttrUserLabel = aBankInfo.GetAttribute("FinUserLabel");
					if (sAttrUserLabel != null)
					{
						m_aUserIDTextComp.Label = sAttrUserLabel;
					}

					// Fill in any customer ID label attribute if any
					String sAttrCustLabel = aBankInfo.GetAttribute("FinCustLabel");
					if (sAttrCustLabel != null)
					{
						m_aCustIDTextComp.Label = sAttrCustLabel;
					}
				}
			}
		}


		//---------------------------------------------------------------
		private FinSecurityProfile[] _DetermineAvailableProfiles(OnlineContactFinTS aContact)
		{
			// Offers the profiles that both the bank parameters and the security medium support;
			// if only one source is present its list is used alone, and if neither is, the list
			// starts empty.
			FinContact aFinContact = aContact.FinContact;

			List<FinSecurityProfile> aProfiles;
			FinSecurityProfile[] aBPDProfiles = (aFinContact.BPD?.SecurityMethodParam?.SecurityProfiles);
			FinSecurityProfile[] aMediaProfiles = (aFinContact.SecurityMedia?.SecurityProfiles);
			if (aBPDProfiles != null && aMediaProfiles != null)
			{
				// Intersect keeps the order of the BPD list and drops duplicates, judged by
				// FinSecurityProfile equality.
				aProfiles = new List<FinSecurityProfile>(aBPDProfiles.Intersect(aMediaProfiles));
			}
			else if (aBPDProfiles != null)
			{
				aProfiles = new List<FinSecurityProfile>(aBPDProfiles);
			}
			else if (aMediaProfiles != null)
			{
				aProfiles = new List<FinSecurityProfile>(aMediaProfiles);
			}
			else
			{
				aProfiles = new List<FinSecurityProfile>();
			}

			// The contact's current profile is appended when absent, so the selector can show it
			// even when neither source lists it.
			if (!aProfiles.Contains(aFinContact.SecurityProfile))
			{
				aProfiles.Add(aFinContact.SecurityProfile);
			}

			//-----------------------------------------------------------
			return aProfiles.ToArray();
		}


		//---------------------------------------------------------------
		readonly OnlineContactSecurityMediaType m_nSecMediaType;

		//---------------------------------------------------------------
		// UI
		FormComponent m_aAdviceComp;
		FormTextComponent m_aBankCodeTextComp;
		FormTextComponent m_aUserIDTextComp;
		FormTextComponent m_aCustIDTextComp;

		FormComponent m_aBankHeaderComp;
		FormSelectorComponent m_aTanProcSelectorComp;
		FormSelectorComponent m_aTanMediaNameSelectorComp;
		FormFilePickerComponent m_aKeyFileSelectorComp;
		FormSelectorComponent m_aKeyProfileSelectorComp;
		FormTextComponent m_aCommAddressTextComp;

		FormCheckBoxComponent m_aPreferSwiftCheckBoxComp;
		FormCheckBoxComponent m_aPreferHKEKACheckBoxComp;
		FormCheckBoxComponent m_aHvbDistOrderCheckBox;
	}

	#endregion // ContactFinTSPanel	
}
