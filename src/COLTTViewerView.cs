/*
 * Shows a log document as a tree in an MDI child window and lets the user filter it, search it and
 * step through its errors. MapXmltoTreeView starts a shared BackgroundWorker that turns the XML
 * elements under the root into TreeNodes inside a detached holder node. Each node is tagged with a
 * FilterInfo, and its component, name and method values are recorded in parallel string and state
 * lists whose index 0 is "Show All". On completion the nodes move into COLTTLogTree, the filter
 * grids are filled and the filter strip appears. Ticking grid rows marks states as pending;
 * closing a drop-down with pending changes rebuilds FilteredTree from the passing nodes and swaps
 * it in, and Clear Filters swaps the full tree back. DisplayedTree and m_ActiveErrorList are set
 * together to whichever tree was last swapped in, and search and next-error work on them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Resources;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using COLTTViewer;

/////////////////////////////////////////////////////////////////////////////
// COLTTViewerView

internal partial class COLTTViewerView : System.Windows.Forms.Form
{
    private System.ComponentModel.Container    components;
    
    /// <summary>
    /// Each value is both a bit position in FilterInfo.myActiveFilters and an index into
    /// FilterInfo.myFilters; COM, the last value, sizes that array to six slots.
    /// </summary>
    private enum filter
    {
        pmc,
        name,
        method,
        other,
        info,
        COM
    }
    
    /// <summary>
    /// Per-node filter data kept in the Tag of every node built from the XML. The two sbyte masks
    /// hold one bit per filter or nodeType value; the highest bit used is 1 &lt;&lt; 5 = 32, which
    /// fits in an sbyte.
    /// </summary>
    class FilterInfo : IDisposable
    {
        public TreeNodeCollection    myTreeCollection;
        public int                   myTreeCollectionIndex;                                    
        /// <summary>
        /// Index of this node's value in each filter's string list. 0 means no value was recorded,
        /// since index 0 of every list is "Show All" and RecordFilterEntry never returns 0 for a
        /// log value once that entry exists.
        /// </summary>
        public int[]                 myFilters;
        /// <summary>
        /// Bit n set means filter n last excluded this node; ApplyFilter copies the node into the
        /// filtered tree only when no bit is set.
        /// </summary>
        public sbyte                 myActiveFilters;
        /// <summary>
        /// Bits from nodeType, set while mapping; ApplyFilter checks the error bit to rebuild the
        /// filtered error list.
        /// </summary>
        public sbyte                 myNodeTypes;
        
        public FilterInfo()
        {
            myFilters = new int[(int)filter.COM+1];
            myActiveFilters = 0;
            myTreeCollection = null;
            myTreeCollectionIndex = -1;
            myNodeTypes = 0;
        }
        
        public void SetFilterOn(filter eFilter)
        {
            // Example: SetFilterOn(filter.method) ORs in 1 << 2 = 4.
            myActiveFilters |= (sbyte)(1 << (int)eFilter);
        }
        
        public void SetFilterOff(filter eFilter)
        {
            // Clears only this filter's bit and leaves bits set by other filters, so filters
            // applied one after another combine.
            myActiveFilters &= (sbyte)~(1 << (int)eFilter);
        }
        
        public int FilterIsActive(filter eFilter)
        {
            // Returns the masked bit, not 0 or 1: for filter.info it is 16 when set, so callers
            // test for nonzero.
            return (sbyte)(myActiveFilters & (1 << (int)eFilter));
        }
        
        public bool IsFiltered()
        {
            if (myActiveFilters == 0)
                return false;
            return true;
        }
        
        public void SetNodeType(nodeType eNode)
        {
            myNodeTypes |= (sbyte)(1 << (int)eNode);
        }
        
        public void UnsetNodeType(nodeType eNode)
        {
            myNodeTypes &= (sbyte)~(1 << (int)eNode);
        }
        
        public int IsNodeOfType(nodeType eNode)
        {
            // Same nonzero convention, e.g. 4 for an error node; ApplyFilter tests it with > 0.
            return (sbyte)(myNodeTypes & (1 << (int)eNode));
        }
    
        #region IDISPOSABLE interface implementation
        protected virtual void Dispose(bool fDisposing) 
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    
    /// <summary>
    /// Holder for a node and an array of children; Add replaces tn with a new node labeled by the
    /// argument and returns that node.
    /// </summary>
    class bgwUserState : IDisposable
    {
        public TreeNode[] tnChildren;
        public TreeNode tn;
        
        public bgwUserState()
        {
            tn = null;
            tnChildren = null;
        }
        
        public TreeNode Add(string label)
        {
            tn = new TreeNode(label);
            return tn;
        }
        
        #region IDISPOSABLE interface implementation
        protected virtual void Dispose(bool fDisposing) 
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    
    /// <summary>
    /// Bit positions for FilterInfo.myNodeTypes, one per XML element kind set in MapXmltoTreeView,
    /// plus COMinfo.
    /// </summary>
    enum nodeType
    {
        func,
        info,
        error,
        argval,
        arg,
        COMinfo
    }

    private COLTTViewerDoc           myDoc;
    private MainWindow                  mainWin;
    /// <summary>
    /// Error nodes of COLTTLogTree in document order, filled while mapping.
    /// </summary>
    private List<TreeNode>    m_ErrorList;
    /// <summary>
    /// Copies of the error nodes that made it into FilteredTree, rebuilt on each ApplyFilter.
    /// </summary>
    private List<TreeNode>    m_FilteredErrorList;
    /// <summary>
    /// Points at one of the two lists above, matching DisplayedTree; DisplayNextError indexes into
    /// it.
    /// </summary>
    private List<TreeNode>    m_ActiveErrorList;
    
    /// <summary>
    /// Index in m_ActiveErrorList of the last error shown; -1 means the next call starts at the
    /// first error.
    /// </summary>
    private int                         m_iCurrentError;
    
    private Dictionary<string, bool> m_Filter;
    /// <summary>
    /// Last search hit. While it is non-null, Search passes over nodes until it reaches this one,
    /// so FindNext resumes after it.
    /// </summary>
    private TreeNode              m_tnCurrent;
    private bool                        m_bMatchCase;
    private bool                        m_bMatchWords;
    private String                      m_sSearchText;
    /// <summary>
    /// Null until Search builds a pattern, which is what CanFindNext reports.
    /// </summary>
    private Regex                       m_rSearchEx;
    
    /// <summary>
    /// Count of TreeNodes created while mapping; reported to the main window as the progress total.
    /// </summary>
    private int m_iWorkDone;
    /// <summary>
    /// Expected node count passed to MapXmltoTreeView, paired with m_iInFilter when filter progress
    /// is reported.
    /// </summary>
    private int m_iWorkToBeDone;
    /// <summary>
    /// Nodes copied into FilteredTree by the last ApplyFilter.
    /// </summary>
    private int m_iInFilter;
    
# region Components for the filter strip
    private ToolStripPanel     filterStripPanel;
    private ToolStrip          filterStrip;
    private DataGridView       pmcFilterList;
    private DataGridView       nameFilterList;
    private DataGridView       methodFilterList;
    private DataGridView       otherFilterList;
    private ToolStripDropDownButton pmcFilter;            
    private ToolStripDropDown       pmcFilterDD;     
    private ToolStripControlHost    pmcFilterHostCtl;
    private ToolStripDropDownButton nameFilter;            
    private ToolStripDropDown       nameFilterDD;     
    private ToolStripControlHost    nameFilterHostCtl;
    private ToolStripDropDownButton methodFilter;    
    private ToolStripDropDown       methodFilterDD;     
    private ToolStripControlHost    methodFilterHostCtl;
    private ToolStripDropDownButton otherFilter;    
    private ToolStripDropDown       otherFilterDD;     
    private ToolStripControlHost    otherFilterHostCtl;
    private CheckedListBox    pmcChoicesList;
    private CheckedListBox    nameChoicesList;
    private CheckedListBox    methodChoicesList;
    private CheckedListBox    otherChoicesList;
    
    private ToolStripLabel FilterLabel;
    private ToolStripLabel AndLabel1;
    private ToolStripLabel AndLabel2;
    private ToolStripLabel AndLabel3;
    private ToolStripButton     bnClearFilters;
        
    /// <summary>
    /// FilterEntry lists; RecordMethodsFilterEntry appends to m_methodFilterList.
    /// </summary>
    private List<FilterEntry>     m_pmcFilterList;
    private List<FilterEntry>     m_methodFilterList;
    private List<FilterEntry>     m_nameFilterList;   
    private List<FilterEntry>     m_otherFilterList;   
    /// <summary>
    /// Distinct values per filter, compared without regard to case. Index 0 is "Show All", and each
    /// row of the matching grid shows the entry at the same index.
    /// </summary>
    private ArrayList           m_FilterPMCs;
    private ArrayList           m_FilterNames;       
    private ArrayList           m_FilterMethods;
    private ArrayList           m_FilterOthers;
    /// <summary>
    /// A filterstate for each entry, parallel to the list above (same length, same index). New
    /// entries start checked; the new* states mark ticks not yet applied.
    /// </summary>
    private ArrayList           m_FilterPMCsChkd;
    private ArrayList           m_FilterNamesChkd;
    private ArrayList           m_FilterMethodsChkd;
    private ArrayList           m_FilterOthersChkd;

    /// <summary>
    /// Icons are added in an order that gives the ImageIndex values used by MapXmltoTreeView: 0
    /// info, 1 error, 2 function, 3 a node with an error below it, 4 argval, 5 arg, 6 out arg.
    /// </summary>
    private ImageList FilteredTreeImages;        
    
    /// <summary>
    /// Full tree built from the document; its nodes carry FilterInfo tags.
    /// </summary>
    private TreeView COLTTLogTree;
    /// <summary>
    /// Filtered copy; its nodes have no Tag, since ApplyFilter copies only the name, text and
    /// icons.
    /// </summary>
    private TreeView FilteredTree;
    /// <summary>
    /// Whichever of the two trees is in Controls. It is set after mapping, by ApplyFilter and by
    /// Clear Filters, and is used by search, expand and collapse.
    /// </summary>
    private TreeView DisplayedTree;
    /// <summary>
    /// Detached holder the worker builds nodes under, away from any TreeView; the completion
    /// handler moves its children into COLTTLogTree.
    /// </summary>
    public TreeNode          m_bgTreeNode;
    /// <summary>
    /// One worker shared by the map and clear jobs. Each job subscribes its handlers before
    /// RunWorkerAsync and its completion handler removes them, so only one job's handlers are
    /// attached as long as runs do not overlap.
    /// </summary>
    public BackgroundWorker m_bgw;
    /// <summary>
    /// The delegates are stored so the same instances can be added and later removed with -=.
    /// </summary>
    public DoWorkEventHandler m_bgwMapXMLDoWork;
    public RunWorkerCompletedEventHandler m_bgwMapXMLRunWorkerCompleted;
    public ProgressChangedEventHandler m_bgwMapXMLProgressChanged;
    public DoWorkEventHandler m_bgwClearTreeNodeDoWork;
    public RunWorkerCompletedEventHandler m_bgwClearTreeNodeRunWorkerCompleted;
    public ProgressChangedEventHandler m_bgwClearTreeNodeProgressChanged;
    
    /// <summary>
    /// Shared by both trees; selecting a node has no further effect.
    /// </summary>
    private void COLTTLogTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
    }

/// <summary>
/// Wires the view to doc and its MDI parent and seeds every filter list with "Show All" at index 0;
/// the Other list also gets two fixed entries at 1 and 2. If any step throws, the finally block
/// disposes the half-built form and the exception still propagates.
/// </summary>
public COLTTViewerView(COLTTViewerDoc doc, MainWindow parent)
{
    bool fInit;
    
    fInit = false;
    
    try {        
        myDoc = doc;
        
        InitializeComponent();
        MdiParent = parent;
        mainWin = parent;
        
        m_ErrorList = new List<TreeNode>();
        m_FilteredErrorList = new List<TreeNode>();
        m_Filter = new Dictionary<string, bool>();
        
        m_iCurrentError = -1;
        
        m_rSearchEx = null;
        m_tnCurrent = null;
        
        // The filter window is set up in InitializeComponent. We need to set up
        // the filter chain now.
        m_FilterPMCs = new ArrayList();
        m_FilterPMCsChkd = new ArrayList();
        m_pmcFilterList = new List<FilterEntry>();
        RecordFilterEntry("Show All", m_FilterPMCs, m_FilterPMCsChkd);
        m_FilterNames = new ArrayList();
        m_FilterNamesChkd = new ArrayList();
        m_nameFilterList = new List<FilterEntry>();
        RecordFilterEntry("Show All", m_FilterNames, m_FilterNamesChkd);
        m_FilterMethods = new ArrayList();
        m_FilterMethodsChkd = new ArrayList();
        m_methodFilterList = new List<FilterEntry>();
        RecordFilterEntry("Show All", m_FilterMethods, m_FilterMethodsChkd);
        m_FilterOthers = new ArrayList();
        m_FilterOthersChkd = new ArrayList();
        m_otherFilterList = new List<FilterEntry>();
        RecordFilterEntry("Show All", m_FilterOthers, m_FilterOthersChkd);
        RecordFilterEntry("Info Messages", m_FilterOthers, m_FilterOthersChkd);
        RecordFilterEntry("MS COM Diagnostics", m_FilterOthers, m_FilterOthersChkd);
        
        // The title reads, for example, "COLTTViewerDoc3:1" for docID 3 with one view in viewList.
        Text = "COLTTViewerDoc" + doc.docID + ":"+doc.viewList.Count;
        
        m_iWorkToBeDone = 0;
        m_iWorkDone = 0;
        m_iInFilter = 0;
        
        m_bgTreeNode = new TreeNode("BackgroundRoot");
        m_bgw = new BackgroundWorker();       
        m_bgwMapXMLDoWork = bgMapXmltoTreeView_DoWork;
        m_bgwMapXMLRunWorkerCompleted = bgMapXmltoTreeView_Completed;
        m_bgwMapXMLProgressChanged = bgMapXmltoTreeView_ProgressChanged;
        m_bgwClearTreeNodeDoWork = bgClearTreeNode_DoWork;        
        m_bgwClearTreeNodeRunWorkerCompleted = bgClearTreeNode_Completed;        
        m_bgwClearTreeNodeProgressChanged = bgClearTreeNode_ProgressChanged;                
        
        fInit = true;
        
    } finally  {
        if (!fInit) 
            this.Dispose(true);
    }
}


/// <summary>
/// Builds the controls: the image list from the assembly's resources, both trees, and four filter
/// drop-downs that each host a two-column grid. Only COLTTLogTree is added to Controls here.
/// FilteredTree is swapped in by ApplyFilter, and filterStrip is added when mapping completes. The
/// strip holds the component, name and method buttons joined by " and " labels, plus the
/// right-aligned Clear Filters button, which starts disabled.
/// </summary>
public void InitializeComponent()
{    
    components = new System.ComponentModel.Container();
    
    // Set up the main window
    AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.Text = "COLTTViewerDoc";
    this.BackColor = System.Drawing.Color.White;
    this.Paint += new PaintEventHandler(this.PaintHandler);
    this.Closing += new CancelEventHandler(ClosingHandler);
    this.Closed += new EventHandler(ClosedHandler);
    this.Activated += new EventHandler(ActivatedHandler);
    
    // Get the images to be used in the tree
    FilteredTreeImages = new ImageList();
    FilteredTreeImages.ImageSize = new Size(16,16);
    FilteredTreeImages.TransparentColor = Color.Transparent;
    System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetAssembly(this.GetType());
    ResourceManager resources = new ResourceManager("COLTTViewer.COLTTViewer", myAssembly);
    FilteredTreeImages.Images.Add((System.Drawing.Icon)resources.GetObject("dialog-information-2"));
    FilteredTreeImages.Images.Add((System.Drawing.Icon)resources.GetObject("dialog-exclamation"));
    FilteredTreeImages.Images.Add((System.Drawing.Icon)resources.GetObject("dialog-ok-apply-3"));
    FilteredTreeImages.Images.Add((System.Drawing.Icon)resources.GetObject("dialog-warning-2"));
    FilteredTreeImages.Images.Add((System.Drawing.Icon)resources.GetObject("tag-purple"));
    FilteredTreeImages.Images.Add((System.Drawing.Icon)resources.GetObject("debug-step-into"));
    FilteredTreeImages.Images.Add((System.Drawing.Icon)resources.GetObject("debug-step-out"));

    COLTTLogTree                = new System.Windows.Forms.TreeView();    
    COLTTLogTree.Font           = new Font(FontFamily.GenericMonospace, 10);
    COLTTLogTree.ShowLines      = false;
    COLTTLogTree.Location       = new System.Drawing.Point(-1, -1);
    COLTTLogTree.Dock           = System.Windows.Forms.DockStyle.Fill;
    COLTTLogTree.Name           = "COLTTLogTree";
    COLTTLogTree.TabIndex       = 0;
    COLTTLogTree.ImageList      = FilteredTreeImages;
    COLTTLogTree.AfterSelect   += new TreeViewEventHandler(COLTTLogTree_AfterSelect);
    
    FilteredTree                = new TreeView();
    FilteredTree.Font           = new Font(FontFamily.GenericMonospace, 10);
    FilteredTree.ShowLines      = false;
    this.SuspendLayout();
    FilteredTree.Location       = new System.Drawing.Point(-1, -1);
    FilteredTree.Dock           = System.Windows.Forms.DockStyle.Fill;
    FilteredTree.Name           = "FilteredTree";
    FilteredTree.TabIndex       = 0;
    FilteredTree.ImageList      = FilteredTreeImages;
    FilteredTree.AfterSelect   += new TreeViewEventHandler(COLTTLogTree_AfterSelect);
    
    // Create the filter control
    FilterLabel                 = new ToolStripLabel();
    FilterLabel.Text            = "Filters: ";
    AndLabel1                   = new ToolStripLabel();
    AndLabel1.Text              = " and ";
    AndLabel2                   = new ToolStripLabel();
    AndLabel2.Text              = " and ";
    AndLabel3                   = new ToolStripLabel();
    AndLabel3.Text              = " and ";
    pmcFilterList               = new DataGridView();
    InitialiseNewFilter(pmcFilterList);
    pmcFilterList.CellValueChanged += OnPmcCellValueChanged;
    pmcFilterHostCtl            = new ToolStripControlHost(pmcFilterList);
    pmcFilterHostCtl.Anchor     = AnchorStyles.Top | AnchorStyles.Left;
    pmcFilterHostCtl.AutoSize   = false;
    pmcFilterHostCtl.ControlAlign = ContentAlignment.TopLeft;
    pmcFilterDD                 = new ToolStripDropDown();
    pmcFilterDD.Anchor          = AnchorStyles.Top | AnchorStyles.Left;
    pmcFilterDD.Items.Add(pmcFilterHostCtl);
    pmcFilter                   = new ToolStripDropDownButton();
    pmcFilter.DropDownClosed   += OnPmcDropDownClosed;
    pmcFilter.DropDown          = pmcFilterDD;
    nameFilterList              = new DataGridView();
    InitialiseNewFilter(nameFilterList);
    nameFilterList.CellValueChanged += OnNameCellValueChanged;
    nameFilterHostCtl           = new ToolStripControlHost(nameFilterList);
    nameFilterHostCtl.Anchor    = AnchorStyles.Top | AnchorStyles.Left;
    nameFilterHostCtl.AutoSize  = false;
    nameFilterHostCtl.ControlAlign = ContentAlignment.TopLeft;
    nameFilterDD                = new ToolStripDropDown();
    nameFilterDD.Anchor         = AnchorStyles.Top | AnchorStyles.Left;
    nameFilterDD.Items.Add(nameFilterHostCtl);
    nameFilter                  = new ToolStripDropDownButton();
    nameFilter.DropDownClosed  += OnNameDropDownClosed;
    nameFilter.DropDown         = nameFilterDD;
    methodFilterList            = new DataGridView();
    InitialiseNewFilter(methodFilterList);
    methodFilterList.CellValueChanged += OnMethodCellValueChanged;
    methodFilterHostCtl         = new ToolStripControlHost(methodFilterList);
    methodFilterHostCtl.Anchor  = AnchorStyles.Top | AnchorStyles.Left;
    methodFilterHostCtl.AutoSize = false;
    methodFilterHostCtl.ControlAlign = ContentAlignment.TopLeft;
    methodFilterDD              = new ToolStripDropDown();
    methodFilterDD.Anchor       = AnchorStyles.Top | AnchorStyles.Left;
    methodFilterDD.Items.Add(methodFilterHostCtl);
    methodFilter                = new ToolStripDropDownButton();
    methodFilter.DropDownClosed += OnMethodDropDownClosed;
    methodFilter.DropDown       = methodFilterDD;
    otherFilterList             = new DataGridView();
    InitialiseNewFilter(otherFilterList);
    otherFilterList.CellValueChanged += OnOtherCellValueChanged;
    otherFilterHostCtl          = new ToolStripControlHost(otherFilterList);
    otherFilterHostCtl.Anchor   = AnchorStyles.Top | AnchorStyles.Left;
    otherFilterHostCtl.AutoSize = false;
    otherFilterDD               = new ToolStripDropDown();
    otherFilterDD.Anchor        = AnchorStyles.Top | AnchorStyles.Left;
    otherFilterDD.Items.Add(otherFilterHostCtl);
    otherFilter                 = new ToolStripDropDownButton();
    otherFilter.DropDownClosed += OnOtherDropDownClosed;
    otherFilter.DropDown        = otherFilterDD;
    bnClearFilters              = new ToolStripButton();
    bnClearFilters.Click       += bnClearFilters_Click;
    bnClearFilters.Text         = "Clear Filters";
    bnClearFilters.Alignment    = ToolStripItemAlignment.Right;
    bnClearFilters.Enabled      = false;
    
    pmcFilter.Text              = "Component";
    nameFilter.Text             = "Name";
    methodFilter.Text           = "Method";
    otherFilter.Text            = "Other...";
    filterStrip                 = new ToolStrip();
    filterStrip.Items.Add(FilterLabel);
    filterStrip.Items.Add(pmcFilter);
    filterStrip.Items.Add(AndLabel1);
    filterStrip.Items.Add(nameFilter);
    filterStrip.Items.Add(AndLabel2);
    filterStrip.Items.Add(methodFilter);
    filterStrip.Items.Add(bnClearFilters);
    filterStripPanel          = new ToolStripPanel();
    filterStripPanel.Dock     = DockStyle.Top;
    filterStripPanel.Visible  = false;
    filterStripPanel.Join(filterStrip);
    
# endregion
    
    this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    
    this.ClientSize = new System.Drawing.Size(284, 264);
    this.Controls.Add(COLTTLogTree);
    this.Name = "COLTTViewerView";
    this.Text = "COLTTViewerView";
    this.ResumeLayout(false);
    
    return;
}

public void PaintHandler(object sender, PaintEventArgs e)
{
    return;
}

/// <summary>
/// Empties both trees node by node, dropping each FilterInfo tag; BeginUpdate and EndUpdate keep
/// the trees from redrawing after every removal.
/// </summary>
public void ClosingHandler(object sender, CancelEventArgs e)
{
    COLTTLogTree.BeginUpdate();
    this.ClearTreeNodeCollection(COLTTLogTree.Nodes);
    COLTTLogTree.EndUpdate();

    FilteredTree.BeginUpdate();
    this.ClearTreeNodeCollection(FilteredTree.Nodes);
    FilteredTree.EndUpdate();
}

/// <summary>
/// Disables the main window's items once no other MDI child is left; an empty MdiChildren array
/// also counts as none left.
/// </summary>
public void ClosedHandler(object sender, EventArgs e)
{
    // The closing window may still be in MdiChildren, so it is counted as gone.
    if (!Array.Exists(mainWin.MdiChildren, child => child != this))
        mainWin.DisableItems();
}

/// <summary>
/// On activation, pushes this view's node count to the main window's progress display; this is
/// skipped while the count is still zero.
/// </summary>
public void ActivatedHandler(object sender, EventArgs e)
{
    if (m_iWorkDone > 0)
        mainWin.ProgressComplete(m_iWorkDone);
}

public COLTTViewerDoc GetDocument()
{
    return myDoc;
}

/// <summary>
/// Needs DisplayedTree, which is first set when mapping completes.
/// </summary>
public void ExpandAll()
{
    DisplayedTree.BeginUpdate();
    DisplayedTree.ExpandAll();
    DisplayedTree.EndUpdate();
}

public void CollapseAll()
{
    DisplayedTree.BeginUpdate();
    DisplayedTree.CollapseAll();
    DisplayedTree.EndUpdate();
}

/// <summary>
/// Steps through m_ActiveErrorList in order and wraps around. Example with two errors: the first
/// two calls select errors 0 and 1, the third shows a message and resets to -1, and the fourth
/// selects error 0 again.
/// </summary>
public void DisplayNextError()
{
    ++m_iCurrentError;
    
    if ((m_ActiveErrorList.Count) > m_iCurrentError)
    {
        DisplayedTree.SelectedNode = m_ActiveErrorList[m_iCurrentError];
    }
    else
    {
        String MessageBody;
        m_iCurrentError = -1;
        
        // The wording is chosen from the full error list, so with a filter that hides every error
        // the message is still "No more errors found."
        if (m_ErrorList.Count > 0)
            MessageBody = "No more errors found.";
        else
            MessageBody = "No errors found.";
            
        MessageBox.Show(MessageBody, "", MessageBoxButtons.OK);
    } 
}

/// <summary>
/// Starts building COLTTLogTree on the worker; this BeginUpdate is matched by the EndUpdate in
/// bgMapXmltoTreeView_Completed. RunWorkerAsync throws InvalidOperationException while the worker
/// is busy, so this must not overlap a clear run.
/// </summary>
public void MapXmltoTreeView(int WorkToBeDone)
{
    m_iWorkToBeDone = WorkToBeDone;
    COLTTLogTree.Text = myDoc.myFileName;
    COLTTLogTree.BeginUpdate();
    m_bgw.DoWork += this.m_bgwMapXMLDoWork;
    m_bgw.RunWorkerCompleted += this.m_bgwMapXMLRunWorkerCompleted;
    m_bgw.ProgressChanged += this.m_bgwMapXMLProgressChanged;
    m_bgw.RunWorkerAsync();
    
    return;
}

/// <summary>
/// Recursively turns the XML nodes from ienum into TreeNodes under tree, in pre-order, and returns
/// true when any element at this level or below is an error. Each element gets a FilterInfo tag.
/// func and info elements register their pmctype, object and name values in the filter lists, and
/// error elements are appended to m_ErrorList. A node whose subtree holds an error gets icon 3 in
/// place of its own. Runs on the worker thread when reached from bgMapXmltoTreeView.
/// </summary>
public bool MapXmltoTreeView(IEnumerator ienum, TreeNodeCollection tree, BackgroundWorker worker)
{
    TreeNode          tnCurNode   = null;
    XmlElement        e           = null;
    FilterInfo    filterinfo;
    string            sPmcType,
                      sObject,
                      sName;
    bool              fNodeOfInterest = false,
                      fHasNodeOfInterest = false;
    
    if ((ienum != null) && (ienum.MoveNext()))
    {
        do
        {
            // Inside a do-while, continue jumps to the MoveNext test, so a non-element node such
            // as text just advances.
            e = ienum.Current as XmlElement;
            tnCurNode = null;
            if (e == null)
                continue;
            if (e.NodeType == XmlNodeType.Element)
            {
                // The element name stays as the label unless a recognised local name replaces it
                // below.
                tnCurNode = tree.Add(e.Name);
                filterinfo = new FilterInfo();
                tnCurNode.Tag = filterinfo;
                
                if (e.LocalName == "func")
                {
                    tnCurNode.ImageIndex = 2;
                    tnCurNode.SelectedImageIndex = 2;
                    sPmcType = e.GetAttribute("pmctype");
                    sObject = e.GetAttribute("object");
                    sName = e.GetAttribute("name");
                    // Example: pmctype="A", object="B", name="C" gives "A <B> : Call to C"; with
                    // no pmctype the text is "<B> : Call to C".
                    tnCurNode.Text = sName;
                    
                    if ((e.GetAttribute("pmctype")).Length > 0)
                        tnCurNode.Text = String.Format("{0} <{1}> : Call to {2}", sPmcType, sObject, sName);
                    else
                        tnCurNode.Text = String.Format("<{0}> : Call to {1}", sObject, sName);
                        
                    // GetAttribute gives an empty string for a missing attribute, so a function
                    // with no pmctype still records an empty-string entry in the component list.
                    filterinfo.myFilters[(int)filter.pmc] = RecordFilterEntry(sPmcType, m_FilterPMCs, m_FilterPMCsChkd);
                    filterinfo.myFilters[(int)filter.name] = RecordFilterEntry(sObject, m_FilterNames, m_FilterNamesChkd);
                    filterinfo.myFilters[(int)filter.method] = RecordFilterEntry(sName, m_FilterMethods, m_FilterMethodsChkd);
                    filterinfo.SetNodeType(nodeType.func);
                } 
                else if (e.LocalName == "info")
                {
                    tnCurNode.ImageIndex = 0;
                    tnCurNode.SelectedImageIndex = 0;
                    tnCurNode.Text = e.GetAttribute("value");
                    filterinfo.SetNodeType(nodeType.info);
                    
                    // Values are registered only when the attribute exists; a missing one leaves
                    // that myFilters slot at 0, which ApplyFilter treats as no entry.
                    if (e.HasAttribute("name"))
                        filterinfo.myFilters[(int)filter.method] = RecordFilterEntry(e.GetAttribute("name"), m_FilterMethods, m_FilterMethodsChkd);
                    if (e.HasAttribute("pmctype"))
                        filterinfo.myFilters[(int)filter.pmc] = RecordFilterEntry(e.GetAttribute("pmctype"), m_FilterPMCs, m_FilterPMCsChkd);
                    if (e.HasAttribute("object"))
                        filterinfo.myFilters[(int)filter.name] = RecordFilterEntry(e.GetAttribute("object"), m_FilterNames, m_FilterNamesChkd);
                }
                else if (e.LocalName == "error")
                {
                    tnCurNode.ImageIndex = 1;
                    tnCurNode.SelectedImageIndex = 1;
                    tnCurNode.Text = e.GetAttribute("value");
                    // Flags this level for the caller, so the parents get the warning icon.
                    fHasNodeOfInterest = true;
                    filterinfo.SetNodeType(nodeType.error);
                    m_ErrorList.Add(tnCurNode);
                }
                else if (e.LocalName == "arg")
                {
                    tnCurNode.ImageIndex = 5;
                    tnCurNode.SelectedImageIndex = 5;
                    tnCurNode.Text = e.GetAttribute("name");
                    filterinfo.SetNodeType(nodeType.arg);
                    // A missing direc gives an empty string and keeps the in-argument icon.
                    if (e.GetAttribute("direc").Equals("out"))
                    {
                        tnCurNode.ImageIndex = 6;
                        tnCurNode.SelectedImageIndex = 6;
                    }
                }
                else if (e.LocalName == "argval")
                {
                    tnCurNode.ImageIndex = 4;
                    tnCurNode.SelectedImageIndex = 4;
                    tnCurNode.Text = e.GetAttribute("value");
                    filterinfo.SetNodeType(nodeType.argval);
                }
            }
            
            if (tnCurNode != null) 
            {
                // Counted for every element node, recognised or not.
                ++m_iWorkDone;      // The amount of work that has been done. 

                if (e.ChildNodes.Count > 0) 
                {
                    // Children are mapped under the new node; a true result means an error lies
                    // somewhere below it.
                    fNodeOfInterest = MapXmltoTreeView(e.ChildNodes.GetEnumerator(), tnCurNode.Nodes, worker);
                    if (fNodeOfInterest)
                    {
                        tnCurNode.ImageIndex = 3;
                        tnCurNode.SelectedImageIndex = 3;
                        fHasNodeOfInterest = true;
                    }
                
                }    
            }
 
        }
        while (ienum.MoveNext());
 
        // fHasNodeOfInterest covers errors at this level and under any element of it.
        if (fHasNodeOfInterest)
            return true;
    }
    return false;                
}

/// <summary>
/// Depth-first, pre-order walk. With m_tnCurrent null, the first node whose text matches is
/// selected, stored and reported. With m_tnCurrent set, nodes are passed over until the previous
/// hit is reached; from then on later nodes, its children first, are tested, but the hit itself is
/// not tested again. Example: A and C match and B does not; the first FindNext selects A, and the
/// second clears the mark at A, tests B and selects C. Needs m_rSearchEx to be set.
/// </summary>
public bool Search(TreeNode treeNode)
{
    IEnumerator    myEnumerator;
    bool              fFound = false;
    TreeNode       child;
    
    if (m_tnCurrent == null)
    {
        if (m_rSearchEx.Match(treeNode.Text).Success)
        {
            treeNode.TreeView.SelectedNode = treeNode;
            m_tnCurrent = treeNode;
            return true;
        }
    }
    else
    {
        if (treeNode.Equals(m_tnCurrent))
        {
            m_tnCurrent = null;
        }
    }
    
    myEnumerator = treeNode.Nodes.GetEnumerator();
    while (myEnumerator.MoveNext())
    {
        child = (TreeNode)myEnumerator.Current;
        fFound = Search(child);
        if (fFound)
            break;
    }
    
    return fFound;
}


/// <summary>
/// Regex.Escape makes the text literal, and whole-word mode wraps it in \b anchors, so "a.b"
/// becomes \ba\.b\b, which matches "a.b" but not "xa.b". Case is ignored unless bMatchCase is set.
/// Clearing m_tnCurrent starts the search at the top of DisplayedTree.
/// </summary>
public bool Search(string sSearchText, bool bMatchCase, bool bMatchWords)
{
    m_sSearchText = sSearchText;
    m_bMatchCase = bMatchCase;
    m_bMatchWords = bMatchWords;
    string sPattern = Regex.Escape(sSearchText);
    if (bMatchWords)
        sPattern = @"\b" + sPattern + @"\b";
    m_rSearchEx = new Regex(sPattern, bMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
    m_tnCurrent = null;
    return FindNext();
}

/// <summary>
/// Searches DisplayedTree's top-level nodes in order. A failed pass resets m_tnCurrent, so the next
/// call starts from the top. The same happens when the previous hit is not in the displayed tree,
/// because then no node is ever tested.
/// </summary>
public bool FindNext()
{
    IEnumerator myEnumerator;
    bool fFound = false;
    TreeNode tn;
    
    myEnumerator = DisplayedTree.Nodes.GetEnumerator();
    while (myEnumerator.MoveNext())
    {
        tn = (TreeNode)myEnumerator.Current;
        fFound = Search(tn);
        if (fFound)
            break;
    }
    if (!(fFound))
        m_tnCurrent = null;
    
    return fFound;
}


/// <summary>
/// True once Search has built a pattern.
/// </summary>
public bool CanFindNext()
{
    if (m_rSearchEx == null)
        return false;
    return true;
}

/// <summary>
/// Returns the index of fe in the list, appending it first if it is absent; IndexOf compares with
/// FilterEntry's Equals.
/// </summary>
public int RecordFilterEntry(FilterEntry fe, List<FilterEntry> pFilterList)
{
    int indexofNewFilterEntry;
    
    indexofNewFilterEntry = pFilterList.IndexOf(fe);
    if (indexofNewFilterEntry == -1)
    {
        indexofNewFilterEntry = pFilterList.Count;
        pFilterList.Insert(indexofNewFilterEntry, fe);
    }
    return indexofNewFilterEntry;
}

/// <summary>
/// Looks up the value without regard to case from index 1, so the entry at 0 never matches. A new
/// value is appended with the checked state, which keeps the states list parallel. Example: with
/// ["Show All", "Foo"], "FOO" returns 1 and "Bar" is appended at 2. The first call on empty lists
/// returns 0, which is how "Show All" gets index 0.
/// </summary>
public int RecordFilterEntry(string newFilterEntry, ArrayList alFilterEntries, ArrayList alFilterStates)
{
    int indexofNewFilterEntry;
    
    // Don't record the Show All entry
    for (indexofNewFilterEntry = 1;indexofNewFilterEntry < alFilterEntries.Count;indexofNewFilterEntry = indexofNewFilterEntry + 1)
    {
        if ((alFilterEntries[indexofNewFilterEntry] as string).Equals(newFilterEntry, StringComparison.OrdinalIgnoreCase))
            return indexofNewFilterEntry;
    }
    
    indexofNewFilterEntry = alFilterEntries.Add(newFilterEntry);
    alFilterStates.Add(filterstate.@checked);
    return indexofNewFilterEntry;
}

/// <summary>
/// Fills the grid inside a drop-down host from the entries and states, adding only the rows still
/// missing so there is one row per entry. Check values come from the first row's cell, whose
/// TrueValue and FalseValue are set in InitialiseNewFilter.
/// </summary>
public void UpdateFilter(ToolStripControlHost clbFilter, ArrayList alFilter, ArrayList alChkd)
{
    int i;
    DataGridView dgv;
    int FilterCount = alFilter.Count,
        FilterWidth = 0;
    object v;
    DataGridViewCheckBoxCell cell;


    dgv = ((clbFilter.Control) as DataGridView);
    if (FilterCount != 0)
    {
        dgv.Rows.Add(FilterCount-dgv.RowCount);    // Add the required extra rows
        
        cell = (DataGridViewCheckBoxCell)(dgv.Rows[0].Cells[0]);
        for (i = 0;i < alFilter.Count;i = i + 1)
        {
            if ((filterstate)(alChkd[i]) == filterstate.@checked)
                v = cell.TrueValue;
            else
                v = cell.FalseValue;

            dgv.Rows[i].Cells[0].Value = v;
            dgv.Rows[i].Cells[1].Value = alFilter[i];

            if ((alFilter[i] as string).Length > FilterWidth)
                FilterWidth = (alFilter[i] as string).Length;
        }
        
        dgv.AutoResizeColumn(1);
        dgv.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        
        // Now set the size so that the entire filter is within the
        // control (up to a limit of 20 rows after which we'll have
        // a vertical scrollbar).
        int mult;
        if (FilterCount < 20)
            mult = FilterCount;
        else
            mult = 20;
        // Example with rows 22 pixels high: 5 entries give a 110-pixel host, and 35 entries give
        // 20 × 22 = 440.
        clbFilter.Height = ((dgv.Rows[0].Height * mult));
    }
}

/*
    Overloaded version of UpdateFilter for when the filters are not in the sub-menu
*/
public void UpdateFilter(DataGridView clbFilter, ArrayList alFilter, ArrayList alChkd)
{
    int i;
    int FilterCount = alFilter.Count,
        FilterWidth = 0;
    bool v;

    if (FilterCount != 0)
    {
        // Same row top-up as the host version, but values are written as plain bools and the
        // height is left alone.
        clbFilter.Rows.Add(FilterCount-clbFilter.RowCount);    // Add the required extra rows
        
        for (i = 0;i < alFilter.Count;i = i + 1)
        {
            if ((filterstate)(alChkd[i]) == filterstate.@checked)
                v = true;
            else
                v = false;
                
            clbFilter.Rows[i].Cells[0].Value = v;
            clbFilter.Rows[i].Cells[1].Value = alFilter[i];            
            
            if ((alFilter[i] as string).Length > FilterWidth)
                FilterWidth = (alFilter[i] as string).Length;
        }
        clbFilter.AutoResizeColumn(1);
        clbFilter.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
    }
    return;
}

