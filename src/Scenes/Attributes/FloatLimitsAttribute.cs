using System;

namespace PrisaZo.Scenes.Attributes
{
    /// <summary>
    /// Various limits to use in the Property Grid
    /// </summary>
    public class FloatLimitsAttribute : Attribute
    {
        /// <summary>
        /// By default there is no limit: the bounds are the full float range unless Min or Max is
        /// set on the attribute.
        /// </summary>
        private float mMin = float.MinValue;
        private float mMax = float.MaxValue;

        public float Min
        {
            get { return mMin; }
            set { mMin = value; }
        }

        public float Max
        {
            get { return mMax; }
            set { mMax = value; }
        }
    }
}
