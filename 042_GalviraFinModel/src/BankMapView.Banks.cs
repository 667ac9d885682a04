/*
 * Keeps two de-duplicated, sorted lists of map locations, one of ATMs and one of bank branches,
 * filled from bundled JSON assets or from asynchronous HTTP searches that a subclass builds and
 * parses. UpdateSearch and UpdateBanks replace the HTTP client and start a request tagged "atms"
 * or "banks". The completion handler decodes the response and passes it to LoadJson, which parses
 * it, filters it and merges it under m_aObjectLock. Newly merged locations of the kind selected by
 * FilterBanks are raised through LocationsFound on the synchronization context captured at
 * construction. SetUserPosition recomputes all distances and resorts both lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Galvira.Json;
using Galvira.Interweb;
using Galvira.AppBase;

namespace Galvira.FinModel
{
public abstract class BaseBankMapView : IDisposable
{

	/// <summary>
	/// Event payload holding only the locations newly added by one load, as the array it was given.
	/// </summary>
	public class BankMapLocationEventArgs : EventArgs
	{
		public BankMapLocation[] Locations;

		public BankMapLocationEventArgs(BankMapLocation[] vLocations)
		{
			Locations = vLocations;
		}
	}

	/// <summary>
	/// True selects bank branches, false selects ATMs, both for BankMapLocations and for which new
	/// entries a load reports.
	/// </summary>
	private bool m_fFilterBanks;
	/// <summary>
	/// Captured in the constructor, so the object must be created on the thread that should receive
	/// LocationsFound; when it is null, events fire on whatever thread loaded the data.
	/// </summary>
	private System.Threading.SynchronizationContext m_aUIContext;

	private HttpClient m_aHttpClient;

	/// <summary>
	/// The ID lists run parallel to the location lists and serve only duplicate checks, so a
	/// location whose ID is already stored is dropped even if its other fields differ.
	/// </summary>
	private List<int> m_vFoundATMIDs = new List<int>();
	private List<BankMapLocation> m_vFoundATMLocations = new List<BankMapLocation>();

	private List<int> m_vFoundBankIDs = new List<int>();
	private List<BankMapLocation> m_vFoundBankLocations = new List<BankMapLocation>();

	/// <summary>
	/// Checked only for locations with a non-empty bank code; a matching location is never merged.
	/// </summary>
	private List<string> m_vsExcludedBankCodes = new List<string>();


	public event EventHandler<BankMapLocationEventArgs> LocationsFound;

	protected abstract void SearchATM(HttpClient aHttpClient, double nLatitude, double nLongitude, string sUserstate);
	protected abstract void SearchBanks(HttpClient aHttpClient, string sUserstate);
	
	protected abstract BankMapLocation[] ParseBankLocations(string sResults);
	protected abstract BankMapLocation[] ParseAtmLocations(string sResults);


	/// <summary>
	/// NaN marks an unknown position, and distances stay NaN until a position is set.
	/// </summary>
	private double m_nUserLatitude = Double.NaN;
	private double m_nUserLongitude = Double.NaN;
	/// <summary>
	/// Last rounded coordinates sent to SearchATM; a request for the same spot is skipped.
	/// </summary>
	private double m_nRequestedLatitude;
	private double m_nRequestedLongitude;

	private object m_aObjectLock = new object();


	public BaseBankMapView()
	{
		m_aUIContext = SynchronizationContext.Current;
	}


	public void Dispose()
	{
		if(m_aHttpClient != null)
		{
			_DisregardHttpClient();

			m_aHttpClient = null;
		}
	}


	/// <summary>
	/// Repeated calls accumulate codes; this filters later loads only and removes nothing already
	/// merged.
	/// </summary>
	public void ExcludeBankCodes(string[] vBankCodes)
	{
		m_vsExcludedBankCodes.AddRange(vBankCodes);
	}


	/// <summary>
	/// A bundled asset goes through the same LoadJson path as a network response; a null stream is
	/// silently ignored.
	/// </summary>
	public void LoadAssetLocations(string sAssetName, bool fIsBank)
	{
		Stream aStream = App.Singleton.OpenAsset(sAssetName);

		if (aStream != null)
		{
			using (aStream)
			{
				StreamReader aStreamReader = new StreamReader(aStream);

				string sJson = aStreamReader.ReadToEnd();

				this.LoadJson(sJson, fIsBank);

				aStreamReader.Close();
			}
		}
	}


	public bool FilterBanks
	{
		get
		{
			return m_fFilterBanks;
		}

		set
		{
			m_fFilterBanks = value;
		}
	}


	public double UserLatitude
	{
		get
		{
			return m_nUserLatitude;
		}
	}


	public double UserLongitude
	{
		get
		{
			return m_nUserLongitude;
		}
	}


	public void SetUserPosition(double nLatitude, double nLongitude)
	{
		// While a stored coordinate is NaN the inequality holds, so the first call always
		// recomputes; unchanged values do nothing.
		if (nLatitude != m_nUserLatitude || nLongitude != m_nUserLongitude)
		{
			m_nUserLatitude = nLatitude;
			m_nUserLongitude = nLongitude;

			lock (m_aObjectLock)
			{
				foreach (BankMapLocation aLocation in m_vFoundATMLocations)
				{
					aLocation.Distance = _GetDistance(aLocation);
				}

				m_vFoundATMLocations.Sort();

				foreach (BankMapLocation aLocation in m_vFoundBankLocations)
				{
					aLocation.Distance = _GetDistance(aLocation);
				}

				m_vFoundBankLocations.Sort();
			}
		}
	}


	public bool HasUserPosition
	{
		get
		{
			return !Double.IsNaN(m_nUserLongitude) && !Double.IsNaN(m_nUserLatitude);
		}
	}


	public string EmptyText
	{
		get
		{
			return Txt.Get("BankMapView_EmptyText");
		}
	}


	/// <summary>
	/// Rounding to four decimals lets tiny moves reuse the last search: 52.52001 and 52.52004 both
	/// become 52.52, so the second call sends nothing.
	/// </summary>
	public void UpdateSearch(double nLatitude, double nLongitude)
	{
		nLatitude = Math.Round(nLatitude, 4);
		nLongitude = Math.Round(nLongitude, 4);

		if (nLatitude != m_nRequestedLatitude || nLongitude != m_nRequestedLongitude)
		{
			// The old client is detached and cancelled first, so only the latest search's response
			// is merged.
			_DisregardHttpClient();

			_CreateHttpClient();

			m_nRequestedLatitude = nLatitude;
			m_nRequestedLongitude = nLongitude;

			SearchATM(m_aHttpClient, nLatitude, nLongitude, "atms");
		}
	}


	/// <summary>
	/// Always starts fresh; since ATM and bank searches share one client, a pending ATM request is
	/// cancelled too.
	/// </summary>
	public void UpdateBanks()
	{
		_DisregardHttpClient();

		_CreateHttpClient();

		SearchBanks(m_aHttpClient, "banks");
	}


	/// <summary>
	/// Parse or merge exceptions are logged and swallowed, leaving vLocations null; neither that
	/// nor an empty result raises the event.
	/// </summary>
	public void LoadJson(string sJson, bool fIsBank)
	{
		BankMapLocation[] vLocations = null;

		try
		{
			if (fIsBank)
			{
				vLocations = _AddBankLocations(sJson);
			}
			else
			{
				vLocations = _AddATMLocations(sJson);
			}
		}
		catch (Exception aException)
		{
			App.Singleton.Logging.Exception(aException, "LoadJson");
		}

		if (vLocations != null && vLocations.Length > 0)
		{
			// Send runs the handler synchronously and blocks until subscribers finish; on the
			// captured context itself the handler is called directly.
			if (m_aUIContext != null && m_aUIContext != SynchronizationContext.Current)
			{
				m_aUIContext.Send((aParam) => { OnLocationsFound(new BankMapLocationEventArgs(vLocations)); }, null);
			}
			else
			{
				OnLocationsFound(new BankMapLocationEventArgs(vLocations));
			}
		}
	}


	/// <summary>
	/// Returns a copy made under the lock, so callers can iterate it while merges continue.
	/// </summary>
	public BankMapLocation[] BankMapLocations
	{
		get
		{
			lock(m_aObjectLock)
			{
				if (m_fFilterBanks)
				{
					return m_vFoundBankLocations.ToArray();
				}
				else
				{
					return m_vFoundATMLocations.ToArray();
				}
			}
		}
	}


	protected virtual void OnLocationsFound(BankMapLocationEventArgs e)
	{
		if (LocationsFound != null)
			LocationsFound(this, e);
	}
	
	
	/// <summary>
	/// UserState is the tag given to the Search methods: only "banks" selects bank parsing, and any
	/// other tag is parsed as ATMs.
	/// </summary>
	private void HttpClient_HttpSendRequestCompleted(object aSender, HttpSendRequestCompletedEventArgs aEventArgs)
	{
		if (aEventArgs.Cancelled)
			return;

		string sUserstate = (string)aEventArgs.UserState;

		byte[] vResponse = aEventArgs?.Request?.ResponseData;

		if (vResponse == null)
			return;

		string sResponse = null;

		try
		{
			sResponse = System.Text.Encoding.UTF8.GetString(vResponse);
		}
		catch (Exception aException)
		{
			App.Singleton.Logging.Exception(aException, "ATM Response");
		}

		LoadJson(sResponse, sUserstate == "banks");
	}


	/// <summary>
	/// Merges new, valid, non-excluded bank entries and resorts the list. The returned array holds
	/// them only when FilterBanks is true, but the list is updated either way.
	/// </summary>
	private BankMapLocation[] _AddBankLocations(string sJson)
	{
		List<BankMapLocation> vValid = new List<BankMapLocation>();

		BankMapLocation[] vLocations = ParseBankLocations(sJson);

		if(vLocations == null || vLocations.Length < 1)
			return vValid.ToArray();

		lock (m_aObjectLock)
		{
			foreach (BankMapLocation aLocation in vLocations)
			{
				if (aLocation.IsInvalid)
				{
					// nothin ...
				}
				else if (!String.IsNullOrEmpty(aLocation.BankCode) && m_vsExcludedBankCodes.Contains(aLocation.BankCode))
				{
					// nothin ...
				}
				else if ( ! m_vFoundBankIDs.Contains(aLocation.ID) )
				{
					aLocation.Distance = _GetDistance(aLocation);

					m_vFoundBankIDs.Add(aLocation.ID);
					m_vFoundBankLocations.Add(aLocation);

					if (m_fFilterBanks)
					{
						vValid.Add(aLocation);
					}
				}
			}

			m_vFoundBankLocations.Sort();
		}

		return vValid.ToArray();
	}


	/// <summary>
	/// Same as _AddBankLocations for ATMs, except that new entries are returned only when
	/// FilterBanks is false.
	/// </summary>
	private BankMapLocation[] _AddATMLocations(string sJson)
	{
		List<BankMapLocation> vValid = new List<BankMapLocation>();

		BankMapLocation[] vLocations = ParseAtmLocations(sJson);

		if(vLocations == null || vLocations.Length < 1)
			return vValid.ToArray();

		lock (m_aObjectLock)
		{
			foreach (BankMapLocation aLocation in vLocations)
			{
				if (aLocation.IsInvalid)
				{
					// nothin ...
				}
				else if (!String.IsNullOrEmpty(aLocation.BankCode) && m_vsExcludedBankCodes.Contains(aLocation.BankCode))
				{
					// nothin ...
				}
				else if ( ! m_vFoundATMIDs.Contains(aLocation.ID) )
				{
					aLocation.Distance = _GetDistance(aLocation);

					m_vFoundATMIDs.Add(aLocation.ID);
					m_vFoundATMLocations.Add(aLocation);

					if (!m_fFilterBanks)
					{
						vValid.Add(aLocation);
					}
				}
			}

			m_vFoundATMLocations.Sort();
		}

		return vValid.ToArray();
	}


	/// <summary>
	/// Overwrites the field without detaching the old client, so callers run _DisregardHttpClient
	/// first.
	/// </summary>
	private void _CreateHttpClient()
	{
		m_aHttpClient = new HttpClient();

		m_aHttpClient.ContentEncoding = System.Text.Encoding.UTF8;

		m_aHttpClient.HttpSendRequestCompleted += new HttpSendRequestCompletedEventHandler(HttpClient_HttpSendRequestCompleted);
	}


	private void _DisregardHttpClient()
	{
		if(m_aHttpClient != null)
		{
			// A new delegate instance removes the handler, because delegates compare equal by
			// target and method.
			m_aHttpClient.HttpSendRequestCompleted -= new HttpSendRequestCompletedEventHandler(HttpClient_HttpSendRequestCompleted);

			m_aHttpClient.CancelAsync();
		}
	}


	private double _GetDistance(BankMapLocation aLocation)
	{
		return _GetDistance(aLocation.Latitude, aLocation.Longitude, m_nUserLatitude, m_nUserLongitude);
	}

	
	/// <summary>
	/// Haversine formula: x1 is the haversine of the central angle and x4 is that angle in radians,
	/// scaled by the fixed radius. Any NaN input yields NaN. Two points one degree of latitude
	/// apart give x4 ≈ 0.017453 and a result ≈ 111,291.
	/// </summary>
	private static double _GetDistance(double nLatitude, double nLongitude, double nOtherLatitude, double nOtherLongitude)
	{
		if (Double.IsNaN(nLatitude) || Double.IsNaN(nLongitude) || Double.IsNaN(nOtherLatitude) || Double.IsNaN(nOtherLongitude))
			return Double.NaN;

		double phi1 = nLatitude * (Math.PI / 180.0);
		double l1 = nLongitude * (Math.PI / 180.0);

		double phi2 = nOtherLatitude * (Math.PI / 180.0);
		double deltal = nOtherLongitude * (Math.PI / 180.0) - l1;

		double x1 = Math.Pow(Math.Sin((phi2 - phi1) / 2), 2) + Math.Cos(phi1) * Math.Cos(phi2) * Math.Pow(Math.Sin(deltal / 2), 2);
		double x2 = Math.Sqrt(x1);
		double x3 = Math.Sqrt(1 - x1);
		double x4 = 2 * Math.Atan2(x2, x3);
		return 6376500.0 * x4;
	}

}

}	// namespace
