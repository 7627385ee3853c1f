/*
 * Stand-in for VisualHint's SmartPropertyGrid, which no package registry serves. It holds only the
 * members the editor calls, written from those calls: the rows a grid shows and the attributes,
 * feels, looks and validators that say how each row is edited.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    /// <summary>A handle on one row of the grid.</summary>
    public class PropertyEnumerator
    {
        internal PropertyEnumerator(Property iProperty) { Property = iProperty; }
        public Property Property { get; private set; }
    }

    /// <summary>One row: a category or a property of a target object.</summary>
    public class Property
    {
        internal readonly List<Property> mChildren = new List<Property>();
        internal Property mParent;
        internal bool mExpanded = true;
        internal string mLabel;
        internal Attribute[] mAttributes = new Attribute[0];

        internal Property(PropertyGrid iGrid, Property iParent, string iLabel, PropertyValue iValue, string iComment)
        {
            ParentGrid = iGrid;
            mParent = iParent;
            mLabel = iLabel;
            Value = iValue;
            Comment = iComment ?? "";
            if (iParent != null)
                iParent.mChildren.Add(this);
        }

        /// <summary>Null for a category.</summary>
        public PropertyValue Value { get; private set; }
        public PropertyFeel Feel { get; set; }
        public PropertyLook Look { get; set; }
        public string Comment { get; set; }
        public PropertyGrid ParentGrid { get; private set; }

        internal int Depth { get { return mParent == null ? 0 : mParent.Depth + 1; } }

        internal T Attribute<T>() where T : Attribute
        {
            foreach (Attribute lAttribute in mAttributes)
                if (lAttribute is T)
                    return (T)lAttribute;
            return null;
        }
    }

    /// <summary>The value of a property row, read from and written to its target object.</summary>
    public class PropertyValue
    {
        private readonly object mTarget;
        private readonly System.Reflection.PropertyInfo mInfo;

        internal PropertyValue(object iTarget, string iPropertyName)
        {
            mTarget = iTarget;
            mInfo = iTarget.GetType().GetProperty(iPropertyName);
            if (mInfo == null)
                throw new ArgumentException("No property " + iPropertyName + " on " + iTarget.GetType().Name);
        }

        public bool ReadOnly { get; set; }
        public PropertyValidatorBase Validator { get; set; }
        internal Type UnderlyingType { get { return mInfo.PropertyType; } }

        public object GetValue() { return mInfo.GetValue(mTarget, null); }

        internal string DisplayString
        {
            get
            {
                object lValue = GetValue();
                return lValue == null ? "" : Convert.ToString(lValue, System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        /// <summary>Writes a value unless the row is read-only or the validator refuses it; says whether it was written.</summary>
        internal bool SetValue(object iValue)
        {
            if (ReadOnly || mInfo.GetSetMethod() == null)
                return false;
            if (Validator != null && !Validator.Check(iValue))
                return false;
            mInfo.SetValue(mTarget, iValue, null);
            return true;
        }

        /// <summary>Converts text typed by the user to the property's type; null when it does not convert.</summary>
        internal object Parse(string iText)
        {
            try
            {
                System.ComponentModel.TypeConverter lConverter = System.ComponentModel.TypeDescriptor.GetConverter(mInfo.PropertyType);
                return lConverter.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, iText);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>The way a row is edited, as registered under a name: "list", "checkbox" or "trackbar".</summary>
    public class PropertyFeel
    {
        internal PropertyFeel(string iName) { Name = iName; }
        public string Name { get; private set; }
    }

    /// <summary>The way a row's value is drawn.</summary>
    public abstract class PropertyLook
    {
    }

    public class PropertyCheckboxLook : PropertyLook
    {
    }

    public class PropertyAlphaColorLook : PropertyLook
    {
    }

    public abstract class PropertyValidatorBase
    {
        public abstract bool Check(object iValue);
    }

    /// <summary>Accepts values between Min and Max, both included.</summary>
    public class PropertyValidatorMinMax : PropertyValidatorBase
    {
        public PropertyValidatorMinMax(float iMin, float iMax) { Min = iMin; Max = iMax; }
        public PropertyValidatorMinMax(int iMin, int iMax) { Min = iMin; Max = iMax; }

        public double Min { get; private set; }
        public double Max { get; private set; }

        public override bool Check(object iValue)
        {
            if (iValue == null)
                return false;
            double lValue = Convert.ToDouble(iValue);
            return lValue >= Min && lValue <= Max;
        }
    }

    /// <summary>Puts a control of the given IDropDownContent type into the row's drop-down.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PropertyDropDownContentAttribute : Attribute
    {
        public PropertyDropDownContentAttribute(Type iContentType) { ContentType = iContentType; }
        public Type ContentType { get; private set; }
    }

    /// <summary>The steps of a trackbar row: a small and a large change, and the resolution of one tick.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class TrackBarSettingsAttribute : Attribute
    {
        public TrackBarSettingsAttribute(object iSmallChange, object iLargeChange, object iResolution)
        {
            SmallChange = Convert.ToDouble(iSmallChange);
            LargeChange = Convert.ToDouble(iLargeChange);
            Resolution = Convert.ToDouble(iResolution);
        }

        public double SmallChange { get; private set; }
        public double LargeChange { get; private set; }
        public double Resolution { get; private set; }
    }

    /// <summary>A control shown in a row's drop-down that edits the row's value.</summary>
    public interface IDropDownContent
    {
        void InitializeContent(PropertyEnumerator iPropEnum, string iCurrentValue, object iValueKey);
        object GetValue();
        bool HasToBeClosedOnClick();
        int GetSelectedIndex();
    }

    public class InPlaceCtrlCreatedEventArgs : EventArgs
    {
        public InPlaceCtrlCreatedEventArgs(Control iInPlaceCtrl) { InPlaceCtrl = iInPlaceCtrl; }
        public Control InPlaceCtrl { get; private set; }
    }

    public static class Win32Calls
    {
        public struct RECT
        {
            public int Left, Top, Right, Bottom;

            public RECT(int iLeft, int iTop, int iRight, int iBottom)
            {
                Left = iLeft; Top = iTop; Right = iRight; Bottom = iBottom;
            }
        }
    }
}
