/*
 * Keeps one registry of drawable types found by reflection and builds new instances of them at
 * random. LoadScenesFromAssembly fills a full list, a map by full type name, and four category
 * lists for core scenes, effects, overlays and transitions. The Create methods pick an entry from
 * one category, either uniformly or by its Weight, and call CreateInstance on it. Serialize writes
 * every entry to XML, and DeSerialize copies values from such a file onto entries already
 * registered, so it only has an effect after loading.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using PrisaZo.Scenes;
using PrisaZo.Scenes.Effects;
using PrisaZo.Scenes.CoreScenes;
using PrisaZo.Scenes.Overlays;
using PrisaZo.Scenes.Transitions;
using PrisaZo.Controller.New;
using PrisaZo.Scenes.Controllers;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Controller
{
    public class SceneManager
    {
        static SceneManager mInstance;
        Random mRand = new Random();
        /// <summary>
        /// Keyed by Type.FullName; loading uses it to skip a type already registered, and
        /// DeSerialize uses it to find the entry to update.
        /// </summary>
        Dictionary<string, SceneInfo> mTypeMap = new Dictionary<string, SceneInfo>();
        /// <summary>
        /// Every registered entry, including ADrawable subclasses that fit none of the four
        /// category lists below; this is the list Serialize writes.
        /// </summary>
        List<SceneInfo> mAll = new List<SceneInfo>();

        List<SceneInfo> mScenes = new List<SceneInfo>();
        List<SceneInfo> mTransitions = new List<SceneInfo>();
        List<SceneInfo> mOverlays = new List<SceneInfo>();
        List<SceneInfo> mEffects = new List<SceneInfo>();

        private SceneManager()
        {
        }

        public static SceneManager Singleton
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new SceneManager();
                }
                return mInstance;
            }
        }

        public List<SceneInfo> AllScenes
        {
            get { return mAll; }
        }

        public List<SceneInfo> Scenes
        {
            get { return mScenes; }
        }

        public List<SceneInfo> Transitions
        {
            get { return mTransitions; }
        }

        public List<SceneInfo> Effects
        {
            get { return mEffects; }
        }

        public Dictionary<string, SceneInfo> Map
        {
            get { return mTypeMap; }
        }

        public ADrawable CreateRandomScene()
        {
            // Uniform pick; on an empty list Next(0) returns 0 and the index throws.
            return mScenes[mRand.Next(mScenes.Count)].CreateInstance();
        }

        public ADrawable CreateWeightedScene()
        {
            return CreateAccordingToWeights(mScenes);
        }

        public AEffect CreateRandomEffect()
        {
            // The cast holds because LoadScenesFromAssembly only adds AEffect subclasses to
            // mEffects, and likewise for the transition and overlay casts below.
            return (AEffect)mEffects[mRand.Next(mEffects.Count)].CreateInstance();
        }

        public AEffect CreateWeightedEffect()
        {
            return (AEffect)CreateAccordingToWeights(mEffects);
        }

        public ATransition CreateRandomTransition()
        {
            return (ATransition)mTransitions[mRand.Next(mTransitions.Count)].CreateInstance();
        }

        public ATransition CreateWeightedTransition()
        {
            return (ATransition)CreateAccordingToWeights(mTransitions);
        }

        public AOverlay CreateRandomOverlay()
        {
            return (AOverlay)mOverlays[mRand.Next(mOverlays.Count)].CreateInstance();
        }

        public AOverlay CreateWeightedOverlay()
        {
            return (AOverlay)CreateAccordingToWeights(mOverlays);
        }

        /// <summary>
        /// Picks an entry with chance proportional to its Weight by building running totals and
        /// finding where a uniform draw falls. For weights 1, 0.1 and 2 the totals are 1, 1.1 and
        /// 3.1, and a draw of 0.4 × 3.1 = 1.24 passes the first two totals and selects index 2.
        /// </summary>
        private ADrawable CreateAccordingToWeights(List<SceneInfo> iSource)
        {
            double[] lIntervals = new double[iSource.Count];
            double lAccumulated = 0;
            for (int i = 0; i < iSource.Count; i++)
            {
                SceneInfo lInfo = iSource[i];
                lAccumulated += lInfo.Weight;
                lIntervals[i] = lAccumulated;
            }
            // A zero or negative total falls back to a uniform pick; an empty source also lands
            // here, and the pick then throws.
            if (lAccumulated <= 0)
            {
                return iSource[mRand.Next(iSource.Count)].CreateInstance();
            }
            // NextDouble is below 1, so lPos stays below the last total and the scan stops inside
            // the array. A zero-weight entry repeats the previous total and is passed over, unless
            // it is first and the draw is exactly 0.
            double lPos = (double)mRand.NextDouble() * lAccumulated;
            int j = 0;
            while (lIntervals[j] < lPos) j++;
            return iSource[j].CreateInstance();
        }

        public void LoadScenesFromAssembly(Assembly iAssembly)
        {
            Type[] types = iAssembly.GetTypes();
            foreach (Type type in types)
            {
                if (type.IsSubclassOf(typeof(ADrawable)))
                {
                    object[] attrs = type.GetCustomAttributes(typeof(SceneInfoAttribute), false);
                    // Registration needs a concrete type with a public parameterless constructor,
                    // a SceneInfoAttribute declared on the class itself rather than inherited, and
                    // a full name not yet in the map, so loading the same assembly twice adds
                    // nothing.
                    if (!type.IsAbstract && type.GetConstructor(new Type[] { }) != null && attrs != null 
                        && attrs.Length > 0 && !mTypeMap.ContainsKey(type.FullName))
                    {
                        SceneInfo lInfo = new SceneInfo((SceneInfoAttribute)(attrs[0]), type);
                        mAll.Add(lInfo);
                        mTypeMap[type.FullName] = lInfo;
                        // The first matching base decides the category, tested in the order
                        // effect, overlay, transition, core scene.
                        if(type.IsSubclassOf(typeof(AEffect))&&!type.IsAbstract)
                        {
                            mEffects.Add(lInfo);
                        }
                        else if (type.IsSubclassOf(typeof(AOverlay)) && !type.IsAbstract)
                        {
                            mOverlays.Add(lInfo);
                        }
                        else if (type.IsSubclassOf(typeof(ATransition)) && !type.IsAbstract)
                        {
                            mTransitions.Add(lInfo);
                        }
                        else if (type.IsSubclassOf(typeof(ACoreScene)) && !type.IsAbstract)
                        {
                            mScenes.Add(lInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies saved ErrorCode and Weight onto registered entries whose full-name key equals the
        /// saved TypeName. File entries with no registered type are ignored, and registered types
        /// missing from the file keep their values. The reader prohibits DTDs and resolves no
        /// external resources.
        /// </summary>
        public static void DeSerialize(string iFile)
        {
            using (StreamReader reader = new StreamReader(iFile))
            {
                XmlSerializer lSer = new XmlSerializer(typeof(List<SceneInfo>), new Type[] { typeof(SceneInfo) });
                XmlReaderSettings lSettings = new XmlReaderSettings();
                lSettings.DtdProcessing = DtdProcessing.Prohibit;
                lSettings.XmlResolver = null;
                List<SceneInfo> lSceneInfos;
                using (XmlReader lXmlReader = XmlReader.Create(reader, lSettings))
                {
                    lSceneInfos = (List<SceneInfo>)lSer.Deserialize(lXmlReader);
                }
                foreach (SceneInfo lInf in lSceneInfos)
                {
                    if (SceneManager.Singleton.Map.ContainsKey(lInf.TypeName))
                    {
                        SceneManager.Singleton.Map[lInf.TypeName].ErrorCode = lInf.ErrorCode;
                        SceneManager.Singleton.Map[lInf.TypeName].Weight = lInf.Weight;
                    }
                }
                reader.Close();
            }
        }

        public void Serialize(string iFileName)
        {
            // FileMode.Create replaces any existing file.
            FileStream fs = new FileStream(iFileName, FileMode.Create);
            XmlSerializer lSer = new XmlSerializer(typeof(List<SceneInfo>), new Type[]{typeof(SceneInfo)});
            lSer.Serialize(fs, mAll);
            fs.Close();
        }

    }
}