/// <summary>
/// Ticks every row, "Show All" included, and marks every state checked, dropping any pending ones.
/// The grid must have at least as many rows as there are states.
/// </summary>
public void ResetFilter(DataGridView dgvFilter, ArrayList alFilterChkd)
{
    int i;
    int lFilterCount = alFilterChkd.Count;
    
    for (i = 0;i < lFilterCount;i = i + 1)
    {
        // Setting Value can raise CellValueChanged, whose handler moves the state to a pending
        // one; assigning the state afterwards leaves it checked.
        dgvFilter.Rows[i].Cells[0].Value = true;
        alFilterChkd[i] = filterstate.@checked;
    }
}

/// <summary>
/// FilterEntry version. The "Show All" row copies its tick into myState of every other entry
/// without touching the grid. Other rows update myEditState by the same pending-state rules as the
/// ArrayList overload. List positions must match grid rows.
/// </summary>
public void dgvFilterItemSelected(object sender, DataGridViewCellEventArgs e, List<FilterEntry> lFilter)
{
    int i, ciFilter;
    bool v;
    filterstate fstate;
    
    DataGridView dgv = sender as DataGridView;
    if (dgv != null)
    {
        DataGridViewCheckBoxCell cell = (DataGridViewCheckBoxCell)(dgv.Rows[e.RowIndex].Cells[e.ColumnIndex]);
        if (cell != null)
        {

            if (e.RowIndex == 0)
            {
                // They've picked an entry in the "Show All" row
                // We should uncheck or check all rows below.
                ciFilter = lFilter.Count;
                for (i = 1;i < ciFilter;i++)
                {
                    // Compared by value, since the committed value may be a new boxed bool.
                    if (!object.Equals(cell.Value, cell.FalseValue))
                        v = true;
                    else
                        v = false;
                    lFilter[i].myState = v;
                }
            }
            else
            {
                fstate = lFilter[e.RowIndex].myEditState;
                if (object.Equals(cell.Value, cell.FalseValue))
                {
                switch (fstate)
                {
                    case filterstate.@checked:
                        lFilter[e.RowIndex].myEditState = filterstate.newlyunchecked;
                        break;
                    
                    case filterstate.newlychecked:
                        lFilter[e.RowIndex].myEditState = filterstate.@unchecked;
                        break;
                    
                    default:
                        break;
                }
                }
                else if (object.Equals(cell.Value, cell.TrueValue))
                {
                    // Called when a row has just been checked
                    switch (fstate)
                    {
                        case filterstate.@unchecked:
                            lFilter[e.RowIndex].myEditState = filterstate.newlychecked;
                            break;
                    
                        case filterstate.newlyunchecked:
                            lFilter[e.RowIndex].myEditState = filterstate.@checked;
                            break;
                    
                        default:
                            break;
                    }
                }
            }
        }   
    }
    return;
}

