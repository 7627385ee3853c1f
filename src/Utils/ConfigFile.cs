/*
 * Reads a text file of #BEGIN_name … #END blocks into per-section lists of LogLine, then rebuilds
 * scene drawables from the DRAWABLES section. Rebuilding takes two passes. Every drawable is first
 * created from its type name and uid. Only then does each restore its settings, so uid lookups
 * during restore can reach drawables listed later in the file. Other sections stay available
 * through GetSection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrisaZo.Scenes;
using PrisaZo.Logging;

namespace PrisaZo.Utils
{
    public class ConfigFile
    {
        private enum eReading
        {
            NONE,
            OPTIONALS
        }
        private string mCurrentSection;
        private int mLineCount;
        private bool mFoundHeader;
        private Dictionary<Int32, ADrawable> mDeserialisedDrawables = new Dictionary<Int32,ADrawable>();
        private List<ADrawable> mDrawables = new List<ADrawable>();
        private Dictionary<string, List<LogLine>> mSections = new Dictionary<string, List<LogLine>>(); 

        public ConfigFile(string iFileName) 
        {
            mDeserialisedDrawables.Clear();
            mDrawables.Clear();
            using (StreamReader lStream = new StreamReader(iFileName))
            {
                eReading lState = eReading.NONE;
                while (!lStream.EndOfStream)
                {
                    mLineCount++;
                    if (mLineCount > 100 && !mFoundHeader)
                    {
                        throw(new IOException("Error opening file : Not a valid graph file"));
                    }
                    // Only spaces are trimmed, so a tab-indented marker is not recognised.
                    string lLine = lStream.ReadLine().Trim(' ');
                    switch (lState)
                    {
                        case eReading.NONE:
                            if (lLine.StartsWith("#BEGIN_"))
                            {
                                // Takes the text after the 7-character #BEGIN_ prefix and
                                // uppercases it, so #BEGIN_Drawables becomes DRAWABLES; a repeated
                                // section name appends to the existing list.
                                mCurrentSection = lLine.Substring(7, lLine.Length - 7).ToUpper();
                                if (mCurrentSection == "TORBEREL_HEADER")
                                {
                                    mFoundHeader = true;
                                }
                                lState = eReading.OPTIONALS;
                                if (!mSections.ContainsKey(mCurrentSection))
                                {
                                    mSections [mCurrentSection] = new List<LogLine>();
                                }
                            }                            
                            break;
                        case eReading.OPTIONALS:
                            // Outside a section lines are ignored. Inside one, every line up to
                            // one starting with #END becomes a LogLine, blank lines included; a
                            // section left open at end of file keeps its lines.
                            if (lLine.StartsWith("#END"))
                            {
                                lState = eReading.NONE;
                                mCurrentSection = null;
                            }
                            else
                            {
                                mSections [mCurrentSection].Add (new LogLine (this, lLine));
                            }
                            break;
                    }
                }
            }
            if (mSections.ContainsKey("DRAWABLES"))
            {
                DeserialiseDrawables(GetSection("DRAWABLES"));
            }
            else
            {
                throw(new IOException("Error opening file : Not a valid graph file"));
            }
        }

        public List<LogLine> GetSection(string iName)
        {
            // Lookup is case-insensitive through uppercasing; returns null for an absent section,
            // including DRAWABLES once it has been consumed.
            if (mSections.ContainsKey(iName.ToUpper()))
            {
                return mSections [iName.ToUpper()];
            }
            return null;
        }
        private void DeserialiseDrawables(List<LogLine> iNodeDescriptions)
        {
            Dictionary<int, LogLine> lLogLines = new Dictionary<int, LogLine>();   
            foreach (LogLine lItem in iNodeDescriptions)
            {
                // Each DRAWABLES line starts with a uid and a type name. A repeated uid keeps only
                // the last line and drawable in the lookups, though every created drawable is
                // added to the list.
                Int32 lUid = lItem.ReadInt();
                string lType = lItem.ReadString();
                lLogLines [lUid] = lItem;
                try
                {
                    // An unknown type name gives null, which fails the assignability check; a type
                    // without a parameterless constructor fails on the null GetConstructor result.
                    // Either way the whole load aborts with an IOException.
                    System.Type lNodeType = Type.GetType(lType);
                    if (!typeof(ADrawable).IsAssignableFrom(lNodeType))
                    {
                        throw new InvalidCastException();
                    }
                    ADrawable lNewNode = (ADrawable)lNodeType
                        .GetConstructor(new System.Type[] { })
                        .Invoke(null);
                    lNewNode.Uid = lUid;
                    mDeserialisedDrawables [lUid] = lNewNode;
                    mDrawables.Add(lNewNode);
                }
                catch (Exception ex)
                {
                    throw (new IOException("Error opening file : Couldn't find required scene definitions"));
                }
            }
            foreach (Int32 lUid in mDeserialisedDrawables.Keys)
            {
                try
                {
                    // Failures here only log a warning, leaving that drawable with whatever
                    // settings it had reached.
                    mDeserialisedDrawables [lUid].FromLogItem(lLogLines [lUid]);
                }
                catch (Exception ex)
                {
                    Logger.Singleton.newLogEvent(
                        Logger.eLogEventType.Warning,
                        "Warning : Couldn't restore settings for scene : " + mDeserialisedDrawables [lUid].DrawableName,
                        null);
                }
            }
            mSections.Remove("DRAWABLES");
        }
        internal ADrawable GetDrawableFromDeserialisedUid(int iUid)
        {
            // Throws KeyNotFoundException for a uid that was not in the DRAWABLES section.
            return mDeserialisedDrawables [iUid];
        }

        public List<ADrawable> Drawables  {
            get
            {
                return mDrawables;
            }
        }
    }
}
