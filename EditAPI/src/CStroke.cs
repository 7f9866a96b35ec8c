/*
 * Holds one pen stroke: sample points with matching force bytes, a color and line width, a start
 * time split into seconds and milliseconds, and a duration. The bounding box and the combined
 * start time are cached and rebuilt lazily, so anything that changes the samples or the start time
 * must mark the cache stale. Equality compares start time and sample positions. The transform
 * methods shift, quarter-turn or mirror the samples in place.
 */
using System;

using System.Drawing;

namespace EditAPI
{
    [Serializable()]
    public class CStroke
    {
        /// <summary>
        /// Set by the constructor, AddSamples, Update, MoveRelativePoint and Rotate; cleared only
        /// when Bounds recomputes the box.
        /// </summary>
        private bool recalcNeeded;
        private PointF[] samples;
        private byte[] forces;

        private Color color;
        private byte linewidth;

        private RectangleF bounds;

        /// <summary>
        /// Start time is kept as whole seconds plus milliseconds; Time joins them into one value.
        /// </summary>
        private long startsecond;
        private long startmillisecond;
        private long duration;
        /// <summary>
        /// Cached result of Time; not serialized, so after deserialization it is 0 and gets rebuilt
        /// on first read.
        /// </summary>
        [NonSerialized]
        private double time;

        public CStroke(Color color, byte linewidth)
        {
            this.color = color;
            this.linewidth = linewidth;

            samples = null;
            forces = null;

            recalcNeeded = true;
            time = 0;
        }

        public double Time
        {
            get
            {
                // Zero means not yet computed; for example 12 seconds and 345 milliseconds give
                // 12.345.
                if (time == 0)
                {
                    time = startsecond + (startmillisecond / 1000.0);
                }
                return this.time;
            }
        }
        

        public override bool Equals(object stroke)
        {
            // The as cast yields null for a non-CStroke argument, so == then reports false for a
            // non-null stroke.
            return (this == (stroke as CStroke));
        }
        public override int GetHashCode()
        {
            // Equal strokes share their start time, so it gives equal strokes equal hash codes.
            return Time.GetHashCode();
        }

        public static bool operator ==(CStroke a, CStroke b)
        {
            bool aIsNull = false, bIsNull = false;
            // Reading Time throws on a null reference, which serves as the null test; writing a ==
            // null here would call this operator again and recurse.
            try { double x = a.Time; }
            catch (NullReferenceException) { aIsNull = true; }

            try { double x = b.Time; }
            catch (NullReferenceException) { bIsNull = true; }

            if (aIsNull && bIsNull) { return true; } //Assume two null strokes are identical
            if (aIsNull ^ bIsNull) { return false; }

            // Only the start time and sample positions take part; color, width, forces and
            // duration are ignored.
            if (a.Time != b.Time) { return false; }
            if (a.Samples.Length != b.Samples.Length) { return false; }

            for (int i = 0; i < a.Samples.Length; i++)
            {
                if (a.Samples[i] != b.Samples[i]) { return false; }
            }

            return true;
        }
        public static bool operator !=(CStroke a, CStroke b)
        {
            return !(a == b);
        }


        public int Count
        {
            get { return samples.Length; }
        }
        public long StartSecond
        {
            get { return startsecond; }
            set 
            { 
                startsecond = value;
                // Clearing the cache makes the next Time read include the new value.
                time = 0;
            }
        }
        public long StartMillisecond
        {
            get { return startmillisecond; }
            set 
            { 
                startmillisecond = value;
                time = 0;
            }
        }
        public long Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        public byte LineWidth
        {
            get { return linewidth; }
            set { linewidth = value; }
        }