/// <summary>
/// Keeps alFilterChkd in step with the ticks. A tick on row 0 is written into every other row's
/// checkbox, which raises CellValueChanged for each row and so runs the row branch below. For other
/// rows, a change from a settled state becomes pending (checked to newlyunchecked, unchecked to
/// newlychecked), and undoing it restores the settled state. Ticking a row off and on again
/// therefore leaves nothing to apply. Other states are left as they are.
/// </summary>
public void dgvFilterItemSelected(object sender, DataGridViewCellEventArgs e, ArrayList alFilterChkd)
{
    int         i, ciFilter;
    int         iState;
    object      v;
    
    DataGridView dgv = sender as DataGridView;
    if (dgv != null)
    {
        DataGridViewCheckBoxCell cell = (DataGridViewCheckBoxCell)(dgv.Rows[e.RowIndex].Cells[e.ColumnIndex]);
        if (cell != null)
        {
            if (e.RowIndex == 0)
            {
                // They've picked an entry in the "Show All" row
                // We should uncheck or check all rows below.
                ciFilter = alFilterChkd.Count;
                for (i = 1;i < ciFilter;i++)
                {                    
                    // Example: unticking Show All while every row is checked sets each row to
                    // newlyunchecked.
                    if (object.Equals(cell.Value, cell.FalseValue))
                        v = cell.FalseValue;
                    else
                        v = cell.TrueValue;
                    dgv.Rows[i].Cells[0].Value = v;
            
                }
            }
            else
            {
                // alFilterChkd should have the same size as the grid's rows
                if (object.Equals(cell.Value, cell.FalseValue))
                {
                    iState = (int)(filterstate)(alFilterChkd[e.RowIndex]);
                    switch (iState)
                    {
                    case (int)filterstate.@checked:
                        alFilterChkd[e.RowIndex] = filterstate.newlyunchecked;
                        break;
                    
                    case (int)filterstate.newlychecked:
                        alFilterChkd[e.RowIndex] = filterstate.@unchecked;
                        break;
                    
                    default:
                        break;
                    }
                }
                else if (object.Equals(cell.Value, cell.TrueValue))
                {
                    iState = (int)(filterstate)(alFilterChkd[e.RowIndex]);
                    // Called when a row has just been checked
                    switch (iState)
                    {
                        case (int)filterstate.@unchecked:
                            alFilterChkd[e.RowIndex] = filterstate.newlychecked;
                            break;
                    
                        case (int)filterstate.newlyunchecked:
                            alFilterChkd[e.RowIndex] = filterstate.@checked;
                            break;
                    
                        default:
                            break;
                    }
                }
            }
        }   
    }
    
    return;
}

