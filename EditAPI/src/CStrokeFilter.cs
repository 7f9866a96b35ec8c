using System;
using System.Drawing;

namespace EditAPI
{
	/**
	 * CStrokeFilter class represents the base class for page's strokes filtering.
	 */
	public abstract class CStrokeFilter
	{
		/**
		 * Test method abstract method to implement filtering algorithm.
		 */
		public abstract bool Test(CStroke stroke);

		public CStrokeFilter()
		{
		}
	}

	/**
	 *  CStrokeAtPointFilter class implements  point filtering method for
	 * page strokes container.
	 */
	public partial class CStrokeAtPointFilter : CStrokeFilter
	{
		private PointF	point;
		private float	rectSize;
		private RectangleF	rectangle;

		/**
		 * Class constructor.
		 */
		public CStrokeAtPointFilter() : base()
		{
			rectSize = 3;
		}

		/**
		 * Class constructor.
		 */
		public CStrokeAtPointFilter(float rectSize) : base()
		{
			this.rectSize = rectSize;
		}

		/**
		 * PointF property.
		 */
		public PointF PointF
		{
			get { return point;}
			set { point = value;}
		}
		
		/*
		 * TestLine method is auxiliary method to ensure whether two points belong to
		 * a specified rectangle.
		 */
		private bool TestLine (PointF p1, PointF p2)
		{
			float minX = Math.Min (p1.X, p2.X);
			float minY = Math.Min (p1.Y, p2.Y);
			float maxX = Math.Max (p1.X, p2.X);
			float maxY = Math.Max (p1.Y, p2.Y);
		
			RectangleF rect2 = new RectangleF (minX, minY, maxX-minX, maxY-minY);
			return rectangle.IntersectsWith(rect2);
		}
	}

	/**
	 *  CStrokeIntersectFilter class implements filtering method for page strokes 
	 * container by intersection with defined rectangle.
	 */
	public class CStrokeIntersectFilter : CStrokeFilter
	{
		private RectangleF	rectangle;

		/**
		 * Class constructor.
		 */
		public CStrokeIntersectFilter () : base()
		{
		}

		/**
		 * RectangleF.
		 */
		public RectangleF RectangleF
		{
			get { return rectangle;}
			set { rectangle = value;}
		}
		
		public override bool Test (CStroke stroke)
		{
			// An empty stroke never matches.
			if (stroke.Count == 0) return false;
		
			// A single sample is tested as a zero-length segment, so it counts only when strictly
			// inside the rectangle, not on its edge.
			if (stroke.Count == 1)
				return TestLine (stroke.Samples [0], stroke.Samples[0]);
		
			// One intersecting segment between consecutive samples is enough.
			for (int i=1; i < stroke.Count; i++)
			{
				if (TestLine(stroke.Samples[i-1], stroke.Samples[i]))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Builds the segment's bounding box. A horizontal or vertical segment gives zero width or
		/// height, and IntersectsWith then needs it strictly inside the rectangle on that axis, so
		/// touching an edge does not count.
		/// </summary>
		private bool TestLine (PointF p1, PointF p2)
		{
			float minX = Math.Min (p1.X, p2.X);
			float minY = Math.Min (p1.Y, p2.Y);
			float maxX = Math.Max (p1.X, p2.X);
			float maxY = Math.Max (p1.Y, p2.Y);
		
			RectangleF rect2 = new RectangleF (minX, minY, maxX-minX, maxY-minY);
			return rectangle.IntersectsWith(rect2);
		}
	}

	/**
	 *  CStrokeWithinFilter class implements filtering method for page strokes
	 * container by containment method.
	 */
	public class CStrokeWithinFilter : CStrokeFilter
	{
		private RectangleF	rectangle;

		/**
		 * Class constructor.
		 */
		public CStrokeWithinFilter () : base()
		{
		}

		/**
		 * RectangleF property.s
		 */
		public RectangleF RectangleF
		{
			get { return rectangle;}
			set { rectangle = value;}
		}
		
		public override bool Test (CStroke stroke)
		{
			// Contains includes the edges, so a stroke whose bounds touch the rectangle's border
			// still passes.
			return rectangle.Contains (stroke.Bounds);
		}
	}
}
