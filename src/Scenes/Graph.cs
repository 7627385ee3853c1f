/*
 * Holds a list of drawable nodes plus one root reference, and draws only the root's target.
 * AddNode and DeleteNode change the node list under the graph's own lock, assign unique Uids and
 * raise NodeAdded or NodeDeleted. Serialise writes ROOT, HOTKEY and DRAWABLES sections;
 * Deserialise adds the loaded drawables and then points the root at the drawable read from ROOT.
 */
using PrisaZo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrisaZo.Scenes.CoreScenes;
namespace PrisaZo.Scenes
{
    public class Graph : ADrawable
    {
        public enum eDeleteResult
        {
            SUCCESS, NODE_IS_ACTIVE
        }

        internal delegate void GraphNodeEvent(Graph iSender, ADrawable iDrawable);
        internal event GraphNodeEvent NodeAdded;
        internal event GraphNodeEvent NodeDeleted;

        private int mNodeUid = 0;

        private List<ADrawable> mNodes = new List<ADrawable>();
        private SceneRef mBaseNode;
        /// <summary>
        /// Starts holding only the root reference, added in the constructor.
        /// </summary>
        private Set<SceneRef> mDescendants = new Set<SceneRef>();
        private string mPreferredHotkey = "None";
        public override Set<SceneRef> Descendants
        {
            get
            {
                return mDescendants;
            }
        }

        public Graph()
        {
            mBaseNode = new SceneRef(this);
            mDescendants.Add(mBaseNode);
        }

        protected override void glDrawScene(int iFrame, float iElapsed)
        {
            if (mBaseNode.Target != null)
            {
                mBaseNode.Target.glUpdateAndDrawScene(iFrame, iElapsed);
            }
        }

        public SceneRef Root { get { return mBaseNode; } }

        public string PreferredHotkey { get { return mPreferredHotkey; } set { mPreferredHotkey = value; } }

        /// <summary>
        /// Synchronized and lock(this) take the same monitor; it is reentrant, so the nested lock
        /// in GetAvailableUid does not block, and NodeAdded handlers run while the lock is held.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddNode(ADrawable iNode)
        {
            lock (this)
            {
                mNodes.Add(iNode);
                // The node is already in mNodes here, so its current Uid counts as taken when a
                // new one is chosen.
                iNode.Uid = GetAvailableUid();
                if (NodeAdded != null)
                {
                    NodeAdded(this, iNode);
                }
            }
        }

        /// <summary>
        /// Attempt to delete node from the graph
        /// </summary>
        /// <param name="iNode">The node to delete</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public eDeleteResult DeleteNode(ADrawable iNode)
        {
            lock (this)
            {
                // An active node is left untouched and reported back instead of being removed.
                if (iNode.IsActive)
                {
                    return eDeleteResult.NODE_IS_ACTIVE;
                }
                mNodes.Remove(iNode);
                iNode.ClearInLinks();
                // NodeDeleted handlers receive the node after it has been unlinked and disposed.
                iNode.Dispose();
                if (NodeDeleted != null)
                {
                    NodeDeleted(this, iNode);
                }
                return eDeleteResult.SUCCESS;
            }
        }

        private int GetAvailableUid()
        {
            lock (this)
            {
                int lAvailableUid = 0;

                // Loop until free name found (Really simple implementation for now...)
                bool lFoundUnique = true;

                // lFoundUnique is true while the candidate clashes with an existing Uid; the
                // counter advances past every clash, so if nodes hold 0 and 1 and the counter is
                // 0, 2 is returned and the counter ends at 3.
                while (lFoundUnique == true)
                {
                    lFoundUnique = false;
                    lAvailableUid = mNodeUid++;
                    foreach (ADrawable lCurrent in mNodes)
                    {
                        if (lCurrent.Uid == lAvailableUid)
                        {
                            lFoundUnique = true;
                            break;
                        }
                    }
                }

                return lAvailableUid;
            }
        }

        #region Save/Restore

        public void Serialise(BigSerializer iSerializer)
        {
            // Save root node to file
            iSerializer.BeginSection("ROOT");
            lock (mBaseNode)
            {
                LogLineBuilder lLogLine = new LogLineBuilder();
                lLogLine.AppendScene(mBaseNode.Target);
                iSerializer.AddLine(lLogLine);
            }
            iSerializer.EndSection();
            
            iSerializer.BeginSection("HOTKEY");
            LogLineBuilder lHotkeyLogLine = new LogLineBuilder();
            lHotkeyLogLine.AppendString(mPreferredHotkey);
            iSerializer.AddLine(lHotkeyLogLine);
            iSerializer.EndSection();

            // Save node container to file
            iSerializer.BeginSection("DRAWABLES");
            foreach (ADrawable lCurrentScene in mNodes)
            {
                LogLineBuilder lBuilder = new LogLineBuilder();
                // Each drawable line starts with Uid and assembly-qualified type name, then the
                // node's own fields; Serialiser writes the same layout.
                lBuilder.AppendInt(lCurrentScene.Uid);
                lBuilder.AppendString(lCurrentScene.GetType().AssemblyQualifiedName);
                lCurrentScene.BuildLogItem(lBuilder);
                iSerializer.AddLine(lBuilder);
            }
            iSerializer.EndSection();
        }

        public void Deserialise(ConfigFile iFile)
        {
            // Load node container
            foreach(ADrawable lCurrent in iFile.Drawables)
            {
                AddNode(lCurrent);
            }
             
            // Sort out base node
            try
            {
                // Any failure reading the root is reported as an IOException, after the drawables
                // have already been added to the graph.
                mBaseNode.SetTarget(iFile.GetSection("ROOT")[0].ReadDrawable());
            }
            catch (Exception)
            {
                throw new System.IO.IOException("Error opening file : Couldn't restore root node from file");
            }

            // Hotkey
            try
            {
                mPreferredHotkey = iFile.GetSection("HOTKEY")[0].ReadString();
            }
            catch (Exception)
            {
                // A missing or unreadable HOTKEY section falls back to the default "None".
                mPreferredHotkey = "None";
            }
        }

        #endregion
        public override bool IsReady
        {
            get
            {
                // With no root target the graph is never ready; otherwise readiness is the
                // target's.
                if(mBaseNode.Target == null)
                {
                    return false;
                }
                return mBaseNode.Target.IsReady;
            }
        }
    }
}