/// <summary>
/// Swaps the full tree back in and points error stepping at m_ErrorList. It then starts the worker
/// to empty m_bgTreeNode, resets the component, name and method filters, and clears every node's
/// filter bits so later filters start with nothing hidden. FilteredTree keeps its nodes until the
/// next ApplyFilter clears them.
/// </summary>
public void bnClearFilters_Click(object sender, EventArgs e)
{
    COLTTLogTree.BeginUpdate();
    FilteredTree.BeginUpdate();
    
    // The strip is removed and added again after the tree, restoring the tree-then-strip order in
    // Controls that loading used; docking depends on this order.
    this.Controls.Remove(FilteredTree);
    this.Controls.Remove(filterStrip);
    this.Controls.Add(COLTTLogTree);
    this.Controls.Add(filterStrip);

    DisplayedTree = COLTTLogTree;
    m_ActiveErrorList = m_ErrorList;
    bnClearFilters.Enabled = false;
    m_bgw.DoWork += this.m_bgwClearTreeNodeDoWork;
    m_bgw.RunWorkerCompleted += this.m_bgwClearTreeNodeRunWorkerCompleted;
    m_bgw.ProgressChanged += this.m_bgwClearTreeNodeProgressChanged;
    // As in MapXmltoTreeView, this throws if the worker is still busy.
    m_bgw.RunWorkerAsync();
    ResetFilter(pmcFilterList, m_FilterPMCsChkd);
    ResetFilter(nameFilterList, m_FilterNamesChkd);
    ResetFilter(methodFilterList, m_FilterMethodsChkd);
    ClearFilterMarks(COLTTLogTree.Nodes);
    this.mainWin.ProgressComplete(this.m_iWorkDone);
    
    COLTTLogTree.EndUpdate();
    FilteredTree.EndUpdate();
}