        /// <summary>
        /// The rectangle around the samples, recomputed after the samples change.
        /// </summary>
        public RectangleF Bounds
        {
            get
            {
                if (recalcNeeded)
                {
                    // A stroke with no samples reports an empty rectangle.
                    bounds = RectangleF.Empty;
                    if (samples != null && samples.Length > 0)
                    {
                        float minX = samples[0].X, minY = samples[0].Y, maxX = samples[0].X, maxY = samples[0].Y;
                        foreach (PointF p in samples)
                        {
                            minX = Math.Min(minX, p.X);
                            minY = Math.Min(minY, p.Y);
                            maxX = Math.Max(maxX, p.X);
                            maxY = Math.Max(maxY, p.Y);
                        }
                        // For samples (1,5) and (3,2) this gives left 1, top 2, right 3, bottom 5,
                        // so width 2 and height 3.
                        bounds = RectangleF.FromLTRB(minX, minY, maxX, maxY);
                    }
                    recalcNeeded = false;
                }
                return bounds;
            }
        }

        public PointF[] Samples
        {
            // This is the live array, so callers that edit points through it must call Update for
            // Bounds to follow.
            get { return samples; }
        }
        public byte[] Forces
        {
            get { return forces; }
        }

        public void AddSamples(PointF[] samples, byte[] forces)
        {
            // The arrays are kept by reference, not copied.
            this.samples = samples;
            this.forces = forces;

            this.recalcNeeded = true;
        }
        public void Update()
        {
            this.recalcNeeded = true;
        }

        public CStroke Clone()
        {
            // MemberwiseClone copies fields shallowly; the arrays are cloned next so transforming
            // the copy leaves the original's points alone.
            CStroke clonedClass = (CStroke)this.MemberwiseClone();

            clonedClass.samples = (samples != null) ? (PointF[])samples.Clone() : null;
            clonedClass.forces = (forces != null) ? (byte[])forces.Clone() : null;
            // Resetting the cache makes the copy rebuild Time from its own copied start fields.
            clonedClass.time = 0;

            return clonedClass;
        }

        public void MoveRelativePoint(PointF point)
        {
            // Subtracts the point from every sample, moving the stroke by minus that offset.
            for (int i = 0; i < samples.Length; i++)
            {
                this.samples[i].X -= point.X;
                this.samples[i].Y -= point.Y;
            }

            recalcNeeded = true;
        }

        public void Rotate(bool left, Size size)
        {
            // The pivot is the center of the given size.
            PointF rotatePoint = new PointF((float)(size.Width / 2), (float)(size.Height / 2));
            Rotate(left, rotatePoint);
        }
        public void Rotate(bool left, PointF rotatePoint)
        {
            int rot = 1;
            if (left)
            {
                rot = -1;
            }

            for (int i = 0; i < samples.Length; i++)
            {
                PointF vec = new PointF(rotatePoint.X - samples[i].X, rotatePoint.Y - samples[i].Y);
                // A quarter turn of the offset: with pivot (0,0) and left false, sample (1,0) goes
                // to (0,1); with left true it goes to (0,-1).
                PointF rotVec = new PointF(rot * (vec.Y), -rot * (vec.X));

                this.samples[i].X = rotatePoint.X + (rotVec.X);
                this.samples[i].Y = rotatePoint.Y + (rotVec.Y);
            }
            this.Update();
        }
        public void RotateToPageOrientation(bool left, Size size)
        {
            for (int i = 0; i < samples.Length; i++)
            {
                // With height 100, sample (10,20) becomes (80,10); with left true and width 50 it
                // becomes (20,40).
                if (!left)
                {
                    float temp = this.samples[i].X;
                    this.samples[i].X = size.Height - this.samples[i].Y;
                    this.samples[i].Y = temp;
                }
                else
                {
                    float temp = this.samples[i].X;
                    this.samples[i].X = this.samples[i].Y;
                    this.samples[i].Y = size.Width - temp;
                }
            }
        }
        public void RotateToPageUpsideDown(Size size)
        {
            for (int i = 0; i < samples.Length; i++)
            {
                // Mirrors both axes within the size, a half turn: with size 50 by 100, (10,20)
                // becomes (40,80).
                this.samples[i].X = (size.Width - this.samples[i].X);
                this.samples[i].Y = (size.Height - this.samples[i].Y);
            }
        }
    }
}
