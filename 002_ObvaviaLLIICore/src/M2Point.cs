using System;
using System.ComponentModel;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// A point stored in a <see cref="Motion2Card"/> (the item of <see cref="M2PointsView"/>), in the card's raw units.
    /// An edit is sent to the card through <see cref="CommitEdit"/> when it ends.
    /// </summary>
    public class M2Point : IEditableObject
    {
        private M2Point _Backup;

        /// <summary>
        /// A point as the card lists it.
        /// </summary>
        /// <param name="id">The point's ID in the card.</param>
        /// <param name="x">Raw X.</param>
        /// <param name="y">Raw Y.</param>
        /// <param name="z">Raw Z.</param>
        public M2Point(int id, int x, int y, int z)
        {
            ID = id;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The point's ID in the card.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Raw X.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Raw Y.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Raw Z.
        /// </summary>
        public int Z { get; set; }

        /// <summary>
        /// The name of the point.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The category of the point.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The grade of the point.
        /// </summary>
        public int Grade { get; set; }

        /// <summary>
        /// The hash the card gives the point (PNTGET): 17, then hash * 31 + X, + Y, + Z.
        /// </summary>
        public int Hash
        {
            get
            {
                unchecked
                {
                    return ((17 * 31 + X) * 31 + Y) * 31 + Z;
                }
            }
        }

        /// <summary>
        /// Called with the ID, X, Y and Z of the point when an edit ends.
        /// </summary>
        public Action<int, int, int, int> CommitEdit { get; set; }

        /// <summary>
        /// The position data of the card the point belongs to.
        /// </summary>
        public PositionData PositionData { get; private set; }

        /// <summary>
        /// Sets the position data of the card the point belongs to.
        /// </summary>
        public void SetPositionData(PositionData data)
        {
            PositionData = data;
        }

        /// <summary>
        /// Starts an edit, keeping the values to go back to.
        /// </summary>
        public void BeginEdit()
        {
            if (_Backup == null)
            {
                _Backup = (M2Point)MemberwiseClone();
            }
        }

        /// <summary>
        /// Drops an edit, going back to the values it started from.
        /// </summary>
        public void CancelEdit()
        {
            if (_Backup != null)
            {
                ID = _Backup.ID;
                X = _Backup.X;
                Y = _Backup.Y;
                Z = _Backup.Z;
                Name = _Backup.Name;
                Category = _Backup.Category;
                Grade = _Backup.Grade;
                _Backup = null;
            }
        }

        /// <summary>
        /// Ends an edit and sends the point to the card.
        /// </summary>
        public void EndEdit()
        {
            if (_Backup != null)
            {
                _Backup = null;
                CommitEdit?.Invoke(ID, X, Y, Z);
            }
        }
    }
}