/// <summary>
/// Clears the marks that applied filters left on the nodes, children included.
/// </summary>
public void ClearFilterMarks(TreeNodeCollection tnc)
{
    // Casts each Tag to FilterInfo, which every COLTTLogTree node carries from mapping;
    // FilteredTree nodes carry no Tag.
    foreach (TreeNode tn in tnc)
    {
        ((FilterInfo)tn.Tag).myActiveFilters = 0;
        ClearFilterMarks(tn.Nodes);
    }
}

/// <summary>
/// Copies tree into filtered when none of its filter bits is set, then recurses into its children.
/// Only the bit for eFilter is updated, so bits left by earlier applies of other filters still hide
/// nodes; this is how the filters combine with "and". An excluded node hides its whole subtree, and
/// its descendants are not visited, so their eFilter bits keep older values.
/// </summary>
private void ApplyFilter(TreeNode tree, TreeNodeCollection filtered, ArrayList alChkdValues, filter eFilter)
{
    TreeNode   tn;
    
    if (tree.Tag != null)
    {
    FilterInfo filterinfo = (FilterInfo)tree.Tag;
    int       i;
    int         filterloc = filterinfo.myFilters[(int)eFilter];
    // Slot 0 means the node has no value for this filter, so its bit is left as it is. Otherwise,
    // with states [checked, checked, unchecked], slot 2 turns the bit on and slot 1 turns it off.
    // The else pairs with the inner if.
    if (filterloc != 0)
        if ((filterstate)(alChkdValues[filterloc]) != filterstate.@checked)
            filterinfo.SetFilterOn(eFilter);
        else
            filterinfo.SetFilterOff(eFilter);
    if (!filterinfo.IsFiltered())
    {
        ++m_iInFilter;
        // The copy takes the name, text and icons but not the Tag.
        tn = filtered.Add(tree.Name);
        tn.ImageIndex = tree.ImageIndex;
        tn.SelectedImageIndex = tree.SelectedImageIndex;
        tn.Text = tree.Text;
        if (filterinfo.IsNodeOfType(nodeType.error) > 0)
            m_FilteredErrorList.Add(tn);
        
        for (i = 0;i < tree.Nodes.Count;++i)
        {
            ApplyFilter(tree.Nodes[i], tn.Nodes, alChkdValues, eFilter);
        }
        
    }
    }
}

