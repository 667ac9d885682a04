using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Galvira.AppBase;
using Galvira.Crypto;
using Galvira.FinTS;

// ReSharper disable InconsistentNaming

namespace Galvira.FinModel
{
	/// <summary>
	/// TraceDaten
	/// </summary>
	public class OnlineTraceData
	{
		/// <summary>
		/// Konstuktor
		/// </summary>
		public OnlineTraceData(string sTraceText, OnlineDocketItems vDocketItems)
		{
			m_sTraceText = sTraceText;
			m_vDocketItems = vDocketItems;
		}

		/// <summary>
		/// Trace Text
		/// </summary>
		public string TraceText
		{
			get { return m_sTraceText; }
		}

		/// <summary>
		/// Trace Text in Bin&#228;rcodierung (UTF-8)
		/// </summary>
		public byte[] TraceBinary
		{
			// Encoded on every access, so each call returns a new array. GetBytes emits no BOM.
			get { return OnlineTrace.TraceEncoding.GetBytes(m_sTraceText); }
		}

		/// <summary>
		/// Docket Items
		/// </summary>
		public OnlineDocketItems DocketItems
		{
			get { return m_vDocketItems; }
		}

		/// <summary>
		/// Online-Trace-Text
		/// </summary>
		private string m_sTraceText;

		/// <summary>
		/// Online-Docket
		/// </summary>
		private OnlineDocketItems m_vDocketItems;
	}

	/// <summary>
	/// Online-Transaktion (Trace)
	/// </summary>
	public class OnlineTrace : ModelObject
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		internal OnlineTrace(Model aModel, DateTime tTimeStamp, string sTitle) : base(aModel)
		{
			// Used for traces created at runtime: there is no transient data, and the docket items
			// are read later from the file.
			m_tTimeStamp = tTimeStamp;
			m_sTitle = sTitle;
			m_nType = OnlineTraceType.OnlineTrace;
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		public OnlineTrace(Model aModel, DateTime tTimeStamp, string sTitle, OnlineTraceData aTraceData,
			OnlineTraceType nType)
			: base(aModel)
		{
			m_tTimeStamp = tTimeStamp;
			m_sTitle = sTitle;
			m_aTraceData = aTraceData;
			m_nType = nType;
		}

		/// <summary>
		/// Bin&#228;r einlesen
		/// </summary>
		internal OnlineTrace(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			// The read order (timestamp, title, file name) must match WriteBin exactly. Type is
			// not persisted, so a trace read back is always OnlineTrace.
			m_tTimeStamp = aBinData.ReadDateTime();
			m_sTitle = aBinData.ReadString();
			m_sFileName = aBinData.ReadString();
			m_nType = OnlineTraceType.OnlineTrace;
		}

		/// <summary>
		/// Bin&#228;r schreiben
		/// </summary>
		internal override void WriteBin(PersistBinData aBinData)
		{
			// Base data comes first, then the same three fields in the order the reading
			// constructor expects.
			base.WriteBin(aBinData);
			aBinData.WriteDateTime(m_tTimeStamp);
			aBinData.WriteString(m_sTitle);
			aBinData.WriteString(m_sFileName);
		}

		/// <summary>
		/// Trace-Encoding (UTF-8 ohne BOM)
		/// </summary>
		public static Encoding TraceEncoding
		{
			get { return g_aTraceEncoding; }
		}

		/// <summary>
		/// Name der Online-Transaktion
		/// </summary>
		public override string Caption
		{
			get { return Txt.Get("OnlineTrace_Caption"); }
		}

		/// <summary>
		/// Typ der Online-Transaktion
		/// </summary>
		public OnlineTraceType Type
		{
			get { return m_nType; }
		}

		/// <summary>
		/// Zeitstempel
		/// </summary>
		public DateTime TimeStamp
		{
			get { return m_tTimeStamp; }
		}

		/// <summary>
		/// Titel
		/// </summary>
		public string Title
		{
			// A null or empty title falls back to the localized "untitled" text.
			get { return String.IsNullOrEmpty(m_sTitle) ? Txt.Get("OnlineTrace_Untitled") : m_sTitle; }
		}

		/// <summary>
		/// Docket-Items
		/// </summary>
		public OnlineDocketItems DocketItems
		{
			get
			{
				// A transient trace answers from its in-memory data. Otherwise the file is parsed
				// once and the result cached. A missing or unreadable file caches an empty list,
				// which is not reloaded later.
				if (m_aTraceData != null)
					return m_aTraceData.DocketItems;

				if (m_vDocketItems == null)
				{
					string sTrace = _Load();
					m_vDocketItems = _ParseDocketItems(sTrace);
				}
				return m_vDocketItems;
			}
		}

		/// <summary>
		/// Lade die Trace-Daten
		/// </summary>
		public OnlineTraceData LoadTraceData()
		{
			if (m_aTraceData != null)
				return m_aTraceData;

			string sTrace = _Load();
			if (m_vDocketItems == null)
				m_vDocketItems = _ParseDocketItems(sTrace);
			return new OnlineTraceData(sTrace, m_vDocketItems);
		}

		/// <summary>
		/// Dateiname des TraceFiles (ohne Pfad)
		/// </summary>
		public string FileName
		{
			get { return m_sFileName; }
			internal set { if (value != m_sFileName) { m_sFileName = value; SetDirty(false); } }
		}

		/// <summary>
		/// Pr&#252;ft, ob TraceFile existiert
		/// </summary>
		internal bool FileExists()
		{
			if (String.IsNullOrEmpty(m_sFileName))
				return false;
			string sPath = OnlineTraces.GetTracePath(m_sFileName, false);
			return String.IsNullOrEmpty(sPath) ? false : File.Exists(sPath);
		}

		/// <summary>
		/// Speichert den Trace im Dateisystem
		/// </summary>
		internal void Save(string sTrace)
		{
			// The first save assigns the name from OID plus ".txt". Later saves overwrite that
			// same file.
			if (String.IsNullOrEmpty(m_sFileName))
				FileName = OID.ToString() + ".txt";

			try
			{
				using (Stream aBase = File.Create(OnlineTraces.GetTracePath(m_sFileName, true)))
				{
					// The innermost writer is disposed first, so buffered text reaches the cipher
					// stream before that stream and the file close. Failures are only logged,
					// never rethrown.
					using (CryOutputStream aCry = new CryOutputStream(aBase, _GetKeys()))
					{
						using (StreamWriter aWriter = new StreamWriter(aCry, g_aTraceEncoding))
						{
							aWriter.Write(sTrace);
						}
					}
				}
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "Save");
			}
		}

