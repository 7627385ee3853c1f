/*
 * Carries optional integer bounds set by named arguments; a bound left unset spans the full Int32
 * range.
 */
using System;

namespace PrisaZo.Scenes.Attributes
{
    public class IntLimitsAttribute : Attribute
    {
        private int mMin = Int32.MinValue;
        private int mMax = Int32.MaxValue;
        public IntLimitsAttribute()
        {
        }
        public int Min { get { return mMin; } set { mMin = value; } }
        public int Max { get { return mMax; } set { mMax = value; } }
    }
}
