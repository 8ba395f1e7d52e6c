using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LiveSpaceSaver
{
    partial class Form1
    {
        private WebBrowser webBrowserContentItem;
        private SplitContainer splitContainer1;
        private WebBrowser webBrowserBlogPreview;
        private WebBrowser webBrowserHelper;
        private SaveFileDialog saveFileDialogSave;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonSave;
        private ToolStripLabel toolStripLabelUserName;
        private ToolStripTextBox toolStripTextBoxUserName;
        private ToolStripButton toolStripButtonGetContent;
        private TableLayoutPanel tableLayoutPanel1;
        private StatusStrip statusStrip1;
        private ToolStripProgressBar toolStripProgressBar1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private TreeView treeViewSpaceContents;
        private ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.Timer timerPreviewRefresh;
        private StatusStrip statusStrip2;
        private ToolStripStatusLabel toolStripStatusLabelCurrentJob;
        private ToolStripButton toolStripButtonAbout;
        private ToolStripButton toolStripButtonStop;
        private System.Windows.Forms.Timer timerGetBlogTitleTimeout;
        private ToolStripLabel toolStripLabelGetIndexFrom;
        private ToolStripTextBox toolStripTextBoxGetIndexFrom;
        private ToolStripLabel toolStripLabelGetIndexTo;
        private ToolStripTextBox toolStripTextBoxGetIndexTo;

        #region System functions
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    {
                        //Cleanup resources here.
                        if (components != null)
                        {
                            components.Dispose();
                        }


                        if (this.resourceManager != null)
                        {
                            IDisposable disposableResource = this.resourceManager as IDisposable;
                            if (disposableResource != null)
                            {
                                disposableResource.Dispose();
                            }
                        }

                        if (this.strFmtAdapter != null)
                        {
                            IDisposable disposableAdapter = this.strFmtAdapter as IDisposable;
                            if (disposableAdapter != null)
                            {
                                disposableAdapter.Dispose();
                            }
                        }

                        if (this.logger != null)
                        {
                            this.logger.EndLog();
                            IDisposable disposableLogger = this.logger as IDisposable;
                            if (disposableLogger != null)
                            {
                                disposableLogger.Dispose();
                            }
                        }

                        //Implicit dispose children controls, no need to dispose them seperately.
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.treeViewSpaceContents = new System.Windows.Forms.TreeView();
            this.statusStrip2 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelCurrentJob = new System.Windows.Forms.ToolStripStatusLabel();
            this.webBrowserHelper = new System.Windows.Forms.WebBrowser();
            this.webBrowserBlogPreview = new System.Windows.Forms.WebBrowser();
            this.webBrowserContentItem = new System.Windows.Forms.WebBrowser();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelUserName = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBoxUserName = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabelGetIndexFrom = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBoxGetIndexFrom = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabelGetIndexTo = new System.Windows.Forms.ToolStripLabel();
            this.toolStripTextBoxGetIndexTo = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripButtonGetContent = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAbout = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStop = new System.Windows.Forms.ToolStripButton();
            this.saveFileDialogSave = new System.Windows.Forms.SaveFileDialog();
            this.timerPreviewRefresh = new System.Windows.Forms.Timer(this.components);
            this.timerGetBlogTitleTimeout = new System.Windows.Forms.Timer(this.components);
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.statusStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer1);
            resources.ApplyResources(this.toolStripContainer1.ContentPanel, "toolStripContainer1.ContentPanel");
            resources.ApplyResources(this.toolStripContainer1, "toolStripContainer1");
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.statusStrip2);
            this.splitContainer1.Panel2.Controls.Add(this.webBrowserHelper);
            this.splitContainer1.Panel2.Controls.Add(this.webBrowserBlogPreview);
            this.splitContainer1.Panel2.Controls.Add(this.webBrowserContentItem);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.statusStrip1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.treeViewSpaceContents, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.tableLayoutPanel1.SetColumnSpan(this.statusStrip1, 3);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBar1,
            this.toolStripStatusLabel1});
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            resources.ApplyResources(this.toolStripProgressBar1, "toolStripProgressBar1");
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // treeViewSpaceContents
            // 
            this.treeViewSpaceContents.CheckBoxes = true;
            this.tableLayoutPanel1.SetColumnSpan(this.treeViewSpaceContents, 3);
            resources.ApplyResources(this.treeViewSpaceContents, "treeViewSpaceContents");
            this.treeViewSpaceContents.ItemHeight = 18;
            this.treeViewSpaceContents.Name = "treeViewSpaceContents";
            this.treeViewSpaceContents.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("treeViewSpaceContents.Nodes")))});
            this.tableLayoutPanel1.SetRowSpan(this.treeViewSpaceContents, 3);
            this.treeViewSpaceContents.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSpaceContents_AfterCheck);
            this.treeViewSpaceContents.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSpaceContents_AfterSelect);
            // 
            // statusStrip2
            // 
            this.statusStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelCurrentJob});
            resources.ApplyResources(this.statusStrip2, "statusStrip2");
            this.statusStrip2.Name = "statusStrip2";
            // 
            // toolStripStatusLabelCurrentJob
            // 
            this.toolStripStatusLabelCurrentJob.Name = "toolStripStatusLabelCurrentJob";
            resources.ApplyResources(this.toolStripStatusLabelCurrentJob, "toolStripStatusLabelCurrentJob");
            // 
            // webBrowserHelper
            // 
            this.webBrowserHelper.AllowWebBrowserDrop = false;
            this.webBrowserHelper.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(this.webBrowserHelper, "webBrowserHelper");
            this.webBrowserHelper.MinimumSize = new System.Drawing.Size(20, 22);
            this.webBrowserHelper.Name = "webBrowserHelper";
            this.webBrowserHelper.ScrollBarsEnabled = false;
            this.webBrowserHelper.TabStop = false;
            this.webBrowserHelper.WebBrowserShortcutsEnabled = false;
            this.webBrowserHelper.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowserHelper_DocumentCompleted);
            // 
            // webBrowserBlogPreview
            // 
            this.webBrowserBlogPreview.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.webBrowserBlogPreview, "webBrowserBlogPreview");
            this.webBrowserBlogPreview.MinimumSize = new System.Drawing.Size(20, 22);
            this.webBrowserBlogPreview.Name = "webBrowserBlogPreview";
            this.webBrowserBlogPreview.ScriptErrorsSuppressed = true;
            this.webBrowserBlogPreview.WebBrowserShortcutsEnabled = false;
            this.webBrowserBlogPreview.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowserBlogPreview_Navigating);
            this.webBrowserBlogPreview.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowserBlogPreview_DocumentCompleted);
            // 
            // webBrowserContentItem
            // 
            this.webBrowserContentItem.AllowWebBrowserDrop = false;
            this.webBrowserContentItem.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(this.webBrowserContentItem, "webBrowserContentItem");
            this.webBrowserContentItem.MinimumSize = new System.Drawing.Size(20, 22);
            this.webBrowserContentItem.Name = "webBrowserContentItem";
            this.webBrowserContentItem.ScrollBarsEnabled = false;
            this.webBrowserContentItem.TabStop = false;
            this.webBrowserContentItem.WebBrowserShortcutsEnabled = false;
            this.webBrowserContentItem.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowserContentItem_DocumentCompleted);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelUserName,
            this.toolStripTextBoxUserName,
            this.toolStripLabelGetIndexFrom,
            this.toolStripTextBoxGetIndexFrom,
            this.toolStripLabelGetIndexTo,
            this.toolStripTextBoxGetIndexTo,
            this.toolStripButtonGetContent,
            this.toolStripButtonSave,
            this.toolStripButtonAbout,
            this.toolStripButtonStop});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripLabelUserName
            // 
            this.toolStripLabelUserName.Name = "toolStripLabelUserName";
            resources.ApplyResources(this.toolStripLabelUserName, "toolStripLabelUserName");
            // 
            // toolStripTextBoxUserName
            // 
            this.toolStripTextBoxUserName.BackColor = System.Drawing.SystemColors.Window;
            this.toolStripTextBoxUserName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.toolStripTextBoxUserName.Name = "toolStripTextBoxUserName";
            resources.ApplyResources(this.toolStripTextBoxUserName, "toolStripTextBoxUserName");
            // Mono sizes a tool strip text box by its text; the minimum keeps the designed width.
            this.toolStripTextBoxUserName.TextBox.MinimumSize = this.toolStripTextBoxUserName.Size;
            this.toolStripTextBoxUserName.TextChanged += new System.EventHandler(this.toolStripTextBoxUserName_TextChanged);
            // 
            // toolStripLabelGetIndexFrom
            // 
            this.toolStripLabelGetIndexFrom.Name = "toolStripLabelGetIndexFrom";
            resources.ApplyResources(this.toolStripLabelGetIndexFrom, "toolStripLabelGetIndexFrom");
            // 
            // toolStripTextBoxGetIndexFrom
            // 
            this.toolStripTextBoxGetIndexFrom.AutoToolTip = true;
            this.toolStripTextBoxGetIndexFrom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.toolStripTextBoxGetIndexFrom.Name = "toolStripTextBoxGetIndexFrom";
            resources.ApplyResources(this.toolStripTextBoxGetIndexFrom, "toolStripTextBoxGetIndexFrom");
            this.toolStripTextBoxGetIndexFrom.TextBox.MinimumSize = this.toolStripTextBoxGetIndexFrom.Size;
            this.toolStripTextBoxGetIndexFrom.TextChanged += new System.EventHandler(this.toolStripTextBoxGetIndexFrom_TextChanged);
            // 
            // toolStripLabelGetIndexTo
            // 
            this.toolStripLabelGetIndexTo.Name = "toolStripLabelGetIndexTo";
            resources.ApplyResources(this.toolStripLabelGetIndexTo, "toolStripLabelGetIndexTo");
            // 
            // toolStripTextBoxGetIndexTo
            // 
            this.toolStripTextBoxGetIndexTo.AutoToolTip = true;
            this.toolStripTextBoxGetIndexTo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.toolStripTextBoxGetIndexTo.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
            this.toolStripTextBoxGetIndexTo.Name = "toolStripTextBoxGetIndexTo";
            resources.ApplyResources(this.toolStripTextBoxGetIndexTo, "toolStripTextBoxGetIndexTo");
            this.toolStripTextBoxGetIndexTo.TextBox.MinimumSize = this.toolStripTextBoxGetIndexTo.Size;
            this.toolStripTextBoxGetIndexTo.TextChanged += new System.EventHandler(this.toolStripTextBoxGetIndexTo_TextChanged);
            // 
            // toolStripButtonGetContent
            // 
            resources.ApplyResources(this.toolStripButtonGetContent, "toolStripButtonGetContent");
            this.toolStripButtonGetContent.Name = "toolStripButtonGetContent";
            this.toolStripButtonGetContent.Click += new System.EventHandler(this.toolStripButtonGetContent_Click);
            // 
            // toolStripButtonSave
            // 
            resources.ApplyResources(this.toolStripButtonSave, "toolStripButtonSave");
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Click += new System.EventHandler(this.toolStripButtonSave_Click);
            // 
            // toolStripButtonAbout
            // 
            resources.ApplyResources(this.toolStripButtonAbout, "toolStripButtonAbout");
            this.toolStripButtonAbout.Name = "toolStripButtonAbout";
            this.toolStripButtonAbout.Click += new System.EventHandler(this.toolStripButtonAbout_Click);
            // 
            // toolStripButtonStop
            // 
            this.toolStripButtonStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButtonStop, "toolStripButtonStop");
            this.toolStripButtonStop.Name = "toolStripButtonStop";
            this.toolStripButtonStop.Click += new System.EventHandler(this.toolStripButtonStop_Click);
            // 
            // saveFileDialogSave
            // 
            resources.ApplyResources(this.saveFileDialogSave, "saveFileDialogSave");
            // 
            // timerPreviewRefresh
            // 
            this.timerPreviewRefresh.Enabled = true;
            this.timerPreviewRefresh.Interval = 5000;
            this.timerPreviewRefresh.Tick += new System.EventHandler(this.timerPreviewRefresh_Tick);
            // 
            // timerGetBlogTitleTimeout
            // 
            this.timerGetBlogTitleTimeout.Interval = 300000;
            this.timerGetBlogTitleTimeout.Tick += new System.EventHandler(this.timerGetBlogTitleTimeout_Tick);
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.statusStrip2.ResumeLayout(false);
            this.statusStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void Form1_Load(object sender, System.EventArgs e)
        {

        }

        private void textBoxAccount_TextChanged(object sender, System.EventArgs e)
        {

        }

        private void buttonLogin_Click(object sender, System.EventArgs e)
        {
        }

        private void buttonQuit_Click(object sender, System.EventArgs e)
        {
        }

        private void webBrowserContentItem_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (this.browserTask == this.BTSGetBlogsOfIndex)
            {
                this.OnGotOneBlogIndex(this.webBrowserContentItem.Url.OriginalString);
            }
        }

        private void treeViewSpaceContents_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                if (e.Node.Checked)
                {
                    if (toolStripProgressBar1.Value == toolStripProgressBar1.Maximum)
                    {
                        toolStripProgressBar1.Maximum = 0;
                        toolStripProgressBar1.Value = 0;
                    }
                }
                if (e.Node.Nodes.Count > 0)
                {
                    /* Calls the CheckAllChildNodes method, passing in the current
                    Checked value of the TreeNode whose checked state changed. */
                    this.CheckAllChildNodes(e.Node, e.Node.Checked);
                }
                PreviewBlogPosts(e.Node);
            }
        }

        private void treeViewSpaceContents_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }


        private void webBrowserBlogPreview_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.logger.WriteLog("webBrowserBlogPreview_DocumentCompleted: Preview loaded into browser.");
        }

        private void webBrowserHelper_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            int i = 0;
            TreeNode currentNode = null;
            string currentTaskItemTag = null;

            this.logger.WriteLog("webBrowserHelper_DocumentCompleted: Page content loaded into browser, process starts.");
            currentTaskItemTag = ExtractUrlFromPageContent(this.webBrowserHelper.DocumentText);
            foreach (TreeNode tmpTreeNode in this.previewTaskList)
            {
                currentNode = tmpTreeNode;
                {
                    string decodedString = this.strFmtAdapter.DecodeHtmlEncodedCharacters(((NodeIndexTag)tmpTreeNode.Tag).tag);
                    string decodedTag = this.strFmtAdapter.DecodeHtmlEncodedCharacters(currentTaskItemTag);

                    if (String.Compare(decodedString, decodedTag) == 0)
                    {
                        break;
                    }
                }
                i++;
            }

            if (i + 1 > this.previewTaskList.Count)
            {
                //The page does not belong to any pending preview task.
                return;
            }

            //Extract the interested parts from the page
            string blogContent = "";

            if (previewTask == PT_DISPLAY)
            {
                HtmlDocument htmlDoc = this.webBrowserHelper.Document;

                foreach (HtmlElement divElem in htmlDoc.GetElementsByTagName("DIV"))
                {
                    if (!string.IsNullOrEmpty(divElem.Id) && divElem.Id.StartsWith("entrycns"))
                    {
                        //Keep only the date part of the blog date block.
                        foreach (HtmlElement nobrElem in divElem.GetElementsByTagName("NOBR"))
                        {
                            if (!string.IsNullOrEmpty(nobrElem.Id) && nobrElem.Id.StartsWith("blogDT"))
                            {
                                nobrElem.Parent.OuterHtml = nobrElem.OuterHtml;
                                break;
                            }
                        }
                        blogContent += divElem.OuterHtml;
                    }
                    else if (!string.IsNullOrEmpty(divElem.Id))
                    {
                        //Comments of the blog entry.
                        if (divElem.Id.StartsWith("sn_ccHtmlCommentControl"))
                        {
                            if (divElem.Parent != null && divElem.Parent.Parent != null)
                            {
                                blogContent += divElem.Parent.Parent.InnerHtml;
                            }
                        }
                        else if (divElem.Id.StartsWith("cc2_txt_") && divElem.Parent != null)
                        {
                            blogContent += divElem.Parent.InnerHtml;
                        }
                    }
                }

                //Now the task done, add to preview post list or cache.
                if (currentNode.Checked)
                {
                    this.PreviewContentChanged = true;
                    this.PutItemToPreview(currentTaskItemTag, blogContent);
                }
                else
                {
                    this.PutItemToCache(currentTaskItemTag, blogContent);
                }
            }

            this.logger.WriteLog("webBrowserHelper_DocumentCompleted: process blog page finished.");
            this.previewTaskList.RemoveAt(i);
            this.PreviewContent = GetAllPostContent();
            toolStripProgressBar1.Increment(1);
            this.toolStripStatusLabelCurrentJob.Text = toolStripProgressBar1.Value.ToString() + "/" + toolStripProgressBar1.Maximum.ToString() +" " + currentNode.FullPath + ".";
            //Posts unchecked while they were queued need no download: skip them all.
            while (this.previewTaskList.Count > 0 && !((TreeNode)this.previewTaskList[0]).Checked)
            {
                this.previewTaskList.RemoveAt(0);
                this.toolStripProgressBar1.Increment(1);
            }
            if (this.previewTaskList.Count > 0)
            {
                TreeNode nodeNextTreeItem = null;
                string content = null;

                nodeNextTreeItem = (TreeNode)this.previewTaskList[0];
                this.logger.WriteLog("webBrowserHelper_DocumentCompleted: Continue loading next blog preview.");
                content = WebPageHtmlReader(((NodeIndexTag)nodeNextTreeItem.Tag).tag);
                content = PreProcessBlogPage(content);
                content = AttachUrlToPageContent(content, ((NodeIndexTag)nodeNextTreeItem.Tag).tag);
                this.logger.WriteLog("webBrowserHelper_DocumentCompleted: Next blog preview loaded, filling browser.");
                webBrowserHelper.DocumentText = content;
            }
            else
            {
                this.previewTask = this.PT_NOTHING;
                this.PreviewTaskDone = true;

                this.treeViewSpaceContents.Enabled = true;
                if (!this.InRetrievingBlogIndex)
                {
                    if (GetCheckedLevel2ItemCount() > 0)
                    {
                        this.toolStripButtonSave.Enabled = true;
                    }
                }
                this.logger.WriteLog("webBrowserHelper_DocumentCompleted: All blog preview loaded.");
            }
        }

        private void buttonSave_Click(object sender, System.EventArgs e)
        {
        }

        private void toolStripTextBoxUserName_TextChanged(object sender, System.EventArgs e)
        {
            this.toolStripButtonGetContent.Enabled = string.IsNullOrEmpty(toolStripTextBoxUserName.Text) == true ? false : true;
        }

        private void toolStripButtonSave_Click(object sender, System.EventArgs e)
        {
            this.logger.WriteLog("toolStripButtonSave_Click: Save button clicked.");
            DialogResult saveResult = saveFileDialogSave.ShowDialog();
            if (saveResult == DialogResult.OK && saveFileDialogSave.FileName != "")
            {
                string tmpString = null;

                //The offline blog files will be save as a single HTML file and
                //a directory containing all pictures that the html file
                //referenced.
                if (this.saveFileDialogSave.FilterIndex == 1)
                {
                    tmpString = this.webBrowserBlogPreview.DocumentText;

                    System.Windows.Forms.HtmlDocument htmlDoc = webBrowserBlogPreview.Document;
                    System.Windows.Forms.HtmlElementCollection elemHtmlTags = htmlDoc.GetElementsByTagName("HTML");
                    System.Collections.IEnumerator htmlElem = elemHtmlTags.GetEnumerator();
                    htmlElem.MoveNext();
                    System.Windows.Forms.HtmlElement tmpElem =(HtmlElement)htmlElem.Current;

                    FileInfo saveFileInfo;
                    string savePicDirName;
                    string savePicDirAbsoluteName;


                    //Construct pictures directory name and check / expand it.
                    saveFileInfo = new FileInfo(saveFileDialogSave.FileName);
                    savePicDirName = saveFileInfo.Name + "-pics" + "\\";
                    savePicDirAbsoluteName = saveFileInfo.DirectoryName + "\\" + savePicDirName;

                    {
                        try
                        {
                            if (!Directory.Exists(savePicDirAbsoluteName))
                            {
                                Directory.CreateDirectory(savePicDirAbsoluteName);
                            }
                        }
                        catch (Exception exft)
                        {
                            MessageBox.Show(this.resourceManager.GetString("MSG_ERR_CCFFP") + exft, this.resourceManager.GetString("MSG_ERR_FCE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }

                    //Retrieve the images.
                    HtmlElementCollection imgTags = htmlDoc.GetElementsByTagName("IMG");
                    IEnumerator ieImgTags = imgTags.GetEnumerator();
                    WebClient wcClient = new WebClient();
                    string tmpString2;
                    string tmpString3;
                    string tmpString4;
                    UInt32 imgFileNameIndex;

                    imgFileNameIndex = 0;

                    this.toolStripProgressBar1.Value = 0;
                    this.toolStripProgressBar1.Maximum = imgTags.Count + 1;

                    ArrayList imgDownloadList = new ArrayList();

                    this.logger.WriteLog("toolStripButtonSave_Click: Prepare image list to download.");
                    while (ieImgTags.MoveNext())
                    {
                        HtmlElement tmpElem2 = (HtmlElement)ieImgTags.Current;

                        tmpString2 = tmpElem2.GetAttribute("SRC");
                        tmpString3 = String.Format("{0:D6}", imgFileNameIndex);
                        imgFileNameIndex++;
                        tmpString4 = savePicDirAbsoluteName + tmpString3;
                        PicDownloadItem pdiTemp = new PicDownloadItem(tmpString2, tmpString4);
                        imgDownloadList.Add(pdiTemp);
                        //Update reference it to real local file
                        tmpElem2.SetAttribute("SRC", (savePicDirName + tmpString3));
                    }


                    this.logger.WriteLog("toolStripButtonSave_Click: Image list to download ready, total: " + imgDownloadList.Count);
                    //Save the html file
                    StreamWriter sw;
                    this.logger.WriteLog("toolStripButtonSave_Click: Writting file: \"" + this.saveFileDialogSave.FileName + "\"");
                    sw = new StreamWriter(this.saveFileDialogSave.FileName, false, Encoding.UTF8);
                    string swFinalString = null;
                    swFinalString = tmpElem.OuterHtml;
                    sw.Write(swFinalString);
                    sw.Close();
                    this.logger.WriteLog("toolStripButtonSave_Click: Writting file done, conent length: " + swFinalString.Length);
                    this.toolStripProgressBar1.Increment(1);

                    for (int i = 0; i < imgDownloadList.Count; i++)
                    {
                        PicDownloadItem picIt = (PicDownloadItem)imgDownloadList[i];

                        this.logger.WriteLog("toolStripButtonSave_Click: Downloading image file, " + (this.toolStripProgressBar1.Value + 1) + "/" + this.toolStripProgressBar1.Maximum + " "
                            + " original link: \"" + picIt.remoteLink + "\", destination file: \"" + picIt.localFile + "\"");
                        try
                        {
                            wcClient.DownloadFile(picIt.remoteLink, picIt.localFile);
                            this.toolStripProgressBar1.Increment(1);
                        }
                        catch (WebException e4)
                        {
                            this.logger.WriteLog("toolStripButtonSave_Click: Failed to download image file, destination file: \"" + picIt.localFile + "\": " + e4.Message);
                            this.toolStripProgressBar1.Increment(1);
                        }
                        catch (NotSupportedException e5)
                        {
                            this.logger.WriteLog("toolStripButtonSave_Click: Failed to download image file, destination file: \"" + picIt.localFile + "\": " + e5.Message);
                            this.toolStripProgressBar1.Increment(1);
                        }
                        this.logger.WriteLog("toolStripButtonSave_Click: Download finshed, file: \"" + picIt.localFile + "\"");
                    }
                    wcClient.Dispose();
                    this.logger.WriteLog("toolStripButtonSave_Click: Refresh preview browser.");
                    this.webBrowserBlogPreview.DocumentText = tmpString;
                    MessageBox.Show(this.resourceManager.GetString("MSG_INF_SAVEFINISHED"), this.resourceManager.GetString("MSG_TIT_SAVEFINISHED"), MessageBoxButtons.OK, MessageBoxIcon.None);
                }
            }
        }

        private void webBrowserBlogPreview_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (string.Compare(e.Url.AbsoluteUri, "about:blank") != 0)
            {
                e.Cancel = true;
            }
        }

        private void timerPreviewRefresh_Tick(object sender, System.EventArgs e)
        {
            if (PreviewContentChanged)
            {
                if ((webBrowserBlogPreview.ReadyState == WebBrowserReadyState.Complete) ||
                    (webBrowserBlogPreview.ReadyState == WebBrowserReadyState.Uninitialized))
                {
                    this.logger.WriteLog("timerPreviewRefresh_Tick: Preview content changed, reload browser.");
                    webBrowserBlogPreview.DocumentText = PreviewContent;
                    PreviewContentChanged = false;
                }
            }
        }

        private void toolStripButtonAbout_Click(object sender, System.EventArgs e)
        {
            AboutDialog aboutDLG = null;
            aboutDLG = new AboutDialog();
            aboutDLG.ShowDialog();
            aboutDLG.Dispose();
            
        }

        private void toolStripButtonStop_Click(object sender, System.EventArgs e)
        {
            this.webBrowserBlogPreview.Stop();
            this.webBrowserHelper.Stop();
            this.webBrowserContentItem.Stop();
        }

        private void timerGetBlogTitleTimeout_Tick(object sender, System.EventArgs e)
        {
            //Time out, so we hard stop the content item browser and emulate a completed event.
            this.webBrowserContentItem.Stop();
            if (this.browserTask == this.BTSGetBlogsOfIndex)
            {
                this.OnGotOneBlogIndex(this.webBrowserContentItem.Url.OriginalString);
            }

        }

        private void toolStripTextBoxGetIndexFrom_TextChanged(object sender, EventArgs e)
        {
            this.getBlogFromMonth = VerifyYearMonthFormat(this.toolStripTextBoxGetIndexFrom.Text);
        }

        private void toolStripTextBoxGetIndexTo_TextChanged(object sender, EventArgs e)
        {
            this.getBlogToMonth = VerifyYearMonthFormat(this.toolStripTextBoxGetIndexTo.Text);
        }

        private void toolStripButtonGetContent_Click(object sender, System.EventArgs e)
        {
            this.logger.WriteLog("toolStripButtonGetContent_Click: Get content button clicked.");
            ResetStates();
            this.treeViewSpaceContents.Nodes[0].Nodes.Clear();
            this.InRetrievingBlogIndex = true;
            this.toolStripButtonSave.Enabled = false;
            this.browserTask = this.BTSGetBlogIndex;

            //A whole address is taken as it is, a user name is put behind the common blog address.
            if (this.toolStripTextBoxUserName.Text.StartsWith(this.URLPrefix))
            {
                this.BlogUserURL = this.toolStripTextBoxUserName.Text;
            }
            else
            {
                this.BlogUserURL = this.BlogCommonURL + this.toolStripTextBoxUserName.Text;
            }
            OnGotLiveSpaceFirstPage(WebPageHtmlReader(this.BlogUserURL));
        }

        private void webBrowserContent_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            HtmlDocument htmlDoc = ((WebBrowser)sender).Document;

            //Every month of the index list within From..To becomes a month node and a task.
            foreach (HtmlElement anchorElem in htmlDoc.GetElementsByTagName("A"))
            {
                Match monthMatch = Regex.Match(anchorElem.Id, "^LN_(\\d{4})(\\d{1,2})$");
                if (monthMatch.Success)
                {
                    DateTime month = new DateTime(Convert.ToInt32(monthMatch.Groups[1].Value), Convert.ToInt32(monthMatch.Groups[2].Value), 1);
                    if ((this.getBlogFromMonth == null || month >= (DateTime)this.getBlogFromMonth) &&
                        (this.getBlogToMonth == null || month <= (DateTime)this.getBlogToMonth))
                    {
                        TreeNode monthNode = new TreeNode(anchorElem.InnerText);
                        monthNode.Tag = GetNextTreeNodeTag(anchorElem.GetAttribute("href"));
                        this.treeViewSpaceContents.Nodes[0].Nodes.Add(monthNode);
                        this.browserTaskList.Add(monthNode);
                    }
                }
            }

            this.logger.WriteLog("webBrowserContent_DocumentCompleted: Months to retrieve: " + this.browserTaskList.Count);
            this.toolStripProgressBar1.Maximum = this.browserTaskList.Count;
            if (this.browserTaskList.Count > 0)
            {
                this.browserTask = this.BTSGetBlogsOfIndex;
                GetBlogItemStartNavigateWithTimeout(((NodeIndexTag)((TreeNode)this.browserTaskList[0]).Tag).tag);
            }
            else
            {
                this.InRetrievingBlogIndex = false;
            }
            //The index browser is made for this one list.
            ((WebBrowser)sender).Dispose();
        }
    }
}
