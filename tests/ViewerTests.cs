/*
 * Opens small log files in the viewer's main window and checks the call tree, status text, menus,
 * find dialog and filters that result; a last test round-trips an exception through
 * BinaryFormatter. Each test writes its input to the temp folder and passes the path to Open,
 * which loads it as the command line would and pumps messages until the status reads "Loaded".
 * Status, View, Tree and Click find controls by type and by position, so they depend on the menu
 * order and on the second status item. Modal dialogs are handled by Forms timers whose ticks run
 * inside the dialog's own message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using COLTTViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ViewerTests
{
    /// <summary>
    /// Ten lines that load as 8 nodes: Calculate, Arguments, flag, GetProp, its error, Returns, hr
    /// and SetProp. Return lines add no node. GetProp has no return of its own, so the tests expect
    /// its error as its child and Returns as Calculate's next child.
    /// </summary>
    const string Log =
        "Unit <Mixer 1> : Call to ICapeUnit::Calculate()\n" +
        "Unit <Mixer 1> : Arguments: \n" +
        "   flag = 1\n" +
        "Material <Stream 1> : Call to ICapeThermoMaterial::GetProp()\n" +
        "Material <Stream 1> : Error ret 0x80004005 in GetProp\n" +
        "Unit <Mixer 1> : Returns: \n" +
        "   hr = 0\n" +
        "Unit <Mixer 1> : Return from ICapeUnit::Calculate\n" +
        "Material <Stream 2> : Call to ICapeThermoMaterial::SetProp()\n" +
        "Material <Stream 2> : Return from ICapeThermoMaterial::SetProp\n";

    // Opens the file the way the command line does and pumps messages until the tree is loaded.
    static MainWindow Open(string fileName, string text)
    {
        // With a Forms synchronization context, work posted back to this thread during the load
        // goes into its message queue, and the DoEvents loop below is what runs it.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        string path = Path.Combine(Path.GetTempPath(), fileName);
        File.WriteAllText(path, text);
        MainWindow main = new MainWindow();
        main.Show();
        main.ProcessCommandLine(new[] { path });
        // At most 1000 rounds of 10 ms, about ten seconds. If loading never finishes, the window
        // is still returned and the status assertions fail.
        for (int i = 0; i < 1000 && !Status(main).StartsWith("Loaded"); i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return main;
    }

    /// <summary>
    /// The second status item holds the load and filter text, such as "Loaded: 8 nodes" or "Showing
    /// 1 of 8 nodes".
    /// </summary>
    static string Status(MainWindow main) => main.Controls.OfType<StatusStrip>().Single().Items[1].Text;
    /// <summary>
    /// Single throws unless exactly one log view is open.
    /// </summary>
    static COLTTViewerView View(MainWindow main) => (COLTTViewerView)main.MdiChildren.Single();
    static TreeView Tree(MainWindow main) => View(main).Controls.OfType<TreeView>().Single();
    /// <summary>
    /// Menu and item indexes as the tests use them: 0,2 expand all, 0,3 collapse all, 1,0 next
    /// error, 1,1 find, 1,2 find next, 2,3 status bar.
    /// </summary>
    static void Click(MainWindow main, int menu, int item) => main.Menu.MenuItems[menu].MenuItems[item].PerformClick();

    [Fact]
    public void LogBecomesNestedCallsWithErrorsMarked()
    {
        using (MainWindow main = Open("viewer-load.log", Log))
        {
            Assert.Equal("Loaded: 8 nodes", Status(main));
            TreeNodeCollection roots = Tree(main).Nodes;
            Assert.Equal(2, roots.Count);
            TreeNode calculate = roots[0];
            Assert.Equal("Unit <Mixer 1> : Call to ICapeUnit::Calculate", calculate.Text);
            // Image 3 marks Calculate and GetProp, which hold children, and image 2 marks SetProp,
            // which has none. Image 0 marks the Arguments and Returns headers, 4 the value lines
            // under them, and 1 an error.
            Assert.Equal(3, calculate.ImageIndex);
            Assert.Equal(new[] { 0, 4, 3, 0, 4 }, calculate.Nodes.Cast<TreeNode>().Select(n => n.ImageIndex));
            Assert.Equal("   flag = 1", calculate.Nodes[1].Text);
            // The error hangs below GetProp, Calculate's third child, as that node's only child.
            TreeNode error = calculate.Nodes[2].Nodes.Cast<TreeNode>().Single();
            Assert.Equal(1, error.ImageIndex);
            Assert.Equal("Material <Stream 1> : Error ret 0x80004005 in GetProp", error.Text);
            Assert.Equal(2, roots[1].ImageIndex);
            Assert.Empty(roots[1].Nodes);
        }

        // A first call line that no pattern reads must not lose the rest of the file; a failed
        // read's message box is closed so that the test goes on.
        System.Windows.Forms.Timer dismiss = new System.Windows.Forms.Timer { Interval = 50 };
        // Every 50 ms the timer closes any modal form, so the box from the failed read does not
        // block Open's loop.
        dismiss.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
        dismiss.Start();
        // The log loads as 9 nodes with Calculate second. So the two unread lines give one root
        // ahead of the log, and the lines after them are still read.
        using (MainWindow main = Open("viewer-unread.log", "no pattern: Call to x()\nno pattern: Return from x\n" + Log))
        {
            // Stopped before the assertions so that it closes no later dialog.
            dismiss.Stop();
            Assert.Equal("Loaded: 9 nodes", Status(main));
            Assert.Equal("Unit <Mixer 1> : Call to ICapeUnit::Calculate", Tree(main).Nodes[1].Text);
        }
    }

    [Fact]
    public void OlgIsShownFromItsXml()
    {
        // One func with one arg and one error loads as 3 nodes. The func's text is built from
        // pmctype, object and name, the arg shows its name with image 6, and the error shows its
        // value with image 1.
        string xml = "<COLTTLogFile><func name=\"Calculate\" object=\"Mixer 1\" pmctype=\"Unit\">" +
                     "<arg name=\"T\" direc=\"out\"/><error value=\"bad\"/></func></COLTTLogFile>";
        using (MainWindow main = Open("viewer-load.olg", xml))
        {
            Assert.Equal("Loaded: 3 nodes", Status(main));
            TreeNode func = Tree(main).Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Unit <Mixer 1> : Call to Calculate", func.Text);
            Assert.Equal(3, func.ImageIndex);
            Assert.Equal(new[] { "T", "bad" }, func.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { 6, 1 }, func.Nodes.Cast<TreeNode>().Select(n => n.ImageIndex));
        }
    }

    [Fact]
    public void FindKeepsItsFlagsAndHistoryAndFindNextGoesOn()
    {
        using (MainWindow main = Open("viewer-find.log", Log))
        {
            TreeView tree = Tree(main);
            bool? historyMatchCase = null;
            int stage = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            // Stage 0 fills in the first Find and confirms it with case matching on. Stage 1 picks
            // the first history entry on the second Find, records whether Match case came back
            // checked, and cancels.
            timer.Tick += (s, e) =>
            {
                FindDialog dlg = Application.OpenForms.OfType<FindDialog>().FirstOrDefault();
                if (dlg == null)
                    return;
                if (stage == 0)
                {
                    dlg.FindText.Text = "ThermoMaterial";
                    dlg.cbMatchCase.Checked = true;
                    dlg.DialogResult = DialogResult.OK;
                }
                else
                {
                    dlg.FindText.SelectedIndex = 0;
                    historyMatchCase = dlg.cbMatchCase.Checked;
                    dlg.DialogResult = DialogResult.Cancel;
                }
                stage++;
            };
            timer.Start();
            Click(main, 1, 1);
            // Splitting on ':' leaves "GetProp" for the GetProp call's text, while the error line
            // would leave " Error ret 0x80004005 in GetProp". So this checks that the call node
            // was selected.
            Assert.Equal("GetProp", tree.SelectedNode.Text.Split(':').Last());
            Click(main, 1, 2);
            // Find next goes past GetProp to the following match, the SetProp call.
            Assert.Equal("SetProp", tree.SelectedNode.Text.Split(':').Last());
            Click(main, 1, 1);
            timer.Stop();
            Assert.True(historyMatchCase);

            COLTTViewerView view = View(main);
            // The three calls fit a second argument for case matching and a third for whole words.
            // Lower case fails when the second is true, the fragment "Thermo" fails when the third
            // is true, and the full lower-case name matches with case off.
            Assert.False(view.Search("thermomaterial", true, false));
            Assert.False(view.Search("Thermo", false, true));
            Assert.True(view.Search("icapethermomaterial", false, true));
            // SetProp was the last node selected, yet the match lands on GetProp, so the search
            // does not stop at the end of the tree.
            Assert.Equal("GetProp", tree.SelectedNode.Text.Split(':').Last());
        }
    }

    [Fact]
    public void NextErrorSelectsTheError()
    {
        using (MainWindow main = Open("viewer-error.log", Log))
        {
            Click(main, 1, 0);
            Assert.Equal("Material <Stream 1> : Error ret 0x80004005 in GetProp", Tree(main).SelectedNode.Text);
        }
    }

    [Fact]
    public void ExpandAllAndCollapseAll()
    {
        using (MainWindow main = Open("viewer-expand.log", Log))
        {
            // Taken before expanding: GetProp, the third child of Calculate.
            TreeNode getProp = Tree(main).Nodes[0].Nodes[2];
            Click(main, 0, 2);
            Assert.True(getProp.IsExpanded);
            Click(main, 0, 3);
            Assert.False(Tree(main).Nodes[0].IsExpanded);
        }
    }

    [Fact]
    public void ComponentFilterHidesUntickedCallsAndClearFiltersBringsThemBack()
    {
        using (MainWindow main = Open("viewer-filter.log", Log))
        {
            COLTTViewerView view = View(main);
            ToolStrip strip = view.Controls.OfType<ToolStrip>().Single();
            ToolStripDropDownButton component = strip.Items.OfType<ToolStripDropDownButton>().Single(b => b.Text == "Component");
            DataGridView grid = (DataGridView)((ToolStripControlHost)component.DropDown.Items[0]).Control;
            // Column 0 holds the tick and column 1 the name. The "Show All" row comes first, then
            // one row per component kind in log order.
            Assert.Equal(new object[] { "Show All", "Unit", "Material" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value));

            // Unticking "Show All" unticks every row, and ticking it ticks them all again.
            grid.Rows[0].Cells[0].Value = false;
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal(false, r.Cells[0].Value));
            grid.Rows[0].Cells[0].Value = true;
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal(true, r.Cells[0].Value));

            grid.Rows[1].Cells[0].Value = false;
            // Calling the close handler directly applies the ticks. With Unit hidden, Calculate
            // goes and GetProp goes with it, leaving only SetProp out of 8 nodes.
            view.OnPmcDropDownClosed(component, EventArgs.Empty);
            Assert.Equal("Showing 1 of 8 nodes", Status(main));
            Assert.Equal("Material <Stream 2> : Call to ICapeThermoMaterial::SetProp", Tree(main).Nodes.Cast<TreeNode>().Single().Text);

            strip.Items.OfType<ToolStripButton>().Single(b => b.Text == "Clear Filters").PerformClick();
            // Clear Filters reloads on the background worker, so messages are pumped until it
            // finishes.
            while (view.m_bgw.IsBusy)
                Application.DoEvents();
            Assert.Equal("Loaded: 8 nodes", Status(main));
            Assert.Equal(2, Tree(main).Nodes.Count);
            // The node must belong to the tree now on screen.
            Assert.Same(Tree(main), Tree(main).Nodes[1].TreeView);
            Assert.Equal(true, grid.Rows[1].Cells[0].Value);

            ToolStripDropDownButton method = strip.Items.OfType<ToolStripDropDownButton>().Single(b => b.Text == "Method");
            grid = (DataGridView)((ToolStripControlHost)method.DropDown.Items[0]).Control;
            grid.Rows[0].Cells[0].Value = false;
            // Only Calculate's method is left ticked. That shows Calculate with Arguments, flag,
            // Returns and hr, 5 nodes, while GetProp and its error are hidden.
            grid.Rows.Cast<DataGridViewRow>().Single(r => "ICapeUnit::Calculate".Equals(r.Cells[1].Value)).Cells[0].Value = true;
            view.OnMethodDropDownClosed(method, EventArgs.Empty);
            Assert.Equal("Showing 5 of 8 nodes", Status(main));
            Assert.Equal("Unit <Mixer 1> : Call to ICapeUnit::Calculate", Tree(main).Nodes.Cast<TreeNode>().Single().Text);
        }
    }

    [Fact]
    public void CloseAndWindowMenuAreThereOnlyWhileALogIsOpen()
    {
        // A window with no log open hides the Close item and the Window menu.
        using (MainWindow empty = new MainWindow())
        {
            Assert.False(empty.Menu.MenuItems[0].MenuItems[1].Visible);
            Assert.False(empty.Menu.MenuItems[2].Visible);
        }
        using (MainWindow main = Open("viewer-close.log", Log))
        {
            MenuItem close = main.Menu.MenuItems[0].MenuItems[1];
            MenuItem window = main.Menu.MenuItems[2];
            Assert.True(close.Visible);
            Assert.True(window.Visible);
            close.PerformClick();
            // Lets the close finish before the MDI children are checked.
            Application.DoEvents();
            Assert.Empty(main.MdiChildren);
            Assert.False(close.Visible);
            Assert.False(window.Visible);
        }
    }

    [Fact]
    public void StatusBarMenuItemTogglesTheStatusStrip()
    {
        using (MainWindow main = Open("viewer-status.log", Log))
        {
            // The status bar starts shown and checked, and each click flips both.
            MenuItem item = main.Menu.MenuItems[2].MenuItems[3];
            StatusStrip status = main.Controls.OfType<StatusStrip>().Single();
            item.PerformClick();
            Assert.False(status.Visible);
            Assert.False(item.Checked);
            item.PerformClick();
            Assert.True(status.Visible);
            Assert.True(item.Checked);
        }
    }

    [Fact]
    public void HandlerExceptionKeepsItsNestedExceptionThroughSerialization()
    {
        // Holds a primary and a nested exception. After the round trip the nested one must
        // survive, and ToString must show each under its own header.
        var thrown = new CrtImplementationDetails.ModuleLoadExceptionHandlerException("load failed",
            new InvalidOperationException("primary"), new ArgumentException("nested"));
        var formatter = new BinaryFormatter();
        var stream = new MemoryStream();
        formatter.Serialize(stream, thrown);
        stream.Position = 0;
        var copy = (CrtImplementationDetails.ModuleLoadExceptionHandlerException)formatter.Deserialize(stream);

        Assert.Equal("nested", copy.NestedException.Message);
        string text = copy.ToString();
        Assert.Contains("--- Start of primary exception ---\nSystem.InvalidOperationException: primary", text);
        Assert.Contains("--- Start of nested exception ---\nSystem.ArgumentException: nested", text);
    }
}