		/// <summary>
		/// Text f&#252;r ListView-Eintrag
		/// </summary>
		public override string ListPrimaryText
		{
			get { return Title; }
		}

		/// <summary>
		/// Zweiter Text f&#252;r ListView-Eintrag
		/// </summary>
		public override string ListSecondaryText
		{
			get { return TimeStamp.ToShortDateString() + " " + TimeStamp.ToLongTimeString(); }
		}

		/// <summary>
		/// Vergleicht dieses Objekt mit einem anderen Objekt (IComparable)
		/// </summary>
		public override int CompareTo(object aObject)
		{
			OnlineTrace aCompareTo = aObject as OnlineTrace;
			if (aCompareTo == null)
				return 1;
			else
				return -(m_tTimeStamp.CompareTo(aCompareTo.TimeStamp)); // -: neuestes oben
		}

		/// <summary>
		/// Objekt-Beschreibung
		/// </summary>
		public override string ToString()
		{
			return Title;
		}


		/// <summary>
		/// Trace aus dem Dateisystem lesen
		/// </summary>
		private string _Load()
		{
			// Returns null when there is no file name, no path, no file, or when reading fails
			// (logged).
			string sTrace = null;
			if (m_sFileName != null)
			{
				string sPath = OnlineTraces.GetTracePath(m_sFileName, false);
				if (sPath != null && File.Exists(sPath))
				{
					try
					{
						using (Stream aBase = File.OpenRead(sPath))
						{
							using (CryInputStream aCry = new CryInputStream(aBase, _GetKeys()))
							{
								using (StreamReader aReader = new StreamReader(aCry, g_aTraceEncoding))
								{
									sTrace = aReader.ReadToEnd();
								}
							}
						}
					}
					catch (Exception ex)
					{
						App.Singleton.Logging.Exception(ex, "_Load");
					}
				}
			}
			return sTrace;
		}

		/// <summary>
		/// Online-Docket-Items aus Trace lesen
		/// </summary>
		private static OnlineDocketItems _ParseDocketItems(string sTrace)
		{
			OnlineDocketItems vDocketItems = new OnlineDocketItems();

			if (sTrace != null)
			{
				// Matches lines like "#### X: Y": the icon text runs up to the first colon, and
				// the message runs up to the next carriage return.
				Regex aRegEx = new Regex(@"\#\#\#\# ([^:]+): ([^\r]+)");
			
				for (Match aMatch = aRegEx.Match(sTrace); aMatch.Success; aMatch = aMatch.NextMatch())
				{
					string sIcon = aMatch.Groups[1].Value;
					string sText = aMatch.Groups[2].Value;

					OnlineDocketItem aItem = new OnlineDocketItem();
					aItem.Icon = OnlineDocketIconText.FromString(sIcon);
					aItem.Text = sText;
					vDocketItems.Add(aItem);
				}
			}

			return vDocketItems;
		}

		/// <summary>
		/// Erzeugt den Schl&#252;ssel f&#252;r die Trace-Datei
		/// </summary>
		private byte[] _GetKeys()
		{
			// Zeitstempel dieses Objekts als Grundlage für den Schlüssel
			// 8*4 = 32 Bytes ⇒ 256 Bit
					
			byte[] vKeys = new byte[32];
			// The key depends only on the timestamp. Its 8-byte UTC binary form is repeated four
			// times to fill 32 bytes, so a file decrypts only while the same TimeStamp is stored.
			byte[] vTime = BitConverter.GetBytes(m_tTimeStamp.ToUniversalTime().ToBinary());
			Buffer.BlockCopy(vTime, 0, vKeys, 0, 8);
			Buffer.BlockCopy(vTime, 0, vKeys, 8, 8);
			Buffer.BlockCopy(vTime, 0, vKeys, 16, 8);
			Buffer.BlockCopy(vTime, 0, vKeys, 24, 8);
			return vKeys; 
		}

		/// <summary>
		/// Trace-Encoding (UTF-8 ohne BOM)
		/// </summary>
		private static Encoding g_aTraceEncoding = new UTF8Encoding(false);

		/// <summary>
		/// Zeitstempel
		/// </summary>
		private DateTime m_tTimeStamp;

		/// <summary>
		/// Titel
		/// </summary>
		private string m_sTitle;

		/// <summary>
		/// Dateiname des TraceFiles (ohne Pfad)
		/// </summary>
		private string m_sFileName;

		/// <summary>
		/// Typ des OnlineTraces
		/// </summary>
		private OnlineTraceType m_nType;

		/// <summary>
		/// Docket-Items
		/// </summary>
		private OnlineDocketItems m_vDocketItems;

		/// <summary>
		/// Daten des transienten Traces (oder null)
		/// </summary>
		private OnlineTraceData m_aTraceData;
	}
}
