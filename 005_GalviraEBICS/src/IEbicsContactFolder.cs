namespace Galvira.EBICS
{
   /// <summary>
   /// Persistent store of bank contacts. Update and Remove act on a contact that was added before.
   /// </summary>
   public interface IEbicsContactFolder
   {
    void Add(EbicsContact aContact);
    void Update(EbicsContact aContact);
    void Remove(EbicsContact aContact);

    /// <summary>
    /// Loads all stored contacts.
    /// </summary>
    EbicsContact[] LoadAllContacts();
  }
}
