/*
 * Builds the HTTP requests and the JSON parsers that BaseBankMapView calls: ATM searches around a
 * coordinate, and bank searches filtered by the configured single bank code. Both kinds of request
 * are sent asynchronously with a token header and carry the caller's user state. Responses are
 * read from a top-level "data" array, and each entry is mapped to a BankMapLocation and kept only
 * when valid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Galvira.Json;
using Galvira.Interweb;

namespace Galvira.FinModel
{
public class BankMapView : BaseBankMapView
{

	private const string SERVICEURL = @"https://api.geno-datenhub.de/places?";
	private const int API_RADIUS = 10;
	private const int API_LIMIT = 50;

	private string m_sOEMBankCode;
	private string m_sAPIToken;


	/// <summary>
	/// The bank code and the token are read once, at construction.
	/// </summary>
	public BankMapView()
	{
		m_sOEMBankCode = Galvira.FinModel.ModelOEM.OEMSingleBankCode;

		m_sAPIToken = Galvira.AppBase.App.Singleton.Manifest.GetAppParameter("BankMapGenoView_Token");
	}


	protected override void SearchATM(HttpClient aHttpClient, double nLatitude, double nLongitude, string sUserstate)
	{
                // A fresh NumberFormatInfo carries invariant defaults, so coordinates are written
                // with a dot whatever the current culture, e.g. 52.52 rather than 52,52.
                NumberFormatInfo aNFI = new NumberFormatInfo();
                aNFI.CurrencyDecimalSeparator = ".";

		UrlQueryParams vParams = new UrlQueryParams();

		vParams.Add("kind", "atm");
		vParams.Add("_radius", API_RADIUS.ToString());
		vParams.Add("_per_page", API_LIMIT.ToString());
		vParams.Add("_latitude", nLatitude.ToString(aNFI));
		vParams.Add("_longitude", nLongitude.ToString(aNFI));

		UriBuilder aUriBuilder = new UriBuilder(SERVICEURL);
		aUriBuilder.Query = vParams.ToString();

		// The user state given here comes back in the completion event, where it decides between
		// bank and ATM parsing.
		HttpRequest aHttpRequest = new HttpRequest(aUriBuilder.Uri.ToString(), "GET", null);

		aHttpRequest.AddRequestHeader("token", m_sAPIToken);

		// start the asynchronous operation ...
		aHttpClient.HttpSendRequestAsync(aHttpRequest, false, sUserstate);
	}


	/// <summary>
	/// Sends the bank code under two parameter names with a wide radius and asks only for page 1 of
	/// up to 1000 entries.
	/// </summary>
	protected override void SearchBanks(HttpClient aHttpClient, string sUserstate)
	{
		UrlQueryParams vParams = new UrlQueryParams();

		vParams.Add("kind", "bank");
		vParams.Add("blz", m_sOEMBankCode);
		vParams.Add("bank_code", m_sOEMBankCode);
		vParams.Add("_radius", "20000");
		vParams.Add("_per_page", "1000");
		vParams.Add("_page", "1");

		UriBuilder aUriBuilder = new UriBuilder(SERVICEURL);
		aUriBuilder.Query = vParams.ToString();

		HttpRequest aHttpRequest = new HttpRequest(aUriBuilder.Uri.ToString(), "GET", null);

		aHttpRequest.AddRequestHeader("token", m_sAPIToken);

		// start the asynchronous operation ...
		aHttpClient.HttpSendRequestAsync(aHttpRequest, false, sUserstate);
	}


	/// <summary>
	/// Returns an empty array when the text parses to null or lacks a "data" array; invalid entries
	/// are dropped here, and the base class checks again.
	/// </summary>
	protected override BankMapLocation[] ParseAtmLocations(string sData)
	{
		List<BankMapLocation> vList = new List<BankMapLocation>();

		JsonObject jsRoot = JsonObject.Parse(sData);

		if (jsRoot == null)
			return vList.ToArray();

		JsonArray jsData = jsRoot["data"] as JsonArray;

		if (jsData == null)
			return vList.ToArray();

		foreach (JsonObject jsAtm in jsData)
		{
			BankMapLocation aLocation = _ParseAtmLocation(jsAtm);

			if (!aLocation.IsInvalid)
				vList.Add(aLocation);
		}

		return vList.ToArray();
	}
	
	
	protected override BankMapLocation[] ParseBankLocations(string sData)
	{
		List<BankMapLocation> vList = new List<BankMapLocation>();

		JsonObject jsRoot = JsonObject.Parse(sData);

		if (jsRoot == null)
			return vList.ToArray();

		JsonArray jsData = jsRoot["data"] as JsonArray;

		if (jsData == null)
			return vList.ToArray();

		foreach (JsonObject jsAtm in jsData)
		{
			BankMapLocation aLocation = _ParseBankLocation(jsAtm);

			if (!aLocation.IsInvalid)
				vList.Add(aLocation);
		}

		return vList.ToArray();
	}
	
	
	/// <summary>
	/// When GetIfNotNaN yields the default 0, the base class's duplicate-ID check keeps only the
	/// first such entry.
	/// </summary>
	private BankMapLocation _ParseAtmLocation(JsonObject jsAtm)
	{
		BankMapLocation aLocation = new BankMapLocation();

		aLocation.ID = jsAtm.GetIfNotNaN<int>("uid_vrnet", 0);
		aLocation.BankCode = (string)jsAtm["bank_code"];
		aLocation.Latitude = (double)jsAtm["address.latitude"];
		aLocation.Longitude = (double)jsAtm["address.longitude"];
		aLocation.Name = (string)jsAtm["name"];
		aLocation.Street = (string)jsAtm["address.street"];
		aLocation.ZipCode = (string)jsAtm["address.zip_code"];
		aLocation.City = (string)jsAtm["address.city"];

		return aLocation;
	}
	
	
	/// <summary>
	/// Uses the same field mapping as _ParseAtmLocation.
	/// </summary>
	private BankMapLocation _ParseBankLocation(JsonObject jsAtm)
	{
		BankMapLocation aLocation = new BankMapLocation();

		aLocation.ID = jsAtm.GetIfNotNaN<int>("uid_vrnet", 0);
		aLocation.BankCode = (string)jsAtm["bank_code"];
		aLocation.Latitude = (double)jsAtm["address.latitude"];
		aLocation.Longitude = (double)jsAtm["address.longitude"];
		aLocation.Name = (string)jsAtm["name"];
		aLocation.Street = (string)jsAtm["address.street"];
		aLocation.ZipCode = (string)jsAtm["address.zip_code"];
		aLocation.City = (string)jsAtm["address.city"];

		return aLocation;
	}
	

}

}	// namespace
