namespace Galvira.EBICS
{
   /// <summary>
   /// Gate that stops new transactions from starting. Lock can return false when the instance is
   /// already locked implicitly, so callers should not assume they own the lock.
   /// </summary>
   internal interface ILock
   {
      /// <summary>
      /// Gets a value indicating whether this instance is locked.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is locked; otherwise, <c>false</c>.
      /// </value>
      bool IsLocked { get; }

      /// <summary>
      /// Locks for new transactions.
      /// </summary>
      /// <returns>True if succeeded, false otherwise (e.g. implicit locked).</returns>
      bool Lock();

      /// <summary>
      /// Unlocks.
      /// </summary>
      void Unlock();
   }
}
