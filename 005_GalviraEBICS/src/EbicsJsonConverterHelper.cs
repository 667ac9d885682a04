/*
 * Reads and writes typed fields on JsonObject instances for the EBICS JSON converters, mapping
 * missing, null and undefined JSON values to defaults or sentinel numbers. Setters store a null
 * string as JSON null and a chosen sentinel int as undefined. Getters reverse this: an int written
 * with sentinel -1 comes back as undefined and reads as -1. Timestamps pass through JsonDate ISO
 * strings, and error classes use the int helpers with -1 as the undefined marker. Return codes are
 * string fields whose key depends on whether the code is a business or a technical one. Version
 * parsing accepts only converted values 1 through 5.
 */
using System;
using System.Numerics;

using Galvira.Json;


namespace Galvira.EBICS
{
  //============================================================================
  /// <summary>
  /// Helper class with some tools used by the various EBICS JSON converter implementations.
  /// </summary>
  //============================================================================

  internal static class EbicsJsonConverterHelper
  {
    // ==== name constants ====

    const string TIMESTAMP = "timeStamp";

    /// <summary>
    /// Default key used by the error-class overloads that take no name.
    /// </summary>
    const string EBICSERRORCLASS = "ebicsErrorClass";

    /// <summary>
    /// Keys picked by _GetReturnCodeName for business and technical return codes respectively.
    /// </summary>
    const string BUSINESSRETURNCODE = "businessReturnCode";

    const string TECHNICALRETURNCODE = "technicalReturnCode";


    // ==== JsonObject setter methods ====

    internal static void SetStringValue(JsonObject jsonObject, string sName, string sValue)
    {
      // A null string is stored as an explicit JSON null, not omitted. As a result, the
      // default-taking GetStringValue later sees a present entry of type Null and returns null
      // instead of its default.
      if (sValue != null)
        jsonObject[sName] = sValue;
      else
        jsonObject[sName] = JsonValue.Null;
    }

    internal static void SetIntValue(JsonObject jsonObject, string sName, int nValue, int? nUndefinedValue = null)
    {
      // A value equal to the sentinel is written as JSON undefined instead of a number. For
      // example, SetErrorClass passes -1, so a -1 class becomes undefined while 0 or 3 are stored
      // as numbers. Without a sentinel, every value is written.
      if (nUndefinedValue.HasValue && (nUndefinedValue.Value == nValue))
        jsonObject[sName] = JsonValue.Undefined;
      else
        jsonObject[sName] = nValue;
    }

    internal static void SetBoolValue(JsonObject jsonObject, string sName, bool fValue)
    {
      jsonObject[sName] = fValue;
    }

    internal static void SetTimeStamp(JsonObject jsonObject, string sName, DateTime tTimeStamp)
    {
      // If JsonDate.ToISOString gives null, the entry becomes undefined rather than JSON null.
      string sISOTimeStamp = JsonDate.ToISOString(tTimeStamp);

      if (sISOTimeStamp != null)
        SetStringValue(jsonObject, sName, sISOTimeStamp);
      else
        jsonObject[sName] = JsonValue.Undefined;
    }

    internal static void SetTimeStamp(JsonObject jsonObject, DateTime tTimeStamp)
    {
      SetTimeStamp(jsonObject, TIMESTAMP, tTimeStamp);
    }

    internal static void SetErrorClass(JsonObject jsonObject, string sName, EbicsErrorClass nErrorClass)
    {
      // -1 is the sentinel, matching GetErrorClass, so a -1 error class round-trips through JSON
      // undefined.
      SetIntValue(jsonObject, sName, (int)nErrorClass, -1);
    }

    internal static void SetErrorClass(JsonObject jsonObject, EbicsErrorClass nErrorClass)
    {
      SetErrorClass(jsonObject, EBICSERRORCLASS, nErrorClass);
    }


    // ==== JsonObject getter methods ====

    internal static string GetStringValue(JsonObject jsonObject, string sName, out JsonType? nJsonType)
    {
      // A null indexer result leaves nJsonType null. The default-taking overload uses that to tell
      // a missing entry from one that holds null or undefined.
      JsonValue jsonValue = jsonObject[sName];

      nJsonType = jsonValue?.JsonType;

      // Null and undefined both yield null; every other type, numbers and booleans included, goes
      // through ValueAsString.
      switch (nJsonType ?? JsonType.Undefined)
      {
        case JsonType.Null:
        case JsonType.Undefined:
          break;
        default:
          return jsonValue.ValueAsString;
      }
      return null;
    }

    internal static string GetStringValue(JsonObject jsonObject, string sName, string sDefaultValue = null)
    {
      string sValue = GetStringValue(jsonObject, sName, out JsonType? nJsonType);

      // The default applies only to a missing entry; an explicit null or undefined still returns
      // null.
      if ((sValue == null) && (nJsonType == null))
      {
        sValue = sDefaultValue;
      }
      return sValue;
    }

