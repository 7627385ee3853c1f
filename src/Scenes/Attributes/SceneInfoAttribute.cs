/*
 * Holds read-only class metadata fixed at construction: a programmer name, a friendly name, a
 * default weight and a show-as-node flag. The shorter constructor always sets the flag to true;
 * the longer one takes it from the caller.
 */
using System;

namespace PrisaZo.Scenes.Attributes
{
    /// <summary>
    /// Only classes can carry this attribute, and each class at most one instance of it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    public class SceneInfoAttribute : Attribute
    {
        private string mProgrammer;
        private string mFriendlyName;
        private bool mShowAsNode;
        private float mDefaultWeight;
        public SceneInfoAttribute(string iProgrammer, string iFriendlyName, float iDefaultWeight)
        {
            mFriendlyName = iFriendlyName;
            mProgrammer = iProgrammer;
            mDefaultWeight = iDefaultWeight;
            mShowAsNode = true;
        }
        public SceneInfoAttribute(string iProgrammer, string iFriendlyName, float iDefaultWeight, bool iShowAsNode)
        {
            mFriendlyName = iFriendlyName;
            mProgrammer = iProgrammer;
            mShowAsNode = iShowAsNode;
            mDefaultWeight = iDefaultWeight;
        }
        public string Programmer { get { return mProgrammer; } }
        public string FriendlyName { get { return mFriendlyName; }  }

        public bool ShowAsNode{ get { return mShowAsNode; } }
        public float DefaultWeight { get { return mDefaultWeight; } }
    }
}
