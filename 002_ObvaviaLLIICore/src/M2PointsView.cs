/*
 * Keeps an observable list of a Motion2Card's points in step with the card. Each mutating method
 * applies the change to the card first, then to this collection, and recomputes a combined hash of
 * the points. Points get the card's EditPointID as their CommitEdit and the card's PositionData
 * before use. Change notifications are marshalled to the dispatcher of the first listener that is
 * a DispatcherObject and are always delivered as Reset.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Obvavia.LLII_Core
{
    public class M2PointsView : ObservableCollection<M2Point>
    {
        Motion2Card _Card;
        System.Windows.Threading.Dispatcher _CurrentDispatcher;
        /// <summary>
        /// Order-sensitive hash over all point hashes, refreshed after each local change and on
        /// every TotalHash read.
        /// </summary>
        int _Hash;

        /// <summary>
        /// Captures the dispatcher of the creating thread, which DoDispatchedAction uses unless
        /// SetDispatcher replaces it.
        /// </summary>
        public M2PointsView()
        {
            _CurrentDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        public M2PointsView(Motion2Card card) : this()
        {
            _Card = card;
            CalculateTotalHash();
        }

        public int TotalHash {
            get { CalculateTotalHash(); return _Hash; }
        }

        public void SetDispatcher(System.Windows.Threading.Dispatcher dispatcher)
        {
            _CurrentDispatcher = dispatcher;
        }

        public void AddCurrentPosition(string name, string category, int grade)
        {
            // The card creates the point. A null result means nothing was added, and the
            // collection is left unchanged.
            M2Point point = _Card.AddCurrent(name, category, grade);
            if (point == null) return;

            point.CommitEdit = _Card.EditPointID;
            point.SetPositionData(_Card.PositionData);
            base.Add(point);
            CalculateTotalHash();
        }

        /// <summary>
        /// Only hands the point to the card. This collection and its hash are not changed here.
        /// </summary>
        public new void Add(M2Point point)
        {
            point.CommitEdit = _Card.EditPointID;
            point.SetPositionData(_Card.PositionData);
            _Card.AddPoint(point);
        }

        /// <summary>
        /// Skips points whose ID is already present, so calling this twice with the same point adds
        /// it once. The hash is recomputed either way.
        /// </summary>
        public void AddExisting(M2Point point)
        {
            point.CommitEdit = _Card.EditPointID;
            point.SetPositionData(_Card.PositionData);

            bool found = false;
            for (int i = 0; i < this.Count; i++)
                if (this[i].ID == point.ID) { found = true; break; }

            if (found == false) base.Add(point);
            CalculateTotalHash();
        }

        public new void Clear()
        {
            _Card.ClearMPoints();
            base.Clear();
            CalculateTotalHash();
        }

        public new void ClearItems()
        {
            Clear();
        }

        /// <summary>
        /// Empties only this collection and leaves the card's points untouched, unlike Clear.
        /// </summary>
        public void SyncClear()
        {
            base.Clear();
            CalculateTotalHash();
        }

        public new void Insert(int index, M2Point point)
        {
            // Valid indexes run from 0 to Count inclusive, where Count appends. Any other index is
            // ignored, and neither the card nor the list changes.
            if (index >= 0 && index <= this.Count)
            {
                point.CommitEdit = _Card.EditPointID;
                point.SetPositionData(_Card.PositionData);
                _Card.InsertPoint(index, point);
                base.Insert(index, point);
                CalculateTotalHash();
            }
        }

        public new void InsertItem(int index, M2Point point)
        {
            Insert(index, point);
        }

        public new void Move(int oldIndex, int newIndex)
        {
            _Card.MovePoint(oldIndex, newIndex);
            base.Move(oldIndex, newIndex);
            CalculateTotalHash();
        }

        public new void MoveItem(int oldIndex, int newIndex)
        {
            Move(oldIndex, newIndex);
        }

        public new void RemoveAt(int index)
        {
            _Card.DeletePoint(index);
            base.RemoveAt(index);
            CalculateTotalHash();
        }

        /// <summary>
        /// IndexOf gives -1 for a point that is not in the list, and that index is passed on
        /// unchanged.
        /// </summary>
        public new void Remove(M2Point point)
        {
            int index = this.IndexOf(point);
            this.RemoveAt(index);
        }

        public new void RemoveItem(int index)
        {
            this.RemoveAt(index);
        }

        /// <summary>
        /// CommitEdit is assigned before BeginEdit/EndEdit, so the edit cycle runs with the card's
        /// handler in place. The card's point list is not told about the replacement here.
        /// </summary>
        public new void SetItem(int index, M2Point point)
        {
            point.CommitEdit = _Card.EditPointID;
            point.BeginEdit();
            point.EndEdit();
            base[index] = point;
            CalculateTotalHash();
        }

        public int ToIndex(int id)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ID == id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns 0 when empty. For IDs 3, 9 and 5 it returns 9.
        /// </summary>
        public int MaxID()
        {
            if (this.Count <= 0) return 0;
            int max = this[0].ID;
            for (int i = 1; i < this.Count; i++)
                if (this[i].ID > max) max = this[i].ID;
            return max;
        }

        /// <summary>
        /// Uses unchecked arithmetic so overflow wraps instead of throwing. For two points with
        /// hashes 1 and 2: 17*31+1 = 528, then 528*31+2 = 16370. Swapping the two points gives a
        /// different total.
        /// </summary>
        void CalculateTotalHash()
        {
            unchecked
            {
                int hash = 17;
                for (int i = 0; i < this.Count; i++)
                    hash = hash * 31 + this[i].Hash;
                _Hash = hash;
            }
        }

        /// <summary>
        /// Runs the action inline on the dispatcher's thread; otherwise it calls Invoke and waits
        /// until the action has run.
        /// </summary>
        void DoDispatchedAction(Action action)
        {
            if (_CurrentDispatcher.CheckAccess()) action();
            else _CurrentDispatcher.Invoke(action);
        }
        
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// If the first UI-bound listener belongs to another thread, the call is re-run there
        /// synchronously at DataBind priority and then takes the else branch. Listeners always
        /// receive a Reset rather than the original details, so they must re-read the whole list.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler eh = CollectionChanged;
            if (eh != null)
            {
                var dispatcher = (from NotifyCollectionChangedEventHandler nh in eh.GetInvocationList()
                                  let dpo = nh.Target as System.Windows.Threading.DispatcherObject
                                  where dpo != null
                                  select dpo.Dispatcher).FirstOrDefault();

                if (dispatcher != null && dispatcher.CheckAccess() == false)
                {
                    dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                        (Action)(() => OnCollectionChanged(e)));
                }
                else
                {
                    NotifyCollectionChangedEventArgs reset = 
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

                    foreach (NotifyCollectionChangedEventHandler nh in eh.GetInvocationList()) nh(this, reset);
                }
            }
        }
    }
}
