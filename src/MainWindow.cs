/*
 * Runs the main window of a multi-document log viewer. Main builds the form and opens each
 * command-line path before the message loop starts. Every menu item is routed through one handler,
 * which picks a helper by comparing the sender and mostly acts on the active child view. New
 * documents receive the static parentWindow, and the public status methods report loading and
 * filter progress on the bottom strip. The Find dialog draws on past searches kept
 * most-recent-first in three parallel arrays.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using COLTTViewer;


/// <summary>
/// Displays the main window 
/// </summary>
partial class MainWindow : Form
{

    /// <summary>
    /// Set to the window under construction before InitializeComponent runs. CreateDocument and
    /// NewWindow pass it to each new document and view.
    /// </summary>
    public static MainWindow parentWindow = null;
    /// <summary>
    /// Reset to zero in the constructor and raised by one in CreateDocument. It is never lowered
    /// here, so it counts documents created rather than documents open.
    /// </summary>
    public static int documentCount = 0;

    // Required designer variable.
    private System.ComponentModel.Container components = null;

    // Printing related
    private System.Drawing.Printing.PrintDocument printDoc;

    #region Dialog Components
    /// <summary>
    /// Holds the help file path that HelpTopics later opens.
    /// </summary>
    private HelpProvider helpProvider1;
    #endregion

    #region Menu Components

    // File menu
    private MenuItem fileMenuItem;
    // Edit Menu
    private MenuItem viewMenuItem;
    // Help menu

    // Window menu
    private MenuItem windowMenuItem;


    private MenuItem helpMenuItem;

    private MenuItem openMenuItem;
    private MenuItem closeMenuItem;
    private MenuItem exitMenuItem;
    private MenuItem thickLineMenuItem;
    private MenuItem newWindowMenuItem;
    private MenuItem cascadeMenuItem;
    private MenuItem HtileMenuItem;
    private MenuItem VtileMenuItem;
    private MenuItem expandAllMenuItem;
    private MenuItem collapseAllMenuItem;
    private MenuItem nextErrorMenuItem;
    private MenuItem FindMenuItem;
    private MenuItem FindNextMenuItem;
    private MenuItem filterbarMenuItem;
    private MenuItem statusbarMenuItem;
    private MenuItem helpAboutMenuItem;
    private MenuItem helpTopicsMenuItem;
    private MenuItem helpUnmanagedStringMenuItem;
    private MenuItem penWidthMenuItem;
    private MenuItem line1MenuItem;
    private MenuItem line2MenuItem;
    private MenuItem line3MenuItem;

    #endregion

    #region Status Components
    /// <summary>
    /// Hidden or shown by the Status bar menu item, whose check mark follows this strip's
    /// visibility.
    /// </summary>
    private StatusStrip ProgressStrip;
    /// <summary>
    /// Its range is fixed at 0 to 100 during set-up. ProgressUpdate passes values through
    /// unchecked, so callers must stay in that range or ToolStripProgressBar throws.
    /// </summary>
    private ToolStripProgressBar tsProgressBar;
    private ToolStripStatusLabel tsStatusLabel;
    private ImageList imageList1;
    private MainMenu mainMenu;
    #endregion

    #region Caching console search strings
    /// <summary>
    /// These three arrays share one index. Slot 0 is the newest search, and m_iSearches counts the
    /// filled slots shown to the user.
    /// </summary>
    private string[] m_SearchStringList;
    private bool[] m_MatchCaseList;
    private bool[] m_MatchWordsList;
    private int m_iSearches;
    private int m_iSavedSearchCapacity;
    #endregion

    /// <summary>
    /// Windows Forms needs a single-threaded apartment for the file and help dialogs it opens.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        MainWindow mainWindow = new MainWindow();
        // Each argument is one file path. They are opened in order, before Application.Run shows
        // the window.
        mainWindow.ProcessCommandLine(args);
        Application.Run(mainWindow);
    }

    #region Constructor
    public MainWindow()
    {
        parentWindow = this;
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();
        documentCount = 0;
        // The Window menu and Close item stay hidden until CreateDocument brings in the first
        // document.
        DisableItems();
    }
    #endregion
    #region Dispose Code
    /// <summary>
    /// When disposing is true, base disposal runs in a finally block, so it still happens if
    /// Destructor throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                Destructor();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }

    /// <summary>
    /// Member function for Disposal
    /// </summary>
    void Destructor()
    {
    }
    #endregion

    #region Public Windows Update Routines
    public void DisableItems()
    {
        windowMenuItem.Visible = false;
        closeMenuItem.Visible = false;
    }

    public void EnableItems()
    {
        windowMenuItem.Visible = true;
        closeMenuItem.Visible = true;
    }


    // Report the current load location
    public void StatusUpdate(string label)
    {
        tsStatusLabel.Text = label;
    }

    public void ProgressUpdate(int WorkDone)
    {
        tsProgressBar.Value = WorkDone;
    }

    /// <summary>
    /// WorkDone appears only in the text, so 250 gives "Loaded: 250 nodes". The bar is then emptied
    /// and disabled until the next ProgressStarting call.
    /// </summary>
    public void ProgressComplete(int WorkDone)
    {
        StatusUpdate(String.Format("Loaded: {0} nodes", WorkDone));
        ProgressUpdate(0);
        tsProgressBar.Enabled = false;
    }
    public void ProgressStarting()
    {
        StatusUpdate("Loading: ");
        tsProgressBar.Enabled = true;
    }

    /// <summary>
    /// For example, 12 and 300 produce "Showing 12 of 300 nodes".
    /// </summary>
    public void ReportFilterProgress(int InFilter, int Total)
    {
        StatusUpdate(String.Format("Showing {0} of {1} nodes", InFilter, Total));
    }



    #endregion

    #region Initialization

    /// <summary>
    /// This method is called to check the command line and open any files specified.
    /// </summary>
    /// <param name="args"></param>
    public void ProcessCommandLine(string[] args)
    {
        int count = 0;
        while (count < args.Length)
        {
            OpenDocument(args[count]);
            count++;
        }
    }
    #endregion

    //////////////////////////////
    // Window Initialization Routines

    #region Window Initialization
    /// <summary>
    /// Designer support - do not modify
    /// </summary>
    /// 
    void InitializeComponent()
    {
        components = new System.ComponentModel.Container();

        // Printing initialization
        printDoc = new System.Drawing.Printing.PrintDocument();

        printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.COLTTViewerPrintPage);

        // Size of the client area
        AutoScaleBaseSize = new Size(5, 13);

        Text = string.Format("COLTT Viewer {0}-bit", "64");
        IsMdiContainer = true;

        Menu = this.mainMenu;

        ClientSize = new Size(600, 400);

        helpProvider1 = new HelpProvider();
      
        helpProvider1.HelpNamespace = "Help\\COLTTViewer.chm";
        helpProvider1.SetShowHelp(this, true);
        #region Menu Set Up
        //////////////////////////////
        // Menu set up

        // File submenu
        openMenuItem = new MenuItem("&Open", new EventHandler(this.MenuItemHandler));
        // omit saveMenuItem
        closeMenuItem = new MenuItem("&Close", new EventHandler(this.MenuItemHandler));
        expandAllMenuItem = new MenuItem("Expand &All", new EventHandler(this.MenuItemHandler));
        collapseAllMenuItem = new MenuItem("Collapse &All", new EventHandler(this.MenuItemHandler));
        // omit pageMenuItem
        // omit printMenuItem
        line3MenuItem = new MenuItem("-");
        exitMenuItem = new MenuItem("E&xit", new EventHandler(this.MenuItemHandler));
        fileMenuItem = new MenuItem("&File", new MenuItem[] { openMenuItem, closeMenuItem, expandAllMenuItem, collapseAllMenuItem, line3MenuItem, exitMenuItem });
        filterbarMenuItem = new MenuItem("Show Filters", new EventHandler(this.MenuItemHandler));

        // View menu
        nextErrorMenuItem = new MenuItem("Next Error", new EventHandler(this.MenuItemHandler), Shortcut.F4);
        FindMenuItem = new MenuItem("Find...", new EventHandler(this.MenuItemHandler), Shortcut.CtrlF);
        FindNextMenuItem = new MenuItem("Find Next", new EventHandler(this.MenuItemHandler), Shortcut.F3);
        viewMenuItem = new MenuItem("Search", new MenuItem[] { nextErrorMenuItem, FindMenuItem, FindNextMenuItem});

        // Window submenu
        cascadeMenuItem = new MenuItem("Cascade", new EventHandler(this.MenuItemHandler));
        HtileMenuItem = new MenuItem("Tile Horizontal", new EventHandler(this.MenuItemHandler));
        VtileMenuItem = new MenuItem("Tile Vertical", new EventHandler(this.MenuItemHandler));
        statusbarMenuItem = new MenuItem("Status bar", new EventHandler(this.MenuItemHandler));
        statusbarMenuItem.Checked = true;
        windowMenuItem = new MenuItem("Window", new MenuItem[] { cascadeMenuItem, HtileMenuItem, VtileMenuItem, statusbarMenuItem });

        // Help submenu
        helpTopicsMenuItem = new MenuItem("Help Topics", new EventHandler(this.MenuItemHandler), Shortcut.F1);
        helpAboutMenuItem = new MenuItem("About COLTT Viewer", new EventHandler(this.MenuItemHandler));
        helpMenuItem = new MenuItem("Help", new MenuItem[] { helpTopicsMenuItem, helpAboutMenuItem });


        // Main menu
        mainMenu = new MainMenu(new MenuItem[] { fileMenuItem, viewMenuItem, windowMenuItem, helpMenuItem });
        Menu = mainMenu;
        #endregion

        ProgressStrip = new System.Windows.Forms.StatusStrip();
        tsProgressBar = new ToolStripProgressBar();

        tsProgressBar.Minimum = 0;
        tsProgressBar.Maximum = 100;
        tsProgressBar.Enabled = false;

        tsStatusLabel = new ToolStripStatusLabel();

        ProgressStrip.Items.Add(this.tsProgressBar);
        ProgressStrip.Items.Add(this.tsStatusLabel);

        this.Controls.Add(this.ProgressStrip);

        #region Find caching initialization 

        m_iSavedSearchCapacity = 10;
        m_SearchStringList = new string[m_iSavedSearchCapacity];
        m_MatchCaseList = new bool[m_iSavedSearchCapacity];
        m_MatchWordsList = new bool[m_iSavedSearchCapacity];
        m_iSearches = 0;

        #endregion

        // Add the default background 
        Assembly myAssembly = Assembly.GetAssembly(this.GetType());
        Bitmap image = (Bitmap)new System.Resources.ResourceManager("COLTTViewer.COLTTViewer", myAssembly).GetObject("fenrinix");
        image.MakeTransparent(Color.White);
        this.BackgroundImage = image;
        this.BackgroundImageLayout = ImageLayout.Center;
        //
        // Temporary - set background color same as default image
        //
        BackColor = System.Drawing.Color.White;
    }

    #endregion

    //////////////////////////////
    // Event Handlers & handler support


    #region Toolbar and Menu item handlers

    private void MenuItemHandler(System.Object sender, System.EventArgs e)
    {

        // Menu items are compared by reference through Equals. Only the first matching branch
        // runs, and a sender with no branch does nothing.
        if (sender.Equals(openMenuItem))
        {
            Open();
        }
        else if (sender.Equals(helpAboutMenuItem))
        {
            AboutHelp();
        }
        else if (sender.Equals(exitMenuItem))
        {
            Exit();
        }
        else if (sender.Equals(closeMenuItem))
        {
            CloseView();
        }
        else if (sender.Equals(HtileMenuItem))
        {
            TileHorizontal();
        }
        else if (sender.Equals(VtileMenuItem))
        {
            TileVertical();
        }
        else if (sender.Equals(cascadeMenuItem))
        {
            Cascade();
        }
        else if (sender.Equals(expandAllMenuItem))
        {
            ExpandAll();
        }
        else if (sender.Equals(collapseAllMenuItem))
        {
            CollapseAll();
        }
        else if (sender.Equals(newWindowMenuItem))
        {
            NewWindow();
        }
        else if (sender.Equals(helpTopicsMenuItem))
        {
            HelpTopics();
        }
        else if (sender.Equals(nextErrorMenuItem))
        {
            DisplayNextError();
        }
        else if (sender.Equals(FindMenuItem))
        {
            ShowFindDialog();
        }
        else if (sender.Equals(FindNextMenuItem))
        {
            FindNext();
        }
        else if (sender.Equals(filterbarMenuItem))
        {
        }
        else if (sender.Equals(statusbarMenuItem))
        {
            // Flips the strip's visibility, then copies the new state to the check mark so the two
            // never disagree.
            ProgressStrip.Visible = !ProgressStrip.Visible;
            statusbarMenuItem.Checked = ProgressStrip.Visible;
        }
    }

    #endregion
    #region Menu Helper Functions
    #endregion
    private void AboutHelp()
    {
        MessageBox.Show("COLTT Log file Viewer 2.4.0", "About COLTTViewer");
    }


    private void HelpTopics()
    {
        Help.ShowHelp(this, helpProvider1.HelpNamespace);
    }
    #region Print Handling

    /// <summary>
    /// Any exception from printing is shown as text in a message box and is not passed on.
    /// </summary>
    private void Print()
    {
        try
        {
            printDoc.Print();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.ToString());
        }
    }


    private void COLTTViewerPrintPage(System.Object sender,
    System.Drawing.Printing.PrintPageEventArgs ev)
    {
    }

    private void PrintPreview()
    {
        try
        {
            PrintPreviewDialog printpreviewDlg = new PrintPreviewDialog();
            printpreviewDlg.Document = printDoc;
            printpreviewDlg.Size = new Size(600, 329);
            printpreviewDlg.ShowDialog();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.ToString());
        }
    }

    #endregion

    //  
    // File Handling 
    // 

    #region File handling routines

    private void Exit()
    {
        // Works on a snapshot of the child array, so closing forms during the loop does not change
        // the array being walked.
        Form[] mdiChildren = MdiChildren;
        int count = 0;
        while (count < mdiChildren.Length)
        {
            mdiChildren[count].Close();
            count++;
        }
        Application.Exit();
    }

    /// <summary>
    /// Has no null check, so this throws when no child window is active.
    /// </summary>
    private void CloseView()
    {
        ActiveMdiChild.Close();
    }

    private void TileHorizontal()
    {
        LayoutMdi(MdiLayout.TileHorizontal);
    }

    private void TileVertical()
    {
        LayoutMdi(MdiLayout.TileVertical);
    }

    private void Cascade()
    {
        LayoutMdi(MdiLayout.Cascade);
    }

    private void ExpandAll()
    {
        // A missing active child, or one that is not a COLTTViewerView, makes this a no-op; the
        // same holds for CollapseAll, DisplayNextError and FindNext.
        COLTTViewerView theView = ActiveMdiChild as COLTTViewerView;
        if (theView != null)
            theView.ExpandAll();
    }

    private void CollapseAll()
    {
        COLTTViewerView theView = ActiveMdiChild as COLTTViewerView;
        if (theView != null)
            theView.CollapseAll();
    }

    private void Open()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        // The two filter entries match the two extensions that OpenDocument accepts.
        openFileDialog.Filter = "COLTT logs (*.log)|*.log|OATS logs|*.olg";
        openFileDialog.FileName = "";
        openFileDialog.DefaultExt = ".log"; // Default file extension
        openFileDialog.CheckFileExists = true; // Check to see that it exists
        openFileDialog.CheckPathExists = true; // Check that the path exists
        if (openFileDialog.ShowDialog() == DialogResult.OK)
            OpenDocument(openFileDialog.FileName);
    }


    private void Save()
    {
        try
        {
            COLTTViewerView v = ActiveMdiChild as COLTTViewerView;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "COLTTViewer Files (*.log)|*.log|All Files (*.*)|*.*";
            saveFileDialog1.DefaultExt = ".log";
            saveFileDialog1.FileName = "CAPE-OPEN.log";
            // The dialog is shown even with no active view, but saving happens only when the user
            // confirms and a view exists.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK
              && v != null)
            {
                v.GetDocument().SaveDocument(saveFileDialog1.FileName);
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.ToString());
        }
    }

    #endregion

    private void New()
    {
        CreateDocument();
    }


    private void NewWindow()
    {
        // The new view shares the active view's document rather than copying it. Adding it to
        // viewList lets that document reach every view showing it.
        COLTTViewerView newView = new COLTTViewerView(((COLTTViewerView)ActiveMdiChild).GetDocument(), parentWindow);
        newView.GetDocument().viewList.Add(newView);
        newView.Show();
    }

    private void DisplayNextError()
    {
        COLTTViewerView v = ActiveMdiChild as COLTTViewerView;
        if (v != null)
            v.DisplayNextError();
    }

    private void ShowFindDialog()
    {
        FindDialog dlg = new FindDialog();

        // Populate dialog with prior search strings
        for (int i = 0; i < m_iSearches; i++)
        {
            // Prior searches are added newest first, so each combo index equals an index into the
            // three arrays.
            string prior = m_SearchStringList[i];
            if (prior == null) break;
            dlg.FindText.Items.Add(prior);
        }

        // Picking a saved entry restores the case and whole-word flags that were stored with it.
        dlg.FindText.SelectedValueChanged += this.SavedSearchSelected;

        dlg.cbMatchCase.Checked = false;
        dlg.cbWholeWords.Checked = false;
        dlg.ActiveControl = dlg.FindText;
        //	Default is not to incremental
        //	Prompt the user for search string
        if (dlg.ShowDialog() == DialogResult.OK)
        {
            if (dlg.FindText.Text.Length > 0)
            {
                // The search is recorded before it runs, so strings that find nothing are still
                // remembered.
                RecordSearch(dlg.FindText.Text, dlg.cbMatchCase.Checked, dlg.cbWholeWords.Checked);
                COLTTViewerView v = ActiveMdiChild as COLTTViewerView;
                if (v != null && !v.Search(dlg.FindText.Text, dlg.cbMatchCase.Checked, dlg.cbWholeWords.Checked))
                {
                    MessageBox.Show("No matches found.", "", MessageBoxButtons.OK);
                }
            }
            else
            {
                MessageBox.Show("Nothing to search for...", "", MessageBoxButtons.OK);
            }
        }
        // The dialog is disposed explicitly because ShowDialog does not dispose it on close.
        dlg.Dispose();
    }

    private void SavedSearchSelected(object sender, EventArgs e)
    {
        ComboBox findText = (ComboBox)sender;
        FindDialog dlg = (FindDialog)findText.FindForm();
        if (findText.SelectedIndex >= 0)
        {
            // This relies on the combo holding only the saved strings in array order; typed text
            // gives SelectedIndex -1, which the check above skips.
            dlg.cbMatchCase.Checked = m_MatchCaseList[findText.SelectedIndex];
            dlg.cbWholeWords.Checked = m_MatchWordsList[findText.SelectedIndex];
        }
    }

    private void FindNext()
    {
        COLTTViewerView v = ActiveMdiChild as COLTTViewerView;
        if (v != null)
        {
            // When the view has no search to continue, this opens the Find dialog to start one.
            if (v.CanFindNext())
            {
                if (!v.FindNext())
                {
                    MessageBox.Show("No more matches found.", "", MessageBoxButtons.OK);
                }
            }
            else
            {
                ShowFindDialog(); // Initial search
            }
        }
    }

    // Called by the search dialog whenever the user executes a search to record
    // the search information for later redisplay 
    //
    // If current search string is already recorded - only update its flags
    // Place up to m_iSavedSearchCapacity most recent searches in the list.
    private void RecordSearch(string s, bool bMatchCase, bool bMatchWords)
    {
        int i;
        for (i = 0; i < m_iSearches; i++)
        {
            // Matching ignores case, so "Error" updates the flags of a saved "error". A repeat
            // keeps its slot and is not moved to the front.
            if (m_SearchStringList[i].Equals(s, StringComparison.OrdinalIgnoreCase))
            {
                // Already there, only change associated case & word flags
                m_MatchCaseList[i] = bMatchCase;
                m_MatchWordsList[i] = bMatchWords;
                return;
            }
        }

        // Shuffle array down one slot, dropping the oldest
        for (i = m_iSearches; i > 0; i--)
        {
            // Each entry moves up one slot, starting from the slot just past the count. With
            // m_iSearches at 3, slots 0-2 move to 1-3, freeing slot 0.
            m_SearchStringList[i] = m_SearchStringList[i - 1];
            m_MatchCaseList[i] = m_MatchCaseList[i - 1];
            m_MatchWordsList[i] = m_MatchWordsList[i - 1];
        }

        // Record current search as most recent
        m_SearchStringList[0] = s;
        m_MatchCaseList[0] = bMatchCase;
        // The count stops at capacity minus one, which is 9. Once full, slot 9 is overwritten on
        // each shift but lies past the count, so at most nine searches are offered.
        m_MatchWordsList[0] = bMatchWords;

        // Increment m_iSearches up to capacity - 1
        if (m_iSearches < m_iSavedSearchCapacity - 1)
            m_iSearches++;
    }

    /// <summary>
    /// Called by File Open command to update the main display
    /// </summary>
    /// <param name="s"></param>
    private void OpenDocument(string s)
    {
        // The extension decides the loader, ignoring case, so "RUN.LOG" opens as a COLTT log. For
        // any other extension nothing is created, and the status stays at "Loading: " with the bar
        // enabled.
        ProgressStarting();
        if (s.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
        {
            COLTTViewerDoc d = CreateDocument();
            ProgressStarting();
            d.OpenCOLTTDocument(s);
        }
        else if (s.EndsWith(".olg", StringComparison.OrdinalIgnoreCase))
        {
            CreateDocument().OpenOATSDocument(s);
        }
        else
        {
            MessageBox.Show("Unexpected file format", "COLTTViewer", MessageBoxButtons.OK);
        }
    }

    private COLTTViewerDoc CreateDocument()
    {
        // Checking the active child before the document is made means the menu items are
        // re-enabled only when no child window is open.
        if (ActiveMdiChild == null) EnableItems();
        COLTTViewerDoc d = new COLTTViewerDoc(parentWindow);
        documentCount++;
        return d;
    }

    #region Filter Code

    #endregion
}
