/*
 * Maps each SepaWellKnownMessageInfos value to what a message of that kind needs: its XML
 * namespace, country code, localized display name, market specification identifier and postal
 * address convention. Each method is an independent switch over the enum with no shared state, so
 * they can be called in any order and combination. A value that a method does not list falls
 * through to that method's default. For the string methods the default is null, for the
 * specification it is SepaMarketSpecificationIdentifier.Null, and for the address convention it is
 * SepaPostalAddressUsageConvention.None. A new enum member therefore has to be added to every
 * switch that should know it, or it quietly gets those defaults.
 */
namespace Galvira.Sepa
  {
  public static class SepaWellKnownMessageInfosExtensions
    {
    //--------------------------------------------------------------------------------------
    public static string GetNamespace (this SepaWellKnownMessageInfos nWellKnownMessage)
      {
      // Cases that share one return map several variants of a message type to the same namespace;
      // the variants differ only in what the other methods return. For example,
      // ZKA_Pain_001_001_09_GBIC_3 and ZKA_Pain_001_001_09_AXZ_GBIC_5 both yield the
      // pain.001.001.09 URN here. GetMarketSpecification gives them GBIC_Datenformate_3_5 and 3_9,
      // and GetPostalAddressUsageConvention gives them Structured and Hybrid.
      switch (nWellKnownMessage)
        {
        // Both _UNSUPPORTED_ members get a namespace here but have no case in GetName,
        // GetMarketSpecification or GetPostalAddressUsageConvention, so those return their
        // defaults for them.
        case SepaWellKnownMessageInfos._UNSUPPORTED_ZKA_Pain_001_003_03:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.003.03";

        case SepaWellKnownMessageInfos._UNSUPPORTED_ZKA_Pain_008_003_02:
          return "urn:iso:std:iso:20022:tech:xsd:pain.008.003.02";

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_3:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_08_GBIC_3:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.08";

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_5:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";

        // The pain.002 members are listed here and in GetCountryCode but none has a case in
        // GetName, so their display name is null. Only ZKA_Pain_002_001_10 has a market
        // specification.
        case SepaWellKnownMessageInfos.ZKA_Pain_002_002_03:
          return "urn:iso:std:iso:20022:tech:xsd:pain.002.002.03";

        case SepaWellKnownMessageInfos.ZKA_Pain_002_003_03:
          return "urn:iso:std:iso:20022:tech:xsd:pain.002.003.03";

        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_03_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_03_GBIC_3:
          return "urn:iso:std:iso:20022:tech:xsd:pain.002.001.03";

        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_10:
          return "urn:iso:std:iso:20022:tech:xsd:pain.002.001.10";

        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_3:
          return "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02";

        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_5:
          return "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08";

        // The camt members get a namespace here and DE in GetCountryCode, but no name,
        // SepaMarketSpecificationIdentifier.Null and SepaPostalAddressUsageConvention.None from
        // the other methods.
        case SepaWellKnownMessageInfos.ZKA_Camt_052_001_02:
          return "urn:iso:std:iso:20022:tech:xsd:camt.052.001.02";

        case SepaWellKnownMessageInfos.ZKA_Camt_052_001_08:
          return "urn:iso:std:iso:20022:tech:xsd:camt.052.001.08";

        case SepaWellKnownMessageInfos.ZKA_Camt_053_001_02:
          return "urn:iso:std:iso:20022:tech:xsd:camt.053.001.02";

        case SepaWellKnownMessageInfos.ZKA_Camt_053_001_08:
          return "urn:iso:std:iso:20022:tech:xsd:camt.053.001.08";

        case SepaWellKnownMessageInfos.ZKA_Camt_054_001_02:
          return "urn:iso:std:iso:20022:tech:xsd:camt.054.001.02";

        case SepaWellKnownMessageInfos.ZKA_Camt_054_001_08:
          return "urn:iso:std:iso:20022:tech:xsd:camt.054.001.08";


        // The four AT pain.001.001.03 rulebook variants return exactly the URN of
        // ZKA_Pain_001_001_03 and ISO_Pain_001_001_03, so the namespace alone cannot tell these
        // apart. GetCountryCode and GetMarketSpecification can.
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_001:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_002:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_003:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_004:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";

        case SepaWellKnownMessageInfos.AT_Pain_001_001_09_005:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";


        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_001:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_002:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_003:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_004:
          return "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02";

        case SepaWellKnownMessageInfos.AT_Pain_008_001_08_004:
          return "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08";


        // Three of the four CH members return an http-based namespace rather than an ISO urn. The
        // namespace therefore does not always start with urn:iso:std:iso:20022:tech:xsd:, and
        // CH_Pain_001_001_09_CH_03 is the one CH member that does.
        case SepaWellKnownMessageInfos.CH_Pain_001_001_03_CH_02:
          return "http://www.six-interbank-clearing.com/de/pain.001.001.03.ch.02.xsd";

        case SepaWellKnownMessageInfos.CH_Pain_001_001_09_CH_03:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";


        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CHSDD_02:
          return "http://www.six-interbank-clearing.com/de/pain.008.001.02.chsdd.02.xsd";

        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CH_03:
          return "http://www.six-interbank-clearing.com/de/pain.008.001.02.ch.03.xsd";


        case SepaWellKnownMessageInfos.SE_Pain_001_001_03:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";


        case SepaWellKnownMessageInfos.ISO_Pain_001_001_03:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";

        case SepaWellKnownMessageInfos.ISO_Pain_001_001_08:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.08";

        case SepaWellKnownMessageInfos.ISO_Pain_001_001_09:
          return "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";

        // These two unprefixed members return an empty string, not null, so a caller testing for
        // null treats them as listed. Only values with no case at all reach the null below.
        case SepaWellKnownMessageInfos.Pain_001_001_03:
        case SepaWellKnownMessageInfos.Pain_008_001_02:
          return "";


        case SepaWellKnownMessageInfos.ISO_Pain_008_001_02:
          return "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02";

        case SepaWellKnownMessageInfos.ISO_Pain_008_001_08:
          return "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08";
        }

      // Every member named in this class has a case above, so this is reached only by a value
      // outside them, such as a newly added member or an integer cast to the enum.
      return null;
      }



    //--------------------------------------------------------------------------------------
    public static string GetCountryCode (this SepaWellKnownMessageInfos nWellKnownMessage)
      {
      switch (nWellKnownMessage)
        {
        // _UNSUPPORTED_ZKA_Pain_001_003_03 gets DE here. _UNSUPPORTED_ZKA_Pain_008_003_02 has no
        // case and reaches the null at the end.
        case SepaWellKnownMessageInfos._UNSUPPORTED_ZKA_Pain_001_003_03:
          return "DE";

        // Every ZKA member listed, pain and camt alike, gives DE regardless of message version or
        // GBIC generation.
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_002_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_003_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02:
        case SepaWellKnownMessageInfos.ZKA_Camt_052_001_02:
        case SepaWellKnownMessageInfos.ZKA_Camt_052_001_08:
        case SepaWellKnownMessageInfos.ZKA_Camt_053_001_02:
        case SepaWellKnownMessageInfos.ZKA_Camt_053_001_08:
        case SepaWellKnownMessageInfos.ZKA_Camt_054_001_02:
        case SepaWellKnownMessageInfos.ZKA_Camt_054_001_08:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_03_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_03_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_08_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_10:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_5:
          return "DE";


        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_001:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_002:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_003:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_004:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_001:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_002:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_003:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_004:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_09_005:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_08_004:
          return "AT";


        case SepaWellKnownMessageInfos.CH_Pain_001_001_03_CH_02:
        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CHSDD_02:
        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CH_03:
        case SepaWellKnownMessageInfos.CH_Pain_001_001_09_CH_03:
          return "CH";


        case SepaWellKnownMessageInfos.SE_Pain_001_001_03:
          return "SE";


        // These generic and ISO members return null explicitly, the same result as an unlisted
        // value, so a null country covers both them and anything not named in this switch.
        case SepaWellKnownMessageInfos.Pain_001_001_03:
        case SepaWellKnownMessageInfos.Pain_008_001_02:
        case SepaWellKnownMessageInfos.ISO_Pain_001_001_03:
        case SepaWellKnownMessageInfos.ISO_Pain_008_001_02:
        case SepaWellKnownMessageInfos.ISO_Pain_001_001_08:
        case SepaWellKnownMessageInfos.ISO_Pain_001_001_09:
        case SepaWellKnownMessageInfos.ISO_Pain_008_001_08:
          return null;
        }

      return null;
      }



    //--------------------------------------------------------------------------------------
    public static string GetName (this SepaWellKnownMessageInfos nWellKnownMessageInfo)
      {
      // sName starts as null and only a matching case overwrites it. A value with no case
      // therefore returns null from the single return at the end.
      string sName = null;

      // Each case passes Txt.Get a literal key formed as SepaWellKnownMessage_ plus the member's
      // own name; for example, ZKA_Pain_001_001_09_GBIC_4 uses
      // SepaWellKnownMessage_ZKA_Pain_001_001_09_GBIC_4. Because the key is a literal, renaming a
      // member does not change its key. Members with no case here (all pain.002 and camt members,
      // SE_Pain_001_001_03 and both _UNSUPPORTED_ ones) get null.
      switch (nWellKnownMessageInfo)
        {
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_03");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_2:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_03_GBIC_2");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_3:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_03_GBIC_3");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_08_GBIC_3:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_08_GBIC_3");
          break;



        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_3:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_09_GBIC_3");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_4:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_09_GBIC_4");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_5:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_09_GBIC_5");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_4:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_09_CCU_GBIC_4");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_5:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_09_CCU_GBIC_5");
          break;


        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_4:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_09_AXZ_GBIC_4");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_5:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_001_001_09_AXZ_GBIC_5");
          break;





        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_008_001_02");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_2:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_008_001_02_GBIC_2");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_3:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_008_001_02_GBIC_3");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_4:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_008_001_08_GBIC_4");
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_5:
          sName = Txt.Get ("SepaWellKnownMessage_ZKA_Pain_008_001_08_GBIC_5");
          break;





        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_001:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_001_001_03_001");
          break;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_002:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_001_001_03_002");
          break;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_003:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_001_001_03_003");
          break;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_004:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_001_001_03_004");
          break;


        case SepaWellKnownMessageInfos.AT_Pain_001_001_09_005:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_001_001_09_005");
          break;



        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_001:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_008_001_02_001");
          break;

        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_002:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_008_001_02_002");
          break;

        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_003:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_008_001_02_003");
          break;

        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_004:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_008_001_02_004");
          break;

        case SepaWellKnownMessageInfos.AT_Pain_008_001_08_004:
          sName = Txt.Get ("SepaWellKnownMessage_AT_Pain_008_001_08_004");
          break;


        case SepaWellKnownMessageInfos.CH_Pain_001_001_03_CH_02:
          sName = Txt.Get ("SepaWellKnownMessage_CH_Pain_001_001_03_CH_02");
          break;

        case SepaWellKnownMessageInfos.CH_Pain_001_001_09_CH_03:
          sName = Txt.Get ("SepaWellKnownMessage_CH_Pain_001_001_09_CH_03");
          break;


        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CHSDD_02:
          sName = Txt.Get ("SepaWellKnownMessage_CH_Pain_008_001_02_CHSDD_02");
          break;

        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CH_03:
          sName = Txt.Get ("SepaWellKnownMessage_CH_Pain_008_001_02_CH_03");
          break;



        case SepaWellKnownMessageInfos.ISO_Pain_001_001_03:
          sName = Txt.Get ("SepaWellKnownMessage_ISO_Pain_001_001_03");
          break;

        case SepaWellKnownMessageInfos.ISO_Pain_001_001_08:
          sName = Txt.Get ("SepaWellKnownMessage_ISO_Pain_001_001_08");
          break;

        case SepaWellKnownMessageInfos.ISO_Pain_001_001_09:
          sName = Txt.Get ("SepaWellKnownMessage_ISO_Pain_001_001_09");
          break;

        case SepaWellKnownMessageInfos.Pain_001_001_03:
          sName = Txt.Get ("SepaWellKnownMessage_Pain_001_001_03");
          break;


        case SepaWellKnownMessageInfos.ISO_Pain_008_001_02:
          sName = Txt.Get ("SepaWellKnownMessage_ISO_Pain_008_001_02");
          break;

        case SepaWellKnownMessageInfos.ISO_Pain_008_001_08:
          sName = Txt.Get ("SepaWellKnownMessage_ISO_Pain_008_001_08");
          break;

        case SepaWellKnownMessageInfos.Pain_008_001_02:
          sName = Txt.Get ("SepaWellKnownMessage_Pain_008_001_02");
          break;
        }

      return sName;
      }



    //--------------------------------------------------------------------------------------
    public static SepaMarketSpecificationIdentifier GetMarketSpecification (this SepaWellKnownMessageInfos nWellKnownMessageInfo)
      {
      // pain.001 and pain.008 members of the same generation share one specification; for example,
      // ZKA_Pain_001_001_03_GBIC_3 and ZKA_Pain_008_001_02_GBIC_3 both give GBIC_Datenformate_3_3.
      // The GBIC_n suffix is not the specification number. GBIC_3 maps to 3_3, 3_4 or 3_5
      // depending on the message version.
      switch (nWellKnownMessageInfo)
        {
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02:
          return SepaMarketSpecificationIdentifier.GBIC_Datenformate_3_0;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_2:
          return SepaMarketSpecificationIdentifier.GBIC_Datenformate_3_1;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_3:
          return SepaMarketSpecificationIdentifier.GBIC_Datenformate_3_3;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_08_GBIC_3:
          return SepaMarketSpecificationIdentifier.GBIC_Datenformate_3_4;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_3:
          return SepaMarketSpecificationIdentifier.GBIC_Datenformate_3_5;

        // ZKA_Pain_002_001_10 is the only pain.002 member with a specification. The other pain.002
        // members, the camt members and both _UNSUPPORTED_ members reach
        // SepaMarketSpecificationIdentifier.Null at the end.
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_10:
          return SepaMarketSpecificationIdentifier.GBIC_Datenformate_3_7;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_5:
          return SepaMarketSpecificationIdentifier.GBIC_Datenformate_3_9;


        // For rulebooks 4.0 to 7.1 the AT members pair a pain.001 and a pain.008 with the same
        // numeric suffix. The 2023 rulebook instead pairs AT_Pain_001_001_09_005 with
        // AT_Pain_008_001_08_004, whose suffixes differ.
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_001:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_001:
          return SepaMarketSpecificationIdentifier.Stuzza_Rulebook_4_0;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_002:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_002:
          return SepaMarketSpecificationIdentifier.Stuzza_Rulebook_5_0;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_003:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_003:
          return SepaMarketSpecificationIdentifier.Stuzza_Rulebook_6_0;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_004:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_004:
          return SepaMarketSpecificationIdentifier.Stuzza_Rulebook_7_1;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_09_005:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_08_004:
          return SepaMarketSpecificationIdentifier.Stuzza_Rulebook_2023;


        // For CH the suffix does not follow the order of the standards. CH_Pain_008_001_02_CH_03
        // maps to the 2018 standards, while CH_Pain_008_001_02_CHSDD_02 and
        // CH_Pain_001_001_03_CH_02 map to 2021.
        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CH_03:
          return SepaMarketSpecificationIdentifier.Swiss_PaymentStandards_2018;

        case SepaWellKnownMessageInfos.CH_Pain_001_001_03_CH_02:
        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CHSDD_02:
          return SepaMarketSpecificationIdentifier.Swiss_PaymentStandards_2021;

        case SepaWellKnownMessageInfos.CH_Pain_001_001_09_CH_03:
          return SepaMarketSpecificationIdentifier.Swiss_PaymentStandards_2022;


        // SE_Pain_001_001_03 has a specification here but no case in GetName or
        // GetPostalAddressUsageConvention, so it gets null and None there.
        case SepaWellKnownMessageInfos.SE_Pain_001_001_03:
          return SepaMarketSpecificationIdentifier.Swedish_SEB_ISO_20022_MIG_2002;


        case SepaWellKnownMessageInfos.ISO_Pain_001_001_03:
        case SepaWellKnownMessageInfos.ISO_Pain_008_001_02:
        case SepaWellKnownMessageInfos.ISO_Pain_001_001_08:
        case SepaWellKnownMessageInfos.ISO_Pain_001_001_09:
        case SepaWellKnownMessageInfos.ISO_Pain_008_001_08:
          return SepaMarketSpecificationIdentifier.ISO20022;


        // The unprefixed members get Generic rather than ISO20022. Together with their empty
        // namespace and their name keys, this separates them from ISO_Pain_001_001_03 and
        // ISO_Pain_008_001_02, since country and address convention are the same for both pairs.
        case SepaWellKnownMessageInfos.Pain_001_001_03:
        case SepaWellKnownMessageInfos.Pain_008_001_02:
          return SepaMarketSpecificationIdentifier.Generic;
        }

      // Null is an enum member here, not a null reference, so callers must compare against it
      // rather than test for null.
      return SepaMarketSpecificationIdentifier.Null;
      }


    //--------------------------------------------------------------------------------------
    internal static SepaPostalAddressUsageConvention GetPostalAddressUsageConvention (this SepaWellKnownMessageInfos nWellKnownMessageInfo)
      {
      // None is both the starting value and the result for any member that no switch names, such
      // as the camt members, SE_Pain_001_001_03 and ZKA_Pain_002_001_03.
      SepaPostalAddressUsageConvention nConvention = SepaPostalAddressUsageConvention.None;

      // The four switches run in sequence over disjoint sets of members: ZKA, then AT, then CH,
      // then generic and ISO. Each member is therefore assigned at most once. If a member were
      // added to two switches, the later one would overwrite the earlier result without any error.
      switch (nWellKnownMessageInfo)
        {
        // The convention follows message version and generation together, not the GBIC suffix
        // alone. ZKA_Pain_001_001_03_GBIC_3 gives AddressLines, while ZKA_Pain_001_001_09_GBIC_3
        // gives Structured and the GBIC_5 members give Hybrid.
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_2:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_03_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_02_GBIC_3:
          nConvention = SepaPostalAddressUsageConvention.AddressLines;
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_08_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_3:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_4:
        case SepaWellKnownMessageInfos.ZKA_Pain_002_001_10:
          nConvention = SepaPostalAddressUsageConvention.Structured;
          break;

        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_CCU_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_AXZ_GBIC_5:
        case SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_5:
          nConvention = SepaPostalAddressUsageConvention.Hybrid;
          break;
        }

      switch (nWellKnownMessageInfo)
        {
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_001:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_002:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_003:
        case SepaWellKnownMessageInfos.AT_Pain_001_001_03_004:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_001:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_002:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_003:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_02_004:
          // These older AT members set None explicitly, the same value they would keep from the
          // initial assignment.
          nConvention = SepaPostalAddressUsageConvention.None;
          break;

        case SepaWellKnownMessageInfos.AT_Pain_001_001_09_005:
        case SepaWellKnownMessageInfos.AT_Pain_008_001_08_004:
          nConvention = SepaPostalAddressUsageConvention.Structured;
          break;
        }

      switch (nWellKnownMessageInfo)
        {
        case SepaWellKnownMessageInfos.CH_Pain_001_001_03_CH_02:
        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CHSDD_02:
        case SepaWellKnownMessageInfos.CH_Pain_008_001_02_CH_03:
        case SepaWellKnownMessageInfos.CH_Pain_001_001_09_CH_03:
          // All four CH members use EitherOr whatever their message version, unlike the ZKA and AT
          // members, whose convention changes between versions.
          nConvention = SepaPostalAddressUsageConvention.EitherOr;
          break;
        }

      // For generic and ISO members the convention follows the schema version. The pain.001.001.03
      // and pain.008.001.02 members use AddressLines, and the .08 and .09 ones use Structured.
      switch (nWellKnownMessageInfo)
        {
        case SepaWellKnownMessageInfos.Pain_001_001_03:
        case SepaWellKnownMessageInfos.Pain_008_001_02:
        case SepaWellKnownMessageInfos.ISO_Pain_001_001_03:
        case SepaWellKnownMessageInfos.ISO_Pain_008_001_02:
          nConvention = SepaPostalAddressUsageConvention.AddressLines;
          break;

        case SepaWellKnownMessageInfos.ISO_Pain_001_001_08:
        case SepaWellKnownMessageInfos.ISO_Pain_001_001_09:
        case SepaWellKnownMessageInfos.ISO_Pain_008_001_08:
          nConvention = SepaPostalAddressUsageConvention.Structured;
          break;
        }

      return nConvention;
      }


    }  // class SepaWellKnownMessageInfosExtensions


  } // namespace Galvira.Sepa