    internal static int GetIntValue(JsonObject jsonObject, string sName, int nDefaultValue, int? nUndefinedValue = null)
    {
      JsonValue jsonValue = jsonObject[sName];

      // There are three outcomes. A missing entry gives nDefaultValue. Null or undefined gives
      // nUndefinedValue, or throws if none was supplied. Anything else is cast from ValueAsNumber.
      if (jsonValue == null)
      {
        return nDefaultValue;
      }
      else
      {
        switch (jsonValue.JsonType)
        {
          case JsonType.Null:
          case JsonType.Undefined:
            if (nUndefinedValue.HasValue)
            {
              return nUndefinedValue.Value;
            }
            else
            {
              // Callers that may read null or undefined must pass nUndefinedValue; GetErrorClass
              // does so with -1.
              throw new InvalidOperationException("no value for 'undefined' defined");
            }
        }
      }

      return (int)jsonValue.ValueAsNumber;
    }

    internal static bool GetBoolValue(JsonObject jsonObject, string sName, bool fDefaultValue = false)
    {
      // Only a missing entry falls back to fDefaultValue; a present value of any type is converted
      // by ValueAsBoolean.
      return jsonObject[sName]?.ValueAsBoolean ?? fDefaultValue;
    }

    internal static DateTime GetTimeStamp(JsonObject jsonObject, string sName)
    {
      return GetTimeStamp(jsonObject, sName, DateTime.MinValue);
    }

    internal static DateTime GetTimeStamp(JsonObject jsonObject, string sName, DateTime tDefaultValue)
    {
      JsonValue jsonValue = jsonObject[sName];

      if (jsonValue == null)
      {
        return tDefaultValue;
      }
      else
      {
        switch (jsonValue.JsonType)
        {
          case JsonType.Null:
          case JsonType.Undefined:
            // Null or undefined returns DateTime.MinValue regardless of tDefaultValue, which
            // covers only a missing entry.
            return DateTime.MinValue;
        }
      }

      return JsonDate.Parse(jsonValue.ValueAsString);
    }

    internal static DateTime GetTimeStamp(JsonObject jsonObject)
    {
      return GetTimeStamp(jsonObject, DateTime.MinValue);
    }

    internal static DateTime GetTimeStamp(JsonObject jsonObject, DateTime tDefaultValue)
    {
      return GetTimeStamp(jsonObject, TIMESTAMP, tDefaultValue);
    }

    internal static EbicsErrorClass GetErrorClass(JsonObject jsonObject, string sName, EbicsErrorClass nDefaultValue)
    {
      // Passing -1 as the undefined value mirrors SetErrorClass; the number read is cast to the
      // enum as is.
      return (EbicsErrorClass)GetIntValue(jsonObject, sName, (int)nDefaultValue, -1);
    }

    internal static EbicsErrorClass GetErrorClass(JsonObject jsonObject, EbicsErrorClass nDefaultValue)
    {
      return GetErrorClass(jsonObject, EBICSERRORCLASS, nDefaultValue);
    }


    // ==== return-code related methods ====

    internal static void SetTechnicaReturnCode(JsonObject jsonObject, EbicsReturnCode aReturnCode)
    {
      SetReturnCode(jsonObject, false, aReturnCode);
    }

    internal static void SetBusinessReturnCode(JsonObject jsonObject, EbicsReturnCode aReturnCode)
    {
      SetReturnCode(jsonObject, true, aReturnCode);
    }

    internal static void SetReturnCode(JsonObject jsonObject, bool fBusinessReturnCode, EbicsReturnCode aReturnCode = null)
    {
      // The flag and the code's own BusinessReturnCode must agree, otherwise ArgumentException. A
      // null code writes JSON null under the key chosen by the flag.
      if ((aReturnCode != null) && (aReturnCode.BusinessReturnCode != fBusinessReturnCode))
      {
        throw new ArgumentException();
      }

      string sReturnCodeName = _GetReturnCodeName(fBusinessReturnCode);
      SetStringValue(jsonObject, sReturnCodeName, aReturnCode?.ReturnCode);
    }

    internal static EbicsReturnCode GetReturnCode(JsonObject jsonObject, bool fBusinessReturnCode)
    {
      string sReturnCodeName = _GetReturnCodeName(fBusinessReturnCode);
      string sReturnCode = GetStringValue(jsonObject, sReturnCodeName);

      // An empty string, JSON null, undefined or a missing entry all give null instead of an
      // EbicsReturnCode.
      if (string.IsNullOrEmpty(sReturnCode))
        return null;

      return new EbicsReturnCode(sReturnCode, fBusinessReturnCode);
    }

    internal static EbicsReturnCode GetTechnicalReturnCode(JsonObject jsonObject)
    {
      return GetReturnCode(jsonObject, false);
    }

    internal static EbicsReturnCode GetBusinessReturnCode(JsonObject jsonObject)
    {
      return GetReturnCode(jsonObject, true);
    }

    private static string _GetReturnCodeName(bool fBusinessReturnCode)
    {
      return fBusinessReturnCode ? BUSINESSRETURNCODE : TECHNICALRETURNCODE;
    }


    // ==== EbicsVersion ====

    internal static EbicsVersion ParseEbicsVersion(string sVersion)
    {
      EbicsVersion nEbicsVersion = EbicsVersionConverter.FromString(sVersion);
      // Only converted values 1 through 5 pass; any other result of the converter raises
      // ArgumentOutOfRangeException naming sVersion.
      if (((int)nEbicsVersion < 1) || ((int)nEbicsVersion > 5))
      {
        throw new ArgumentOutOfRangeException(nameof(sVersion));
      }

      return nEbicsVersion;
    }

  }
  //============================================================================
}
