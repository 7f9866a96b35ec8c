using System;
using System.Drawing;

namespace EditAPI
{
	/**
	 * CSample class represents the point of stroke within stroke.
	 */
	[Serializable]
	public class CSample
	{
		private PointF m_pt;
		private byte m_bForce;

		/**
		 * Class Constructor.
		 */
		public CSample (PointF pt, byte bForce)
		{
			this.m_pt = pt;
			this.m_bForce = bForce;
		}
	
		/**
		 * Point property.
		 */
		public PointF Point
		{
			get {return this.m_pt;}
			set {this.m_pt = value;}
		}

		/**
		 * X-coordinate property.
		 */
		public float X
		{
			get {return this.m_pt.X;}
			// Assigns into the stored PointF itself; this works only because m_pt is a field, so
			// no struct copy is changed.
			set {this.m_pt.X = value;}
		}
	
		/**
		 * Y-coordinate property.
		 */
		public float Y 
		{
			get {return this.m_pt.Y;}
			set {this.m_pt.Y = value;}

		}

		/**
		 * Force property.
		 */
		public byte Force 
		{
			get {return this.m_bForce;}
			set {this.m_bForce = value;}
		}
	}
}
