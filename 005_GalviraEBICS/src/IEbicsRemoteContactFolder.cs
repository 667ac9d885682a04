namespace Galvira.EBICS
{
   /// <summary>
   /// Lets callers tell a folder kept on a remote system apart from local storage.
   /// </summary>
   public interface IEbicsRemoteContactFolder
   {
      /// <summary>
      /// Gets a value indicating whether this instance is remote.
      /// </summary>
      bool IsRemote { get; }

   }
}
