/*
===============================================================================
Class CryCertificateName
===============================================================================
*/

namespace Galvira.Crypto
{
 using System;


 /// <summary>
 /// Subject or issuer name.
 /// </summary>
 public class CryCertificateName
 {
  private static readonly CryDataObjectIdentifier OID_COMMONNAME = new CryDataObjectIdentifier(2, 5, 4, 3);
  private static readonly CryDataObjectIdentifier OID_ORANIZATIONNAME = new CryDataObjectIdentifier(2, 5, 4, 10);
  private static readonly CryDataObjectIdentifier OID_ORGANIZATIONALUNITNAME = new CryDataObjectIdentifier(2, 5, 4, 11);

  private string m_sCommonName;


  /// <summary>
  /// Create empty name.
  /// </summary>
  public CryCertificateName()
  {
  }


  /// <summary>
  /// Create name from name block.
  /// </summary>
  public CryCertificateName(CryDataObject aName)
  {
   if (aName == null)
    throw new System.ArgumentNullException();
  }


  /// <summary>
  /// Produce DER encoding.
  /// </summary>
  public CryDataObject Produce()
  {
   CryDataObjectList aNamesRDN = new CryDataObjectList();

   if (!String.IsNullOrEmpty(m_sCommonName))
   {
    CryDataObjectList aNameEnt = new CryDataObjectList();
    CryDataObject aNameList = _CreateAttributeTypeAndValue(OID_COMMONNAME, CryDataObject.CreateAsnString(CryDataObject.ASNTYPE_UTF8STRING, m_sCommonName));
    aNameEnt.Add(aNameList);

    aNamesRDN.Add(CryDataObject.CreateAsnSet(aNameEnt));
   }

   return CryDataObject.CreateAsnSequence(aNamesRDN);
  }


  /// <summary>
  /// Get/set common name.
  /// </summary>
  public string CommonName
  {
   get { return m_sCommonName; }
   set { m_sCommonName = value; }
  }


  /// <summary>
  /// Create attribute type and value sequence.
  /// </summary>
  private static CryDataObject _CreateAttributeTypeAndValue(CryDataObjectIdentifier tTypeOID, CryDataObject aValue)
  {
   return CryDataObject.CreateAsnSequence
    (
     new CryDataObjectList
     {
      CryDataObject.CreateAsnObjectIdentifier(tTypeOID),
      aValue
     }
    );
  }


 } // CryCertificateName

} // Galvira.Crypto
