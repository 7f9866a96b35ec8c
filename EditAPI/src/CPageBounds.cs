/*
 * Caches a page's bounding rectangle as the union of its strokes' bounds. The cache is rebuilt
 * only while recalcNeeded is set, and the constructor sets it so the first read computes it.
 */
using System;
using System.Collections;
using System.Drawing;

namespace EditAPI
{
	public partial class CPage
	{
		/**
		 * Class Constructor.
		 */
		public CPage ()
		{
			this.strokes = new ArrayList();
			this.recalcNeeded = true;
		}

		/**
		 * Bounds property. The union of the strokes' bounds, recomputed when needed.
		 */
		public RectangleF Bounds
		{
			get
			{
				if (this.recalcNeeded)
				{
					// With no strokes the page's bounds stay Empty.
					this.bounds = RectangleF.Empty;
					for (int i=0; i<this.strokes.Count; i++)
					{
						RectangleF strokeBounds = ((CStroke)this.strokes[i]).Bounds;
						// The first stroke is taken as it is because a union with Empty would take
						// in the origin: (10,10,5,5) would become (0,0,15,15).
						this.bounds = (i == 0) ? strokeBounds : RectangleF.Union(this.bounds, strokeBounds);
					}
					this.recalcNeeded = false;
				}
				return this.bounds;
			}
		}
	}
}
