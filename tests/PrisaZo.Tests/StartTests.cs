/*
 * Two xUnit tests that load scenes from the program's assembly and then open the main window. The
 * first checks that each concrete, attributed drawable type with a public parameterless
 * constructor is registered by full name, and that sample types land in the right category lists.
 * It then reads private fields of the form to check the component tree groups, the media tree
 * roots and the first graph tab. The second puts a script named xdg-open first on PATH, so each
 * help item click appends the requested address to a file, then checks one distinct page per item.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PrisaZo.Controller;
using PrisaZo.Gui;
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes.Controllers;
using Xunit;

namespace PrisaZo.Tests
{
    public class StartTests : ProgramTest
    {
        [Fact]
        public void LoadedScenesFillTheCategoriesAndTheMainWindowShowsTreesAndDemoGraph()
        {
            Assembly lProgram = typeof(MainForm).Assembly;
            SceneManager.Singleton.LoadScenesFromAssembly(lProgram);

            // The filter mirrors what registration must cover: non-abstract ADrawable subclasses
            // with SceneInfoAttribute declared on the type itself (inherit is false) and a public
            // parameterless constructor.
            foreach (Type lType in lProgram.GetTypes().Where(t => t.IsSubclassOf(typeof(ADrawable)) && !t.IsAbstract
                     && t.GetCustomAttributes(typeof(SceneInfoAttribute), false).Length > 0 && t.GetConstructor(Type.EmptyTypes) != null))
            {
                Assert.True(SceneManager.Singleton.Map.ContainsKey(lType.FullName), lType.FullName);
            }
            Assert.Contains(SceneManager.Singleton.Map["PrisaZo.Scenes.Effects.Wave"], SceneManager.Singleton.Effects);
            Assert.Contains(SceneManager.Singleton.Map["PrisaZo.Scenes.Transitions.FadeTransition"], SceneManager.Singleton.Transitions);
            Assert.Contains(SceneManager.Singleton.Map["PrisaZo.Scenes.CoreScenes.MetaBallsSingle"], SceneManager.Singleton.Scenes);
            // DebugOverlay must be in the map yet kept out of the scene list.
            Assert.DoesNotContain(SceneManager.Singleton.Map["PrisaZo.Scenes.Overlays.DebugOverlay"], SceneManager.Singleton.Scenes);

            using (MainForm lForm = new MainForm())
            {
                lForm.Show();
                // DoEvents lets the shown form handle pending messages so the trees and tabs are
                // filled before they are read.
                Application.DoEvents();

                TreeView lComponents = Helpers.Field<TreeView>(lForm, "mComponentTree");
                // Group names come from the second level, the children of each root node.
                string[] lGroups = lComponents.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Select(n => n.Text).ToArray();
                Assert.Contains("Effects", lGroups);
                Assert.Contains("Transitions", lGroups);
                Assert.Contains("Scene controller", lGroups);

                TreeView lMedia = Helpers.Field<TreeView>(lForm, "mMediaTree");
                Assert.Equal(new[] { "Textures", "Logos", "Videos", "Live Devices" }, lMedia.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());

                TabControl lGraphs = Helpers.Field<TabControl>(lForm, "mGraphTabControl");
                Assert.Equal("Demo", lGraphs.TabPages[0].Text);
                GraphGrid lDemo = (GraphGrid)lGraphs.TabPages[0].Controls[0];
                Assert.IsType<SimpleController>(lDemo.Graph.Root.Target);
                // Only pins and drawable nodes are counted, so other node kinds in the demo graph
                // do not change the expected two.
                Assert.Equal(2, lDemo.Nodes.Cast<Lassalle.Flow.Node>().Count(n => n is BasePin || n is DrawableNode));
                Helpers.CloseMainWindow(lForm);
            }
        }

        [Fact]
        public void EachHelpMenuItemOpensItsPageInTheBrowser()
        {
            SceneManager.Singleton.LoadScenesFromAssembly(typeof(MainForm).Assembly);
            using (MainForm lForm = new MainForm())
            {
                lForm.Show();
                Application.DoEvents();
                // A browser that writes down the addresses it is asked to open.
                string lBrowser = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prisazo-browser");
                string lOpened = System.IO.Path.Combine(lBrowser, "opened");
                System.IO.Directory.CreateDirectory(lBrowser);
                // Each call of the script writes its arguments as one line, and the file is
                // deleted first so the count starts at zero.
                System.IO.File.WriteAllText(System.IO.Path.Combine(lBrowser, "xdg-open"), "#!/bin/sh\necho \"$*\" >> '" + lOpened + "'\n");
                Helpers.Shell("chmod +x '" + lBrowser + "/xdg-open'; rm -f '" + lOpened + "'");
                string lPath = Environment.GetEnvironmentVariable("PATH");
                // Prepending with a colon makes this script win over any real xdg-open on the
                // search path.
                Environment.SetEnvironmentVariable("PATH", lBrowser + ":" + lPath);
                try
                {
                    // Separators have the text "-" and are skipped, so each remaining item should
                    // open exactly one page.
                    MenuItem[] lItems = Helpers.Field<MenuItem>(lForm, "mHelpMenu").MenuItems.Cast<MenuItem>().Where(i => i.Text != "-").ToArray();
                    foreach (MenuItem lItem in lItems)
                        lItem.PerformClick();
                    Func<string[]> lPages = () => System.IO.File.Exists(lOpened) ? System.IO.File.ReadAllLines(lOpened) : new string[0];
                    // The browser runs as a separate process, so the file is polled until the line
                    // count matches.
                    Assert.True(OutputTests.WaitFor(() => lPages().Length == lItems.Length), "pages opened: " + lPages().Length);
                    Assert.Equal(lItems.Length, lPages().Distinct().Count());
                    Assert.All(lPages(), a => Assert.StartsWith("http://www.visuals-editor.example", a));
                }
                finally
                {
                    // PATH is restored in finally so a failed assertion does not leave the fake
                    // browser active for later tests.
                    Environment.SetEnvironmentVariable("PATH", lPath);
                    Helpers.CloseMainWindow(lForm);
                }
            }
        }
    }
}
