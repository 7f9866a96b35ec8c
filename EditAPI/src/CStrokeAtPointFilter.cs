using System;
using System.Drawing;

namespace EditAPI
{
	public partial class CStrokeAtPointFilter
	{
		/**
		 * Test method passes the stroke when its single sample or one of its segments
		 * meets the rectSize square centred on the point.
		 */
		public override bool Test (CStroke stroke)
		{
			rectangle = new RectangleF (point.X - rectSize/2, point.Y - rectSize/2, rectSize, rectSize);

			if (stroke.Count == 0) return false;

			if (stroke.Count == 1)
				return TestLine (stroke.Samples [0], stroke.Samples[0]);

			for (int i=1; i < stroke.Count; i++)
			{
				if (TestLine(stroke.Samples[i-1], stroke.Samples[i]))
					return true;
			}
			return false;
		}
	}
}