/// <summary>
/// Rebuilds FilteredTree from every top-level node of COLTTLogTree using the states of one filter,
/// then shows it in place of the full tree. It reports how many nodes passed out of the expected
/// total and points search and error stepping at the filtered tree. The info and COM filters have
/// no state list, so they only show a message.
/// </summary>
private void ApplyFilter(filter eFilter)
{    
    int        i; 
    ArrayList  alChkdValues; 
    
    switch (eFilter)
    {
        case filter.pmc:
            alChkdValues = m_FilterPMCsChkd;
            break;
        
        case filter.name:
            alChkdValues = m_FilterNamesChkd;
            break;
            
        case filter.method:
            alChkdValues = m_FilterMethodsChkd;
            break;

        case filter.other:
            alChkdValues = m_FilterOthersChkd;
            break;
        
        default:
            MessageBox.Show("Bad value of enum class filter - cannot apply filter...", "", MessageBoxButtons.OK);
            return;
    }
    COLTTLogTree.BeginUpdate();
    FilteredTree.BeginUpdate();
    FilteredTree.Nodes.Clear();
    m_FilteredErrorList.Clear();
    
    m_iInFilter = 0;
    for (i = 0;i < COLTTLogTree.Nodes.Count;++i)
    {
        ApplyFilter(COLTTLogTree.Nodes[i], FilteredTree.Nodes, alChkdValues, eFilter);
    }
    // Same remove-and-add order as in bnClearFilters_Click, which keeps the strip after the tree
    // in Controls.
    this.Controls.Remove(COLTTLogTree);   
    this.Controls.Remove(filterStrip);
    
    this.Controls.Add(FilteredTree);
    this.Controls.Add(filterStrip);
    mainWin.ReportFilterProgress(m_iInFilter, m_iWorkToBeDone);
    
    DisplayedTree = FilteredTree;
    m_ActiveErrorList = m_FilteredErrorList;
    bnClearFilters.Enabled = true;
    COLTTLogTree.EndUpdate();
    FilteredTree.EndUpdate();
}

