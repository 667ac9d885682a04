/*
 * Keeps a persisted, sorted list of model objects with an OID lookup, batches changes, and raises
 * change events. Add, remove and purge calls go through BeginUpdate/EndUpdate. Inside, the insert
 * and remove helpers update the list, the OID dictionary and each object's Parent, then record
 * change flags. When the update count returns to zero, _Flush re-sorts if needed, saves if dirty,
 * raises Changed/CollectionChanged and calls SetChanged on the owner. Loading runs with the update
 * count held at 1, so nothing is flushed until OnFinishLoad sorts and resets the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
    public abstract class ModelCollection : Persist, IModelSubject, IModelReferenceSequence, IList, IList<ModelObject>
    {
        /// <summary>
        /// The binary persist format is fixed here; the owner receives SetChanged on every flush
        /// that carries changes.
        /// </summary>
        protected ModelCollection(Model aModel, IModelSubject aOwner) : base(aModel, PersistFormat.Bin)
        {
            m_aOwner     = aOwner;
            m_vCollection = new List<ModelObject>();
            m_vIndexOID   = new Dictionary<int, ModelObject>();
        }

        /// <summary>
        /// Called once per stored record. The subclass decodes the record, and a null result skips
        /// it. LoadObject appends without sorting because OnFinishLoad sorts once at the end.
        /// </summary>
        protected sealed override void OnReadBin(PersistBinData aBinData)
        {
            ModelObject aObject = OnLoadObject(aBinData);
            if (aObject != null)
            {
                LoadObject(aObject);
            }
        }

        /// <summary>
        /// Holding the update count at 1 suppresses every flush, save and event while records are
        /// appended during the load.
        /// </summary>
        protected override void OnBeginLoad()
        {
            m_nBeginUpdateCount = 1;
            m_fLoading = true;
        }

        /// <summary>
        /// Resets the count to 0 directly instead of calling EndUpdate, so a fresh load neither
        /// saves back nor raises Changed.
        /// </summary>
        protected override void OnFinishLoad()
        {
            m_vCollection.Sort();
            m_fNeedSort = false;
            m_fDirty    = false;
            m_fChanged  = false;
            m_nBeginUpdateCount = 0;
            m_fLoading = false;
        }

        /// <summary>
        /// Sorts before reporting the count so records are written in the same order LoadObject
        /// will later append them.
        /// </summary>
        protected override int OnBeginSave()
        {
            EnsureSorted();
            return m_vCollection.Count;
        }

        /// <summary>
        /// Returns false once nIndex reaches the list size, which marks the end of the records to
        /// write.
        /// </summary>
        protected sealed override bool OnWriteBin(PersistBinData aBinData, int nIndex)
        {
            if (nIndex >= m_vCollection.Count)
                return false;

            m_vCollection[nIndex].WriteBin(aBinData);
            return true;
        }

        public bool IsDirty { get { return m_fDirty; } }

        /// <summary>
        /// Writes only when something changed since the last save. The dirty flag stays set if the
        /// base save fails, so the next flush tries again.
        /// </summary>
        public override bool Save()
        {
            bool fSaved = true;

            if (m_fDirty)
            {
                fSaved = base.Save();
                if (fSaved)
                {
                    m_fDirty = false;
                }
            }

            return fSaved;
        }

        /// <summary>
        /// The new file may not exist yet, so the save is forced even when nothing is dirty.
        /// </summary>
        public override bool SaveAs(string sFilename)
        {
            Filename = sFilename;
            return Save(true);
        }

        /// <summary>
        /// Setting dirty before Save() is what makes Save actually write when fForce is true.
        /// </summary>
        public bool Save(bool fForce)
        {
            if (fForce)
                m_fDirty = true;

            return Save();
        }

        protected abstract ModelObject OnLoadObject(PersistBinData aBinData);

        #region BeginUpdate/EndUpdate

        /// <summary>
        /// Calls nest: only the EndUpdate that brings the count back to zero flushes. For example,
        /// Begin, Begin, End, End flushes once, at the last End.
        /// </summary>
        public void BeginUpdate()
        {
            m_nBeginUpdateCount += 1;
        }

        public void EndUpdate()
        {
            if (--m_nBeginUpdateCount == 0)
                _Flush();
        }

        #endregion

        #region Misc. Collection Operations

        // ICollection
        public int  Count    { get { return m_vCollection.Count; } }

        // IsEmpty
        public bool IsEmpty { get { return m_vCollection.Count == 0; } }

        // IEnumerable
        public IEnumerator<ModelObject> GetEnumerator()
        {
            // Every public read by position sorts first, so callers always see the ordered view.
            EnsureSorted();
            return m_vCollection.GetEnumerator();
        }

        // IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            EnsureSorted();
            return m_vCollection.GetEnumerator();
        }

        // ICollection
        public void CopyTo(ModelObject[] vArray, int nIndex)
        {
            EnsureSorted();
            for (int i = 0; i < m_vCollection.Count; i++)
            {
                vArray[nIndex+i] = m_vCollection[i];
            }
        }

        // ICollection
        void ICollection.CopyTo(Array vArray, int nIndex)
        {
            EnsureSorted();
            for (int i = 0; i < m_vCollection.Count; i++)
            {
                vArray.SetValue(m_vCollection[i], nIndex+i);
            }
        }

        // ICollection
        bool ICollection.IsSynchronized { get { return false; } }

        // ICollection
        object ICollection.SyncRoot { get { return this; } }

        // IList
        int IList.Add(object aObject)
        {
            // The position is found afterwards by binary search, because insertion places the
            // object by sort order rather than at the end.
            ModelObject aModelObject = (ModelObject)aObject;
            Add(aModelObject);
            return IndexOf(aModelObject);
        }

        // IList
        void IList.Clear()
        {
            Clear();
        }

        // IList
        bool IList.Contains(object aObject)
        {
            return Contains((ModelObject)aObject);
        }

        // IList
        int IList.IndexOf(object aObject)
        {
            return IndexOf((ModelObject)aObject);
        }

        // IList
        void IList.Insert(int nIndex, object aObject)
        {
            // Inserting at a chosen index would break the sorted order, so positional insert and
            // set are refused.
            throw new NotSupportedException();
        }

        // IList
        bool IList.IsFixedSize { get { return false; } }

        // IList
        bool IList.IsReadOnly { get { return false; } }

        // IList
        void IList.Remove(object aObject)
        {
            Remove((ModelObject)aObject);
        }

        // IList
        void IList.RemoveAt(int nIndex)
        {
            // Out-of-range indexes are ignored silently instead of throwing.
            if (nIndex >= 0 && nIndex < m_vCollection.Count)
            {
                BeginUpdate();
                RemoveObjectAt(nIndex);
                EndUpdate();
            }
        }

        // IList
        object IList.this[int nIndex]
        {
            get { EnsureSorted(); return m_vCollection[nIndex]; }
            set { throw new NotSupportedException(); }
        }

        // IList<>
        bool ICollection<ModelObject>.IsReadOnly { get { return false; } }

        // IList<>
        void IList<ModelObject>.Insert(int nIndex, ModelObject aObject)
        {
            throw new NotSupportedException();
        }

        // IList<>
        void IList<ModelObject>.RemoveAt(int nIndex)
        {
            ((IList)this).RemoveAt(nIndex);
        }

        // Indexer
        public ModelObject this[int nIndex]
        {
            get { EnsureSorted(); return m_vCollection[nIndex]; }
            set { throw new NotSupportedException(); }
        }

        // Contains()
        public bool Contains(ModelObject aObject)
        {
            // Membership is decided by the object's Parent link, which takes constant time and
            // needs no scan. A null object gives false.
            return aObject?.Parent == this;
        }

        // IndexOf()
        public int IndexOf(ModelObject aObject)
        {
            // Objects owned by another collection return -1 before any search, so the binary
            // search only runs on members.
            if (aObject == null || aObject.Parent != this)
                return -1;

            return BinarySearchObject(aObject);
        }

        // ObjectAt()
        public ModelObject ObjectAt(int nIndex)
        {
            // Returns null instead of throwing for an out-of-range index. The bounds check needs
            // no sort, because sorting keeps the count.
            if (nIndex >= 0 && nIndex < m_vCollection.Count)
            {
                EnsureSorted();
                return m_vCollection[nIndex];
            }

            return null;
        }

        // LastObject
        public ModelObject LastObject
        {
            get
            {
                int nCount = m_vCollection.Count;
                if (nCount > 0)
                {
                    EnsureSorted();
                    return m_vCollection[nCount-1];
                }

                return null;
            }
        }

        // FindObject()
        public ModelObject FindObject(int nOID)
        {
            // OIDs 0 and -1 are rejected without a lookup. Unknown OIDs also give null, because
            // TryGetValue leaves the out value null.
            if (nOID == 0 || nOID == -1)
            {
                return null;
            }

            ModelObject aObject;
            m_vIndexOID.TryGetValue(nOID, out aObject);
            return aObject;
        }

        // FindFirst()
        public int FindFirst(DateTime tSortByDate)
        {
            // Returns the first index whose SortByDate is greater than or equal to the given date,
            // or Count if there is none. This relies on the sort order agreeing with SortByDate.
            // For example, with dates 1,2,3,4 and a target of 3: idx 1 moves b to 1, idx 2 moves e
            // to 2, idx 1 equals b and stops, and the result is 2.
            EnsureSorted();

            // base will contain the index of an item left of the found item and len the index of an item right of the found item.
            int b = -1;
            int e = Count;
            // Use binary search to find the index
            while (e > 0)
            {
                // b starts at -1 and e at Count, so idx always lies between them. When the two are
                // adjacent, idx equals b and the loop ends with e as the answer.
                int idx = (b + e) / 2;
                if (idx == b)
                {
                    break;
                }
                if (m_vCollection[idx].SortByDate >= tSortByDate)
                    e = idx;
                else
                    b = idx;
            }
            return e;
        }

        // MinSortByDate
        public DateTime MinSortByDate
        {
            get
            {
                // An empty collection yields DateTime.MaxValue, so comparisons against it treat
                // "no items" as later than any date.
                DateTime tSortByDate = DateTime.MaxValue;

                if (m_vCollection.Count > 0)
                {
                    this.EnsureSorted();
                    tSortByDate = m_vCollection[0].SortByDate;
                }
                return tSortByDate;
            }
        }

        // MaxSortByDate
        public DateTime MaxSortByDate
        {
            get
            {
                // An empty collection yields DateTime.MinValue here, the opposite of
                // MinSortByDate.
                DateTime tSortByDate = DateTime.MinValue;

                if (m_vCollection.Count > 0)
                {
                    this.EnsureSorted();
                    tSortByDate = m_vCollection[m_vCollection.Count-1].SortByDate;
                }
                return tSortByDate;
            }
        }

        // ToTypedArray()
        public T[] ToTypedArray<T>() where T : ModelObject
        {
            // Every element must be a T, because copying into the T[] through array covariance
            // fails on a mismatched element.
            this.EnsureSorted();
            T[] vArray = new T[m_vCollection.Count];
            m_vCollection.CopyTo(vArray);

            return vArray;
        }

        // ToTypedEnumerable()
        public IEnumerable<T> ToTypedEnumerable<T>() where T : ModelObject
        {
            this.EnsureSorted();
            // The enumerable is built over the live internal list, so later changes to the
            // collection show through it.
            return new ModelEnumerable<T>(m_vCollection);
        }

        #endregion

        #region Modification

        // Add()
        public void Add(ModelObject aObject)
        {
            // Even a single add goes through the batch so the flush and events happen once, at
            // EndUpdate.
            BeginUpdate();
            InsertObject(aObject);
            EndUpdate();
        }

        // AddList()
        public void AddList(IEnumerable<ModelObject> vObjects)
        {
            BeginUpdate();
            InsertObjects(vObjects);
            EndUpdate();
        }

        // Remove()
        public bool Remove(ModelObject aObject)
        {
            bool fRemoved = false;
            // Objects that are not members return false without opening an update batch.
            if (aObject != null && aObject.Parent == this)
            {
                BeginUpdate();
                fRemoved = RemoveObject(aObject);
                EndUpdate();
            }

            return fRemoved;
        }

        // RemoveList()
        public void RemoveList(IEnumerable<ModelObject> vObjects)
        {
            BeginUpdate();
            RemoveObjects(vObjects);
            EndUpdate();
        }

        // Clear()
        public void Clear()
        {
            // A snapshot array is passed because RemoveObjects takes entries out of the live list
            // while it works.
            if (m_vCollection.Count > 0)
            {
                RemoveList(m_vCollection.ToArray());
            }
        }

        // Purge()
        public bool Purge(DateTime tPurgeDate)
        {
            // MinValue means no purge date. FindFirst gives the count of items dated before
            // tPurgeDate, and those leading items are removed. For example, with dates 1,2,3,4 and
            // a purge date of 3, the first two go.
            if (tPurgeDate == DateTime.MinValue)
                return false;

            int nPurge = FindFirst(tPurgeDate);
            if (nPurge > 0)
            {
                ModelObject[] vObjects = new ModelObject[nPurge];
                m_vCollection.CopyTo(0, vObjects, 0, nPurge);
                RemoveList(vObjects);
                return true;
            }

            return false;
        }

        #endregion

        #region Search

        // Search()
        public int Search(string sSearchText, ModelObjectList vResult)
        {
            // Results are appended to vResult, and the return value counts only the entries added
            // by this call.
            int nCount = vResult.Count;

            if (!string.IsNullOrEmpty(sSearchText))
            {
                // The text is lowercased once here, so each object's MatchSearchText receives
                // lowercased text.
                sSearchText = sSearchText.ToLowerInvariant();
                foreach (ModelObject aObject in this)
                {
                    if (aObject.MatchSearchText(sSearchText))
                    {
                        vResult.Add(aObject);
                    }
                }
            }

            return vResult.Count - nCount;
        }

        // Search()
        public int Search(string sSearchText, decimal nSearchAmount, ModelObjectList vResult)
        {
            if (string.IsNullOrEmpty(sSearchText))
                return 0;

            // decimal.MinValue means no amount was given, so the search falls back to text only.
            if (nSearchAmount == decimal.MinValue)
            {
                return Search(sSearchText, vResult);
            }

            sSearchText = sSearchText.ToLowerInvariant();
            int nCount = vResult.Count;
            // The continue keeps an object that matches on both text and amount from being added
            // twice.
            foreach (MonetaryObject aObject in this)
            {
                if (aObject.MatchSearchText(sSearchText))
                {
                    vResult.Add(aObject);
                    continue;
                }

                if (aObject.Amount == nSearchAmount)
                {
                    vResult.Add(aObject);
                }
            }

            return vResult.Count - nCount;
        }

        #endregion

        #region Read Status / CheckAll

        // SetReadStatusChanged()
        public void SetReadStatusChanged()
        {
            // Clears the cached count so the next UnreadCount read recounts. _SetCollectionChanged
            // calls this on every add or remove.
            m_nUnreadCount = null;
        }

        // UnreadCount
        public virtual int UnreadCount
        {
            get
            {
                // The count is computed lazily and cached. Every element must implement
                // IReadableObject, or the cast throws.
                if (m_nUnreadCount.HasValue == false)
                {
                    int nUnreadCount = 0;
                    foreach (ModelObject aObject in this)
                    {
                        if (((IReadableObject)aObject).ReadStatus == false)
                        {
                            nUnreadCount += 1;
                        }
                    }
                    m_nUnreadCount = nUnreadCount;
                }
                return m_nUnreadCount.Value;
            }
        }

        // CheckAll()
        public virtual void CheckAll()
        {
            // The batch defers any change notifications raised while the loop runs to a single
            // flush at EndUpdate.
            this.BeginUpdate();
            foreach (ModelObject aObject in this)
            {
                ((IReadableObject)aObject).ReadStatus = true;
            }
            this.EndUpdate();
        }

        // EnableCheckAll
        public virtual bool EnableCheckAll
        {
            // Reading this may trigger a full recount when the cached unread count has been
            // cleared.
            get { return (this.UnreadCount > 0); }
        }

        #endregion

        #region Reference

        // ReferencePrefix
        public virtual string ReferencePrefix
        {
            get { return null; }
        }

        // FindReference()
        public ModelObject FindReference(string sReference)
        {
            // Null or empty references never match. Otherwise the first object with an equal
            // Reference is returned.
            if (string.IsNullOrEmpty(sReference))
            {
                return null;
            }

            // Scans the internal list directly without sorting, since order does not matter for a
            // lookup by equality.
            foreach (ModelObject aObject in m_vCollection)
            {
                if (aObject.Reference == sReference)
                {
                    return aObject;
                }
            }

            return null;
        }

        // BuildNextReference()
        public SepaRF BuildNextReference()
        {
            // Get bank id base
            long nBankId = 0;

            // Finds the highest number among existing references and returns a reference for the
            // next one. For example, references "A-0042" and "B-17" give 42 and 17; the highest
            // plus one is 43, padded to "0000000043" and combined with ReferencePrefix.
            foreach (ModelObject aObject in m_vCollection)
            {
                // Fetch reference
                string sReference = aObject.Reference;
                if (string.IsNullOrEmpty(sReference))
                {
                    continue;
                }

                // Capture RF reference value
                SepaRF aRF = SepaRF.TryCapture(sReference);
                // When the reference parses as RF, only its reference value part is used for the
                // number.
                if (aRF.IsNull == false)
                {
                    sReference = aRF.ReferenceValue;
                }

                // Filter digits only
                StringBuilder sb = new StringBuilder(10);
                foreach (char ch in sReference)
                {
                    if (ch >= '0' && ch <= '9') sb.Append(ch);
                }

                // Leading zeros are stripped so the length check counts significant digits.
                sReference = sb.ToString().TrimStart('0');
                // All-zero or digit-free references are skipped. Capping at ten digits keeps
                // long.Parse within range, since 9999999999 fits in a long.
                if (sReference.Length == 0 || sReference.Length > 10)
                {
                    continue;
                }

                // Get current value as long
                long nValue = long.Parse(sReference);

                // Store higher value
                if (nValue > nBankId)
                {
                    nBankId = nValue;
                }
            }

            // Increment bankId
            nBankId++;

            // Get sReference value
            string nBankIdString = nBankId.ToString();

            // Pad left to 0
            nBankIdString = nBankIdString.PadLeft(10, '0');

            // With no usable references, nBankId is still 0 after the loop, so the first number
            // issued is 0000000001.
            return new SepaRF(SepaUtil.BuildID(this.ReferencePrefix, nBankIdString));
        }

        #endregion

        #region Protected

        // LoadObject()
        protected void LoadObject(ModelObject aObject)
        {
            // insert data in sorted index
            _InsertAt(aObject, m_vCollection.Count);
        }

        // InsertObject()
        protected void InsertObject(ModelObject aObject)
        {
            // A single object is routed through the batch path so it gets the same sorting, hooks
            // and events.
            InsertObjects(new ModelObject[] { aObject } );
        }

        // InsertObjects()
        protected void InsertObjects(IEnumerable<ModelObject> vObjects)
        {
            // Sorting and the OnBeforeAddObjects hook run once, and only when the sequence has at
            // least one object. An empty sequence raises nothing.
            bool fInserted = false;

            foreach (ModelObject aObject in vObjects)
            {
                if (fInserted == false)
                {
                    // Ensure collection is sorted
                    EnsureSorted();

                    // Notify before add
                    OnBeforeAddObjects();

                    fInserted = true;
                }

                // Determine insertion data insertion point
                int i = m_vCollection.BinarySearch(aObject);
                if (i < 0)
                {
                    i = ~i;
                }

                // Insert data in sorted index
                _InsertAt(aObject, i);

                // Notify insert
                OnObjectAdded(aObject);
            }

            if (fInserted)
            {
                // Set modified and fire event
                _SetCollectionChanged(ModelCollectionChange.ObjectsAdded);
            }
        }

        /// <summary>
        /// Uses IndexOf, so a non-member or null gives false and fires nothing.
        /// </summary>
        protected bool RemoveObject(ModelObject aObject)
        {
            int i = IndexOf(aObject);
            if (i >= 0)
            {
                ModelObject aRemoved = _RemoveAt(i);

                OnObjectRemoved(aRemoved);

                // Set modified and fire event
                _SetCollectionChanged(ModelCollectionChange.ObjectsRemoved);

                return true;
            }

            return false;
        }

        // RemoveObjects()
        protected void RemoveObjects(IEnumerable<ModelObject> vObjects)
        {
            // Build index - MUST be removed in reverse order
            List<int> vIndex = new List<int>();

            foreach (ModelObject aObject in vObjects)
            {
                // Non-members and nulls get -1 from IndexOf and are skipped. An object listed
                // twice yields its index twice.
                int i = IndexOf(aObject);
                if (i >= 0)
                {
                    vIndex.Add(i);
                }
            }

            if (vIndex.Count > 0)
            {
                // Delete records - MUST be removed in reverse order
                vIndex.Sort();
                // Removing from the highest index down keeps the lower indexes valid. For example,
                // with indexes 2 and 5, removing 2 first would make 5 point at the object that was
                // at 6.
                for (int i = vIndex.Count-1; i >= 0; i--)
                {
                    ModelObject aRemoved = _RemoveAt(vIndex[i]);
                    OnObjectRemoved(aRemoved);
                }

                // Set modified and fire events
                _SetCollectionChanged(ModelCollectionChange.ObjectsRemoved);
            }
        }

        // RemoveObjectAt()
        protected void RemoveObjectAt(int nIndex)
        {
            // nEndIndex is exclusive, so nIndex+1 covers exactly one item.
            RemoveObjectsAt(nIndex, nIndex+1);
        }

        // RemoveObjectsAt()
        protected void RemoveObjectsAt(int nStartIndex, int nEndIndex)
        {
            // The range is half-open: [nStartIndex, nEndIndex). Each object is detached from the
            // OID index and its Parent before one RemoveRange call takes out the whole block.
            if (nStartIndex < nEndIndex)
            {
                int nCount = nEndIndex - nStartIndex;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    ModelObject aRemoved = m_vCollection[nStartIndex+nIndex];
                    m_vIndexOID.Remove(aRemoved.OID);
                    aRemoved.Parent = null;

                    OnObjectRemoved(aRemoved);
                }

                m_vCollection.RemoveRange(nStartIndex, nCount);

                _SetCollectionChanged(ModelCollectionChange.ObjectsRemoved);
            }
        }

        // MoveObject()
        protected void MoveObject(ModelObject aObject, int nNewIndex)
        {
            // Target indexes outside the list are ignored.
            if (nNewIndex < 0 || nNewIndex >= m_vCollection.Count)
                return;

            int nCurIndex = IndexOf(aObject);
            if (nCurIndex == nNewIndex)
                return;

            if (nNewIndex > nCurIndex)
            {
                // Shifts the items between the two positions one step toward the old slot. The
                // moved object is then written into the freed target slot.
                for (int i = nCurIndex; i < nNewIndex; i++)
                {
                    ModelObject aNextObject = m_vCollection[i+1];
                    m_vCollection[i]   = aNextObject;
                }
            }
            else
            {
                for (int i = nCurIndex; i > nNewIndex; i--)
                {
                    ModelObject aPrevObject = m_vCollection[i-1];
                    m_vCollection[i]   = aPrevObject;
                }
            }

            m_vCollection[nNewIndex] = aObject;

            // Only the order changed, so this flags ObjectOrder and not add or remove.
            _SetCollectionChanged(ModelCollectionChange.ObjectOrder);
        }

        // BinarySearchObject()
        protected int BinarySearchObject(ModelObject aObject)
        {
            // The search requires the list to be ordered, so sorting happens first.
            EnsureSorted();
            return m_vCollection.BinarySearch(aObject);
        }

        // EnsureSorted()
        protected void EnsureSorted()
        {
            // Sorting is deferred until a caller reads by position or the list is flushed.
            if (m_fNeedSort)
            {
                _SortObjects();
            }
        }

        // FireOnChanged()
        protected void FireOnChanged(ModelCollectionChangedEventArgs aArgs)
        {
            OnChanged(aArgs);
        }

        // Today
        internal DateTime Today
        {
            // The collection's own notion of today, refreshed only by UpdateToday.
            get { return m_tToday; }
        }

        // SwiftToday
        internal SwiftDate SwiftToday
        {
            get { return new SwiftDate(m_tToday); }
        }

        // UpdateToday()
        internal void UpdateToday()
        {
            // When the day has rolled over, a re-sort and a change are flagged, so the order is
            // rechecked at the next flush.
            DateTime tToday = DateTime.Today;
            if (m_tToday != tToday)
            {
                m_tToday = tToday;
                m_fNeedSort = true;
                SetChanged();
            }
        }

        // SetDirty()
        internal void SetDirty(bool fNeedSort = false)
        {
            // The sort request is OR-ed in so an earlier pending request is not cleared by a later
            // call with false.
            m_fDirty     = true;
            m_fChanged   = true;
            m_fNeedSort |= fNeedSort;
            if (m_nBeginUpdateCount == 0)
                _Flush();
        }

        #endregion

        #region IModelSubject

        // SetChanged()
        public void SetChanged()
        {
            // Outside a batch this flushes at once. Inside one, it only sets the flag for
            // EndUpdate to act on.
            m_fChanged = true;
            if (m_nBeginUpdateCount == 0)
                _Flush();
        }

        // KillEvents()
        internal virtual void KillEvents()
        {
            // Drops every subscriber on this collection and asks each member to drop its own.
            this.Changed = null;
            this.CollectionChanged = null;

            foreach (ModelObject aObject in this)
            {
                aObject.KillEvents();
            }
        }

        // 'Changed'
        public event EventHandler Changed;

        // OnChanged()
        protected virtual void OnChanged(ModelCollectionChangedEventArgs aArgs)
        {
            // After the events are raised, the accumulated change flags are cleared, so each flush
            // reports only what happened since the previous one. CollectionChanged is skipped when
            // no add, remove or order flag is set.
            m_fChanged = false;

            if (this.Changed != null)
            {
                this.Changed(this, aArgs);
            }

            if (aArgs.Change != ModelCollectionChange.None)
            {
                if (this.CollectionChanged != null)
                {
                    this.CollectionChanged(this, aArgs);
                }
            }

            m_nChange = ModelCollectionChange.None;
        }

        #endregion

        #region Optional Notify Virtuals

        // 'CollectionChanged'
        public event EventHandler<ModelCollectionChangedEventArgs> CollectionChanged;

        // OnCollectionChanged()
        protected virtual void OnCollectionChanged(ModelCollectionChangedEventArgs aArgs)
        {
        }

        // OnBeforeAddObjects()
        protected virtual void OnBeforeAddObjects()
        {
        }

        // OnObjectAdded()
        protected virtual void OnObjectAdded(ModelObject aObject)
        {
        }

        // OnObjectRemoved()
        protected virtual void OnObjectRemoved(ModelObject aObject)
        {
        }

        #endregion

        #region Private

        /// <summary>
        /// A colliding OID is replaced with a newly generated one until unique, so the OID
        /// dictionary never holds duplicates and Add cannot throw on the key.
        /// </summary>
        private void _InsertAt(ModelObject aObject, int i)
        {
            // Ensure unique OID in collection
            while (m_vIndexOID.ContainsKey(aObject.OID))
            {
                aObject.OID = this.Model.GenerateOID();
            }

            // Establish relationship
            aObject.Parent = this;

            // Update index
            m_vCollection.Insert(i, aObject);

            // update unique cache
            m_vIndexOID.Add(aObject.OID, aObject);
        }

        /// <summary>
        /// Undoes all three links made by _InsertAt: the list slot, the OID entry and the Parent.
        /// </summary>
        private ModelObject _RemoveAt(int i)
        {
            ModelObject aObject = m_vCollection[i];

            // Update index
            m_vCollection.RemoveAt(i);

            // Update cache
            m_vIndexOID.Remove(aObject.OID);

            // break relationship
            aObject.Parent = null;

            return aObject;
        }

        /// <summary>
        /// A linear check lets _SortObjects skip the sort, and its ObjectOrder event, when the
        /// order is already right.
        /// </summary>
        private bool _IsSorted()
        {
            for (int i = 1; i < m_vCollection.Count; i++)
            {
                ModelObject aObject1 = m_vCollection[i-1];
                IComparable vObject2  = m_vCollection[i];

                if (((IComparable)aObject1).CompareTo(vObject2) > 0)
                    return false;
            }

            return true;
        }

        // _SortObjects()
        private void _SortObjects()
        {
            // The flag is cleared first, so a re-entrant EnsureSorted during the sort does not
            // start another.
            m_fNeedSort = false;
            if (_IsSorted() == false)
            {
                m_vCollection.Sort();

                _SetCollectionChanged(ModelCollectionChange.ObjectOrder);
            }
        }

        // _SetCollectionChanged()
        private void _SetCollectionChanged(ModelCollectionChange nChange)
        {
            // Flags are OR-ed into m_nChange, so several changes in one batch are reported
            // together at the flush.
            m_fDirty   = true;
            m_fChanged = true;
            m_nChange |= nChange;

            // Only adds and removes can change the unread count, so only they clear its cache.
            if (nChange.HasFlag(ModelCollectionChange.ObjectsAdded) ||
                nChange.HasFlag(ModelCollectionChange.ObjectsRemoved))
            {
                this.SetReadStatusChanged();
            }

            // Subclasses hear about every change at once, while the public events wait for the
            // flush.
            this.OnCollectionChanged(new ModelCollectionChangedEventArgs(nChange));

            if (m_nBeginUpdateCount == 0)
                _Flush();
        }

        // _Flush()
        private void _Flush()
        {
            // Raising the count to 1 stops the ObjectOrder change from a sort from calling _Flush
            // again inside this flush.
            if (m_fNeedSort)
            {
                // ensure no flush while sorting
                m_nBeginUpdateCount = 1;

                _SortObjects();

                m_nBeginUpdateCount = 0;
            }


            if (m_fDirty)
            {
                // Saving comes before the events, so handlers see the collection already
                // persisted.
                this.Save();
            }

            if (m_fChanged)
            {
                m_fChanged = false;

                // fire event
                FireOnChanged(new ModelCollectionChangedEventArgs(m_nChange));

                // propagate to owner
                if (m_aOwner != null)
                {
                    // Changes bubble up: the owner's SetChanged may flush the owner in turn.
                    m_aOwner.SetChanged();
                }
            }
        }

        IModelSubject   m_aOwner;
        /// <summary>
        /// Starts as the current date when the collection is constructed.
        /// </summary>
        DateTime        m_tToday = DateTime.Today;

        List<ModelObject>             m_vCollection;
        /// <summary>
        /// Maps OID to member. It is kept in step with m_vCollection by _InsertAt, _RemoveAt and
        /// RemoveObjectsAt.
        /// </summary>
        IDictionary<int,ModelObject>  m_vIndexOID;

        /// <summary>
        /// Null means the count is stale and must be recomputed.
        /// </summary>
        int?             m_nUnreadCount;

        bool             m_fLoading    = false;
        bool             m_fDirty      = false;
        /// <summary>
        /// Set when the order may be wrong, and consumed by EnsureSorted or _Flush.
        /// </summary>
        bool             m_fNeedSort   = false;
        bool             m_fChanged    = false;
        /// <summary>
        /// Greater than zero while a batch or load is open. _Flush runs only when it is zero.
        /// </summary>
        int              m_nBeginUpdateCount = 0;
        /// <summary>
        /// Accumulated change flags since the last OnChanged, which resets them to None.
        /// </summary>
        ModelCollectionChange
                         m_nChange     = ModelCollectionChange.None;

        #endregion
    }
}
