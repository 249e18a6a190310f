using System.Linq;
using System.Collections.Generic;

namespace Obvavia.LLII_Core
{
	// Keeps track of stored points.
	public class StoredPoints
	{
		//Structure to define properties of points.
		public struct PointsType
		{
			public string Name { get; set; }
			public string Category { get; set; }
			public int Grade { get; set; }
			public Position Pos { get; set; }
		}

		// List of Stored Points entered by user to save
		private List<PointsType> MyPoints = new List<PointsType> ( );
		// Holds the Motion Object
		private IMotionCard m_Motion;

		public StoredPoints (IMotionCard motion)
		{
			m_Motion = motion;
		}

		// return the private list of points
		public List<PointsType> Points ()
		{
			// Returns the live list, so caller edits change the stored points.
			return MyPoints;
		}

		// return the point at specified index
		public PointsType GetPoint (int index)
		{
			return MyPoints.ElementAt (index);
		}

		// Move to specified point
		public void GoToPoint (int PointNumber)
		{
			// An index past the end does nothing. A negative index throws from ElementAt.
			if (PointNumber < MyPoints.Count)
			{
				Position pos = MyPoints.ElementAt (PointNumber).Pos;
				m_Motion.MoveAbsolute (pos.X, pos.Y, pos.Z);
			}
		}
		// Add current point named after its coordinates, with an empty category
		public bool Add ()
		{
			PointsType New;
			New = new PointsType ( );
			New.Pos = m_Motion.Position;
			// Compares only with the last point using exact equality, so a repeat of an earlier
			// point is still added.
			if (MyPoints.Count > 0 && New.Pos.X == MyPoints.Last ( ).Pos.X && New.Pos.Y == MyPoints.Last ( ).Pos.Y && New.Pos.Z == MyPoints.Last ( ).Pos.Z)
				return false;
			// Name is built with current-culture number formatting, e.g. "1.5,2,3".
			New.Name = New.Pos.X.ToString ( ) + "," + New.Pos.Y.ToString ( ) + "," + New.Pos.Z.ToString ( );
			New.Category = "";
			New.Grade = 0;
			MyPoints.Add (New);
			return true;
		}
		// Add current point with specified name and category
		public bool Add (string nme, string cat, int grd)
		{
			PointsType New;
			New = new PointsType ( );
			New.Pos = m_Motion.Position;
			if (MyPoints.Count > 0 && New.Pos.X == MyPoints.Last ( ).Pos.X && New.Pos.Y == MyPoints.Last ( ).Pos.Y && New.Pos.Z == MyPoints.Last ( ).Pos.Z)
				return false;
			New.Name = nme;
			New.Category = cat;
			New.Grade = grd;
			MyPoints.Add (New);
			return true;
		}

		//Add given point with name from its position
		public bool Add (Position p)
		{
			var New = new PointsType
			{
				Pos = p
			};
			// Unlike the other overloads, this checks every stored point through Position.Equals.
			foreach (var point in MyPoints)
			{
				var pos = point.Pos;
				if (pos.Equals (p))
					return false;
			}
			New.Name = New.Pos.X + "," + New.Pos.Y + "," + New.Pos.Z;
			New.Category = "From Card";
			New.Grade = 0;
			MyPoints.Add (New);
			return true;
		}

		// Remove point at specified index.
		public void Delete (int selected)
		{
			// Remove takes the first equal struct, so with identical entries an earlier one than
			// selected may go.
			MyPoints.Remove (MyPoints.ElementAt (selected));
		}

		// Remove all points
		public void DeleteAll ()
		{
			MyPoints.Clear ( );
		}
	}
}