/// <summary>
/// True when any row after "Show All" holds a pending state. Example: [checked, newlyunchecked,
/// checked] gives true; once OnFilterDropDownClosed settles the state to unchecked, it gives false.
/// </summary>
public bool FilterNeedsToBeApplied(ArrayList alChkdItems)
{   
    int     i;
    
    for (i = 1;i < alChkdItems.Count;i++)
    {
        if ((filterstate)(alChkdItems[i]) == filterstate.newlyunchecked)
            return true;
        else if ((filterstate)(alChkdItems[i]) == filterstate.newlychecked)
            return true;
        else if ((filterstate)(alChkdItems[i]) == filterstate.newlyindeterminate)
            return true;
    }
    return false;
}

#region ProgressUpdate
public void ProgressUpdate()
{
}
#endregion ProgressUpdate

/// <summary>
/// Worker-thread body that maps the children of the document's root element under m_bgTreeNode; the
/// root itself gets no node. With no root nothing is built, and the completion handler still runs.
/// </summary>
public void bgMapXmltoTreeView(BackgroundWorker worker, DoWorkEventArgs e)
{
    IEnumerator    myEnumerator;

    XmlNode currNode = myDoc.DocumentElement;
    
    if (currNode != null)
    {
    myEnumerator = currNode.GetEnumerator();
    MapXmltoTreeView(myEnumerator, m_bgTreeNode.Nodes, worker);
    }
}

public void bgMapXmltoTreeView_DoWork(object sender, DoWorkEventArgs e)
{
    bgMapXmltoTreeView(sender as BackgroundWorker, e); 
}

/// <summary>
/// Runs on the UI thread. The nodes are copied into an array and taken out of m_bgTreeNode before
/// AddRange because a node cannot belong to two collections; AddRange does not remove them, and a
/// later clear of m_bgTreeNode would detach them from the tree. EndUpdate matches the BeginUpdate
/// in MapXmltoTreeView.
/// </summary>
public void bgMapXmltoTreeView_Completed(object sender, RunWorkerCompletedEventArgs e)
{
    TreeNode[] tnChildren = new TreeNode[m_bgTreeNode.Nodes.Count];
    m_bgTreeNode.Nodes.CopyTo(tnChildren, 0);
    m_bgTreeNode.Nodes.Clear();
    COLTTLogTree.Nodes.AddRange(tnChildren);

    // The grids are filled here, on the UI thread, after the worker has collected every entry.
    UpdateFilter(pmcFilterHostCtl, m_FilterPMCs, m_FilterPMCsChkd);             
    UpdateFilter(nameFilterHostCtl, m_FilterNames, m_FilterNamesChkd);          
    UpdateFilter(methodFilterHostCtl, m_FilterMethods, m_FilterMethodsChkd);    
    COLTTLogTree.EndUpdate();
    // The strip appears only now, after the tree, in the order that later swaps restore.
    this.Controls.Add(filterStrip);
    mainWin.ProgressComplete(m_iWorkDone);
    // From here on, search, expand and collapse, and next-error have a tree and a list to use.
    DisplayedTree = COLTTLogTree;
    m_ActiveErrorList = m_ErrorList;
    // Detaches the map handlers so the next RunWorkerAsync, from Clear Filters, runs only the
    // clear job.
    m_bgw.DoWork -= this.m_bgwMapXMLDoWork;
    m_bgw.RunWorkerCompleted -= this.m_bgwMapXMLRunWorkerCompleted;
    m_bgw.ProgressChanged -= this.m_bgwMapXMLProgressChanged;
}

public void bgMapXmltoTreeView_ProgressChanged(object sender, ProgressChangedEventArgs e)
{
    // Forwards the worker's percentage to the main window.
    mainWin.ProgressUpdate(e.ProgressPercentage);
}

public void bgClearTreeNode_DoWork(object sender, DoWorkEventArgs e)
{
    // Runs on the worker thread; m_bgTreeNode is not in any TreeView.
    m_bgTreeNode.Nodes.Clear();
}

