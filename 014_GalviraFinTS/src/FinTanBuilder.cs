using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// Factory-Objekt zur Erzeugung von Auftragsobjekten, mit denen Transaktionsnummern im
	/// bestehenden TAN-Verfahren angefordert werden können.
	/// <para>Mehr Informationen hierzu finden Sie im Kapitel "TAN-Verfahren" der DFÜ-Spezifikation.</para>
	/// </summary>
	public class FinTanBuilder : FinOrderBuilder
	{
		private List<FinTanProcessParameters> m_vTanProcessParameters;

		#region Construction...
		internal FinTanBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			m_vTanProcessParameters = new List<FinTanProcessParameters>();
			// Segment versions are listed newest first, so when two versions advertise the same
			// TAN method, the entry from the newer version is the one kept in the list.
			FinOrderSegmentInfo[] vSegmentInfos = {
				new FinOrderSegmentInfo("HKTAN", "HITANS", 7, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 6, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 5, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 4, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 3, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 2, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 1, 300)
			};
			Init(vSegmentInfos);
			foreach (FinOrderSegmentInfo aSegmentInfo in vSegmentInfos)
			{
				FinSegment aParameterSegment = FindParameterSegment(aSegmentInfo);
				if (aParameterSegment != null)
				{
					int nDEG = aSegmentInfo.ParameterDEG;
					int nBaseGD = 0;
					int nStepGD = 0;
					switch (aParameterSegment.Version)
					{
					case 1:
						nBaseGD = 5;
						nStepGD = 11;
						break;
					case 2:
						nBaseGD = 4;
						nStepGD = 15;
						break;
					case 3:
						nBaseGD = 4;
						nStepGD = 18;
						break;
					case 4:
					case 5:
						nBaseGD = 4;
						nStepGD = 22;
						break;
					case 6:
						nBaseGD = 4;
						nStepGD = 21;
						break;
					case 7:
						nBaseGD = 4;
						nStepGD = 26;
						// For this bank code, a version 7 parameter block whose length fits a
						// whole number of 21-element entries after the first 3 elements is read
						// with the version 6 stride. For example, a MaxGD of 66 gives (66 - 3) %
						// 21 == 0, which means three entries.
						if (aContact.BankCode == "50010700" && ((aParameterSegment.MaxGD(nDEG) - 3) % 21) == 0)
						{
							nStepGD = 21;
						}
						break;
					}
					// Walks the repeated per-method groups in the parameter DEG. Each pass starts
					// at nBaseGD and then advances by the per-version stride, so the stride must
					// match the element count that _GetTanProcessParameters reads for that
					// version.
					while (nBaseGD <= aParameterSegment.MaxGD(nDEG))
					{
						FinTanProcessParameters aTanProc = _GetTanProcessParameters(aParameterSegment, nDEG, nBaseGD, nStepGD);
						// A null result means either an unknown TanProcess code or a group that
						// starts past the last element. Both are skipped without ending the loop.
						if (aTanProc != null)
						{
							bool fAdd = true;
							# region Only add TAN process to list if the same TAN process isn't already in the list...
							foreach (FinTanProcessParameters iterTanProc in m_vTanProcessParameters)
							{
								// Duplicates are detected by security function plus a
								// case-insensitive technical identification, not by segment
								// version.
								if (iterTanProc.SecurityFunction == aTanProc.SecurityFunction &&
									string.Compare(iterTanProc.TechnicalIdentification, aTanProc.TechnicalIdentification, true) == 0)
								{
									fAdd = false;
									break;
								}
							}
							#endregion
							if (fAdd)
							{
								m_vTanProcessParameters.Add(aTanProc);
							}
						}
						nBaseGD += nStepGD;
					}
				}
			}
		}
		#endregion

		#region Public members...
		public bool SingleStepTanAllowed
		{
			get { return GetBoolParameter(1); }
		}

		/// <summary>
		/// Mehrfach-TAN Orders erlaubt?
		/// </summary>
		public bool MultipleTanOrdersAllowed
		{
			get { return GetBoolParameter(2); }
		}

		public FinHash OrderHashMode
		{
			get { return _GetOrderHashMode(GetIntegerParameter(3)); }
		}

		/// <summary>
		/// Profil für Banksignatur (nur bei Segmentversion 1, sonst 0)
		/// </summary>
		public int BankSignatureProfile
		{
			// Only segment version 1 carries this parameter, so every other version reports 0.
			get { return SegmentVersion == 1 ? GetIntegerParameter(4) : 0; }
		}

		/// <summary>
		/// Returns true if the TAN process for the specified SCA <paramref name="nSecurityFunction" /> is integrated in HKTAN and does not need to be separately initialized.
		/// </summary>
		/// <param name="nSecurityFunction">the SCA security function (900 ... 998)</param>
		/// <returns>true if the TAN process for the specified SCA <paramref name="nSecurityFunction" /> is integrated in HKTAN</returns>
		public bool SupportsSCA(int nSecurityFunction)
		{
			// Only 0 to 999 are accepted. Values outside 900 to 998 are in range but are never
			// reported as SCA.
			if (nSecurityFunction < 0 || nSecurityFunction >= 1000)
			{
				throw new ArgumentOutOfRangeException();
			}
			bool fSupportsSCA = false;
			if (nSecurityFunction >= 900 && nSecurityFunction < 999)
			{
				FinTanProcessParameters aTanProc = FindTanProcessParameters(nSecurityFunction);
				// The method counts as integrated in HKTAN only when its parameters came from
				// HITANS version 6 or later.
				if (aTanProc != null && aTanProc.SegmentVersion >= 6)
				{
					fSupportsSCA = true;
				}
			}
			return fSupportsSCA;
		}

		/// <summary>
		/// Returns the first <see cref="FinTanProcessParameters" /> object found for the specified SCA SecurityFunction, or null if no object was found.
		/// </summary>
		/// <param name="nSecurityFunction">the SCA security function (900 ... 998)</param>
		/// <returns>the TanProcParam object found</returns>
		public FinTanProcessParameters FindTanProcessParameters(int nSecurityFunction)
		{
			if (nSecurityFunction < 0 || nSecurityFunction >= 1000)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Returns the first match in list order. Because the list is filled newest version
			// first, this favours the newest segment version.
			foreach (FinTanProcessParameters aTanProc in m_vTanProcessParameters)
			{
				if (aTanProc.SecurityFunction == nSecurityFunction)
				{
					return aTanProc;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first <see cref="FinTanProcessParameters" /> object found for the specified TechnicalIdentification, or null if no object was found.
		/// </summary>
		/// <param name="sTechnicalIdentification">the TechnicalIdentification of the <see cref="FinTanProcessParameters" /> object to look for</param>
		/// <param name="fIgnoreCase">specifies whether a case-insensitive search is performed</param>
		/// <returns>the TanProcParam object found</returns>
		public FinTanProcessParameters FindTanProcessParameters(string sTechnicalIdentification, bool fIgnoreCase)
		{
			if (sTechnicalIdentification == null)
			{
				throw new ArgumentNullException();
			}
			if (sTechnicalIdentification.Length == 0)
			{
				throw new ArgumentException();
			}
			foreach (FinTanProcessParameters aTanProc in m_vTanProcessParameters)
			{
				if (string.Compare(aTanProc.TechnicalIdentification, sTechnicalIdentification, fIgnoreCase) == 0)
				{
					return aTanProc;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the tan process parameters addressed by index.
		/// </summary>
		/// <param name="i">the index of the requested FinTanProcessParameters object; indexing starts with 1</param>
		/// <returns>the requested FinTanProcessParameters object</returns>
		public FinTanProcessParameters GetTanProcessParameters(int i)
		{
			if (i < 1)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Callers pass 1-based indexes. Any index above TanProcessCount returns null rather
			// than throwing.
			i = i - 1;	// indexing starts with 1
			if (i >= m_vTanProcessParameters.Count)
			{
				return null;
			}
			return m_vTanProcessParameters[i];
		}

		/// <summary>
		/// Returns the number of tan procedures available via the <see cref="GetTanProcessParameters" /> method.
		/// </summary>
		public int TanProcessCount
		{
			get { return m_vTanProcessParameters.Count; }
		}

		/// <summary>
		/// Erzeugt ein FinTan Objekt für einen Schritt des TAN-Prozesses.
		/// <para>Mehr Informationen hierzu finden Sie im Kapitel "TAN-Verfahren" der DFÜ-Spezifikation.</para>
		/// </summary>
		/// <param name="aTanProc">Informationen über das eingesetzte PIN/TAN Verfahren, oder null.</param>
		/// <param name="aAssocOrder">Der zugehörige Auftrag, oder null.</param>
		/// <param name="nTanProcessStep">Schritt im PIN/TAN Prozess.</param>
		/// <param name="aTanInfo">Information über den Auftrag im TAN-Prozess.</param>
		/// <param name="fMoreTansFollow">Gibt an, ob weitere TANs folgen.</param>
		/// <returns>Ein FinTan Objekt</returns>
		public FinTan Build(FinTanProcessParameters aTanProc, FinOrder aAssocOrder, FinTanProcessStep nTanProcessStep, FinTanInfo aTanInfo, bool fMoreTansFollow)
		{
			return InternalBuild(aTanProc, aAssocOrder, nTanProcessStep, aTanInfo, fMoreTansFollow, SepaDomesticAcctAllowed);
		}
		#endregion

		/// <summary>
		/// This is the hash placed in step 1 when no TAN method parameters are given. It is shared,
		/// so it must not be modified.
		/// </summary>
		internal static readonly byte[/*8*/] ORDERSEGMENTHASHDEFAULTVALUE = new byte[8];	// 8 bytes zero initialized binary data

		/// <summary>
		/// Creates a FinTan object for a specific step in the TAN process. See also FinTanBuilder.Build().<para/>
		/// Params see FinTanBuilder.Build(), but:
		/// </summary>
		/// <param name="fSepaDomesticAcctAllowed">True, if OrderingAcct may be a SepaDomesticAcct.</param>
		internal static FinTan InternalBuild(FinTanProcessParameters aTanProc, FinOrder aAssocOrder, FinTanProcessStep nTanProcessStep, FinTanInfo aTanInfo, bool fMoreTansFollow, bool fSepaDomesticAcctAllowed)
		{
			if (!nTanProcessStep.IsValid())
			{
				throw new ArgumentException();
			}
			if (aTanInfo == null)
			{
				throw new ArgumentNullException();
			}
			int nSegmentVersion;
			if (aTanProc != null)
			{
				nSegmentVersion = aTanProc.SegmentVersion;
			}
			else
			{
				// Without method parameters, the version has to come from the TAN info, for
				// example one restored from XML.
				nSegmentVersion = aTanInfo.TanSegmentVersion;
			}
			if (nSegmentVersion == 0)
			{
				// invalid HKTAN version
				throw new ArgumentException();
			}
			FinSegment aHKTAN = new FinSegment("HKTAN", nSegmentVersion);
			// i is the data element group number inside HKTAN. Every branch below must increment
			// it even when nothing is written, so that later groups keep their positions.
			int i = 2;

			// elementary data group 'TanProzess'
			FinTanProcessStepExtensions.SetTanProcessStep(aHKTAN, i, 1, nTanProcessStep);
			i++;
			if (nSegmentVersion >= 5)
			{
				// The order segment type is sent in step 1, and from version 6 also in step 4.
				if (nTanProcessStep == FinTanProcessStep.Step1 || (nSegmentVersion >= 6 && nTanProcessStep == FinTanProcessStep.Step4))
				{
					string sOrderSegmentType = aTanInfo.OrderSegmentType;
					if (sOrderSegmentType == null && aAssocOrder != null)
					{
						sOrderSegmentType = aAssocOrder.OrderType;
					}
					if (sOrderSegmentType == null)
					{
						throw new ArgumentException("OrderSegmentType in TanInfo required!");
					}
					aHKTAN.SetStringElement(i, 1, sOrderSegmentType);
				}
				i++;
				if (nTanProcessStep == FinTanProcessStep.Step1 && aAssocOrder != null && aAssocOrder.OrderAcct != null && aTanProc != null && aTanProc.OrderingAcctReqd)
				{
					aHKTAN.SetIntlAccount(i, 1, aAssocOrder.OrderAcct, fSepaDomesticAcctAllowed);
				}
				i++;
			}
			if (nTanProcessStep == FinTanProcessStep.Step1)
			{
				if (aTanProc != null)
				{
					// elementary data group 'OrderHash':
					if (aTanProc.OrderHashMode != FinHash.None)
					{
						// A hash that is computed here is stored back into aTanInfo, so later
						// steps and the persisted info reuse the same value.
						if (aTanInfo.OrderSegmentHash == null && aAssocOrder != null)
						{
							aTanInfo.OrderSegmentHash = aAssocOrder.ComputeOrderHash(aTanProc);
						}
						if (aTanInfo.OrderSegmentHash != null)
						{
							aHKTAN.SetBinaryElement(i, 1, aTanInfo.OrderSegmentHash);
						}
					}
				}
				else
				{
					aHKTAN.SetBinaryElement(i, 1, ORDERSEGMENTHASHDEFAULTVALUE);
				}
			}
			i++;

			if (nTanProcessStep == FinTanProcessStep.Step2 || nTanProcessStep == FinTanProcessStep.Step3 || nTanProcessStep == FinTanProcessStep.Status)
			{
				aHKTAN.SetStringElement(i, 1, aTanInfo.OrderRef);
			}
			i++;
			// The TAN list number group exists only before version 6, so from version 6 on no slot
			// is reserved for it.
			if (nSegmentVersion < 6)
			{
				if (aTanProc != null && aTanProc.TanListNoReqd && aTanInfo.TanListNumber != null)
				{
					aHKTAN.SetStringElement(i, 1, aTanInfo.TanListNumber);
				}
				i++;
			}
			if (nTanProcessStep == FinTanProcessStep.Step1 || nTanProcessStep == FinTanProcessStep.Step2 || nTanProcessStep == FinTanProcessStep.Status)
			{
				aHKTAN.SetBoolElement(i, 1, fMoreTansFollow);
			}
			i++;
			if (nSegmentVersion == 1)
			{
				if (nTanProcessStep == FinTanProcessStep.Step1 && aTanInfo.TanExtraInfo != null)
				{
					aHKTAN.SetStringElement(i, 1, aTanInfo.TanExtraInfo);
				}
				i++;
			}
			if (nSegmentVersion > 1)
			{
				// Skips a group that is never filled here.
				i++;
				if (nSegmentVersion >= 4)
				{
					if (nTanProcessStep == FinTanProcessStep.Step1 || nTanProcessStep == FinTanProcessStep.Step3 || nTanProcessStep == FinTanProcessStep.Step4)
					{
						if (aTanProc != null && aTanProc.SmsChargingAcctReqd && aTanInfo.SmsChargingAcct != null)
						{
							aHKTAN.SetIntlAccount(i, 1, aTanInfo.SmsChargingAcct, fSepaDomesticAcctAllowed);
						}
					}
					i++;
				}
				if (nTanProcessStep == FinTanProcessStep.Step1)
				{
					// A value of -1 means no challenge class is written. 99 is used when no order
					// is available, or when no method parameters are given.
					int nChallengeClass = -1;
					if (aTanProc != null)
					{
						if (aTanProc.ChallengeClassReqd)
						{
							if (aAssocOrder != null)
							{
								if (nSegmentVersion >= 5)
								{
									nChallengeClass = aAssocOrder.OrderVisualizationClass;
								}
								else
								{
									nChallengeClass = aAssocOrder.OrderChallengeClass;
								}
							}
							else
							{
								nChallengeClass = 99;
							}
						}
					}
					else
					{
						nChallengeClass = 99;
					}
					if (nChallengeClass >= 0)
					{
						aHKTAN.SetIntegerElement(i, 1, nChallengeClass);
					}
					i++;
					if (aAssocOrder != null)
					{
						_SetChallengeParameters(aHKTAN, i, aTanProc, aAssocOrder);
					}
					i++;
				}
				else
				{
					// Skips both the challenge class group and the challenge parameter group,
					// keeping later positions aligned.
					i += 2;
				}

				if (nSegmentVersion >= 3)
				{
					if (nTanProcessStep == FinTanProcessStep.Step1 || nTanProcessStep == FinTanProcessStep.Step3 || nTanProcessStep == FinTanProcessStep.Step4)
					{
						if (aTanProc != null && aTanProc.TanMediaNameReqd > 0)
						{
							string sTanMediaName = aTanInfo.TanMediaName;
							// When a media name is mandatory (value 2) but none is given, a fixed
							// placeholder name is sent.
							if (string.IsNullOrEmpty(sTanMediaName) && aTanProc.TanMediaNameReqd == 2)
							{
								sTanMediaName = "Galvira";
							}
							if (!string.IsNullOrEmpty(sTanMediaName))
							{
								aHKTAN.SetStringElement(i, 1, sTanMediaName);
							}
						}
					}
					i++;
				}
				if (nSegmentVersion >= 6)
				{
					// Reserves the trailing group that exists from version 6 on.
					i++;
				}
			}
			return new FinTan(aAssocOrder, nTanProcessStep, aHKTAN, aTanProc);
		}

		/// <summary>
		/// Setzt die Challenge-Parameter des zugehörigen Auftrages in das HKTAN-Segment.
		/// </summary>
		private static void _SetChallengeParameters(FinSegment aHKTAN, int nDEG, FinTanProcessParameters aTanProc, FinOrder aAssocOrder)
		{
			int nSegmentVersion = aHKTAN.Version;
			int nBaseDEG = 1;
			if (nSegmentVersion >= 5)
			{
				// From version 5 on the order's visualization parameters fill consecutive slots. Null
				// entries are left empty but still take up a position.
				FinDataElement[] vOrderParams = aAssocOrder.GetOrderVisualizationParameters();
				foreach (FinDataElement aParamElement in vOrderParams)
				{
					if (aParamElement != null)
					{
						aHKTAN.SetDataElement(nDEG, nBaseDEG, aParamElement);
					}
					nBaseDEG++;
				}
				return;
			}
			else if (nSegmentVersion == 3 || nSegmentVersion == 4)
			{
				// In versions 3 and 4 the order type comes first within the challenge group.
				aHKTAN.SetStringElement(nDEG, nBaseDEG, aAssocOrder.OrderType);
				nBaseDEG++;
			}
			
			string sOrderChallengeParameter = aAssocOrder.OrderChallengeParameter;
			if (sOrderChallengeParameter != null)
			{
				aHKTAN.SetStringElement(nDEG, nBaseDEG, sOrderChallengeParameter);
				nBaseDEG++;
			}
			if (aTanProc.ChallengeAmountReqd)
			{
				if (!aAssocOrder.OrderAmount.IsNull)
				{
					aHKTAN.SetAmount(nDEG, nBaseDEG, aAssocOrder.OrderAmount);
				}
			}
		}

		private static FinTanProcessParameters _GetTanProcessParameters(FinSegment aHITANS, int nDEG, int nBaseGD, int nStepGD)
		{
			// Older segment versions can leave fewer elements than one stride at the end, so a
			// group that starts beyond MaxGD yields no entry.
			if (nBaseGD > aHITANS.MaxGD(nDEG))
			{
				// in case segment version is older, nStepGD can be larger than remaining fields...
				return null;
			}
			int nSegmentVersion = aHITANS.Version;
			FinTanProcessParameters aTanProc = new FinTanProcessParameters();
			aTanProc.SegmentVersion = nSegmentVersion;
			aTanProc.MultipleTanOrdersAllowed = aHITANS.GetBoolElement(5, 2);
			aTanProc.OrderHashMode = _GetOrderHashMode(aHITANS.GetIntegerElement(5, 3));
			// Each read advances nBaseGD. The read order must match the element layout for each
			// version, otherwise every later field shifts.
			aTanProc.SecurityFunction = aHITANS.GetIntegerElement(nDEG, nBaseGD++);
			string sTanProcess = aHITANS.GetStringElement(nDEG, nBaseGD++);
			switch (sTanProcess)
			{
			case "1": aTanProc.TanProcess = 1; break;
			case "2": aTanProc.TanProcess = 2; break;
			// The code "S" is handled like process 2.
			case "S": aTanProc.TanProcess = 2; break;
			default: return null;
			}

			aTanProc.TechnicalIdentification = aHITANS.GetStringElement(nDEG, nBaseGD++);

			if (nSegmentVersion >= 4)
			{
				aTanProc.ZkaTanProc = aHITANS.GetStringElement(nDEG, nBaseGD++);
				aTanProc.ZkaTanProcVersion = aHITANS.GetStringElement(nDEG, nBaseGD++);
			}

			aTanProc.Name = aHITANS.GetStringElement(nDEG, nBaseGD++);
			aTanProc.MaxTanLength = aHITANS.GetIntegerElement(nDEG, nBaseGD++);
			aTanProc.TanFormat = aHITANS.GetIntegerElement(nDEG, nBaseGD++);
			aTanProc.ChallengeLabel = aHITANS.GetStringElement(nDEG, nBaseGD++);
			aTanProc.MaxChallengeLength = aHITANS.GetIntegerElement(nDEG, nBaseGD++);

			if (nSegmentVersion < 6)
			{
				aTanProc.ActiveTanListCount = aHITANS.GetIntegerElement(nDEG, nBaseGD++);
			}
			aTanProc.MultiTanAllowed = aHITANS.GetBoolElement(nDEG, nBaseGD++);
			if (nSegmentVersion == 1)
			{
				// Version 1 ends at this element, so nBaseGD is not advanced here.
				aTanProc.PostponedTanAllowed = aHITANS.GetBoolElement(nDEG, nBaseGD);
			}
			else // version == 2+
			{
				aTanProc.PostponedTanAllowed = aHITANS.GetBoolElement(nDEG, nBaseGD++);

				if (nSegmentVersion < 6)
				{
					aTanProc.TanListNoReqd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				}

				aTanProc.CancelOrderAllowed = aHITANS.GetBoolElement(nDEG, nBaseGD++);

				if (nSegmentVersion == 4)
				{
					aTanProc.SmsChargingAcctReqd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				}
				else if (nSegmentVersion >= 5)
				{
					aTanProc.SmsChargingAcctReqd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				}
				if (nSegmentVersion >= 5)
				{
					aTanProc.OrderingAcctReqd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				}
				aTanProc.ChallengeClassReqd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				
				if (nSegmentVersion < 5)
				{
					aTanProc.ChallengeAmountReqd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				}

				if (nSegmentVersion >= 4)
				{
					aTanProc.ChallengeStructd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				}
				if (nSegmentVersion >= 3)
				{
					aTanProc.TanMediaInitMode = aHITANS.GetStringElement(nDEG, nBaseGD++);
					aTanProc.TanMediaNameReqd = aHITANS.GetIntegerElement(nDEG, nBaseGD++);

					if (nSegmentVersion >= 6)
					{
						aTanProc.ResponseHHDUCReqd = aHITANS.GetBoolElement(nDEG, nBaseGD++);
					}
					aTanProc.ActiveTanMediaCount = aHITANS.GetOptionalIntegerElement(nDEG, nBaseGD++);
				}

				// Without the decoupled elements, a version 7 entry uses a stride of 21. Reading
				// them anyway would consume elements that belong to the next method.
				if (nSegmentVersion >= 7 && nStepGD >= 26)	// nStepGD < 26 means the decoupled elements are not present
				{
					aTanProc.DecoupledMaxPollsAllowed = aHITANS.GetIntegerElement(nDEG, nBaseGD++);

					aTanProc.DecoupledMinSecondsBeforePolling = aHITANS.GetIntegerElement(nDEG, nBaseGD++);

					aTanProc.DecoupledMinSecondsBetweenPolls = aHITANS.GetIntegerElement(nDEG, nBaseGD++);

					aTanProc.DecoupledManualConfirmationPossible = aHITANS.GetBoolElement(nDEG, nBaseGD++);
					
					aTanProc.DecoupledPollingAllowed = aHITANS.GetBoolElement(nDEG, nBaseGD++);
				}
			}
			return aTanProc;
		}

		private static FinHash _GetOrderHashMode(int n)
		{
			switch (n)
			{
			case 0: return FinHash.None;
			case 1: return FinHash.RipeMD160;
			case 2: return FinHash.Sha1;
			// Any unrecognised code falls back to RipeMD160.
			default: return FinHash.RipeMD160;
			}
		}
	} // class FinTanBuilder
}
