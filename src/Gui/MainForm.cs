/*
 * Runs the editor's main window. At startup it reads the media and scene libraries from XML files
 * in the user's application data folder, and it writes them back when the form closes. It builds
 * the component tree from the scene type hierarchy and the media tree from the media manager's
 * lists, and it hosts one graph grid per tab. Selecting a tree node or graph items rebuilds the
 * property grid by reflecting over public properties marked with ExposedPropertyAttribute. Media
 * changes reach the tree through manager node events marshalled to the UI thread, and the output
 * combo boxes push window type, screen, resolution and fullscreen choices into the Launcher
 * singleton.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Diagnostics;
using Microsoft.Win32;

using PropertyGrid = VisualHint.SmartPropertyGrid.PropertyGrid;

using OpenTK;
using OpenTK.Graphics;

using PrisaZo.Controller;
using PrisaZo.Controller.New;
using PrisaZo.Media;
using PrisaZo.Output;
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.Controllers;
using PrisaZo.Logging;
using VisualHint.SmartPropertyGrid;
using System.Reflection.Emit;
using DirectShowLib;

namespace PrisaZo.Gui
{
	/// <summary>
	/// The main window with all the goodies
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region constants
		/// <summary>
		/// File names joined to the application data folder path; both are read in MainForm_Load
		/// and rewritten in MainForm_FormClosing.
		/// </summary>
		private const string MEDIA_FILE = "medialibrary.xml";
		private const string SCENE_FILE = "scenelibrary.xml";

		/// <summary>
		/// Indexes into imageList1, whose keys are set in InitializeComponent: for example 5 is
		/// folder.png, 6 video.png, 8 warning.png and 11 play.png.
		/// </summary>
		private const int ICON_FOLDER = 5;
		private const int ICON_VIDEO = 6;
		private const int ICON_VIDEOFOLDER = 7;
		private const int ICON_PICTURE = 9;
		private const int ICON_PICTUREFOLDER = 10;
		private const int ICON_PLAY = 11;
		private const int ICON_LIVE = 2;
		private const int ICON_WARNING = 8;
		private const int ICON_ERROR = 3;
		private const int ICON_QUESTION = 12;
		private const int ICON_SAVE = 0;
		private const int ICON_AUTOSAVE = 13;
		#endregion
	
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mMainMenu;
		private System.Windows.Forms.MenuItem mFileMenu;
		private System.Windows.Forms.MenuItem mExitMenuItem;
		private System.Windows.Forms.MenuItem mEditMenu;
		private PropertyGrid mPropertyGrid;
		private System.Windows.Forms.TabPage mMediaTab;
		private System.Windows.Forms.TabPage mComponentTab;
		private System.Windows.Forms.TabControl mTabControl;
		private System.Windows.Forms.SplitContainer mSidePanelSplitContainer;
		private System.Windows.Forms.SplitContainer mMainSplitContainer;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolStripMenuItem manualToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem autoToolStripMenuItem;
		private NoHScrollTreeView mMediaTree;
		private NoHScrollTreeView mComponentTree;
		private System.Windows.Forms.ImageList imageList2;
		private System.Windows.Forms.ContextMenuStrip mMediaMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem mTabImportPicture;
		private System.Windows.Forms.ToolStripMenuItem mTabImportVideo;
		private System.Windows.Forms.ToolStripMenuItem mTabAddLiveDevice;
		private System.Windows.Forms.ToolStripMenuItem mTabDelete;
		private System.Windows.Forms.ToolStripMenuItem mTabRename;
		private System.Windows.Forms.ToolStripMenuItem mTabImportLogo;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ToolStrip mLaunchToolStrip;
		private System.Windows.Forms.ToolStripComboBox mResolutionComboBox;
		private System.Windows.Forms.ToolStripComboBox mFullscreenComboBox;
		private System.Windows.Forms.MenuItem mHelpMenu;
		private System.Windows.Forms.MenuItem mTutorialsMenuItem;
		private System.Windows.Forms.MenuItem mForumsMenuItem;
		private System.Windows.Forms.MenuItem mMediaMenu;
		private System.Windows.Forms.MenuItem mPictureImportMenuItem;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem mAboutMenuItem;
		private System.Windows.Forms.MenuItem mLogoImportMenuItem;
		private System.Windows.Forms.MenuItem mVideoImportMenuItem;
		private System.Windows.Forms.MenuItem mLiveImportMenuItem;
		private System.Windows.Forms.MenuItem mConfigMenuItem;
		private System.Windows.Forms.MenuItem mProblemsMenuItem;
		private System.Windows.Forms.MenuItem mWebsiteMenuItem;
		private System.Windows.Forms.MenuItem mSaveMenuItem;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel mStatusLabel;
		private System.Windows.Forms.MenuItem mDeleteMenuItem;
		private System.Windows.Forms.ToolStripComboBox mMonitorComboBox;
		private System.Windows.Forms.ToolStripLabel mFullscreenLabel;
		private System.Windows.Forms.ToolStripComboBox mMultiMonComboBox;
		private System.Windows.Forms.ToolStripLabel mMultiMonLabel;
		private System.Windows.Forms.ToolStripSeparator mMultiMonSeparator;
		private System.Windows.Forms.ToolStripSeparator mFullscreenSeparator;
		private System.Windows.Forms.MenuItem mOpenMenuItem;
		private System.Windows.Forms.MenuItem mSaveAsMenuItem;
		private System.Windows.Forms.MenuItem mNewMenuItem;
		private System.Windows.Forms.TabControl mGraphTabControl;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem mCloseMenuItem;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.TreeNode mLiveBase;
		private System.Windows.Forms.TreeNode mLogoBase;
		/// <summary>
		/// Set true while a mouse-down handler clears selections elsewhere, so that any selection
		/// events those clears raise do not rebuild the property grid; SetPropertyGridToNode and
		/// FillPropertyGrid both check it.
		/// </summary>
		private bool mIgnorePropertyGridUpdate;

		private Dictionary<string, Image> mThumbnails = new Dictionary<string, Image>();
		private List<string> mNodeNames = new List<string>();
		private MediaManager mMediaLoader = MediaManager.Singleton;


		/// <summary>
		/// Links each media item to its tree node so that node events can find, relabel or remove
		/// it; SetupTreeNode adds entries and InvokeNodeEvent removes them.
		/// </summary>
		private Dictionary<DrawableInfo, TreeNode> mMediaTreeMap = new Dictionary<DrawableInfo, TreeNode>();

		private SceneManager mSceneLoader = SceneManager.Singleton;
		/// <summary>
		/// Kept parallel to mResolutionComboBox's items: item i shows the width and height of
		/// mResolutionList[i], which is how the selection handler maps back to a DisplayResolution.
		/// </summary>
		private List<DisplayResolution> mResolutionList = new List<DisplayResolution>();

		/// <summary>
		/// Disposes the designer container, which owns the main menu, both image lists and the
		/// media context menu created with it, before the base form disposes its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Builds the designer layout: the menu bar, the output tool strip on top, and a split with
		/// graph tabs on the left and, on the right, the component and media trees above the
		/// property grid. It also adds the status strip and wires most handlers. KeyPreview is
		/// turned on so MainForm_KeyDown sees keys first.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ToolStripLabel lOutputLabel;
			System.Windows.Forms.MenuItem menuItem7;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mMainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.mFileMenu = new System.Windows.Forms.MenuItem();
			this.mNewMenuItem = new System.Windows.Forms.MenuItem();
			this.mOpenMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.mCloseMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mSaveMenuItem = new System.Windows.Forms.MenuItem();
			this.mSaveAsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.mExitMenuItem = new System.Windows.Forms.MenuItem();
			this.mEditMenu = new System.Windows.Forms.MenuItem();
			this.mDeleteMenuItem = new System.Windows.Forms.MenuItem();
			this.mMediaMenu = new System.Windows.Forms.MenuItem();
			this.mPictureImportMenuItem = new System.Windows.Forms.MenuItem();
			this.mLogoImportMenuItem = new System.Windows.Forms.MenuItem();
			this.mVideoImportMenuItem = new System.Windows.Forms.MenuItem();
			this.mLiveImportMenuItem = new System.Windows.Forms.MenuItem();
			this.mHelpMenu = new System.Windows.Forms.MenuItem();
			this.mConfigMenuItem = new System.Windows.Forms.MenuItem();
			this.mTutorialsMenuItem = new System.Windows.Forms.MenuItem();
			this.mProblemsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.mWebsiteMenuItem = new System.Windows.Forms.MenuItem();
			this.mForumsMenuItem = new System.Windows.Forms.MenuItem();
			this.mAboutMenuItem = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.mMediaMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mTabRename = new System.Windows.Forms.ToolStripMenuItem();
			this.mTabDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.mTabImportPicture = new System.Windows.Forms.ToolStripMenuItem();
			this.mTabImportLogo = new System.Windows.Forms.ToolStripMenuItem();
			this.mTabImportVideo = new System.Windows.Forms.ToolStripMenuItem();
			this.mTabAddLiveDevice = new System.Windows.Forms.ToolStripMenuItem();
			this.mLaunchToolStrip = new System.Windows.Forms.ToolStrip();
			this.mFullscreenComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.mMultiMonSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.mMultiMonLabel = new System.Windows.Forms.ToolStripLabel();
			this.mMultiMonComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.mMonitorComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.mFullscreenSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.mFullscreenLabel = new System.Windows.Forms.ToolStripLabel();
			this.mResolutionComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.manualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.autoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.panel2 = new System.Windows.Forms.Panel();
			this.mMainSplitContainer = new System.Windows.Forms.SplitContainer();
			this.mGraphTabControl = new System.Windows.Forms.TabControl();
			this.mSidePanelSplitContainer = new System.Windows.Forms.SplitContainer();
			this.mTabControl = new System.Windows.Forms.TabControl();
			this.mComponentTab = new System.Windows.Forms.TabPage();
			this.mComponentTree = new PrisaZo.Gui.NoHScrollTreeView();
			this.mMediaTab = new System.Windows.Forms.TabPage();
			this.mMediaTree = new PrisaZo.Gui.NoHScrollTreeView();
			this.mPropertyGrid = new VisualHint.SmartPropertyGrid.PropertyGrid();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.mStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			lOutputLabel = new System.Windows.Forms.ToolStripLabel();
			menuItem7 = new System.Windows.Forms.MenuItem();
			this.mMediaMenuStrip.SuspendLayout();
			this.mLaunchToolStrip.SuspendLayout();
			this.panel2.SuspendLayout();
			this.mMainSplitContainer.Panel1.SuspendLayout();
			this.mMainSplitContainer.Panel2.SuspendLayout();
			this.mMainSplitContainer.SuspendLayout();
			this.mSidePanelSplitContainer.Panel1.SuspendLayout();
			this.mSidePanelSplitContainer.Panel2.SuspendLayout();
			this.mSidePanelSplitContainer.SuspendLayout();
			this.mTabControl.SuspendLayout();
			this.mComponentTab.SuspendLayout();
			this.mMediaTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mPropertyGrid)).BeginInit();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lOutputLabel
			// 
			lOutputLabel.Name = "lOutputLabel";
			lOutputLabel.Size = new System.Drawing.Size(54, 23);
			lOutputLabel.Text = "Output : ";
			// 
			// menuItem7
			// 
			menuItem7.Index = 6;
			menuItem7.Text = "-";
			// 
			// mMainMenu
			// 
			this.mMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
									this.mFileMenu,
									this.mEditMenu,
									this.mMediaMenu,
									this.mHelpMenu});
			// 
			// mFileMenu
			// 
			this.mFileMenu.Index = 0;
			this.mFileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
									this.mNewMenuItem,
									this.mOpenMenuItem,
									this.menuItem5,
									this.mCloseMenuItem,
									this.menuItem4,
									this.mSaveMenuItem,
									this.mSaveAsMenuItem,
									this.menuItem3,
									this.mExitMenuItem});
			this.mFileMenu.Text = "&File";
			// 
			// mNewMenuItem
			// 
			this.mNewMenuItem.Index = 0;
			this.mNewMenuItem.Text = "New";
			this.mNewMenuItem.Click += new System.EventHandler(this.mNewMenuItem_Click);
			// 
			// mOpenMenuItem
			// 
			this.mOpenMenuItem.Index = 1;
			this.mOpenMenuItem.Text = "Open";
			this.mOpenMenuItem.Click += new System.EventHandler(this.mOpenMenuItem_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Text = "-";
			// 
			// mCloseMenuItem
			// 
			this.mCloseMenuItem.Index = 3;
			this.mCloseMenuItem.Text = "Close";
			this.mCloseMenuItem.Click += new System.EventHandler(this.mCloseMenuItem_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 4;
			this.menuItem4.Text = "-";
			// 
			// mSaveMenuItem
			// 
			this.mSaveMenuItem.Index = 5;
			this.mSaveMenuItem.Text = "Save";
			this.mSaveMenuItem.Click += new System.EventHandler(this.mSaveMenuItem_Click);
			// 
			// mSaveAsMenuItem
			// 
			this.mSaveAsMenuItem.Index = 6;
			this.mSaveAsMenuItem.Text = "Save As";
			this.mSaveAsMenuItem.Click += new System.EventHandler(this.mSaveAsMenuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 7;
			this.menuItem3.Text = "-";
			// 
			// mExitMenuItem
			// 
			this.mExitMenuItem.Index = 8;
			this.mExitMenuItem.Text = "E&xit";
			this.mExitMenuItem.Click += new System.EventHandler(this.mExitMenuItem_Click);
			// 
			// mEditMenu
			// 
			this.mEditMenu.Index = 1;
			this.mEditMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
									this.mDeleteMenuItem});
			this.mEditMenu.Text = "Edit";
			// 
			// mDeleteMenuItem
			// 
			this.mDeleteMenuItem.Index = 0;
			this.mDeleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.mDeleteMenuItem.Text = "Delete";
			this.mDeleteMenuItem.Click += new System.EventHandler(this.mDeleteMenuItem_Click);
			// 
			// mMediaMenu
			// 
			this.mMediaMenu.Index = 2;
			this.mMediaMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
									this.mPictureImportMenuItem,
									this.mLogoImportMenuItem,
									this.mVideoImportMenuItem,
									this.mLiveImportMenuItem});
			this.mMediaMenu.Text = "Media";
			this.mMediaMenu.Popup += new System.EventHandler(this.mMediaMenu_Popup);
			// 
			// mPictureImportMenuItem
			// 
			this.mPictureImportMenuItem.Index = 0;
			this.mPictureImportMenuItem.Text = "Import picture(s)";
			this.mPictureImportMenuItem.Click += new System.EventHandler(this.mPictureImportMenuItem_Click);
			// 
			// mLogoImportMenuItem
			// 
			this.mLogoImportMenuItem.Index = 1;
			this.mLogoImportMenuItem.Text = "Import logo(s)";
			this.mLogoImportMenuItem.Click += new System.EventHandler(this.mLogoImportMenuItem_Click);
			// 
			// mVideoImportMenuItem
			// 
			this.mVideoImportMenuItem.Index = 2;
			this.mVideoImportMenuItem.Text = "Import video(s)";
			this.mVideoImportMenuItem.Click += new System.EventHandler(this.mVideoImportMenuItem_Click);
			// 
			// mLiveImportMenuItem
			// 
			this.mLiveImportMenuItem.Index = 3;
			this.mLiveImportMenuItem.Text = "Add live device";
			// 
			// mHelpMenu
			// 
			this.mHelpMenu.Index = 3;
			this.mHelpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
									this.mConfigMenuItem,
									this.mTutorialsMenuItem,
									this.mProblemsMenuItem,
									this.menuItem6,
									this.mWebsiteMenuItem,
									this.mForumsMenuItem,
									menuItem7,
									this.mAboutMenuItem});
			this.mHelpMenu.Text = "Help";
			// 
			// mConfigMenuItem
			// 
			this.mConfigMenuItem.Index = 0;
			this.mConfigMenuItem.Text = "Configuration Instructions";
			this.mConfigMenuItem.Click += new System.EventHandler(this.mConfigMenuItem_Click);
			// 
			// mTutorialsMenuItem
			// 
			this.mTutorialsMenuItem.Index = 1;
			this.mTutorialsMenuItem.Text = "Tutorials";
			this.mTutorialsMenuItem.Click += new System.EventHandler(this.mTutorialsMenuItem_Click);
			// 
			// mProblemsMenuItem
			// 
			this.mProblemsMenuItem.Index = 2;
			this.mProblemsMenuItem.Text = "Common Problems";
			this.mProblemsMenuItem.Click += new System.EventHandler(this.mProblemsMenuItem_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// mWebsiteMenuItem
			// 
			this.mWebsiteMenuItem.Index = 4;
			this.mWebsiteMenuItem.Text = "Visit Website";
			this.mWebsiteMenuItem.Click += new System.EventHandler(this.mWebsiteMenuItem_Click);
			// 
			// mForumsMenuItem
			// 
			this.mForumsMenuItem.Index = 5;
			this.mForumsMenuItem.Text = "Forums";
			this.mForumsMenuItem.Click += new System.EventHandler(this.mForumsMenuItem_Click);
			// 
			// mAboutMenuItem
			// 
			this.mAboutMenuItem.Index = 7;
			this.mAboutMenuItem.Text = "About";
			this.mAboutMenuItem.Click += new System.EventHandler(this.mAboutMenuItem_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "save.png");
			this.imageList1.Images.SetKeyName(1, "bin.png");
			this.imageList1.Images.SetKeyName(2, "camera.png");
			this.imageList1.Images.SetKeyName(3, "cross.png");
			this.imageList1.Images.SetKeyName(4, "display.png");
			this.imageList1.Images.SetKeyName(5, "folder.png");
			this.imageList1.Images.SetKeyName(6, "video.png");
			this.imageList1.Images.SetKeyName(7, "videofolder.png");
			this.imageList1.Images.SetKeyName(8, "warning.png");
			this.imageList1.Images.SetKeyName(9, "picture.png");
			this.imageList1.Images.SetKeyName(10, "picturefolder.png");
			this.imageList1.Images.SetKeyName(11, "play.png");
			this.imageList1.Images.SetKeyName(12, "question.png");
			// 
			// mMediaMenuStrip
			// 
			this.mMediaMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.mTabRename,
									this.mTabDelete,
													this.mTabImportPicture,
													this.mTabImportLogo,
													this.mTabImportVideo,
													this.mTabAddLiveDevice});
			this.mMediaMenuStrip.Name = "contextMenuStrip1";
			this.mMediaMenuStrip.Size = new System.Drawing.Size(164, 136);
			this.mMediaMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.mMediaMenuStrip_Opening);
			// 
			// mTabRename
			// 
			this.mTabRename.Name = "mTabRename";
			this.mTabRename.Size = new System.Drawing.Size(163, 22);
			this.mTabRename.Text = "Rename";
			this.mTabRename.Click += new System.EventHandler(this.mTabRename_Click);
			// 
			// mTabDelete
			// 
			this.mTabDelete.Name = "mTabDelete";
			this.mTabDelete.Size = new System.Drawing.Size(163, 22);
			this.mTabDelete.Text = "Delete";
			this.mTabDelete.Click += new System.EventHandler(this.mTabDelete_Click);
			// 
			// mTabImportPicture
			// 
			this.mTabImportPicture.Name = "mTabImportPicture";
			this.mTabImportPicture.Size = new System.Drawing.Size(163, 22);
			this.mTabImportPicture.Text = "Import picture(s)";
			this.mTabImportPicture.Click += new System.EventHandler(this.mTabPicture_Click);
			// 
			// mTabImportLogo
			// 
			this.mTabImportLogo.Name = "mTabImportLogo";
			this.mTabImportLogo.Size = new System.Drawing.Size(163, 22);
			this.mTabImportLogo.Text = "Import logo(s)";
			this.mTabImportLogo.Click += new System.EventHandler(this.mTabLogo_Click);
			// 
			// mTabImportVideo
			// 
			this.mTabImportVideo.Name = "mTabImportVideo";
			this.mTabImportVideo.Size = new System.Drawing.Size(163, 22);
			this.mTabImportVideo.Text = "Import video(s)";
			this.mTabImportVideo.Click += new System.EventHandler(this.mTabVideo_Click);
			// 
			// mTabAddLiveDevice
			// 
			this.mTabAddLiveDevice.Name = "mTabAddLiveDevice";
			this.mTabAddLiveDevice.Size = new System.Drawing.Size(163, 22);
			this.mTabAddLiveDevice.Text = "Add live device";
			// 
			// mLaunchToolStrip
			// 
			this.mLaunchToolStrip.AutoSize = false;
			this.mLaunchToolStrip.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.mLaunchToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.mLaunchToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									lOutputLabel,
									this.mFullscreenComboBox,
									this.mMultiMonSeparator,
									this.mMultiMonLabel,
									this.mMultiMonComboBox,
									this.mMonitorComboBox,
										this.mFullscreenSeparator,
										this.mFullscreenLabel,
										this.mResolutionComboBox});
			this.mLaunchToolStrip.Location = new System.Drawing.Point(0, 0);
			this.mLaunchToolStrip.Name = "mLaunchToolStrip";
			this.mLaunchToolStrip.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
			this.mLaunchToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.mLaunchToolStrip.Size = new System.Drawing.Size(784, 28);
			this.mLaunchToolStrip.TabIndex = 3;
			// 
			// mFullscreenComboBox
			// 
			this.mFullscreenComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mFullscreenComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.mFullscreenComboBox.Items.AddRange(new object[] {
									"Windowed",
									"Fullscreen"});
			this.mFullscreenComboBox.Name = "mFullscreenComboBox";
			this.mFullscreenComboBox.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
			this.mFullscreenComboBox.Size = new System.Drawing.Size(92, 26);
			this.mFullscreenComboBox.SelectedIndexChanged += new System.EventHandler(this.mFullscreenComboBox_SelectedIndexChanged);
			// 
			// mMultiMonSeparator
			// 
			this.mMultiMonSeparator.Name = "mMultiMonSeparator";
			this.mMultiMonSeparator.Size = new System.Drawing.Size(6, 26);
			// 
			// mMultiMonLabel
			// 
			this.mMultiMonLabel.Name = "mMultiMonLabel";
			this.mMultiMonLabel.Size = new System.Drawing.Size(66, 23);
			this.mMultiMonLabel.Text = "Multimon :";
			// 
			// mMultiMonComboBox
			// 
			this.mMultiMonComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mMultiMonComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.mMultiMonComboBox.Items.AddRange(new object[] {
									"Disabled",
									"Enabled"});
			this.mMultiMonComboBox.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
			this.mMultiMonComboBox.Name = "mMultiMonComboBox";
			this.mMultiMonComboBox.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
			this.mMultiMonComboBox.Size = new System.Drawing.Size(92, 23);
			this.mMultiMonComboBox.SelectedIndexChanged += new System.EventHandler(this.mEnableMultiMon_SelectedIndexChanged);
			// 
			// mMonitorComboBox
			// 
			this.mMonitorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mMonitorComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.mMonitorComboBox.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
			this.mMonitorComboBox.Name = "mMonitorComboBox";
			this.mMonitorComboBox.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
			this.mMonitorComboBox.Size = new System.Drawing.Size(92, 23);
			this.mMonitorComboBox.SelectedIndexChanged += new System.EventHandler(this.mMonitorComboBox_SelectedIndexChanged);
			// 
			// mFullscreenSeparator
			// 
			this.mFullscreenSeparator.Name = "mFullscreenSeparator";
			this.mFullscreenSeparator.Size = new System.Drawing.Size(6, 26);
			// 
			// mFullscreenLabel
			// 
			this.mFullscreenLabel.Name = "mFullscreenLabel";
			this.mFullscreenLabel.Size = new System.Drawing.Size(87, 23);
			this.mFullscreenLabel.Text = "Fullscreen Res :";
			// 
			// mResolutionComboBox
			// 
			this.mResolutionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mResolutionComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			this.mResolutionComboBox.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
			this.mResolutionComboBox.Name = "mResolutionComboBox";
			this.mResolutionComboBox.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
			this.mResolutionComboBox.Size = new System.Drawing.Size(92, 23);
			this.mResolutionComboBox.SelectedIndexChanged += new System.EventHandler(this.mResolutionComboBox_SelectedIndexChanged);
			// 
			// manualToolStripMenuItem
			// 
			this.manualToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
			this.manualToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.manualToolStripMenuItem.Text = "Manual";
			this.manualToolStripMenuItem.ToolTipText = "Disable auto save";
			// 
			// autoToolStripMenuItem
			// 
			this.autoToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.autoToolStripMenuItem.Name = "autoToolStripMenuItem";
			this.autoToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.autoToolStripMenuItem.Text = "Auto";
			this.autoToolStripMenuItem.ToolTipText = "Enable auto save";
			// 
			// imageList2
			// 
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList2.Images.SetKeyName(0, "cameralarge.png");
			this.imageList2.Images.SetKeyName(1, "videolarge.png");
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.mMainSplitContainer);
			this.panel2.Controls.Add(this.mLaunchToolStrip);
			this.panel2.Controls.Add(this.statusStrip1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(784, 564);
			this.panel2.TabIndex = 3;
			// 
			// mMainSplitContainer
			// 
			this.mMainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mMainSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.mMainSplitContainer.IsSplitterFixed = true;
			this.mMainSplitContainer.Location = new System.Drawing.Point(0, 28);
			this.mMainSplitContainer.Margin = new System.Windows.Forms.Padding(0);
			this.mMainSplitContainer.Name = "mMainSplitContainer";
			// 
			// mMainSplitContainer.Panel1
			// 
			this.mMainSplitContainer.Panel1.Controls.Add(this.mGraphTabControl);
			this.mMainSplitContainer.Panel1.Padding = new System.Windows.Forms.Padding(2, 0, 2, 2);
			// 
			// mMainSplitContainer.Panel2
			// 
			this.mMainSplitContainer.Panel2.Controls.Add(this.mSidePanelSplitContainer);
			this.mMainSplitContainer.Panel2.Padding = new System.Windows.Forms.Padding(2, 0, 2, 2);
			this.mMainSplitContainer.Size = new System.Drawing.Size(784, 514);
			this.mMainSplitContainer.SplitterDistance = 560;
			this.mMainSplitContainer.SplitterWidth = 1;
			this.mMainSplitContainer.TabIndex = 6;
			// 
			// mGraphTabControl
			// 
			this.mGraphTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mGraphTabControl.Location = new System.Drawing.Point(2, 0);
			this.mGraphTabControl.Name = "mGraphTabControl";
			this.mGraphTabControl.Padding = new System.Drawing.Point(0, 0);
			this.mGraphTabControl.SelectedIndex = 0;
			this.mGraphTabControl.Size = new System.Drawing.Size(556, 512);
			this.mGraphTabControl.TabIndex = 0;
			this.mGraphTabControl.SelectedIndexChanged += new System.EventHandler(this.mGraphTabControl_SelectedIndexChanged);
			// 
			// mSidePanelSplitContainer
			// 
			this.mSidePanelSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mSidePanelSplitContainer.Location = new System.Drawing.Point(2, 0);
			this.mSidePanelSplitContainer.Margin = new System.Windows.Forms.Padding(0);
			this.mSidePanelSplitContainer.Name = "mSidePanelSplitContainer";
			this.mSidePanelSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// mSidePanelSplitContainer.Panel1
			// 
			this.mSidePanelSplitContainer.Panel1.Controls.Add(this.mTabControl);
			this.mSidePanelSplitContainer.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			// 
			// mSidePanelSplitContainer.Panel2
			// 
			this.mSidePanelSplitContainer.Panel2.Controls.Add(this.mPropertyGrid);
			this.mSidePanelSplitContainer.Panel2.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.mSidePanelSplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.mSidePanelSplitContainer.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.mSidePanelSplitContainer.Size = new System.Drawing.Size(219, 512);
			this.mSidePanelSplitContainer.SplitterDistance = 257;
			this.mSidePanelSplitContainer.SplitterWidth = 5;
			this.mSidePanelSplitContainer.TabIndex = 3;
			// 
			// mTabControl
			// 
			this.mTabControl.Controls.Add(this.mComponentTab);
			this.mTabControl.Controls.Add(this.mMediaTab);
			this.mTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mTabControl.ItemSize = new System.Drawing.Size(48, 18);
			this.mTabControl.Location = new System.Drawing.Point(0, 0);
			this.mTabControl.Margin = new System.Windows.Forms.Padding(0);
			this.mTabControl.Name = "mTabControl";
			this.mTabControl.Padding = new System.Drawing.Point(0, 0);
			this.mTabControl.SelectedIndex = 0;
			this.mTabControl.Size = new System.Drawing.Size(219, 257);
			this.mTabControl.TabIndex = 3;
			// 
			// mComponentTab
			// 
			this.mComponentTab.Controls.Add(this.mComponentTree);
			this.mComponentTab.Location = new System.Drawing.Point(4, 22);
			this.mComponentTab.Margin = new System.Windows.Forms.Padding(0);
			this.mComponentTab.Name = "mComponentTab";
			this.mComponentTab.Size = new System.Drawing.Size(211, 231);
			this.mComponentTab.TabIndex = 0;
			this.mComponentTab.Text = "Components";
			this.mComponentTab.UseVisualStyleBackColor = true;
			// 
			// mComponentTree
			// 
			this.mComponentTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.mComponentTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mComponentTree.ImageIndex = 0;
			this.mComponentTree.ImageList = this.imageList1;
			this.mComponentTree.Indent = 17;
			this.mComponentTree.Location = new System.Drawing.Point(0, 0);
			this.mComponentTree.Name = "mComponentTree";
			this.mComponentTree.SelectedImageIndex = 0;
			this.mComponentTree.Size = new System.Drawing.Size(211, 231);
			this.mComponentTree.TabIndex = 0;
			// 
			// mMediaTab
			// 
			this.mMediaTab.Controls.Add(this.mMediaTree);
			this.mMediaTab.Location = new System.Drawing.Point(4, 22);
			this.mMediaTab.Margin = new System.Windows.Forms.Padding(0);
			this.mMediaTab.Name = "mMediaTab";
			this.mMediaTab.Size = new System.Drawing.Size(173, 231);
			this.mMediaTab.TabIndex = 1;
			this.mMediaTab.Text = "Media";
			this.mMediaTab.UseVisualStyleBackColor = true;
			// 
			// mMediaTree
			// 
			this.mMediaTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.mMediaTree.ContextMenuStrip = this.mMediaMenuStrip;
			this.mMediaTree.Cursor = System.Windows.Forms.Cursors.Default;
			this.mMediaTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mMediaTree.ImageIndex = 0;
			this.mMediaTree.ImageList = this.imageList1;
			this.mMediaTree.Indent = 17;
			this.mMediaTree.Location = new System.Drawing.Point(0, 0);
			this.mMediaTree.Name = "mMediaTree";
			this.mMediaTree.SelectedImageIndex = 0;
			this.mMediaTree.ShowNodeToolTips = true;
			this.mMediaTree.Size = new System.Drawing.Size(173, 231);
			this.mMediaTree.TabIndex = 0;
			this.mMediaTree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.mMediaTree_AfterLabelEdit);
			this.mMediaTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mMediaTree_SelectNodeUnderCursor);
			// 
			// mPropertyGrid
			// 
			this.mPropertyGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.mPropertyGrid.CommentsHeight = 80;
			this.mPropertyGrid.CommentsVisibility = true;
			this.mPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mPropertyGrid.LabelColumnWidthRatio = 0.6D;
			this.mPropertyGrid.Location = new System.Drawing.Point(0, 0);
			this.mPropertyGrid.Margin = new System.Windows.Forms.Padding(0);
			this.mPropertyGrid.Name = "mPropertyGrid";
			this.mPropertyGrid.Size = new System.Drawing.Size(217, 250);
			this.mPropertyGrid.TabIndex = 4;
			this.mPropertyGrid.Text = "propertyGrid1";
			this.mPropertyGrid.ToolTipMode = VisualHint.SmartPropertyGrid.PropertyGrid.ToolTipModes.ToolTipsOnLabels;
			this.mPropertyGrid.ValueNotValidBehaviorMode = VisualHint.SmartPropertyGrid.PropertyGrid.ValueNotValidBehaviorModes.IgnoreAndRestore;
			// 
			// statusStrip1
			// 
			this.statusStrip1.GripMargin = new System.Windows.Forms.Padding(0);
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.mStatusLabel});
			this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.statusStrip1.Location = new System.Drawing.Point(0, 542);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(784, 22);
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.TabIndex = 4;
			// 
			// mStatusLabel
			// 
			this.mStatusLabel.Name = "mStatusLabel";
			this.mStatusLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
			this.mStatusLabel.Size = new System.Drawing.Size(40, 17);
			this.mStatusLabel.Text = "Ready";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 564);
			this.Controls.Add(this.panel2);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Menu = this.mMainMenu;
			this.MinimumSize = new System.Drawing.Size(800, 600);
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Torberel Editor";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.mMediaMenuStrip.ResumeLayout(false);
			this.mLaunchToolStrip.ResumeLayout(false);
			this.mLaunchToolStrip.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.mMainSplitContainer.Panel1.ResumeLayout(false);
			this.mMainSplitContainer.Panel2.ResumeLayout(false);
			this.mMainSplitContainer.ResumeLayout(false);
			this.mSidePanelSplitContainer.Panel1.ResumeLayout(false);
			this.mSidePanelSplitContainer.Panel2.ResumeLayout(false);
			this.mSidePanelSplitContainer.ResumeLayout(false);
			this.mTabControl.ResumeLayout(false);
			this.mComponentTab.ResumeLayout(false);
			this.mMediaTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mPropertyGrid)).EndInit();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
		}

		#region Construction
		/// <summary>
		/// Default ctor
		/// </summary>
		public MainForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		#endregion

		#region event handlers

		private void mLauncher_KeyPress(object sender,System.Windows.Forms.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Wires the tree and grid events that the designer does not set up, then loads both
		/// libraries. If reading the media file throws, for example on a first run when it does not
		/// exist, a default library is built and written out at once, and any failure in that write
		/// is swallowed. The scene library gets the same fallback without a rebuild, so the scene
		/// manager's current state is written as it is.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			mComponentTree.ItemDrag += new ItemDragEventHandler(mComponentTree_ItemDrag);
			mMediaTree.ItemDrag += new ItemDragEventHandler(mMediaTree_ItemDrag);

			mComponentTree.AfterSelect += new TreeViewEventHandler(mComponentTree_AfterSelect);
			mMediaTree.AfterSelect += new TreeViewEventHandler(mMediaTree_AfterSelect);
			mMediaTree.MouseDown += new MouseEventHandler(mMediaTree_MouseDown);
			mComponentTree.MouseDown += new MouseEventHandler(mComponentTree_MouseDown);
			mPropertyGrid.InPlaceCtrlCreated += new PropertyGrid.InPlaceCtrlCreatedEventHandler(mPropertyGrid_InPlaceCtrlCreated);
			
			try{
				string lAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\TorbeRel";
				MediaManager.DeSerialize(lAppDataFolder + "\\"+MEDIA_FILE);
			}catch(Exception){
				// Falls back to scanning the Textures, Videos and Logos folders and the capture
				// devices; see BuildDefaultMediaLibrary.
				BuildDefaultMediaLibrary();

				try{
					string lAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\TorbeRel";
					if(!Directory.Exists(lAppDataFolder)){
						Directory.CreateDirectory(lAppDataFolder);
					}
					MediaManager.Singleton.Serialize(lAppDataFolder + "\\"+MEDIA_FILE);
				}catch(Exception){}
			}
			try{
				string lAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\TorbeRel";
				SceneManager.DeSerialize(lAppDataFolder + "\\"+SCENE_FILE);
			}catch(Exception){
				try{
					string lAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\TorbeRel";
					if(!Directory.Exists(lAppDataFolder)){
						Directory.CreateDirectory(lAppDataFolder);
					}
					SceneManager.Singleton.Serialize(lAppDataFolder + "\\"+SCENE_FILE);
				}catch(Exception){}
			}

			// This subscription comes after loading, so inserts made by BuildDefaultMediaLibrary
			// reach no handler here; PopulateMediaTree below adds those items from the manager's
			// lists instead.
			mMediaLoader.NodeEvent += new MediaManager.ManagerEvent(mMediaManager_NodeEvent);
			Logger.Singleton.NewEvent += new Logger.LogEvent(Singleton_NewEvent);
			
			// Tree population has to follow loading, since both methods read the singletons'
			// current contents.
			this.PopulateSceneTree();
			this.PopulateMediaTree();
			// Also sets the initial window type and selects the primary screen; through the
			// monitor combo box's change handler, that in turn fills the resolution list.
			this.PopulateMonitorModes();
			
			OpenDefaultGraph();
			
			this.Text = "Torberel Editor (Free Edition)";
			OperatingSystem lOS = Environment.OSVersion;
			// An OS major version above 5 selects professional rendering and any other version the
			// system renderer, overriding the designer's setting.
			if(lOS.Version.Major > 5 /*Vista*/){
				mLaunchToolStrip.RenderMode = ToolStripRenderMode.Professional;
			}else{
				mLaunchToolStrip.RenderMode = ToolStripRenderMode.System;
			}
		}
			
		/// <summary>
		/// Uses an empty startup.nc marker file in the application data folder as a first-run flag.
		/// When the file is absent, the configuration instructions page is opened and the marker is
		/// created, so later starts skip the page.
		/// </summary>
		private void MainForm_Shown(object sender, EventArgs e)
		{
			string lAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\TorbeRel";
					if(!Directory.Exists(lAppDataFolder)){
						Directory.CreateDirectory(lAppDataFolder);
					}
			FileInfo lStartupInfo = new FileInfo(lAppDataFolder + "\\startup.nc");
			if(!lStartupInfo.Exists)
			{
				OpenConfigInstructions();
				lStartupInfo.Create().Close();
			}
			// Gives the form focus again after the external page has been opened.
			Activate();
		}

		/// <summary>
		/// Marshals the log event to the UI thread with Invoke before touching the status label.
		/// Exceptions, such as those from a form whose handle is already gone, are dropped.
		/// </summary>
		private void Singleton_NewEvent(Logger.eLogEventType iType, string iMessage, string iStackTrace)
		{
			try{
				Logger.LogEvent lEvent = new Logger.LogEvent(SetStatus);
				Object[] lArgs = new Object[]{iType,iMessage,iStackTrace};
				this.Invoke(lEvent,lArgs);			
			}catch(Exception){}
		}
		
		/// <summary>
		/// Only the message is shown; the event type and stack trace are ignored.
		/// </summary>
		private void SetStatus(Logger.eLogEventType iType, string iText, string iTrace)
		{
			mStatusLabel.Text = iText;
		}
		
		/// <summary>
		/// Opens one of two instruction pages in the default browser, chosen by whether the OS
		/// major version is above 5.
		/// </summary>
		private void OpenConfigInstructions()
		{
			OperatingSystem lOS = Environment.OSVersion;
			if(lOS.Version.Major > 5 /*Vista*/)
				OpenPage("http://www.visuals-editor.example/configvista.html");
			else
				OpenPage("http://www.visuals-editor.example/configxp.html");
		}
		
		/// <summary>
		/// Opens a page in the default browser. Where the runtime cannot open an address itself, as
		/// Mono on Linux cannot, the desktop's xdg-open opens it.
		/// </summary>
		private static void OpenPage(string iAddress)
		{
			try{
				Process.Start(iAddress);
			}catch(System.ComponentModel.Win32Exception){
				Process.Start("xdg-open", iAddress);
			}
		}
		
		/// <summary>
		/// Unsubscribes from the logger first so that no status update is invoked on a closing
		/// form, closes the render window and waits until it has cleared its graph, which updates
		/// this form's canvases, then writes both libraries back. Removing a fresh delegate
		/// instance works because delegates compare equal by target and method.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			Logger.Singleton.NewEvent -= new Logger.LogEvent(Singleton_NewEvent);
			Launcher.Singleton.CloseWindow();
			while(Launcher.Singleton.WindowVisible) Application.DoEvents();
			string lAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\TorbeRel";
			if(!Directory.Exists(lAppDataFolder)){
				Directory.CreateDirectory(lAppDataFolder);
			}
			mMediaLoader.Serialize(lAppDataFolder + "\\"+MEDIA_FILE);
			SceneManager.Singleton.Serialize(lAppDataFolder + "\\"+SCENE_FILE);
		}
		
		/// <summary>
		/// Clears the frontmost graph's selection and the media tree's selection under the ignore
		/// flag, so only the component tree's own AfterSelect fills the property grid afterwards.
		/// </summary>
		private void mComponentTree_MouseDown(object sender, MouseEventArgs e)
		{
			mIgnorePropertyGridUpdate = true;
			GraphGrid lGraph = FrontmostGraph();
			if(lGraph != null)
			{
				lGraph.SelectedItems.Clear();
			}
			mMediaTree.SelectedNode = null;
			mIgnorePropertyGridUpdate = false;
		}
		
		/// <summary>
		/// Refreshes the item's error code before its properties are shown, so the grid reflects
		/// the current state.
		/// </summary>
		private void mComponentTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if(e.Node.Tag is DrawableInfo)
				((DrawableInfo)e.Node.Tag).UpdateErrorCode();
			SetPropertyGridToNode(e.Node);
		}
		#endregion

		#region scene tree setup
		/// <summary>
		/// Builds the component tree from the type hierarchy of every known scene. lSeen maps each
		/// type to the node collection its children go into, and is seeded with ADrawable mapped to
		/// the tree's root. After building, the tree is sorted and its top-level nodes are
		/// expanded.
		/// </summary>
		private void PopulateSceneTree()
		{
			Dictionary<Type, TreeNodeCollection> lSeen = new Dictionary<Type, TreeNodeCollection>();
			// Batched like the media tree, so expanding draws once instead of scrolling the window
			// per node.
			mComponentTree.BeginUpdate();
			mComponentTree.Nodes.Clear();
			lSeen[typeof(ADrawable)] = mComponentTree.Nodes;

			foreach(SceneInfo lInfo in SceneManager.Singleton.AllScenes)
			{
				this.AddScene(lSeen, lInfo.GetSceneType());
			}
			mComponentTree.Sort();
			foreach(TreeNode lNode in mComponentTree.Nodes)
			{
				lNode.Expand();
			}
			mComponentTree.EndUpdate();
		}
		
		
		/// <summary>
		/// Recursively places a type's base types first, then the type itself. A type with
		/// ShowAsNode gets its own node under its base's collection; any other type shares its
		/// base's collection, so its descendants appear one level up. Example: for C : B :
		/// ADrawable, where only C shows as a node, B maps to the root collection and C's node
		/// lands at the root. The recursion stops only at a type already in iSeen, so each scene
		/// type must derive from the seeded ADrawable.
		/// </summary>
		private void AddScene(Dictionary<Type, TreeNodeCollection> iSeen, Type iType)
		{
			// A type that is already placed is skipped, so repeated calls add no duplicate nodes.
			if(!iSeen.ContainsKey(iType))
			{
				Object[] lAttributes = iType.GetCustomAttributes(typeof(SceneInfoAttribute), false);
				bool lShowAsNode = false;
				string lFriendlyName = "";
				if(lAttributes.Length > 0)
				{
					SceneInfoAttribute lSceneInfo = (SceneInfoAttribute)lAttributes[0];
					lShowAsNode = lSceneInfo.ShowAsNode;
					lFriendlyName = lSceneInfo.FriendlyName;
				}
				if(!iSeen.ContainsKey(iType.BaseType))
				{
					this.AddScene(iSeen, iType.BaseType);
				}
				if(lShowAsNode)
				{
					TreeNode lNode = new TreeNode(lFriendlyName);
					// Nodes whose type has a scene entry get that entry as their tag and the play
					// icon, which makes them draggable; the others act as folders with no tag.
					if(SceneManager.Singleton.Map.ContainsKey(iType.FullName))
					{
						lNode.Tag = SceneManager.Singleton.Map[iType.FullName];
						lNode.SelectedImageIndex = ICON_PLAY;
						lNode.ImageIndex = ICON_PLAY;
					}else {
						lNode.SelectedImageIndex = ICON_FOLDER;
						lNode.ImageIndex = ICON_FOLDER;
					}
					// The base type is always in iSeen by now because of the recursion above.
					iSeen[iType.BaseType].Add(lNode);
					iSeen[iType] = lNode.Nodes;
				}else
				{
					iSeen[iType] = iSeen[iType.BaseType];
				}
			}
		}

		#endregion

		#region media tree setup
		/// <summary>
		/// Mirror of mComponentTree_MouseDown for the media tree.
		/// </summary>
		private void mMediaTree_MouseDown(object sender, MouseEventArgs e)
		{
			mIgnorePropertyGridUpdate = true;
			GraphGrid lGraph = FrontmostGraph();
			if(lGraph != null)
			{
				lGraph.SelectedItems.Clear();
			}
			mComponentTree.SelectedNode = null;
			mIgnorePropertyGridUpdate = false;
		}

		/// <summary>
		/// Folder nodes have no tag, so selecting one leaves the grid cleared and empty.
		/// </summary>
		private void mMediaTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			DrawableInfo lInfo = (e.Node.Tag as DrawableInfo);
			if(lInfo != null)
			{
				lInfo.UpdateErrorCode();
			}
			SetPropertyGridToNode(e.Node);
		}

		/// <summary>
		/// Rebuilds the four fixed folder nodes, replacing the fields' initial nodes, then adds one
		/// child per item in each manager list. The folder fields must be reassigned before
		/// SetupTreeNode runs, because it adds children to them.
		/// </summary>
		private void PopulateMediaTree()
		{
			mMediaTree.BeginUpdate();
			mMediaTree.Nodes.Clear();
			mPictureBase = mMediaTree.Nodes.Add("Textures");
			mPictureBase.Expand();
			mPictureBase.SelectedImageIndex = ICON_PICTUREFOLDER;
			mPictureBase.ImageIndex = ICON_PICTUREFOLDER;
			mLogoBase = mMediaTree.Nodes.Add("Logos");
			mLogoBase.SelectedImageIndex = ICON_PICTUREFOLDER;
			mLogoBase.ImageIndex = ICON_PICTUREFOLDER;
			mLogoBase.Expand();
			mVideoBase = mMediaTree.Nodes.Add("Videos");
			mVideoBase.SelectedImageIndex = ICON_VIDEOFOLDER;
			mVideoBase.ImageIndex = ICON_VIDEOFOLDER;
			mVideoBase.Expand();
			mLiveBase = mMediaTree.Nodes.Add("Live Devices");
			mLiveBase.SelectedImageIndex = ICON_LIVE;
			mLiveBase.ImageIndex = ICON_LIVE;
			mLiveBase.Expand();
			
			foreach(ImageInfo lNode in mMediaLoader.BackgroundImages){
				SetupTreeNode(lNode);
			}
			foreach(ImageInfo lNode in mMediaLoader.Logos){
				SetupTreeNode(lNode);
			}
			foreach(VideoInfo lNode in mMediaLoader.Videos){
				SetupTreeNode(lNode);
			}
			foreach(LiveInfo lNode in mMediaLoader.LiveDevices){
				SetupTreeNode(lNode);
			}
			mMediaTree.EndUpdate();
		}


		/// <summary>
		/// Initial nodes that PopulateMediaTree replaces; mMediaMenuStrip_Opening compares the
		/// selected node against these references to decide which items to show.
		/// </summary>
		TreeNode mPictureBase = new TreeNode("Pictures");
		TreeNode mVideoBase = new TreeNode("Videos");


		/// <summary>
		/// Creates the tree node for a media item on the first call and refreshes it on later
		/// calls. A new image node goes under the folder of whichever list, backgrounds or logos,
		/// holds the item. The text is reset to the item's name on every call, so the method also
		/// serves for renames.
		/// </summary>
		private TreeNode SetupTreeNode(DrawableInfo iNode)
		{
			// BeginUpdate and EndUpdate nest, so when this runs inside PopulateMediaTree or
			// InvokeNodeEvent the tree repaints only at the outer EndUpdate.
			mMediaTree.BeginUpdate();
			if(!mMediaTreeMap.ContainsKey(iNode))
			{
				TreeNode lNewChild = new TreeNode();
				if(iNode is ImageInfo)
				{
					ImageInfo lImage = (iNode as ImageInfo);
					if(mMediaLoader.BackgroundImages.Contains(lImage))
					{
						mPictureBase.Nodes.Add(lNewChild);
					}else if(mMediaLoader.Logos.Contains(lImage))
					{
						mLogoBase.Nodes.Add(lNewChild);
					}
				}else if(iNode is VideoInfo)
				{
					mVideoBase.Nodes.Add(lNewChild);
				}else if(iNode is LiveInfo)
				{
					mLiveBase.Nodes.Add(lNewChild);
				}
				lNewChild.Tag = iNode;
				mMediaTreeMap[iNode] = lNewChild;
			}
			TreeNode lChild = mMediaTreeMap[iNode];
			lChild.Text = iNode.Name;
			
			if(iNode is LiveInfo){
				lChild.SelectedImageIndex = ICON_LIVE;
				lChild.ImageIndex = ICON_LIVE;
			}else if(iNode is VideoInfo)
			{
				lChild.SelectedImageIndex = ICON_VIDEO;
				lChild.ImageIndex = ICON_VIDEO;
			}else if(iNode is ImageInfo)
			{
				lChild.SelectedImageIndex = ICON_PICTURE;
				lChild.ImageIndex = ICON_PICTURE;
			}
			// Error state wins over the type icon: a video with a nonzero ErrorCode shows
			// ICON_WARNING (8) rather than ICON_VIDEO (6).
			if(iNode.ErrorCode != 0)
			{
				lChild.SelectedImageIndex = ICON_WARNING;
				lChild.ImageIndex = ICON_WARNING;
			}
			mMediaTree.EndUpdate();
			return lChild;
		}

		/// <summary>
		/// Forwards the event to the UI thread with Invoke, which waits until the tree update
		/// finishes; this lets the manager raise it from any thread.
		/// </summary>
		private void mMediaManager_NodeEvent(MediaManager iSender, DrawableInfo iNode, MediaManager.eNodeEvent iType)
		{
			this.Invoke(new MyDelegate(this.InvokeNodeEvent), iSender, iNode, iType);
		}

		/// <summary>
		/// For Deleted, the item must already be in mMediaTreeMap, or the indexer throws. Modified
		/// relabels and re-icons the existing node, and New creates the node and scrolls it into
		/// view.
		/// </summary>
		private void InvokeNodeEvent(MediaManager iSender, DrawableInfo iNode, MediaManager.eNodeEvent iType)
		{
			mMediaTree.BeginUpdate();
			if(iType == MediaManager.eNodeEvent.Deleted)
			{
				TreeNode lChild = mMediaTreeMap[iNode];
				lChild.Parent.Nodes.Remove(lChild);
				mMediaTreeMap.Remove(iNode);
			}else if(iType == MediaManager.eNodeEvent.Modified)
			{
				SetupTreeNode(iNode);
			}else if(iType == MediaManager.eNodeEvent.New)
			{
				TreeNode lChild = SetupTreeNode(iNode);
				lChild.EnsureVisible();
			}
			mMediaTree.EndUpdate();
		}
		/// <summary>
		/// Same parameters as the manager's event, so the handler's arguments can be passed
		/// straight to Invoke.
		/// </summary>
		private delegate void MyDelegate(MediaManager iSender, DrawableInfo iNode, MediaManager.eNodeEvent iType);

		/// <summary>
		/// Seeds an empty library from the Textures, Videos and Logos folders relative to the
		/// current working directory, creating any folder that is missing. Every file in a folder
		/// is inserted whatever its extension, and every capture device TextureLoader reports is
		/// added too.
		/// </summary>
		private void BuildDefaultMediaLibrary()
		{
			DirectoryInfo lFolder = new DirectoryInfo("Textures");
			if(!lFolder.Exists)
			{
				lFolder.Create();
			}
			foreach(FileInfo lFile in lFolder.GetFiles())
			{
				MediaManager.Singleton.InsertBackgroundImage(lFile.FullName);
			}

			lFolder = new DirectoryInfo("Videos");
			if(!lFolder.Exists)
			{
				lFolder.Create();
			}
			foreach(FileInfo lFile in lFolder.GetFiles())
			{
				MediaManager.Singleton.InsertVideo(lFile.FullName);
			}

			lFolder = new DirectoryInfo("Logos");
			if(!lFolder.Exists)
			{
				lFolder.Create();
			}
			foreach(FileInfo lFile in lFolder.GetFiles())
			{
				MediaManager.Singleton.InsertLogoImage(lFile.FullName);
			}

			DsDevice[] lLiveDevices = TextureLoader.Singleton.GetLiveDevices();
			foreach(DsDevice lDevice in lLiveDevices)
			{
				MediaManager.Singleton.InsertLiveDevice(lDevice);
			}
		}

		#endregion

		/// <summary>
		/// Clears both tree selections under the ignore flag, leaving the property grid to the
		/// graph's own selection events.
		/// </summary>
		private void addFlow1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mIgnorePropertyGridUpdate = true;
			mMediaTree.SelectedNode = null;
			mComponentTree.SelectedNode = null;
			mIgnorePropertyGridUpdate = false;
		}

		/// <summary>
		/// Rebuilds the grid from a tree node's tag inside BeginUpdate and EndUpdate, so it
		/// repaints once. The node text becomes the root category title, and nothing happens while
		/// mIgnorePropertyGridUpdate is set.
		/// </summary>
		private void SetPropertyGridToNode(TreeNode iNode)
		{
			if(!mIgnorePropertyGridUpdate)
			{
				mPropertyGrid.BeginUpdate();
				mPropertyGrid.Clear();
				if(iNode.Tag != null)
				{
					PopulatePropertyGrid(mPropertyGrid, iNode.Tag, iNode.Text);
				}
				mPropertyGrid.EndUpdate();
			}
		}

		private void addFlow1_AfterRemoveNode(object sender, Lassalle.Flow.AfterRemoveNodeEventArgs e)
		{
			mNodeNames.Remove(e.Node.Text);
		}

		/// <summary>
		/// Makes trackbar and list editors write values to the object while the user drags or
		/// browses, instead of only when the edit is committed.
		/// </summary>
		private void mPropertyGrid_InPlaceCtrlCreated(object sender, VisualHint.SmartPropertyGrid.InPlaceCtrlCreatedEventArgs e)
		{
			if(e.InPlaceCtrl is VisualHint.SmartPropertyGrid.PropInPlaceTrackbar)
			{
				VisualHint.SmartPropertyGrid.PropInPlaceTrackbar lTrack = (VisualHint.SmartPropertyGrid.PropInPlaceTrackbar)e.InPlaceCtrl;
				lTrack.RealtimeChange = true;
			}
			else if(e.InPlaceCtrl is VisualHint.SmartPropertyGrid.PropInPlaceList)
			{
				VisualHint.SmartPropertyGrid.PropInPlaceList lList = (VisualHint.SmartPropertyGrid.PropInPlaceList)e.InPlaceCtrl;
				lList.RealtimeChange = true;
			}
			
		}

		/// <summary>
		/// Drags the item's tag object rather than the tree node, so drop targets receive the media
		/// item itself; folder nodes have no tag and cannot be dragged.
		/// </summary>
		private void mMediaTree_ItemDrag(object sender, ItemDragEventArgs e)
		{
			TreeNode lNode = e.Item as TreeNode;
			if(lNode != null && lNode.Tag != null)
				mMediaTree.DoDragDrop(lNode.Tag, System.Windows.Forms.DragDropEffects.Move);
		}
		
		/// <summary>
		/// As with the media tree, only nodes tagged with a scene entry start a drag, and the entry
		/// itself is the dragged data.
		/// </summary>
		private void mComponentTree_ItemDrag(object sender, ItemDragEventArgs e)
		{
			TreeNode lNode = e.Item as TreeNode;
			if(lNode != null && lNode.Tag != null)
				mComponentTree.DoDragDrop(lNode.Tag, System.Windows.Forms.DragDropEffects.Move);
		}

		/// <summary>
		/// Accepts the drop only when the first available data format holds a TreeNode.
		/// </summary>
		private void addFlow1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			string lDataFormat = e.Data.GetFormats(false)[0];
			Object lData = e.Data.GetData(lDataFormat, true);
			TreeNode lNode = lData as TreeNode;
			if(lNode != null)
				e.Effect = System.Windows.Forms.DragDropEffects.Move;
		}


		public bool DummyMethod()
		{
			return true;
		}

		/// <summary>
		/// Registered in InitializeComponent, so it runs before mMediaTree_MouseDown. It makes a
		/// click of any button, including the right button, select the node under the cursor, which
		/// mMediaMenuStrip_Opening relies on; a click on empty space selects nothing.
		/// </summary>
		private void mMediaTree_SelectNodeUnderCursor(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mMediaTree.SelectedNode = mMediaTree.GetNodeAt(e.X,e.Y);
		}

		/// <summary>
		/// A null label means the edit was cancelled, so the item keeps its name. Otherwise the
		/// item's Name is set and the grid is rebuilt. LabelEdit is switched off again afterwards,
		/// so only the Rename command can start an edit.
		/// </summary>
		private void mMediaTree_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			if(e.Label == null)
				e.CancelEdit = true;
			if(!e.CancelEdit)
			{
				((DrawableInfo)e.Node.Tag).Name = e.Label;
				SetPropertyGridToNode(e.Node);
			}
			mMediaTree.LabelEdit = false;
		}

		/// <summary>
		/// Cancels the menu when nothing is selected. Otherwise it hides every item, then shows the
		/// import item for whichever folder is selected, and Delete and Rename for media item
		/// nodes. The live device submenu is rebuilt each time, so the device list is current
		/// whenever the menu opens.
		/// </summary>
		private void mMediaMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(mMediaTree.SelectedNode == null)
			{
				e.Cancel = true;
				return;
			}

			PopulateLiveMenuItem();
			this.mTabDelete.Visible = false;
			this.mTabRename.Visible = false;
			this.mTabAddLiveDevice.Visible = false;
			this.mTabImportPicture.Visible = false;
			this.mTabImportVideo.Visible = false;
			this.mTabImportLogo.Visible = false;

			if(mMediaTree.SelectedNode != null)
			{
				if(mMediaTree.SelectedNode == mPictureBase)
				{
					this.mTabImportPicture.Visible = true;
				}else if(mMediaTree.SelectedNode == mLogoBase)
				{
					this.mTabImportLogo.Visible = true;
				}else if(mMediaTree.SelectedNode == this.mLiveBase)
				{
					this.mTabAddLiveDevice.Visible = true;
				}else if(mMediaTree.SelectedNode == mVideoBase)
				{
					this.mTabImportVideo.Visible = true;
				}
				if(mMediaTree.SelectedNode.Tag is ImageInfo ||
				   mMediaTree.SelectedNode.Tag is VideoInfo ||
				   mMediaTree.SelectedNode.Tag is LiveInfo)
				{
					int lErrorCode = ((DrawableInfo)mMediaTree.SelectedNode.Tag).ErrorCode;
					this.mTabDelete.Visible = true;
					this.mTabRename.Visible = true;
				}
			}
		}
		/// <summary>
		/// Rebuilds the submenu with one entry per capture device, each tagged with its DsDevice
		/// for mTabLive_Click. When no device is found, a single disabled entry keeps the submenu
		/// from being empty.
		/// </summary>
		private void PopulateLiveMenuItem()
		{
			mTabAddLiveDevice.DropDownItems.Clear();
			DsDevice[] lDevices = TextureLoader.Singleton.GetLiveDevices();
			for(int i=0;i<lDevices.Length;i++){
				ToolStripItem lNewItem = mTabAddLiveDevice.DropDownItems.Add(lDevices[i].Name);
				lNewItem.Tag = lDevices[i];
				lNewItem.Click += new EventHandler(mTabLive_Click);
			}
			if(lDevices.Length ==0)
			{
				ToolStripItem lNotFound = mTabAddLiveDevice.DropDownItems.Add("None found");
				lNotFound.Enabled = false;
			}
		}
		
		/// <summary>
		/// The tree is not touched here; any change to it arrives only through
		/// mMediaManager_NodeEvent.
		/// </summary>
		private void mTabLive_Click(object iSender, EventArgs iArgs)
		{
			DsDevice lDevice = (DsDevice)((System.Windows.Forms.ToolStripItem)iSender).Tag;
			mMediaLoader.InsertLiveDevice(lDevice);
		}
		
		private void mTabVideo_Click(object iSender, EventArgs iArgs)
		{
			ImportVideo();
		}
		
		private void mTabPicture_Click(object iSender, EventArgs iArgs)
		{
			ImportImage(ImageImportType.Background);
		}
		
		private void mTabLogo_Click(object iSender, EventArgs iArgs)
		{
			ImportImage(ImageImportType.Logo);
		}
		
		/// <summary>
		/// The tree node is not removed here; only InvokeNodeEvent removes it, when a Deleted event
		/// arrives.
		/// </summary>
		private void mTabDelete_Click(object iSender, EventArgs iArgs)
		{
			((DrawableInfo)mMediaTree.SelectedNode.Tag).Delete();
		}
		
		/// <summary>
		/// Enables label editing just for this edit; mMediaTree_AfterLabelEdit turns it off again.
		/// </summary>
		private void mTabRename_Click(object iSender, EventArgs iArgs)
		{
			mMediaTree.LabelEdit = true;
			mMediaTree.SelectedNode.BeginEdit();
		}
			
		/// <summary>
		/// Selects which MediaManager insert method ImportImage calls for each chosen file.
		/// </summary>
		enum ImageImportType {Background,Foreground,Logo};
		/// <summary>
		/// Lets the user pick several files and inserts each into the library chosen by iType; the
		/// status label ends up naming the last file imported. Tree changes raised during the loop
		/// are batched by the surrounding BeginUpdate and EndUpdate.
		/// </summary>
		private void ImportImage(ImageImportType iType)
		{
			OpenFileDialog lDialog = new OpenFileDialog();
			lDialog.Multiselect = true;
			lDialog.Title = "Import Image";
			lDialog.Filter = "Image Files(*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*.png|All files (*.*)|*.*";
			DialogResult lResult = lDialog.ShowDialog(this);
			if(lResult == DialogResult.OK)
			{
				mMediaTree.BeginUpdate();
				foreach(String lFileName in lDialog.FileNames)
				{
					if(iType == ImageImportType.Background)
					{
						mMediaLoader.InsertBackgroundImage(lFileName);
					}else if(iType == ImageImportType.Foreground)
					{
						mMediaLoader.InsertForegroundImage(lFileName);
					}else if(iType == ImageImportType.Logo)
					{
						mMediaLoader.InsertLogoImage(lFileName);
					}
					mStatusLabel.Text = lFileName + " imported";
				}
				mMediaTree.EndUpdate();
			}
		}
		
		/// <summary>
		/// Same flow as ImportImage, but every chosen file is inserted as a video.
		/// </summary>
		private void ImportVideo()
		{
			OpenFileDialog lDialog = new OpenFileDialog();
			lDialog.Multiselect = true;
			lDialog.Title = "Import Image";
			lDialog.Filter = "Video Files(*.avi;*.mpeg;*.wmv)|*.avi;*.mpeg;*.wmv|All files (*.*)|*.*";
			DialogResult lResult = lDialog.ShowDialog(this);
			if(lResult == DialogResult.OK)
			{
				mMediaTree.BeginUpdate();
				foreach(String lFileName in lDialog.FileNames)
				{
					mMediaLoader.InsertVideo(lFileName);
					mStatusLabel.Text = lFileName + " imported";
				}
				mMediaTree.EndUpdate();
			}
		}

		/// <summary>
		/// Sets the defaults: multimon disabled, the GLFW window type and windowed output. It then
		/// lists each screen and selects the primary one. Setting SelectedIndex and SelectedItem
		/// raises the combo boxes' change handlers, so the launcher's screen and the resolution
		/// list are set up as a side effect.
		/// </summary>
		private void PopulateMonitorModes()
		{
			this.mMultiMonComboBox.SelectedIndex = 0;
			Launcher.Singleton.WindowType = Launcher.eWindowType.GLFW;
			mMonitorComboBox.Enabled = false;
			mFullscreenComboBox.SelectedIndex = 0;
			ScreenInfo[] lScreens = ScreenInfo.AllScreens;
			foreach(ScreenInfo lScreen in lScreens)
			{
				mMonitorComboBox.Items.Add(lScreen);
				if(lScreen.IsPrimary)
					mMonitorComboBox.SelectedItem = lScreen;
			}
		}

		/// <summary>
		/// Index 0 is Disabled: output goes to the primary screen through the GLFW window type, and
		/// the monitor box is locked to that screen. Index 1 enables screen choice and switches to
		/// the OpenTK window type.
		/// </summary>
		private void mEnableMultiMon_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(mMultiMonComboBox.SelectedIndex == 0)
			{
				mMonitorComboBox.Enabled = false;
				ScreenInfo[] lScreens = ScreenInfo.AllScreens;
				foreach(ScreenInfo lScreen in lScreens)
				{
					if(lScreen.IsPrimary)
						mMonitorComboBox.SelectedItem = lScreen;
				}
				Launcher.Singleton.WindowType = Launcher.eWindowType.GLFW;
			}else
			{
				mMonitorComboBox.Enabled = true;
				Launcher.Singleton.WindowType = Launcher.eWindowType.OPENTK;
			}
		}

		/// <summary>
		/// Stores the chosen screen in the launcher and rebuilds the resolution choices for it.
		/// </summary>
		private void mMonitorComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Launcher.Singleton.SelectedScreen = (ScreenInfo)mMonitorComboBox.SelectedItem;
			PopulateResolutionModes((ScreenInfo)mMonitorComboBox.SelectedItem);
		}

		/// <summary>
		/// Lists only modes with at least 32 bits per pixel and the same refresh rate as the
		/// screen's default mode, drops duplicates and preselects the default. Example: with a 60
		/// Hz default, 1024x768 at 32 bpp and 60 Hz is listed, while the same size at 75 Hz or at
		/// 16 bpp is not. A null screen or mode array leaves the list empty.
		/// </summary>
		private void PopulateResolutionModes(ScreenInfo iSelectedScreen)
		{
			mResolutionComboBox.BeginUpdate();
			mResolutionComboBox.Items.Clear();
			mResolutionList.Clear();

			if(iSelectedScreen != null)
			{
				DisplayResolution[] lResolutions = iSelectedScreen.AvailableResolutions;
				if(lResolutions != null)
				{
					foreach(DisplayResolution lResolution in lResolutions)
					{
						if(!mResolutionList.Contains(lResolution) && 
						   lResolution.BitsPerPixel >= 32 && 
						   lResolution.RefreshRate == iSelectedScreen.Default.RefreshRate)
						{
							mResolutionList.Add(lResolution);
							mResolutionComboBox.Items.Add(lResolution.Width + "x" + lResolution.Height);
							if(lResolution == iSelectedScreen.Default)
							{
								// Setting SelectedIndex raises the resolution handler, which
								// pushes the default mode into the launcher.
								mResolutionComboBox.SelectedIndex = mResolutionComboBox.Items.Count -1;
							}
						}
					}
				}
			}
			mResolutionComboBox.EndUpdate();
		}
		
		private void mExitMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// The Del shortcut is shared: with the media tree focused it deletes the selected media
		/// item, and otherwise it deletes the selection in the frontmost graph.
		/// </summary>
		private void mDeleteMenuItem_Click(object sender, System.EventArgs e)
		{
			if(mMediaTree.Focused)
			{
				if(mMediaTree.SelectedNode != null && mMediaTree.SelectedNode.Tag is DrawableInfo)
				{
					((DrawableInfo)mMediaTree.SelectedNode.Tag).Delete();
				}
			}else{
				

				GraphGrid lGraph = FrontmostGraph();
				if(lGraph != null)
				{
					lGraph.DeleteSelected();
				}
			}
		}
		
		private void mTutorialsMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenPage("http://www.visuals-editor.example/tutorials.html");
		}
		
		private void mForumsMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenPage("http://www.visuals-editor.example/forums.html");
		}
		
		private void mProblemsMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenPage("http://www.visuals-editor.example/commonproblems.html");
		}
		
		private void mWebsiteMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenPage("http://www.visuals-editor.example");
		}
		
		private void mConfigMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenConfigInstructions();
		}
		
		private void mAboutMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenPage("http://www.visuals-editor.example/about_1.5_free.html");
		}
	
		/// <summary>
		/// Builds the same device list as PopulateLiveMenuItem, using the main menu's MenuItem
		/// type, and rebuilds it on every popup.
		/// </summary>
		private void mMediaMenu_Popup(object sender, System.EventArgs e)
		{
			mLiveImportMenuItem.MenuItems.Clear();
			DsDevice[] lDevices = TextureLoader.Singleton.GetLiveDevices();
			for(int i=0;i<lDevices.Length;i++){
				MenuItem lNewItem = mLiveImportMenuItem.MenuItems.Add(lDevices[i].Name);
				lNewItem.Tag = lDevices[i];
				lNewItem.Click += new EventHandler(LiveTopMenuItem_Click);
			}
			if(lDevices.Length ==0)
			{
				MenuItem lNotFound = mLiveImportMenuItem.MenuItems.Add("None found");
				lNotFound.Enabled = false;
			}
		}
		
		/// <summary>
		/// Switches the side panel to the Media tab first so the new device's node can be seen.
		/// </summary>
		private void LiveTopMenuItem_Click(object iSender, EventArgs iArgs)
		{
			mTabControl.SelectedTab = mMediaTab;
			DsDevice lDevice = (DsDevice)((System.Windows.Forms.MenuItem)iSender).Tag;
			mMediaLoader.InsertLiveDevice(lDevice);
		}
			
		private void mPictureImportMenuItem_Click(object sender, System.EventArgs e)
		{
			this.ImportImage(ImageImportType.Background);
		}
		
		private void mLogoImportMenuItem_Click(object sender, System.EventArgs e)
		{
			this.ImportImage(ImageImportType.Logo);
		}

		private void mVideoImportMenuItem_Click(object sender, System.EventArgs e)
		{
			this.ImportVideo();
		}

		/// <summary>
		/// Creates a root category titled iName and fills it with the object's exposed properties.
		/// </summary>
		private void PopulatePropertyGrid(PropertyGrid iGrid,
		                                  Object       iObject,
		                                  string       iName)
		{
			PropertyEnumerator lRoot = iGrid.AppendRootCategory(1, iName);
			this.PopulatePropertyGrid(iGrid, lRoot, iObject, iName);
		}
		
		/// <summary>
		/// Collects public instance properties from the most derived type up to Object and adds
		/// those marked with ExposedPropertyAttribute, skipping SceneRef-typed ones. Each level's
		/// properties are inserted at one fixed index, which reverses their order, and the list is
		/// then read backwards. Example: Derived declares A and B, and Base declares C and A. The
		/// list becomes B, A(Derived), C, so the grid shows C, A, B, with A using Derived's
		/// PropertyInfo. Subcategories are created once per name within a single call.
		/// </summary>
		private void PopulatePropertyGrid(PropertyGrid iGrid,
		                                  PropertyEnumerator iRoot,
		                                  Object iObject,
		                                  string iName)
		{		
			List<PropertyInfo> lProperties = new List<PropertyInfo>();
			
			Type lType = iObject.GetType();
			while(lType != typeof(Object))
			{
				int lIndex = lProperties.Count;
				foreach(PropertyInfo lInfo in lType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
				{
					PropertyInfo lCollectedInfo = null;
					for(int i=0;i<lProperties.Count;i++)
					{
						if(lProperties[i].Name == lInfo.Name)
						{
							lCollectedInfo = lProperties[i];
							break;
						}
					}
					if(lCollectedInfo == null)
					{
						lProperties.Insert(lIndex, lInfo);
					}else
					{
						// A name already collected from a derived type keeps the derived
						// PropertyInfo but moves to the base type's slot, so overridden properties
						// appear where the base declares them.
						lProperties.Remove(lCollectedInfo);
						lIndex--;
						lProperties.Insert(lIndex, lCollectedInfo);
					}
				}
				lType = lType.BaseType;
			}
			
			Dictionary<string, PropertyEnumerator> lCategoryMap = new Dictionary<string, PropertyEnumerator>();
			for(int i=lProperties.Count-1;i>=0;i--)
			{
				PropertyInfo lInfo = lProperties[i];
				ExposedPropertyAttribute lAttribute = (ExposedPropertyAttribute)GetAttribute(lInfo, typeof(ExposedPropertyAttribute));
				if(lAttribute != null && !typeof(SceneRef).IsAssignableFrom(lInfo.PropertyType))
				{
					string lFriendlyName = lAttribute.FriendlyName;
					string lDescription = lAttribute.Description;
					string lSubCategory = lAttribute.SubCategory;
					
					PropertyEnumerator lAddedProperty = null;
					if(lSubCategory != null)
					{
						if(!lCategoryMap.ContainsKey(lSubCategory))
						{
							lCategoryMap[lSubCategory] = iGrid.AppendSubCategory(iRoot, 1,lSubCategory);
							iGrid.ExpandProperty(lCategoryMap[lSubCategory], true);
						}
						lAddedProperty = AddProperty(iGrid, lCategoryMap[lSubCategory], iObject, lFriendlyName, lDescription, lInfo);
					}else{
						lAddedProperty = AddProperty(iGrid, iRoot, iObject, lFriendlyName, lDescription, lInfo);
					}
					// Read-only when there is no public setter, when the setter comes from another
					// type in the hierarchy, or when the ReadOnly attribute is present; entries
					// whose Value is null are left as they are.
					if(lAddedProperty.Property.Value != null)
					{
						lAddedProperty.Property.Value.ReadOnly = 
							lInfo.GetSetMethod() == null || lInfo.GetSetMethod().DeclaringType != lInfo.DeclaringType ||
							GetAttribute(lInfo, typeof(PrisaZo.Scenes.Attributes.ReadOnlyAttribute)) != null;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the first matching attribute, inherited ones included, or null when there is
		/// none.
		/// </summary>
		private Object GetAttribute(PropertyInfo iInfo, Type iAttributeType)
		{
			Object[] lAttribs = iInfo.GetCustomAttributes(iAttributeType, true);
			if(lAttribs.Length > 0)
				return lAttribs[0];
			return null;
		}
		
		/// <summary>
		/// Chooses an editor by property type, in a fixed order: enums get a list, bool a checkbox,
		/// float and int a trackbar only when both TrackbarAttribute and a limits attribute are
		/// present, Color a color picker dropdown, and string a plain entry. Other types become a
		/// nested subcategory filled recursively. The bool, float and int tests ask whether such a
		/// value could be stored in the property, so a property typed object takes the checkbox
		/// branch.
		/// </summary>
		private PropertyEnumerator AddProperty(PropertyGrid iGrid, PropertyEnumerator iRoot,
		                                       Object iScene,
                                               String iName,
                                               String iDescription,
		                                       PropertyInfo iProperty)
		{
			Type lType = iProperty.PropertyType;
			if(lType.IsEnum)
			{
				PropertyEnumerator lProperty = iGrid.AppendProperty(iRoot, 1, iName,
				                                iScene, iProperty.Name, 
				                                iDescription);
				lProperty.Property.Feel = iGrid.GetRegisteredFeel("list");
				return lProperty;
			}else if(lType.IsAssignableFrom(typeof(bool)))
			{
				PropertyEnumerator lProperty = iGrid.AppendProperty(iRoot, 1, iName,
				                                			iScene, iProperty.Name, 
				                                			iDescription);
				lProperty.Property.Feel = iGrid.GetRegisteredFeel("checkbox");
                				lProperty.Property.Look = new PropertyCheckboxLook(); 
				return lProperty;
			}else if(lType.IsAssignableFrom(typeof(float)))
			{
				PropertyEnumerator lProperty = null;
				TrackbarAttribute lTrackBar = (TrackbarAttribute)GetAttribute(iProperty, typeof(TrackbarAttribute));
				FloatLimitsAttribute lFloatLimits = (FloatLimitsAttribute)GetAttribute(iProperty, typeof(FloatLimitsAttribute));
				if(lTrackBar != null && lFloatLimits != null)
				{
					lProperty = iGrid.AppendProperty(iRoot, 1, iName, iScene, iProperty.Name, 
				                           iDescription, new Attribute[]{lTrackBar});
					lProperty.Property.Feel = iGrid.GetRegisteredFeel("trackbar");
				}else
				{
					lProperty = iGrid.AppendProperty(iRoot, 1, iName, iScene, iProperty.Name, 
				                           iDescription);
				}
				// Adds a validator for the range; with the grid's IgnoreAndRestore mode,
				// out-of-range input is discarded. The bounds are also appended to the
				// description, and a bound left at float.MinValue or float.MaxValue counts as open
				// and is omitted. Example: Min 0 and Max 1 give "Value constraints [Min = 0, Max =
				// 1]" on a new line after any existing text, while Min 0 with an open Max gives
				// "[Min = 0]".
				if(lFloatLimits != null)
				{
					lProperty.Property.Value.Validator = new PropertyValidatorMinMax(lFloatLimits.Min, lFloatLimits.Max);
					if(lFloatLimits.Min != float.MinValue && lFloatLimits.Max != float.MaxValue)
					{
						if(lProperty.Property.Comment != "")
						{
							lProperty.Property.Comment += "\n";
						}
						lProperty.Property.Comment = lProperty.Property.Comment + "Value constraints [Min = "+
						lFloatLimits.Min + ", Max = "+
						lFloatLimits.Max+"]";
					}else if(lFloatLimits.Min != float.MinValue)
					{
						if(lProperty.Property.Comment != "")
						{
							lProperty.Property.Comment += "\n";
						}
						lProperty.Property.Comment = lProperty.Property.Comment + "Value constraints [Min = "+
						lFloatLimits.Min + "]";
					}else if(lFloatLimits.Max != float.MaxValue)
					{
						if(lProperty.Property.Comment != "")
						{
							lProperty.Property.Comment += "\n";
						}
						lProperty.Property.Comment = lProperty.Property.Comment + "Value constraints [Max = "+
						lFloatLimits.Max+"]";
					}
				}
				return lProperty;
			}else if(lType.IsAssignableFrom(typeof(int)))
			{
				PropertyEnumerator lProperty = null;
				TrackbarAttribute lTrackBar = (TrackbarAttribute)GetAttribute(iProperty, typeof(TrackbarAttribute));
				IntLimitsAttribute lIntLimits = (IntLimitsAttribute)GetAttribute(iProperty, typeof(IntLimitsAttribute));
				if(lTrackBar != null && lIntLimits != null)
				{
					lProperty = iGrid.AppendProperty(iRoot, 1, iName, iScene, iProperty.Name, 
				                           iDescription, new Attribute[]{lTrackBar});
					lProperty.Property.Feel = iGrid.GetRegisteredFeel("trackbar");
				}else
				{
					lProperty = iGrid.AppendProperty(iRoot, 1, iName, iScene, iProperty.Name, 
				                           iDescription);
				}
				if(lIntLimits != null)
				{
					lProperty.Property.Value.Validator = new PropertyValidatorMinMax(lIntLimits.Min, lIntLimits.Max);
					if(lIntLimits.Min != int.MinValue && lIntLimits.Max != int.MaxValue)
					{
						if(lProperty.Property.Comment != "")
						{
							lProperty.Property.Comment += "\n";
						}
						lProperty.Property.Comment = lProperty.Property.Comment + "Value constraints [Min = "+
						lIntLimits.Min + ", Max = "+
						lIntLimits.Max+"]";
					}else if(lIntLimits.Min != int.MinValue)
					{
						if(lProperty.Property.Comment != "")
						{
							lProperty.Property.Comment += "\n";
						}
						lProperty.Property.Comment = lProperty.Property.Comment + "Value constraints [Min = "+
						lIntLimits.Min + "]";
					}else if(lIntLimits.Max != int.MaxValue)
					{
						if(lProperty.Property.Comment != "")
						{
							lProperty.Property.Comment += "\n";
						}
						lProperty.Property.Comment = lProperty.Property.Comment + "Value constraints [Max = "+
						lIntLimits.Max+"]";
					}
				}
				return lProperty;
			}else if(typeof(System.Drawing.Color).IsAssignableFrom(lType))
			{
				PropertyEnumerator lProperty = 
				iGrid.AppendProperty(iRoot,
				                     1,
					                 iName, iScene,
				                     iProperty.Name, 
					                 iDescription, 
					                 new Attribute[]{new PropertyDropDownContentAttribute(typeof(AvisColorPicker))});
				lProperty.Property.Feel = iGrid.GetRegisteredFeel("list");
				lProperty.Property.Look = new PropertyAlphaColorLook(); 			
				return lProperty;
			}else if(typeof(string).IsAssignableFrom(lType))
			{
				PropertyEnumerator lProperty = iGrid.AppendProperty(iRoot, 1, iName,
				                                			iScene, iProperty.Name, 
				                                			iDescription);
				return lProperty;
			}else if(typeof(object).IsAssignableFrom(lType))
			{
				PropertyEnumerator lSubCategory = iGrid.AppendSubCategory(iRoot, 1, iName);
				
				PopulatePropertyGrid(iGrid, lSubCategory, iProperty.GetValue(iScene,null), iName);
				
				return lSubCategory;
			}else
			{
				PropertyEnumerator lProperty = iGrid.AppendProperty(iRoot, 1, iName,
				                                			iScene, iProperty.Name, 
				                                			iDescription);
				return lProperty;
			}
		}
		
		
		/// <summary>
		/// Opens the chosen graph file through OpenGraph, which handles paths that are already open
		/// and load errors.
		/// </summary>
		private void mOpenMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog lDialog = new OpenFileDialog();
			lDialog.Multiselect = false;
			lDialog.Title = "Open File";
			lDialog.Filter = "TorbeRel Graphs (*.ncg)|*.ncg|All files (*.*)|*.*";
			DialogResult lResult = lDialog.ShowDialog(this);
			if(lResult == DialogResult.OK)
			{
				string lPath = lDialog.FileName;
				OpenGraph(lPath);
				Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Opened "+lPath+".", null);
			}
		}
		
		/// <summary>
		/// Picks a path for the frontmost graph and refuses one that another open tab already uses;
		/// saving again to the graph's own path is allowed. The path becomes the grid's Name, which
		/// OpenGraph matches when switching to an open file, and the tab is retitled before the
		/// file is written.
		/// </summary>
		private void mSaveAsMenuItem_Click(object sender, EventArgs e)
		{
			if(mGraphTabControl.SelectedTab != null)
			{
				GraphGrid lGraph = FrontmostGraph();
				if(lGraph != null)
				{
					SaveFileDialog lDialog = new SaveFileDialog();
					lDialog.Title = "Save File";
					lDialog.Filter = "TorbeRel Graphs (*.ncg)|*.ncg|All files (*.*)|*.*";
					DialogResult lResult = lDialog.ShowDialog(this);
					if(lResult == DialogResult.OK)
					{
						string lPath = lDialog.FileName;
						if(!mOpenFileNames.ContainsKey(lGraph) || mOpenFileNames[lGraph] != lPath)
						{
							if(mOpenFileNames.ContainsValue(lPath))
							{
								MessageBox.Show(this, "Cannot save as "+new FileInfo(lPath).Name+" as it is already open.",
												"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}
						}
						lGraph.Name = lPath;
						mOpenFileNames[lGraph] = lPath;
						mGraphTabControl.SelectedTab.Text = new FileInfo(lPath).Name;
						lGraph.Serialise(lPath);
						Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Saved "+lPath+".", null);
					}
				}
			}
		}
		
		/// <summary>
		/// Saves to the graph's recorded path, or falls back to Save As for graphs that have no
		/// recorded path, such as new and demo graphs.
		/// </summary>
		private void mSaveMenuItem_Click(object sender, EventArgs e)
		{
			if(mGraphTabControl.SelectedTab != null)
			{
				GraphGrid lGraph = FrontmostGraph();
				if(lGraph != null)
				{
					if(mOpenFileNames.ContainsKey(lGraph))
					{
						string lPath = mOpenFileNames[lGraph];
						lGraph.Serialise(lPath);
						Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Saved "+lPath+".",null);
					}else{
						mSaveAsMenuItem_Click(sender, e);
					}
				}
			}
		}
		
		/// <summary>
		/// A null path makes OpenGraph create an untitled empty graph.
		/// </summary>
		private void mNewMenuItem_Click(object sender, EventArgs e)
		{
			OpenGraph(null);
			Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Created a new render graph.",null);
		}

		/// <summary>
		/// Clears any hotkey the launcher holds for the graph, forgets its path, removes the tab
		/// and selects the tab to its left. When the first tab is closed, the tab control picks the
		/// new selection itself.
		/// </summary>
		private void mCloseMenuItem_Click(object sender, EventArgs e)
		{
			int lOldIndex = mGraphTabControl.SelectedIndex;
			TabPage lGraph = mGraphTabControl.SelectedTab;
			if(lGraph != null)
			{
				Launcher.Singleton.SetHotkey(Keys.None, ((GraphGrid)lGraph.Controls[0]).Graph);
				mOpenFileNames.Remove((GraphGrid)lGraph.Controls[0]);
					mGraphTabControl.TabPages.Remove(lGraph);
					if(lOldIndex > 0)
					{
						mGraphTabControl.SelectedIndex = lOldIndex-1;
					}				
				Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, "Closed "+lGraph.Text+".", null);
				lGraph.Dispose();
			}
		}
		#region Graph loading
		/// <summary>
		/// Builds the Demo tab in code: a new graph with one SimpleController at (100, 50), set as
		/// the root's target. The tab is not entered in mOpenFileNames, so Save on it goes to Save
		/// As.
		/// </summary>
		private void OpenDefaultGraph()
		{
			GraphGrid lLauncher = new GraphGrid();
			Graph lGraph = new Graph();
			lLauncher.SetGraph(lGraph);
			
			SimpleController lFixed = new SimpleController();
			lFixed.X = 100;
			lFixed.Y = 50;
			lGraph.AddNode(lFixed);
			lGraph.Root.SetTarget(lFixed);
			
			lLauncher.Dock = DockStyle.Fill;
			lLauncher.SelectionChange += new Lassalle.Flow.AddFlow.SelectionChangeEventHandler(lPanel_SelectionChange);
			lLauncher.MouseDown += new MouseEventHandler(addFlow1_MouseDown);

			TabPage lNewTab = new TabPage();
			lNewTab.UseVisualStyleBackColor = true;
			lNewTab.Controls.Add(lLauncher);
			lNewTab.Text = "Demo";
			mGraphTabControl.TabPages.Add(lNewTab);
			mGraphTabControl.SelectedTab = lNewTab;
		}
		/// <summary>
		/// When the path is already open, selects the tab whose grid Name equals the path and
		/// returns. Otherwise it loads the file into a new GraphGrid; an IOException shows a
		/// message and adds no tab, while other exceptions propagate. A loaded file is recorded and
		/// the tab is titled with its file name, and a null path gives an Untitled tab.
		/// </summary>
		private void OpenGraph(string iFile)
		{
			if(iFile != null && mOpenFileNames.ContainsValue(iFile))
			{
				foreach(TabPage lPage in mGraphTabControl.TabPages)
				{
					if(lPage.Controls[0].Name.Equals(iFile))
					{
						mGraphTabControl.SelectedTab = lPage;
						break;
					}
				}
				Logger.Singleton.newLogEvent(Logger.eLogEventType.Info, iFile + " is already open",null);
				return;
			}
			
			GraphGrid lLauncher = new GraphGrid();
			try{
				lLauncher.SetGraph(iFile);
			}catch(IOException iE){
				MessageBox.Show(this, iE.Message,
				                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			lLauncher.Dock = DockStyle.Fill;
			lLauncher.SelectionChange += new Lassalle.Flow.AddFlow.SelectionChangeEventHandler(lPanel_SelectionChange);
			lLauncher.MouseDown += new MouseEventHandler(addFlow1_MouseDown);

			TabPage lNewTab = new TabPage();
			lNewTab.UseVisualStyleBackColor = true;
			lNewTab.Controls.Add(lLauncher);
			if(iFile != null)
			{
				lNewTab.Text = new FileInfo(iFile).Name;
				mOpenFileNames[lLauncher] = iFile;
			}else{
				lNewTab.Text = "Untitled";
			}
			mGraphTabControl.TabPages.Add(lNewTab);
			mGraphTabControl.SelectedTab = lNewTab;
		}

		/// <summary>
		/// Any selection change in a graph grid rebuilds the property grid.
		/// </summary>
		private void lPanel_SelectionChange(object sender, Lassalle.Flow.SelectionChangeArgs e)
		{
			FillPropertyGrid();
		}
		
		/// <summary>
		/// Path of each grid that was loaded from or saved to a file; grids without an entry are
		/// saved through Save As. Save As and OpenGraph check the values so that no two grids share
		/// a path.
		/// </summary>
		private Dictionary<GraphGrid, String> mOpenFileNames = new Dictionary<GraphGrid, String>();
		#endregion
		
		/// <summary>
		/// Adds one root category per selected DrawableNode, titled with its drawable name, so
		/// several selected nodes are listed one after another. Other selected items are skipped,
		/// and an empty selection leaves the grid blank.
		/// </summary>
		private void FillPropertyGrid()
		{
			if(!mIgnorePropertyGridUpdate)
			{
				GraphGrid lGrid = FrontmostGraph();
				if(lGrid != null)
				{
					mPropertyGrid.BeginUpdate();
					mPropertyGrid.Clear();
					for(int i=0;i<lGrid.SelectedItems.Count;i++)
					{
						DrawableNode lNode = lGrid.SelectedItems[i] as DrawableNode;
						if(lNode != null)
						{
							this.PopulatePropertyGrid(mPropertyGrid,
							                          lNode.Wrapped,
							                          lNode.Wrapped.DrawableName);
						}
					}
					mPropertyGrid.EndUpdate();
				}
			}
		}
		
		/// <summary>
		/// Every graph tab holds its GraphGrid as its first control; this cast depends on that.
		/// </summary>
		private GraphGrid FrontmostGraph()
		{
			if(mGraphTabControl.SelectedTab == null)
				return null;
			return (GraphGrid)mGraphTabControl.SelectedTab.Controls[0];
		}
	
		/// <summary>
		/// Switching tabs shows the newly selected graph's selection in the grid.
		/// </summary>
		private void mGraphTabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			FillPropertyGrid();
		}
		
		/// <summary>
		/// The index maps into mResolutionList, which PopulateResolutionModes keeps in step with
		/// the items.
		/// </summary>
		private void mResolutionComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Launcher.Singleton.SelectedResolution = mResolutionList[mResolutionComboBox.SelectedIndex];
		}

		/// <summary>
		/// Item 1 is Fullscreen; any other index means windowed.
		/// </summary>
		private void mFullscreenComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Launcher.Singleton.LaunchFullscreen = (mFullscreenComboBox.SelectedIndex == 1);
		}		

		/// <summary>
		/// With KeyPreview on, every key pressed in the form reaches this handler. When the
		/// launcher maps the key to a graph, that graph's tab is brought to the front.
		/// </summary>
		private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			Graph lGraph = Launcher.Singleton.ProcessHotkeyPress(e.KeyCode);
			if(lGraph != null)
			{
				foreach(System.Windows.Forms.TabPage lPage in this.mGraphTabControl.TabPages)
				{
					if(((GraphGrid)lPage.Controls[0]).Graph == lGraph)
					{
						mGraphTabControl.SelectedTab = lPage;
						break;
					}
				}
			}
		}

		public delegate void CloseDelegate();
	}
}
