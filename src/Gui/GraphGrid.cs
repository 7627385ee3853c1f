/*
 * Shows a Graph as an editable AddFlow diagram, with a hotkey and launch panel in its corner. The
 * graph is the model: loading, dropping and deleting go through it, and its NodeAdded and
 * NodeDeleted handlers create or remove the canvas DrawableNodes, which stay paired with their
 * drawables in mNodes. Canvas edits flow back the other way: moves copy positions into the
 * drawables, and link gestures become pin connections while the canvas's own link is cancelled.
 * The hotkey combo lists the launcher's free keys and writes the chosen key both to the launcher
 * and to the graph's PreferredHotkey.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lassalle.Flow;
using PrisaZo.Controller;
using PrisaZo.Utils;
using PrisaZo.Output;
using PrisaZo.Controller.New;
using PrisaZo.Media;
using PrisaZo.Scenes;
using PrisaZo.Logging;



namespace PrisaZo.Gui
{
    public class GraphGrid : AddFlow
    {
        /// <summary>
        /// Pairs each model drawable with its canvas node; mGraph_NodeAdded fills it,
        /// mGraph_NodeDeleted empties it, and GetGraphicalNode reads it.
        /// </summary>
        private Dictionary<ADrawable, DrawableNode> mNodes = new Dictionary<ADrawable, DrawableNode>();
        private Graph mGraph;

        // GUI members
        private Button mLaunchButton;
        private ComboBox comboBox1;
        private Label label1;
        private Panel panel1;

        public GraphGrid()
        {
            // Initialise only configures the AddFlow base, and comboBox1 exists only after
            // InitializeComponent, so filling the combo must come last.
            Initialise();
            InitializeComponent();

            foreach (Keys key in Launcher.Singleton.AvailableHotkeys)
                comboBox1.Items.Add(key);
        }

        public Graph Graph
        {
            get { return mGraph; }
        }

        /// <summary>
        /// Adopts an existing graph: it subscribes to the graph's node events, adds the base pin,
        /// then restores the graph's saved hotkey if the launcher still offers it.
        /// </summary>
        public void SetGraph(Graph iGraph)
        {
            mGraph = iGraph;

            mGraph.NodeAdded += this.mGraph_NodeAdded;
            mGraph.NodeDeleted += this.mGraph_NodeDeleted;

            BasePin bpin = new BasePin(this, mGraph);
            Nodes.Add(bpin);

            try
            {
                // PreferredHotkey holds a Keys name as written by comboBox1_SelectedIndexChanged,
                // so "F5" parses back to Keys.F5; a name that is not a Keys member, or null, makes
                // Parse throw and lands in the catch below.
                Keys key = (Keys)Enum.Parse(typeof(Keys), mGraph.PreferredHotkey);
                // The combo holds only the keys the launcher reported free, so a key taken by
                // another graph is refused here and this graph falls back to None.
                if (comboBox1.Items.Contains(key))
                    comboBox1.SelectedItem = key;
                else
                {
                    Logger.Singleton.newLogEvent(Logger.eLogEventType.Warning, "Warning : Couldn't restore hotkey - Key already assigned", null);
                    comboBox1.SelectedItem = Keys.None;
                }
            }
            catch (Exception)
            {
                Logger.Singleton.newLogEvent(Logger.eLogEventType.Warning, "Warning : Couldn't restore hotkey - Unrecognised key", null);
                comboBox1.SelectedItem = Keys.None;
            }
        }

        public void SetGraph(string iFileName)
        {
            mGraph = new Graph();

            // Handlers are attached before Deserialise, so any NodeAdded raised while loading
            // already reaches this grid.
            mGraph.NodeAdded += this.mGraph_NodeAdded;
            mGraph.NodeDeleted += this.mGraph_NodeDeleted;

            BasePin bpin = new BasePin(this, mGraph);
            Nodes.Add(bpin);

            // A null file name starts an empty graph named Untitled; otherwise the control takes
            // the path as its Name.
            if (iFileName == null)
                Name = "Untitled";
            else
            {
                ConfigFile file = new ConfigFile(iFileName);
                Name = iFileName;

                mGraph.Deserialise(file);
            }
            
            try
            {
                Keys key = (Keys)Enum.Parse(typeof(Keys), mGraph.PreferredHotkey);
                if (comboBox1.Items.Contains(key))
                    comboBox1.SelectedItem = key;
                else
                {
                    Logger.Singleton.newLogEvent(Logger.eLogEventType.Warning, "Warning : Couldn't restore hotkey - Key already assigned", null);
                    comboBox1.SelectedItem = Keys.None;
                }
            }
            catch (Exception)
            {
                Logger.Singleton.newLogEvent(Logger.eLogEventType.Warning, "Warning : Couldn't restore hotkey - Unrecognised key", null);
                comboBox1.SelectedItem = Keys.None;
            }

            // Pins are refreshed only after deserialising, when every node from the file is
            // already on the canvas.
            foreach (Node node in Nodes)
                if(node is DrawableNode)
                    ((DrawableNode)node).UpdatePins();
        }

        /// <summary>
        /// Writes the model graph, not the canvas, to iFile, and closes the serializer right after
        /// writing.
        /// </summary>
        public void Serialise(string iFile)
        {
            BigSerializer ser = new BigSerializer(iFile);
            UnderlyingGraph.Serialise(ser);
            ser.Close();
        }
        private void Initialise()
        {
            // Setup images
            Images.Add(GraphImages.cameralarge);
            // Image list order matters: index 0 is the camera icon and index 1 the video icon,
            // which are the indices mGraph_NodeAdded assigns to LiveTexture and VideoTexture.
            Images.Add(GraphImages.videolarge);

            // Enable whole flow
            AllowDrop = true;
            CanDragScroll = false;
            this.AutoScroll = false;
            base.PageUnit = GraphicsUnit.Point;

            DefNodeProp.FillColor = System.Drawing.Color.Aqua;
            DefNodeProp.Shape.Style = ShapeStyle.RoundRectangle;

            MouseAction = MouseAction.MultipleSelect;
            InteractiveEventsOnly = true;
            DisplayHandles = false;

            // This later assignment overrides the Point unit set above, so the page is laid out in
            // pixels.
            PageUnit = System.Drawing.GraphicsUnit.Pixel;

            Grid.Draw = true;
            Grid.Style = GridStyle.Dots;
            Grid.Color = System.Drawing.Color.Silver;
            Grid.Size = new System.Drawing.Size(10, 10);
            BackColor = System.Drawing.Color.White;

            // Add event handlers
            AfterMove += new AfterMoveEventHandler(GraphGrid_AfterMove);
            BeforeAddLink += new BeforeAddLinkEventHandler(GraphGrid_BeforeAddLink);
            DragEnter += new DragEventHandler(GraphGrid_DragEnter);
            DragDrop += new DragEventHandler(GraphGrid_DragDrop);
            SelectionChange += new SelectionChangeEventHandler(GraphGrid_SelectionChange);

        }

        public Graph UnderlyingGraph
        {
            get { return mGraph; }
        }

        // Handle dragging the nodes
        void GraphGrid_AfterMove(object sender, EventArgs e)
        {
            // Copies each moved node's canvas position into its drawable, so the model and what
            // gets serialised keep the new layout; items that are not DrawableNodes, such as the
            // base pin, are skipped.
            foreach (Lassalle.Flow.Item i in SelectedItems)
            {
                DrawableNode node = i as DrawableNode;
                if (node != null)
                {
                    node.Wrapped.X = node.Location.X;
                    node.Wrapped.Y = node.Location.Y;
                }
            }
        }

        // This allows multiple moving
        void GraphGrid_SelectionChange(object sender, SelectionChangeArgs e)
        {
            for (int i = 0; i < SelectedItems.Count; i++)
            {
                // Giving each selected node the top ZOrder index draws the selected nodes above
                // the others.
                DrawableNode n = SelectedItems[i] as DrawableNode;
                if (n != null)
                    n.ZOrder = Items.Count - 1;
            }
        }

        // Don't allow connections to the basepin
        void GraphGrid_BeforeAddLink(object sender, BeforeAddLinkEventArgs e)
        {
            // The canvas never keeps the link it is about to draw, because every branch ends with
            // the add cancelled; any real connection is made by InteractiveConnect on the origin
            // pin.
            if (e.Dst is BasePin)
            {
                Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "You cannot create a link to the base pin", null);
            }

            // Do interactive connect to update the graph
            else if (e.Dst is DrawablePin)
            {
                // A drop on another pin connects to that pin's PrisarelParent rather than to the
                // pin itself; an origin that is not a DrawablePin makes no connection.
                DrawablePin p = e.Org as DrawablePin;
                if (p != null)
                    p.InteractiveConnect(((DrawablePin)e.Dst).PrisarelParent);
            }
            else
            {
                DrawablePin p = e.Org as DrawablePin;
                if (p != null)
                    p.InteractiveConnect(e.Dst);                
            }
            e.Cancel.Cancel = true;
        }

        // Setup drag and drop operations so we can add new nodes and set their positions
        void GraphGrid_DragEnter(object sender, DragEventArgs e)
        {
            // Only the first format the data reports is read, and Move is set only for a
            // DrawableInfo, so any other data leaves the effect unset.
            string format = e.Data.GetFormats(false)[0];
            object data = e.Data.GetData(format, true);

            DrawableInfo info = data as DrawableInfo;
            if(info != null)
                e.Effect = DragDropEffects.Move;
        }
        void GraphGrid_DragDrop(object sender, DragEventArgs e)
        {
            string format = e.Data.GetFormats(false)[0];
            object data = e.Data.GetData(format, true);
            DrawableInfo info = data as DrawableInfo;

            if(info != null)
            {
                try
                {
                    ADrawable newNode = info.CreateInstance();

                    newNode.RandomSetup();
                    // e.X and e.Y are screen coordinates; they are converted to client and then to
                    // AddFlow coordinates, so the node lands under the cursor.
                    Point p = PointToClient(new Point(e.X, e.Y));
                    Point f = PointToAddFlow(p);
                    newNode.X = f.X; newNode.Y = f.Y;
                    newNode.DrawableName = info.Name;

                    // No canvas node is made here; it comes from mGraph_NodeAdded, the handler of
                    // the graph's NodeAdded event.
                    mGraph.AddNode(newNode);
                }
                catch(Exception ex)
                {
                    // A failure in CreateInstance, RandomSetup or AddNode is shown to the user and
                    // logged with its stack trace.
                    MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.Singleton.newLogEvent(Logger.eLogEventType.Error, ex.Message, ex.StackTrace);
                }
            }
        }

        void mGraph_NodeDeleted(Graph iSender, ADrawable iDrawable)
        {
            // Removes the canvas node and its mNodes entry together, so the two stay paired.
            DrawableNode node = mNodes[iDrawable];
            Nodes.Remove(node);
            mNodes.Remove(iDrawable);
        }
        /// <summary>
        /// Static, so thumbnails are shared by every GraphGrid and each image path is loaded from
        /// disk once per process.
        /// </summary>
        static Dictionary<string, Image> mThumbnails = new Dictionary<string, Image>();
        void mGraph_NodeAdded(Graph iSender, ADrawable iDrawable)
        {
            // An index of -1 means no icon, and drawables of any other type keep it.
            int imageIndex = -1;
            if (iDrawable is VideoTexture)
                imageIndex = 1;
            else if (iDrawable is LiveTexture)
                imageIndex = 0;
            else if (iDrawable is ImageTexture)
            {
                string path = ((ImageTexture)iDrawable).Path;
                if (!mThumbnails.ContainsKey(path))
                {
                    Image img = new Bitmap(path);
                    // The longer side is scaled to 40 pixels and the other side kept in ratio:
                    // 800x400 gives ratio 2 and a 40x20 thumbnail, while 300x600 gives ratio 0.5
                    // and 20x40.
                    float ratio = img.Width / (float)img.Height;
                    int thumbWidth = 40, thumbHeight = 40;

                    if (ratio > 1)
                        thumbHeight = (int)(thumbHeight / ratio);
                    else
                        thumbWidth = (int)(thumbWidth * ratio);

                    // GetThumbnailImage needs an abort delegate, which DummyMethod supplies; the
                    // full bitmap is disposed once the thumbnail exists, so only the small copy is
                    // kept.
                    Image thumb = img.GetThumbnailImage(thumbWidth, thumbHeight, new Image.GetThumbnailImageAbort(this.DummyMethod), IntPtr.Zero);
                    img.Dispose();
                    mThumbnails[path] = thumb;
                }
                // The shared thumbnail is added to this grid's image list only once, and its
                // position there becomes the node's image index.
                if (!Images.Contains(mThumbnails[path]))
                    Images.Add(mThumbnails[path]);

                imageIndex = Images.IndexOf(mThumbnails[path]);
            }

            PointF pos = new PointF(iDrawable.X, iDrawable.Y);
            string label = iDrawable.DrawableName;
            DrawableNode dr = DrawableNode.GetNode(this, imageIndex, label, iDrawable, pos.X, pos.Y);
            // Dictionary.Add throws on a drawable already present, so each drawable gets at most
            // one canvas node.
            mNodes.Add(iDrawable, dr);
        }

        private bool DummyMethod()
        {
            return true;
        }


        public DrawableNode GetGraphicalNode(ADrawable iDrawable)
        {
            // Returns null for a null drawable or for one this grid has no node for.
            if (iDrawable == null || !mNodes.ContainsKey(iDrawable))
                return null;
            return mNodes[iDrawable];
        }
        public void DeleteSelected()
        {
            // Recollect selection to enumerate
            List<DrawableNode> selected = new List<DrawableNode>();
            // mGraph_NodeDeleted removes canvas nodes, so SelectedItems can change while nodes are
            // being deleted; gathering the DrawableNodes into a separate list keeps the delete
            // loop stable.
            foreach (Lassalle.Flow.Item i in SelectedItems)
            {
                DrawableNode n = i as DrawableNode;
                if (n != null)
                    selected.Add(n);
            }
            // Delete them
            foreach (DrawableNode node in selected)
            {
                Graph.eDeleteResult res = mGraph.DeleteNode(node.Wrapped);
                // A node the graph reports as active is left in place, and only an info message is
                // logged.
                if (res == Graph.eDeleteResult.NODE_IS_ACTIVE)
                    Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Cannot delete node " + node.Text + ". It is currently active.", null);
            }
        }

        #region This region is managed by the VS forms designer - Don't mess with it
        /// <summary>
        /// Builds the bottom-right hotkey panel, with a label, a DropDownList combo that accepts
        /// only listed keys, and the launch button, all wired to the handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            this.mLaunchButton = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mLaunchButton
            // 
            this.mLaunchButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mLaunchButton.ForeColor = System.Drawing.Color.ForestGreen;
            this.mLaunchButton.Location = new System.Drawing.Point(128, 3);
            this.mLaunchButton.Name = "mLaunchButton";
            this.mLaunchButton.Size = new System.Drawing.Size(75, 23);
            this.mLaunchButton.TabIndex = 0;
            this.mLaunchButton.Text = "Launch";
            this.mLaunchButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.mLaunchButton.UseVisualStyleBackColor = true;
            this.mLaunchButton.Click += new System.EventHandler(this.mLaunchButton_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(56, 4);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(66, 21);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox1.DropDown += new System.EventHandler(this.comboBox1_DropDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Hotkey :";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.mLaunchButton);
            this.panel1.Location = new System.Drawing.Point(182, 234);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(209, 31);
            this.panel1.TabIndex = 1;
            // 
            // GraphGrid
            // 
            this.Controls.Add(this.panel1);
            this.Name = "GraphGrid";
            this.Size = new System.Drawing.Size(394, 268);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void mLaunchButton_Click(object sender, EventArgs e)
        {
            // Nothing happens until the graph reports ready; then this graph becomes the output
            // target, and the output window is opened only if it is not already showing.
            if (mGraph.IsReady)
            {
                Launcher.Singleton.OutputPin.Target = mGraph;

                if (!Launcher.Singleton.WindowVisible)
                {
                    AWindowLauncher.eLaunchResult res = Launcher.Singleton.OpenWindow();
                    // A card below OpenGL 2.0 is reported in a dialog and logged, and any other
                    // result is logged as success.
                    if (res == Output.AWindowLauncher.eLaunchResult.BAD_OPENGL_VERSION)
                    {
                        MessageBox.Show(this, "OpenGl version is too low. An OpenGl 2.0 compatible graphics card is required to run Noisecradle.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Opening output window . . . Error : OpenGl version is too low", null);
                    }
                    else
                        Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Opening output window . . . Success", null);
                }
            }
        }

        private void comboBox1_DropDown(object sender, EventArgs e)
        {
            object o = comboBox1.SelectedItem;
            Keys key = Keys.None;
            if (o != null)
                key = (Keys)o;

            // Releasing this graph's own hotkey first puts that key back in AvailableHotkeys, so
            // the rebuilt list still shows it; re-selecting the saved key afterwards goes through
            // comboBox1_SelectedIndexChanged, which assigns the key to this graph again.
            Launcher.Singleton.SetHotkey(Keys.None,mGraph);
            comboBox1.Items.Clear();
            foreach (Keys k in Launcher.Singleton.AvailableHotkeys)
                comboBox1.Items.Add(k);
            comboBox1.SelectedItem = key;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Registers the key with the launcher and stores its name, such as "F5", as the
            // graph's PreferredHotkey, which SetGraph parses back on load.
            Launcher.Singleton.SetHotkey((Keys)comboBox1.SelectedItem, mGraph);
            mGraph.PreferredHotkey = comboBox1.SelectedItem.ToString();
        }

        #endregion
    }
}