public void bgClearTreeNode_Completed(object sender, RunWorkerCompletedEventArgs e)
{
    // Detaches the clear handlers so they do not run again alongside a later job.
    m_bgw.DoWork -= this.m_bgwClearTreeNodeDoWork;
    m_bgw.RunWorkerCompleted -= this.m_bgwClearTreeNodeRunWorkerCompleted;
    m_bgw.ProgressChanged -= this.m_bgwClearTreeNodeProgressChanged;
}

public void bgClearTreeNode_ProgressChanged(object sender, ProgressChangedEventArgs e)
{
}

/// <summary>
/// Removes nodes from last to first, so no removal shifts an index still to be visited, then
/// recurses into each removed node's children and drops its tag. x counts the nodes left and i is
/// the matching index: for three nodes, (i, x) runs (2, 3), (1, 2), (0, 1), and the loop ends at x
/// = 0.
/// </summary>
public void ClearTreeNodeCollection(TreeNodeCollection tnc)
{
    int			i;
    int 		x = tnc.Count;
    TreeNode  	tn;

    for (i = x-1; x > 0; --x, --i)
    {
        tn = tnc[i];
        tnc.RemoveAt(i);
        ClearTreeNodeCollection(tn.Nodes);
        tn.Tag = null;
    }
}
    
/// <summary>
/// Sets up a filter grid with a fixed checkbox column 0, "State", and a read-only text column 1,
/// "Label", with no headers, no user row edits and only a vertical scroll bar. TrueValue true and
/// FalseValue false are the values the selection handlers compare cells against. BeginInit and
/// EndInit batch the setup.
/// </summary>
public void InitialiseNewFilter(DataGridView dgvFilter)
{
    if (dgvFilter != null)
    {
        ((ISupportInitialize)dgvFilter).BeginInit();
                
        dgvFilter.ColumnHeadersVisible = false;
        dgvFilter.RowHeadersVisible = false;
        dgvFilter.CellBorderStyle = DataGridViewCellBorderStyle.None;
        dgvFilter.ScrollBars = ScrollBars.Vertical;
        dgvFilter.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        dgvFilter.AllowUserToAddRows = false;
        dgvFilter.AllowUserToDeleteRows = false;
        dgvFilter.AllowUserToOrderColumns = false;
        dgvFilter.AllowUserToResizeColumns = false;
        dgvFilter.AllowUserToResizeRows = false;
        
        DataGridViewCheckBoxColumn dgvcbColumn = new DataGridViewCheckBoxColumn();
        if (dgvcbColumn != null)
        {
            dgvcbColumn.Name = "State";
            dgvcbColumn.Resizable = DataGridViewTriState.False;
            dgvcbColumn.Width = 25;
            dgvcbColumn.ThreeState = false;
            dgvcbColumn.TrueValue = true;
            dgvcbColumn.FalseValue = false;
            dgvcbColumn.ValueType = typeof(bool);
            dgvFilter.Columns.Add(dgvcbColumn);
        }
        DataGridViewTextBoxColumn dgvtbColumn = new DataGridViewTextBoxColumn();
        if (dgvtbColumn != null)
        {
            dgvtbColumn.Name = "Label";
            dgvtbColumn.ReadOnly = true;      
            dgvFilter.Columns.Add(dgvtbColumn);
        }
        dgvFilter.CurrentCellDirtyStateChanged += OnCurrentCellDirtyStateChanged;

        ((ISupportInitialize)dgvFilter).EndInit();
    }
}

/// <summary>
/// A checkbox edit stays uncommitted, and CellValueChanged does not fire, until the cell loses
/// focus. Committing as soon as the cell turns dirty makes every tick reach the state lists at
/// once.
/// </summary>
public void OnCurrentCellDirtyStateChanged(object sender, EventArgs e)
{
    DataGridView dgv = sender as DataGridView;
    // When this is called don't be afraid to commit the edit right away.
    // Fire a cell value changed event.
    if (dgv != null)
    {
        if (dgv.IsCurrentCellDirty)
        dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
    }
}

public void OnPmcCellValueChanged(object sender, DataGridViewCellEventArgs e)
{
    // Only column 0 holds checkboxes; column 1 is read-only text.
    if (e.ColumnIndex == 0)
        dgvFilterItemSelected(sender, e, m_FilterPMCsChkd);
}

public void OnNameCellValueChanged(object sender, DataGridViewCellEventArgs e)
{
    if (e.ColumnIndex == 0)
        dgvFilterItemSelected(sender, e, m_FilterNamesChkd);
}

public void OnMethodCellValueChanged(object sender, DataGridViewCellEventArgs e)
{
    if (e.ColumnIndex == 0)
        dgvFilterItemSelected(sender, e, m_FilterMethodsChkd);
}

public void OnOtherCellValueChanged(object sender, DataGridViewCellEventArgs e)
{
    if (e.ColumnIndex == 0)
        dgvFilterItemSelected(sender, e, m_FilterOthersChkd);
}

/// <summary>
/// Each drop-down passes its own states and filter kind to OnFilterDropDownClosed.
/// </summary>
public void OnPmcDropDownClosed(object sender, EventArgs e)
{
    OnFilterDropDownClosed(sender, m_FilterPMCsChkd, filter.pmc);
}
public void OnNameDropDownClosed(object sender, EventArgs e)
{
    OnFilterDropDownClosed(sender, m_FilterNamesChkd, filter.name);
}
public void OnMethodDropDownClosed(object sender, EventArgs e)
{
    OnFilterDropDownClosed(sender, m_FilterMethodsChkd, filter.method);
}
public void OnOtherDropDownClosed(object sender, EventArgs e)
{
    OnFilterDropDownClosed(sender, m_FilterOthersChkd, filter.other);
}

/// <summary>
/// The sender must be a drop-down button whose first drop-down item is the grid host built in
/// InitializeComponent.
/// </summary>
private void OnFilterDropDownClosed(object sender, ArrayList alChkd, filter eFilter)
{
    // Pending ticks reach the states only once the grid's edit ends.
    ToolStripControlHost host = (ToolStripControlHost)((ToolStripDropDownButton)sender).DropDown.Items[0];
    ((DataGridView)host.Control).EndEdit();
    if (FilterNeedsToBeApplied(alChkd))
    {
        // Pending states settle before filtering (newlyunchecked becomes unchecked, for example),
        // so ApplyFilter sees final states and the next close applies only if something changes
        // again.
        for (int i = 1; i < alChkd.Count; i++)
        {
            if ((filterstate)alChkd[i] == filterstate.newlychecked)
                alChkd[i] = filterstate.@checked;
            else if ((filterstate)alChkd[i] == filterstate.newlyunchecked)
                alChkd[i] = filterstate.@unchecked;
            else if ((filterstate)alChkd[i] == filterstate.newlyindeterminate)
                alChkd[i] = filterstate.indeterminate;
        }
        ApplyFilter(eFilter);
    }
}

/// <summary>
/// Like RecordFilterEntry, but scans every entry after "Show All" and keeps the last match, with
/// -999 marking "not found". It also records a FilterEntry for the value in m_methodFilterList. The
/// return value is the ArrayList index, and the two indices need not agree: the ArrayList starts
/// with "Show All" at 0, while m_methodFilterList starts empty.
/// </summary>
public int RecordMethodsFilterEntry(string newFilterEntry, ArrayList alFilterEntries, ArrayList alFilterStates)
{
    int i,  indexofNewFilterEntry;
    FilterEntry    fe;
    
    indexofNewFilterEntry = -999;
    for (i = 1;i < alFilterEntries.Count;i = i + 1)
    {
        if ((alFilterEntries[i] as string).Equals(newFilterEntry, StringComparison.OrdinalIgnoreCase))
            indexofNewFilterEntry = i;
    }
    
    if (indexofNewFilterEntry == -999)
    {
        indexofNewFilterEntry = alFilterEntries.Add(newFilterEntry);
        alFilterStates.Add(filterstate.@checked);
    }

    fe = new FilterEntry(newFilterEntry);
    RecordFilterEntry(fe, m_methodFilterList);
    
    return indexofNewFilterEntry;
}
}
