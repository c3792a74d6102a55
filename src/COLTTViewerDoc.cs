/*
 * Holds a log as an XML document and keeps its views in step with it. The constructor loads an
 * empty COLTTLogFile root and opens a first view. OpenCOLTTDocument reads a text trace line by
 * line into nested func, info, error and argval elements, while OpenOATSDocument loads an XML file
 * directly. A stack of open elements, rooted at the document element, decides where each new
 * element goes: a call pushes a func, and a return or error return pops it. Both loaders end by
 * retitling every view and having it rebuild its tree.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using COLTTViewer;

/// <summary>
/// Extends XmlDocument so the views can walk the parsed trace as a DOM, and hides the one-argument
/// CreateElement to count elements.
/// </summary>
internal class COLTTViewerDoc : XmlDocument, IDisposable
{
	//identifies if the file has changed
	public bool isDirty;

	//identify the current document ID
	public int docID;

	// store the view info.
	public ArrayList viewList;

	// Store this document's file name.
	public string myFileName;
    public string m_sCOLTTVersion;
    /// <summary>
    /// Counts elements made through this class's CreateElement; the trace loader hands this count
    /// to each view's MapXmltoTreeView.
    /// </summary>
    public int m_iNodeCount;
    public MainWindow mainWin;

	public COLTTViewerDoc(MainWindow mainWin)
	{
		// set the IsDirty flag to false.
		isDirty = false;
        m_iNodeCount = 0;
		//create an arraylist to hold the views.
		viewList = new ArrayList();

		// Determine the docID.
		docID = MainWindow.documentCount + 1;
        this.mainWin = mainWin;

        COLTTViewerView newView;
		/* Populate the DOM with an empty
		 * COLTTLogFile root element.
		 */
		string xmlString = "<COLTTLogFile></COLTTLogFile>";
		// stream the data into the doc.
        Load(new StringReader(xmlString));

		// Create the view.
		newView = new COLTTViewerView(this, mainWin);

		// Add the view to the list.
		viewList.Add(newView);

		// Display the View.
		newView.Show();
	}

    void destructorImpl()
    {
	}

	public void SaveDocument(string fileName) 
	{
		MessageBox.Show("Not yet implemented");
	}

	// Load a COLTT file.
	public void OpenCOLTTDocument(string fileName)
	{
        string strTemp;
        Stack stackElement;
        Match matchTemp;
        Group groupObjectType = null;
        Group groupName = null;
        String sPMCType = null;
        String sPMCName = null;
        bool bArgFollows = false;
        bool bRetFollows = false;
        String funcName = "";
        bool bPropSet = false;
        bool bValidate = false;
        // The name is recorded before reading, so it is set even when the read fails.
        myFileName = fileName;
			
        // Holds the open elements; the root sits at the bottom and every pop below is guarded so
        // it stays, which leaves Peek a parent to append to.
        stackElement = new Stack();
			// Now load it into the viewer.
            stackElement.Push(DocumentElement);

            // Matches a line with a name in angle brackets; for example Unit <Mixer1> : Call to
            // ICapeUnit::Calculate gives ObjectType Unit, Name Mixer1 and Message Call to
            // ICapeUnit::Calculate.
            String sPatternLine = @"(?<ObjectType>[\w ]+)( <)(?<Name>[\S \u24B8\u24AD]+)(> : )(?<Message>.+$)";
            // Fallback for lines without the bracketed name: one word, a space, then " : "; it has
            // no Name group.
            String sPatternNoTimeStamp=@"(?<ObjectType>[\w]+ )( : )(?<Message>.+$)";
            
            // Pulls the method out of the message; with the example above Method is
            // ICapeUnit::Calculate, since the match stops at the first character outside letters,
            // digits, underscore, colon and dot.
            String sPatternMessage = @"(Call to )(?<Method>[\w:._]+).*$";
            String sPatternVersion = @"( COLTT Version is) (?<Version>[0-9.]+).*$";

            Regex rLine=new Regex(sPatternLine, RegexOptions.IgnoreCase);
            Regex rNoTimeStamp = new Regex(sPatternNoTimeStamp, RegexOptions.IgnoreCase);
            Regex rMessage = new Regex(sPatternMessage, RegexOptions.IgnoreCase);
            Regex rVersion = new Regex(sPatternVersion, RegexOptions.IgnoreCase);
            
            int iLineNumber=0;
			// On any exception the loop stops and a message box is shown, but the elements read so
			// far stay in the document.
			try
			{
				using (StreamReader myStream = File.OpenText(fileName))
                while ((strTemp = myStream.ReadLine()) != null)
                {
                    // Only a line of exactly one space is skipped; an empty line falls through and
                    // becomes an info or argval element.
                    if (strTemp.Equals(" "))
                        continue;
                    // Branch order matters: a line is tested for a call, then a return, an error
                    // return, an error, then the returns and arguments headers, and only the rest
                    // become info or argval.
                    if (strTemp.Contains(": Call to "))
                    {
                        
                        // A call that arrives while return values are still being collected first
                        // drops one level off the stack, but never the root.
                        if (bRetFollows && stackElement.Count > 1)
                        {
                            stackElement.Pop();
                        }
                        
                        // When neither pattern matches, or the fallback supplies no Name group,
                        // sPMCType and sPMCName keep the values from an earlier line.
                        matchTemp = rLine.Match(strTemp);
                        if(!matchTemp.Success)
                            matchTemp = rNoTimeStamp.Match(strTemp);
                        if (matchTemp.Success)
                        {
                            groupObjectType = matchTemp.Groups["ObjectType"];
                            groupName = matchTemp.Groups["Name"];
                            if (groupObjectType.Success)
                            {
                                sPMCType = groupObjectType.ToString();
                            }
                            if (groupName.Success)
                            {
                                sPMCName = groupName.ToString();
                            }
                        }
                        // These three cases only append an info element named QueryInterface,
                        // though the pop above may already have run; they push nothing and leave
                        // the argument and return flags as they were, and only the unidentified
                        // test ignores case.
                        if (strTemp.Contains("not supported"))
                        {
                            //We are doing an QueryInterface which returned with E_NOINTERFACE
                            //We dont want to log this and fill up the view unnecessarily.
                            XmlElement xmlInfoElement = this.CreateElement("info");
                            xmlInfoElement.SetAttribute("value", strTemp);
                            xmlInfoElement.SetAttribute("name", "QueryInterface");
                            if (groupObjectType != null)
                            {
                                xmlInfoElement.SetAttribute("pmctype", sPMCType);
                            }
                            if (groupName != null)
                            {
                                xmlInfoElement.SetAttribute("object", sPMCName);
                            }
                            ((XmlElement)stackElement.Peek()).AppendChild(xmlInfoElement);
                        }
                        else if (strTemp.Contains("Non CAPE-OPEN"))
                        {
                             XmlElement xmlInfoElement = this.CreateElement("info");
                             xmlInfoElement.SetAttribute("value", strTemp);
                             xmlInfoElement.SetAttribute("name", "QueryInterface");
                             if (groupObjectType != null)
                             {
                                 xmlInfoElement.SetAttribute("pmctype", sPMCType);
                             }
                             if (groupName != null)
                             {
                                 xmlInfoElement.SetAttribute("object", sPMCName);
                             }
                             ((XmlElement)stackElement.Peek()).AppendChild(xmlInfoElement);
                        }
                        else if (strTemp.IndexOf("unidentified", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            XmlElement xmlInfoElement = this.CreateElement("info");
                            xmlInfoElement.SetAttribute("value", strTemp);
                            xmlInfoElement.SetAttribute("name", "QueryInterface");
                            if (groupObjectType != null)
                            {
                                xmlInfoElement.SetAttribute("pmctype", sPMCType);
                            }
                            if (groupName != null)
                            {
                                xmlInfoElement.SetAttribute("object", sPMCName);
                            }
                            ((XmlElement)stackElement.Peek()).AppendChild(xmlInfoElement);
                        }
                        else
                        {
                            // If the message does not hold Call to followed by a method, funcName
                            // keeps the name from the previous call line, or stays empty for the
                            // first.
                            if (matchTemp.Success)
                            {
                                Group groupMessage = matchTemp.Groups["Message"];
                                if (groupMessage != null)
                                {
                                    string sMessage = groupMessage.ToString();
                                    Match matchMessage = rMessage.Match(sMessage);
                                    if (matchMessage.Success)
                                    {
                                        Group groupMethod = matchMessage.Groups["Method"];
                                        if (groupMethod != null)
                                        {
                                            funcName = groupMethod.ToString();
                                        }
                                    }
                                }
                            }
                            // A new call ends any pending arguments or returns block, so later
                            // plain lines are info again until another header.
                            bArgFollows = false;
                            bRetFollows = false;
                            if (strTemp.Contains("Terminate"))
                            {
                                stackElement.Peek();
                            }
                            // Each call becomes a func child of the current top and is then
                            // pushed, so lines up to its return nest inside it.
                            XmlElement xmlFuncElement = this.CreateElement("func");
                            xmlFuncElement.SetAttribute("name", funcName);
                            xmlFuncElement.SetAttribute("object", sPMCName);
                            xmlFuncElement.SetAttribute("pmctype", sPMCType);
                            if (funcName.Equals("get_valstatus", StringComparison.CurrentCultureIgnoreCase))
                            {
                                bValidate = true;
                            }
                            if (funcName.Equals("validate", StringComparison.CurrentCultureIgnoreCase))
                            {
                                bPropSet = true;
                            }

                            ((XmlElement)stackElement.Peek()).AppendChild(xmlFuncElement);
                            stackElement.Push(xmlFuncElement);
                        }
                    }
                    else if (strTemp.Contains(": Return from "))
                    {
                        // A return closes any argument or return block before the call's func is
                        // popped.
                        bArgFollows = false;
                        bRetFollows = false;
                        if (bValidate)
                        {
                            bValidate = false;
                        }
                        else
                        {
                            bPropSet = false;
                        }
                        // The root stays, so a return with no open call, as in a trace that
                        // starts mid-call, leaves the lines after it under the root.
                        if (stackElement.Count > 1)
                            stackElement.Pop();
                    }
                    else if (strTemp.Contains(": Error ret"))
                    {
                        bArgFollows = false;
                        bRetFollows = false;
                        XmlElement xmlErrorElement = this.CreateElement("error");
                        xmlErrorElement.SetAttribute("value", strTemp);
                        ((XmlElement)stackElement.Peek()).AppendChild(xmlErrorElement);
                        // Error ret ends the call the way Return from does: the error stays inside
                        // the func, then the func is popped, but never the root.
                        if (stackElement.Count > 1)
                            stackElement.Pop();
                    }
                    else if (strTemp.Contains(": Error in"))
                    {
                        // Unlike Error ret, an Error in line adds the error to the current element
                        // but leaves the call open.
                        bArgFollows = false;
                        bRetFollows = false;
                        XmlElement xmlErrorElement = this.CreateElement("error");
                        xmlErrorElement.SetAttribute("value", strTemp);
                        ((XmlElement)stackElement.Peek()).AppendChild(xmlErrorElement);
                    }
                    else if (strTemp.EndsWith("eturns: "))
                    {
                        // EndsWith is case-sensitive, so the header is matched without its first
                        // letter to accept both Returns: and returns:; later lines become argval
                        // until a return, an error, or a call line outside the three
                        // QueryInterface cases.
                        bRetFollows = true;
                        XmlElement xmlInfoElement = this.CreateElement("info");
                        xmlInfoElement.SetAttribute("value", strTemp);
                        ((XmlElement)stackElement.Peek()).AppendChild(xmlInfoElement);
                    }
                    else if (strTemp.EndsWith("rguments: "))
                    {
                        // Works like the returns header: the header itself is an info element and
                        // the lines after it are argument values.
                        bArgFollows = true;
                        XmlElement xmlInfoElement = this.CreateElement("info");
                        xmlInfoElement.SetAttribute("value", strTemp);
                        ((XmlElement)stackElement.Peek()).AppendChild(xmlInfoElement);
                    }
                    else if ((!bArgFollows) && (!bRetFollows))
                    {

                        // Plain lines outside an argument or return block are info elements,
                        // tagged FinalRelease or QueryInterface when they hold those phrases.
                        XmlElement xmlInfoElement = this.CreateElement("info");
                        xmlInfoElement.SetAttribute("value", strTemp);
                        if (strTemp.Contains("Final Release"))
                        {
                            xmlInfoElement.SetAttribute("name", "FinalRelease");
                        }
                        else if (strTemp.Contains("Logging for"))
                        {
                            xmlInfoElement.SetAttribute("name", "QueryInterface");
                        }

                        // Only the bracketed pattern is tried here; on a match the type and name
                        // are also kept for later call lines.
                        matchTemp = rLine.Match(strTemp);
                        if (matchTemp.Success)
                        {
                            groupObjectType = matchTemp.Groups["ObjectType"];
                            groupName = matchTemp.Groups["Name"];
                            if (groupObjectType != null)
                            {
                                sPMCType = groupObjectType.ToString();
                                xmlInfoElement.SetAttribute("pmctype", sPMCType);
                            }
                            if (groupName != null)
                            {
                                sPMCName = groupName.ToString();
                                xmlInfoElement.SetAttribute("object", sPMCName);
                            }
                        }
                        ((XmlElement)stackElement.Peek()).AppendChild(xmlInfoElement);
                    }
                    else
                    {
                        // Inside an argument or return block every other line is an argval under
                        // the current top element.
                        XmlElement xmlArgElement = this.CreateElement("argval");
                        xmlArgElement.SetAttribute("value", strTemp);
                        ((XmlElement)stackElement.Peek()).AppendChild(xmlArgElement);
                    }
                }
            }

			catch (Exception systemException)
			{
				// The message only tells a missing file apart from every other failure.
				if(systemException is FileNotFoundException)
					MessageBox.Show("file not found");
				else
					MessageBox.Show("Some problem reading the file");
			}

		// Runs even after a failed read, retitling each view with the path and rebuilding its tree
		// from the document.
		int i=0;
		
		while(i < viewList.Count)
		{
			COLTTViewerView viewTemp = viewList[i] as COLTTViewerView;
			viewTemp.Text = fileName;
            viewTemp.MapXmltoTreeView(m_iNodeCount);
			i++;
		}
	}

    /// <summary>
    /// Loads an already structured XML file in place of the current content instead of parsing a
    /// trace.
    /// </summary>
    public void OpenOATSDocument(string fileName)
    {
        myFileName = fileName;
        try
        {
            // With no resolver, Load does not fetch external resources such as a DTD named in the
            // file.
            XmlResolver = null;
            Load(myFileName);
        }
        catch (Exception systemException)
        {
            if (systemException is FileNotFoundException)
                MessageBox.Show("file not found");
            else
                MessageBox.Show("Some problem reading the file");
        }

        int i = 0;

        while (i < viewList.Count)
        {
            COLTTViewerView viewTemp = viewList[i] as COLTTViewerView;
            viewTemp.Text = fileName;
            // Passes the fixed value 9999 where the trace loader passes its element count.
            viewTemp.MapXmltoTreeView(9999);
            i++;
        }
    }
	//The Notifications /////////////////////////////////////////////////

	public void UpdateAllViews(COLTTViewerView view)
	{
		int i = 0;
		
		while(i < viewList.Count)
		{
			COLTTViewerView viewTemp = viewList[i] as COLTTViewerView;
			// Every view except the given one is redrawn; with null, as from DeleteContents,
			// Equals is false for each view, so all are redrawn.
			if(viewTemp.Equals(view) != true) 
			{
				// display the view if this is not the source of the deletion.
				viewTemp.Invalidate();
				// Update after Invalidate makes the repaint happen now rather than when the
				// message queue is next drained.
				viewTemp.Update();
			}
			i++;
		}
	}

	public void DeleteContents()
	{
		// Notify views of the deletion.
		UpdateAllViews(null);
	}

    /// <summary>
    /// Hides rather than overrides the base method, so calls through an XmlDocument reference or
    /// through the other overloads skip the count.
    /// </summary>
    public new XmlElement CreateElement(string name)
    {
        m_iNodeCount++;
        return base.CreateElement(name);
    }

    /// <summary>
    /// Disposing runs destructorImpl; a call with false does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            destructorImpl();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
