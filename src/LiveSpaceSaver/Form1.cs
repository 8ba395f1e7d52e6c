/*
 * Downloads a blog space's index into the tree (root, then month nodes, then post nodes) and
 * builds a preview of the checked posts. Get content fetches the first page with
 * WebPageHtmlReader. OnGotLiveSpaceFirstPage hands the month list to a hidden browser, which fills
 * browserTaskList. webBrowserContentItem then visits each month page under a timeout, and
 * OnGotOneBlogIndex adds the posts and follows next-page links. Checking nodes runs
 * PreviewBlogPosts and PreviewSingleBlogPost, which queue post nodes in previewTaskList for
 * webBrowserHelper. Each finished page becomes a CacheItem in previewPostList or previewCacheList,
 * and GetAllPostContent rebuilds PreviewContent, which a timer pushes into the preview browser.
 */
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
    public partial class Form1 : Form
    {
        #region program logic
        #region data variables
        /// <summary>
        /// Started in the constructor and ended in Dispose; nearly every step of the download and
        /// preview flow writes a line here.
        /// </summary>
        private LogWriter logger;
            
            ComponentResourceManager resourceManager; // Used for string resources
        /// <summary>
        /// Read from the "systemString.UrlPart" resource; a user name typed without URLPrefix is
        /// appended to it to form BlogUserURL.
        /// </summary>
        private string BlogCommonURL;             //"http://cn.bing.com/profile/"
        /// <summary>
        /// The address fetched as the space's first page, rebuilt on every Get content click.
        /// </summary>
        private string BlogUserURL;
        private string URLPrefix;                  //"http://"

        /// <summary>
        /// Holds BTSGetBlogIndex, BTSGetBlogsOfIndex or an empty string; the completion handlers
        /// compare it with those strings to decide whether a loaded page is a month page to
        /// process.
        /// </summary>
        private string browserTask;                // Task indicator for webBrowserContentItem.

        /// <summary>
        /// PT_DISPLAY while webBrowserHelper works through previewTaskList, PT_NOTHING otherwise;
        /// OnGotOneBlogIndex starts the queued downloads only when it finds PT_NOTHING.
        /// </summary>
        private int previewTask;                   // Task indicator for webBrowserHelper.
        private int PT_NOTHING;
        private int PT_DISPLAY;
        private int PT_PHOTO;

        /// <summary>
        /// Source of NodeIndexTag ids, shared by all instances because it is static. Ids rise in
        /// node creation order, which is the order previewPostList and the preview page follow.
        /// </summary>
        private static int absolutTreeNodeIndex;
        private uint debugGetIndexFrom;
        private uint debugGetIndexTo;
        private uint blogEntryCnt;

        //Task definitions for webBrowserContentItem, used by browserTask
        private string BTSGetBlogIndex;           // Get blog content index
        private string BTSGetBlogsOfIndex;        // Get all blog entries under the index

        private string PreviewContent;            // Preview content for webBrowserBlogPreview
        private bool PreviewContentChanged;       // Indicator for whether PreviewContent is changed
        private bool PreviewTaskDone;             // Whether all preview task done

        private bool InRetrievingBlogIndex;       // Whether it's retrieving blog index now

        /// <summary>
        /// Month nodes still to be visited; element 0 is the month currently being navigated.
        /// </summary>
        ArrayList browserTaskList;                // Tasks for webBrowserContentItem
        /// <summary>
        /// Post nodes whose pages still have to be loaded by webBrowserHelper; element 0 is the
        /// page being loaded now.
        /// </summary>
        ArrayList previewTaskList;                // Tasks for webBrowserHelper
        /// <summary>
        /// Kept sorted by NodeIndexTag id, so GetAllPostContent emits posts in tree order.
        /// </summary>
        ArrayList previewPostList;                // Blog texts for preview, not cached yet
        ArrayList previewCacheList;               // Blog texts not for preview, but in cache

        StringFmtAdapter strFmtAdapter;

        /// <summary>
        /// A boxed DateTime for the first day of a month, or null when the text box holds no valid
        /// year-month, which leaves that end of the range open.
        /// </summary>
        ValueType getBlogFromMonth;
        ValueType getBlogToMonth;
        #endregion

        #region system function
        /// <summary>
        /// Sets up the resources, the task markers and the empty lists that the handlers rely on,
        /// then starts the run log.
        /// </summary>
        public Form1()
        {
            absolutTreeNodeIndex = 0;
            InitializeComponent();
            this.resourceManager = new System.ComponentModel.ComponentResourceManager(typeof(Form1)); 
            this.strFmtAdapter = new StringFmtAdapter();

            //We don't want to have any application for blog view, to display "text only" blog is quite enough.
            webBrowserBlogPreview.IsWebBrowserContextMenuEnabled = false;

            //Get fixed data from resource
            BlogCommonURL = resourceManager.GetString("systemString.UrlPart");
            BlogUserURL = "";
            URLPrefix = "http://";
            //Init task strings for browserTask
            BTSGetBlogIndex = "GetBlogIndex";
            BTSGetBlogsOfIndex = "GetBlogsOfIndex";

            //Init our variables
            browserTask = "";
            PreviewContent = "";
            PreviewContentChanged = false;
            PreviewTaskDone = true;
            // Save stays off until at least one checked post has been fetched.
            this.toolStripButtonSave.Enabled = false;
            this.InRetrievingBlogIndex = false;

            //Create our browser lists
            browserTaskList = new ArrayList();
            previewTaskList = new ArrayList();
            previewPostList = new ArrayList();
            previewCacheList = new ArrayList();

            //Task types for webBrowserHelper
            PT_NOTHING = 0;        // No task
            PT_DISPLAY = 1;        // To get blog entry text for preview
            PT_PHOTO = 2;          // To get the photo from blog entry for preview
            previewTask = this.PT_NOTHING;

            //Create timer
            this.timerGetBlogTitleTimeout.Interval = 300000;
            this.blogEntryCnt = 0;

            this.logger = new LogWriter();
            // A relative file name, so the log goes to the process's current directory.
            this.logger.StartLog("runlog.txt");
        }
        #endregion

        #region User defined function
        /// <summary>
        /// Recursively gives every descendant of treeNode the same check state. Setting Checked
        /// from code raises AfterCheck with TreeViewAction.Unknown, which
        /// treeViewSpaceContents_AfterCheck ignores. Only the node the user clicked starts a
        /// preview, and PreviewBlogPosts then covers its descendants itself.
        /// </summary>
        public void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
        {
            TreeNode node = null;

            foreach (TreeNode tmpNode in treeNode.Nodes)
            {
                node = tmpNode;
                // Set the node's state to the same as the parent node.
                node.Checked = nodeChecked;
                if (node.Nodes.Count > 0)
                {
                    // If the current node has child nodes, call the CheckAllChildsNodes method recursively.
                    this.CheckAllChildNodes(node, nodeChecked);
                }
            }
        }

        /// <summary>
        /// Linear search of previewCacheList by exact tag text. It returns an empty string when
        /// nothing matches, and callers test with IsNullOrEmpty, so an item cached with empty
        /// content counts as absent.
        /// </summary>
        public string GetItemFromCache(string tag)
        {
            foreach (CacheItem tmpItem in this.previewCacheList)
            {
                if (String.Compare(tmpItem.idtag.tag, tag) == 0)
                {
                    return tmpItem.content;
                }
            }

            return "";
        }

        /// <summary>
        /// Same search as the tag overload, but by NodeIndexTag id.
        /// </summary>
        public string GetItemFromCache(int id)
        {
            foreach (CacheItem tmpItem in this.previewCacheList)
            {
                if (tmpItem.idtag.id == id)
                {
                    return tmpItem.content;
                }
            }

            return "";
        }

        /// <summary>
        /// Looks a tag up in previewPostList, the posts currently shown; it returns an empty string
        /// when the tag is absent.
        /// </summary>
        public string GetItemFromPreview(string tag)
        {
            foreach (CacheItem tmpItem in this.previewPostList)
            {
                if (String.Compare(tmpItem.idtag.tag, tag) == 0)
                {
                    return tmpItem.content;
                }
            }

            return "";
        }

        /// <summary>
        /// Builds the whole preview page from previewPostList. Each post's month comes from
        /// FindCategoryFromId, and the month text is written as a heading whenever it differs from
        /// the previous post's month. For example, posts 3 and 4 of month A and post 7 of month B
        /// give "&lt;html&gt;A&lt;br&gt;&lt;br&gt;
        /// p3&lt;br&gt;&lt;hr&gt;&lt;br&gt;p4&lt;br&gt;&lt;hr&gt;&lt;br&gt;B&lt;br&gt;&lt;br&gt;
        /// p7&lt;br&gt;&lt;hr&gt;&lt;br&gt;&lt;/html&gt;".
        /// </summary>
        public string GetAllPostContent()
        {
            int count = 0;
            int start = 0;
            TreeNode nodeOfPosts = null;
            TreeNode nodeOfIndexes = null;

            this.logger.WriteLog("GetAllPostContent: Start.");
            // The capacity only presizes the buffer; longer content still grows it.
            StringBuilder tmpStringBuilder = new StringBuilder(81960);

            tmpStringBuilder.Append("<html>");
            nodeOfIndexes = null;
            count = this.previewPostList.Count;
            for(start = 0; start < count; start++)
            {
                CacheItem tmpItem = (CacheItem)this.previewPostList[start];

                nodeOfPosts = FindCategoryFromId(tmpItem.idtag.id);
                if (nodeOfPosts == null)
                {
                    // A post no longer found in the tree ends the loop, so it and every later post
                    // are left out of the page.
                    break;
                }
                // Compares node references, so a month's heading is repeated only if its posts are
                // not next to each other in id order.
                if (nodeOfIndexes != nodeOfPosts)
                {
                    nodeOfIndexes = nodeOfPosts;
                    tmpStringBuilder.Append(nodeOfPosts.Text);
                    tmpStringBuilder.Append("<br><br> ");
                }
                //Append our separator to every post.
                tmpStringBuilder.Append(tmpItem.content);
                tmpStringBuilder.Append("<br><hr><br>");
            }

            tmpStringBuilder.Append("</html>");

            this.logger.WriteLog("GetAllPostContent: End.");
            return tmpStringBuilder.ToString();
        }

        /// <summary>
        /// Moves the cached item with this id into previewPostList at its id position. If no cached
        /// item has the id, the lists are left unchanged.
        /// </summary>
        public void MoveItemFromCacheToPreview(int id)
        {
            int i = 0;
            CacheItem item = null;

            foreach (CacheItem tmpItem in this.previewCacheList)
            {
                item = tmpItem;
                if (item.idtag.id == id)
                {
                    int j = 0;
                    foreach (CacheItem tmpListItem in this.previewPostList)
                    {
                        if (tmpListItem.idtag.id > item.idtag.id)
                        {
                            break;
                        }
                        j++;
                    }
                    // j is the index of the first post with a larger id, or Count. For example,
                    // ids 2, 5 and 9 with item 6 give j = 2, so the list becomes 2, 5, 6, 9.
                    this.previewPostList.Insert(j, item);

                    break;
                }
                i++;
            }

            // The removal waits until the foreach has ended, because changing an ArrayList while
            // enumerating it throws. When no id matched, i equals Count and nothing is removed.
            if (i < this.previewCacheList.Count)
            {
                this.previewCacheList.RemoveAt(i);
            }
            return;
        }

        /// <summary>
        /// Takes the item with this id out of previewPostList and keeps it in previewCacheList, so
        /// unchecking and rechecking a post needs no new download.
        /// </summary>
        public void MoveItemToCache(int id)
        {
            int i = 0;
            CacheItem item = null;

            foreach (CacheItem tmpItem in this.previewPostList)
            {
                item = tmpItem;
                if (item.idtag.id == id)
                {
                    // Adds the item only if no cached item has the same id, which keeps the cache
                    // free of duplicates.
                    if(string.IsNullOrEmpty(GetItemFromCache(id)))
                    {
                        this.previewCacheList.Add(item);
                    }
                    break;
                }
                i++;
            }

            if (i < this.previewPostList.Count)
            {
                this.previewPostList.RemoveAt(i);
            }            
            return;
        }

        /// <summary>
        /// Stores downloaded content for a checked post in previewPostList at its id position.
        /// Nothing is stored if the tag is already shown or if no post node carries the tag.
        /// </summary>
        public void PutItemToPreview(string tag,string content)
        {
            TreeNode nodeFound = null;

            //the item exists in previewPostList.
            if (!string.IsNullOrEmpty(GetItemFromPreview(tag)))
            {
                return;
            }


            //Step 0: find the item_id from the tree.
            {
                // Nodes[0] is the root. tncTop holds the month nodes and tncMonth holds the post
                // nodes of one month.
                TreeNode nodeHaveChildren = this.treeViewSpaceContents.Nodes[0];
                TreeNodeCollection tncTop = nodeHaveChildren.Nodes;

                foreach (TreeNode tnTop in tncTop)
                {
                    TreeNodeCollection tncMonth = tnTop.Nodes;

                    foreach(TreeNode tnMonth in tncMonth)
                    {
                        // Both sides are HTML-decoded, so a link that was encoded differently in
                        // the page than in the tree still matches.
                        string nodeTag = this.strFmtAdapter.DecodeHtmlEncodedCharacters(((NodeIndexTag)tnMonth.Tag).tag);
                        string currentHtmlTag = this.strFmtAdapter.DecodeHtmlEncodedCharacters(tag);
                        if (String.Compare(nodeTag, currentHtmlTag) == 0)
                        {
                            nodeFound = tnMonth;
                            break;
                        }
                    }
                    if (nodeFound != null)
                    {
                        break;
                    }
                }

                if (nodeFound == null)
                {
                    return;
                }
            }

            CacheItem item = new CacheItem();
            CacheItem tmpItem = null;
            item.idtag = (NodeIndexTag)nodeFound.Tag;
            item.content = content;
            //Step one, Looking for position to insert into post list, it must be in good seq order of tree idx.
            int j = 0;
            foreach (CacheItem tmpListItem in this.previewPostList)
            {
                tmpItem = tmpListItem;
                // The search breaks only on a strictly larger id, so an equal id is inserted after
                // the existing one.
                if (tmpItem.idtag.id > item.idtag.id)
                {
                    break;
                }
                j++;
            }
            this.previewPostList.Insert(j, item);
        }

        /// <summary>
        /// Keeps content fetched for a post that was unchecked while queued. The content is
        /// appended unordered, because the cache is only searched and never rendered in order.
        /// </summary>
        public void PutItemToCache(string tag, string content)
        {
            TreeNode nodeFound = null;

            //the item exists in previewPostList.
            if (!string.IsNullOrEmpty(GetItemFromPreview(tag)))
            {
                return;
            }
            //the item exists in previewCacheList.
            if (!string.IsNullOrEmpty(GetItemFromCache(tag)))
            {
                return;
            }

            //Step 0: find the item_id from the tree.
            {
                TreeNode nodeHaveChildren = this.treeViewSpaceContents.Nodes[0];
                TreeNodeCollection tncTop = nodeHaveChildren.Nodes;

                foreach (TreeNode tnTop in tncTop)
                {
                    TreeNodeCollection tncMonth = tnTop.Nodes;

                    foreach (TreeNode tnMonth in tncMonth)
                    {
                        // Unlike PutItemToPreview, the tags are compared raw, without HTML
                        // decoding.
                        if (String.Compare(((NodeIndexTag)tnMonth.Tag).tag, tag) == 0)
                        {
                            nodeFound = tnMonth;
                            break;
                        }
                    }
                    if (nodeFound != null)
                    {
                        break;
                    }
                }

                if (nodeFound == null)
                {
                    return;
                }
            }

            CacheItem item = new CacheItem();
            item.idtag = (NodeIndexTag)nodeFound.Tag;
            item.content = content;
            //Step one, append to post cache
            this.previewCacheList.Add(item);
       }

        /// <summary>
        /// Pairs a link with the next id. For example, with the counter at 5 the tag gets id 5 and
        /// the counter moves on to 6.
        /// </summary>
        public NodeIndexTag GetNextTreeNodeTag(string tagContent)
        {
            NodeIndexTag nodeTag = new NodeIndexTag();

            nodeTag.id = absolutTreeNodeIndex;
            absolutTreeNodeIndex++;
            nodeTag.tag = tagContent;
            return nodeTag;
        }

        /// <summary>
        /// Handles one post node after its check state changed. A checked post is taken from the
        /// preview, from the cache, or queued for download. An unchecked post is moved from the
        /// preview into the cache. PreviewContent is then rebuilt.
        /// </summary>
        public void PreviewSingleBlogPost(TreeNode aSelectedNode)
        {
            string tag = "";
            int id = -1;

            this.logger.WriteLog("PreviewSingleBlogPost: Start preview blog \"" + aSelectedNode.Text + "\"");
            tag = ((NodeIndexTag)aSelectedNode.Tag).tag;
            id = ((NodeIndexTag)aSelectedNode.Tag).id;
            // Only level-2 nodes are posts; the root and month nodes fall through apart from
            // logging.
            if (aSelectedNode.Level == 2 && !string.IsNullOrEmpty(tag))
            {
                if (aSelectedNode.Checked)
                {
                    string previewItem = GetItemFromPreview(tag);
                    if (!string.IsNullOrEmpty(previewItem))
                    {
                        // Every outcome but a queued download advances the progress bar here;
                        // queued posts advance it in webBrowserHelper_DocumentCompleted once
                        // loaded or skipped.
                        this.toolStripProgressBar1.Increment(1);
                        this.logger.WriteLog("PreviewSingleBlogPost: End preview blog \"" + aSelectedNode.Text + "\", already in preview.");
                        return;
                    }

                    string cacheItem = GetItemFromCache(tag);
                    if (string.IsNullOrEmpty(cacheItem))
                    {
                        //Not downloaded yet, let webBrowserHelper fetch it.
                        this.previewTaskList.Add(aSelectedNode);
                    }
                    else
                    {
                        MoveItemFromCacheToPreview(id);
                        this.toolStripProgressBar1.Increment(1);
                    }
                    this.PreviewContentChanged = true;
                }
                else
                {
                    string previewItem = GetItemFromPreview(tag);
                    if (!string.IsNullOrEmpty(previewItem))
                    {
                        MoveItemToCache(id);
                        this.PreviewContentChanged = true;
                    }
                    // An unchecked post counts as done whether or not it was shown.
                    this.toolStripProgressBar1.Increment(1);
                }
                // The new page is only stored here; timerPreviewRefresh_Tick loads it into the
                // preview browser on a later tick if PreviewContentChanged is set.
                this.PreviewContent = GetAllPostContent();
            }
            this.logger.WriteLog("PreviewSingleBlogPost: End preview blog \"" + aSelectedNode.Text + "\"");
        }

        /// <summary>
        /// Expands a checked or unchecked node into its post nodes and raises the progress maximum
        /// by their count. It processes each post, then starts the helper browser on the first
        /// queued download.
        /// </summary>
        public void PreviewBlogPosts(TreeNode aSelectedNode)
        {
            ArrayList selectedPosts = new ArrayList();

            if (aSelectedNode.Level == 0)
            {
                foreach (TreeNode monthNode in aSelectedNode.Nodes)
                {
                    foreach (TreeNode postNode in monthNode.Nodes)
                    {
                        selectedPosts.Add(postNode);
                    }
                    // The maximum accumulates across clicks; treeViewSpaceContents_AfterCheck
                    // resets it to zero only after a previous run has reached it.
                    this.toolStripProgressBar1.Maximum += monthNode.Nodes.Count;
                }
            }
            else if (aSelectedNode.Level == 1)
            {
                foreach (TreeNode postNode in aSelectedNode.Nodes)
                {
                    selectedPosts.Add(postNode);
                }
                this.toolStripProgressBar1.Maximum += aSelectedNode.Nodes.Count;
            }
            else
            {
                this.toolStripProgressBar1.Maximum += 1;
                selectedPosts.Add(aSelectedNode);
            }

            if (selectedPosts.Count > 0)
            {
                // The tree and Save stay disabled until the download queue empties, so the check
                // states cannot change while pages are being fetched.
                this.treeViewSpaceContents.Enabled = false;
                this.toolStripButtonSave.Enabled = false;
                this.PreviewTaskDone = false;
            }

            foreach (TreeNode postNode in selectedPosts)
            {
                PreviewSingleBlogPost(postNode);
            }

            // Only the first queued page is loaded here. webBrowserHelper_DocumentCompleted
            // processes it and then loads the next entry until the list is empty.
            if (this.previewTaskList.Count > 0)
            {
                TreeNode firstTaskNode = (TreeNode)this.previewTaskList[0];
                string firstTaskTag = ((NodeIndexTag)firstTaskNode.Tag).tag;
                string content = null;

                this.logger.WriteLog("PreviewBlogPosts: Start downloading page content for \"" + firstTaskTag + "\"");
                content = WebPageHtmlReader(firstTaskTag);
                content = PreProcessBlogPage(content);
                content = AttachUrlToPageContent(content, firstTaskTag);
                this.previewTask = this.PT_DISPLAY;
                this.logger.WriteLog("PreviewBlogPosts: Page content put to browser, content length: " + content.Length);
                // The download itself is synchronous; setting DocumentText is what later raises
                // webBrowserHelper_DocumentCompleted.
                this.webBrowserHelper.DocumentText = content;
            }
            else if (selectedPosts.Count > 0)
            {
                //Nothing to download, so the preview task is already done.
                this.PreviewTaskDone = true;
                this.treeViewSpaceContents.Enabled = true;
                if (!this.InRetrievingBlogIndex && GetCheckedLevel2ItemCount() > 0)
                {
                    this.toolStripButtonSave.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Clears the ids, task lists, preview and cache before a new index is fetched, so ids and
        /// lists start over together.
        /// </summary>
        public void ResetStates()
        {
            absolutTreeNodeIndex = 0;
            this.blogEntryCnt = 0;
            this.browserTask = "";

            if (this.browserTaskList != null)
            {
                this.browserTaskList.Clear();
            }
            if (this.previewTaskList != null)
            {
                this.previewTaskList.Clear();
            }
            if (this.previewPostList != null)
            {
                this.previewPostList.Clear();
            }
            if (this.previewCacheList != null)
            {
                this.previewCacheList.Clear();
            }

            this.webBrowserBlogPreview.DocumentText = "";
            this.previewTask = this.PT_NOTHING;
            //A preview cut off here never completes, so the tree it disabled is enabled again.
            this.treeViewSpaceContents.Enabled = true;
            // The maximum is left as it is; webBrowserContent_DocumentCompleted sets it to the
            // month count.
            this.toolStripProgressBar1.Value = 0;
        }

        /// <summary>
        /// Returns the text between the first pair of single quotes after key. For example, org "a
        /// key='xyz' b" with key "key" gives "xyz". It returns an empty string if the key or either
        /// quote is missing.
        /// </summary>
        public string GetContentFromKey(string org, string key)
        {
            string content = "";
            int keyPos = org.IndexOf(key);

            if (keyPos >= 0)
            {
                int quoteBegin = org.IndexOf("'", keyPos);
                int quoteEnd = -1;

                if (quoteBegin > 0)
                {
                    quoteEnd = org.IndexOf("'", quoteBegin + 1);
                    if (quoteEnd > quoteBegin)
                    {
                        content = org.Substring(quoteBegin + 1, quoteEnd - (quoteBegin + 1));
                    }
                }
            }
            return content;
        }

        /// <summary>
        /// The timer is started before navigating, so a page that never completes still ends in
        /// timerGetBlogTitleTimeout_Tick after five minutes.
        /// </summary>
        public void GetBlogItemStartNavigateWithTimeout(string Url)
        {
            this.timerGetBlogTitleTimeout.Start();
            this.webBrowserContentItem.Navigate(Url);
        }

        /// <summary>
        /// Returns the month node that holds the post with this id. Month ids themselves never
        /// match, so null means no post has the id.
        /// </summary>
        public TreeNode FindCategoryFromId(int id)
        {
            foreach (TreeNode rootNode in this.treeViewSpaceContents.Nodes)
            {
                foreach (TreeNode categoryNode in rootNode.Nodes)
                {
                    foreach (TreeNode postNode in categoryNode.Nodes)
                    {
                        if (((NodeIndexTag)postNode.Tag).id == id)
                        {
                            return categoryNode;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Counts checked posts under the root; Save is enabled only when this is above zero.
        /// </summary>
        public int GetCheckedLevel2ItemCount()
        {
            int checkedCount = 0;

            foreach (TreeNode monthNode in this.treeViewSpaceContents.Nodes[0].Nodes)
            {
                foreach (TreeNode postNode in monthNode.Nodes)
                {
                    if (postNode.Checked)
                    {
                        checkedCount++;
                    }
                }
            }
            return checkedCount;
        }

        /// <summary>
        /// Picks the first ul block of the first page that contains a month id of the form LN_
        /// followed by 5 or 6 digits. It then loads that block into a new browser, whose completion
        /// handler turns it into month nodes.
        /// </summary>
        public void OnGotLiveSpaceFirstPage(string pageContent)
        {
            // Without RegexOptions.Singleline the dot does not cross line breaks, so a list spread
            // over several lines is not matched.
            string listPattern = "<ul.*?/ul>";
            string indexPattern = ".*LN_\\d{5,6}.*";
            string indexList = "";

            //Look for the list that holds the blog index.
            Match listMatch = Regex.Match(pageContent, listPattern);
            while (listMatch.Success)
            {
                string listContent = listMatch.Groups[0].Value;
                Match indexMatch = Regex.Match(listContent, indexPattern);
                if (indexMatch.Success)
                {
                    indexList = listContent;
                    break;
                }
                listMatch = listMatch.NextMatch();
            }

            if (this.browserTask == this.BTSGetBlogIndex)
            {
                // The browser is never added to the form and serves only to parse the list;
                // webBrowserContent_DocumentCompleted disposes it.
                WebBrowser indexBrowser = new WebBrowser();
                indexBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowserContent_DocumentCompleted);
                // If no list was found or the download failed, the document is empty, no months
                // are found and InRetrievingBlogIndex is cleared.
                indexBrowser.DocumentText = indexList;
            }
        }

        /// <summary>
        /// Processes one loaded month page of webBrowserContentItem, reached from its
        /// DocumentCompleted or from the timeout tick. It adds the page's posts under the month and
        /// either follows the next-page link or finishes the month and moves to the next.
        /// </summary>
        public void OnGotOneBlogIndex(string orginalUrl)
        {
            int taskIndex = 0;
            bool taskFound = false;
            TreeNode taskNode = null;

            // Stopped first, because both a real completion and a timeout lead here.
            this.timerGetBlogTitleTimeout.Stop();

            //Find the index task that this page belongs to.
            foreach (TreeNode tmpNode in this.browserTaskList)
            {
                taskNode = tmpNode;
                // A later page of a month is matched through additionalLinks, where the next-page
                // link was stored before it was navigated to.
                if (String.Compare(((NodeIndexTag)tmpNode.Tag).tag, orginalUrl) == 0)
                {
                    taskFound = true;
                }
                else
                {
                    foreach (string link in ((NodeIndexTag)tmpNode.Tag).additionalLinks)
                    {
                        if (String.Compare(link, orginalUrl) == 0)
                        {
                            taskFound = true;
                            break;
                        }
                    }
                }
                if (taskFound)
                {
                    break;
                }
                taskIndex++;
            }

            // A URL that belongs to no queued month leaves the tree and task list untouched.
            if (taskIndex + 1 > this.browserTaskList.Count)
            {
                return;
            }

            HtmlDocument htmlDoc = this.webBrowserContentItem.Document;

            //Add every blog title of this page into the tree.
            foreach (HtmlElement divElem in htmlDoc.GetElementsByTagName("DIV"))
            {
                if (!string.IsNullOrEmpty(divElem.Id) && divElem.Id.StartsWith("entrycns"))
                {
                    HtmlElementCollection children = divElem.Children;
                    HtmlElement childElem = divElem.FirstChild;

                    // The children are walked with FirstChild and NextSibling for as many steps as
                    // Children reports.
                    for (int i = 0; i < children.Count; i++)
                    {
                        // A subject child must have a first child; its text becomes the title and
                        // its href becomes the post's tag.
                        if (!string.IsNullOrEmpty(childElem.Id) && childElem.Id.StartsWith("subjcns") && childElem.FirstChild != null)
                        {
                            TreeNode postNode = new TreeNode(childElem.FirstChild.InnerText);
                            string postLink = childElem.FirstChild.GetAttribute("href");
                            postNode.Tag = GetNextTreeNodeTag(postLink);

                            TreeNode monthNode = (TreeNode)this.browserTaskList[taskIndex];
                            // A new post takes its month's check state, so it is previewed, at the
                            // latest when the retrieval ends, if the month was already checked.
                            postNode.Checked = monthNode.Checked;
                            // The node is not in the tree yet when Checked is set, so no
                            // AfterCheck fires and the preview is started explicitly below.
                            monthNode.Nodes.Add(postNode);
                            if (postNode.Checked)
                            {
                                this.toolStripProgressBar1.Maximum += 1;
                                PreviewSingleBlogPost(postNode);
                            }
                        }
                        childElem = childElem.NextSibling;
                    }
                }
            }

            //Follow the "next" link if the index has more pages.
            foreach (HtmlElement anchorElem in htmlDoc.GetElementsByTagName("A"))
            {
                if (!string.IsNullOrEmpty(anchorElem.Id) && anchorElem.Id.StartsWith("actionToolbarNext"))
                {
                    string style = "";
                    string stylePattern = "style=\".*?\"";
                    Match styleMatch = Regex.Match(anchorElem.OuterHtml, stylePattern);
                    if (styleMatch.Success)
                    {
                        style = styleMatch.Value;
                    }
                    style = style.ToLower();
                    // The link is followed only when its style shows it, with both "display" and
                    // "inline" in the lowercased style attribute.
                    if (style.Contains("inline") && style.Contains("display"))
                    {
                        string nextLink = anchorElem.GetAttribute("href");
                        ((NodeIndexTag)taskNode.Tag).additionalLinks.Add(nextLink);
                        // Returning keeps the month at its place in browserTaskList, so the next
                        // page finds it through additionalLinks.
                        GetBlogItemStartNavigateWithTimeout(nextLink);
                        return;
                    }
                }
            }

            // This month is finished. The next queued month is navigated to, and once the list is
            // empty the retrieval is marked done and Save becomes available, after any queued posts.
            this.browserTaskList.RemoveAt(taskIndex);
            // One progress step per finished month, matching the maximum set to the month count.
            this.toolStripProgressBar1.Increment(1);
            if (this.browserTaskList.Count > 0)
            {
                GetBlogItemStartNavigateWithTimeout(((NodeIndexTag)((TreeNode)this.browserTaskList[0]).Tag).tag);
            }
            else
            {
                this.InRetrievingBlogIndex = false;
                //Posts that came in checked while no preview ran are still queued: start them now.
                if (this.previewTask == this.PT_NOTHING && this.previewTaskList.Count > 0)
                {
                    // The same download chain as PreviewBlogPosts: fetch, strip, tag with the URL
                    // marker, then let webBrowserHelper_DocumentCompleted continue the queue.
                    string firstTaskTag = ((NodeIndexTag)((TreeNode)this.previewTaskList[0]).Tag).tag;
                    this.treeViewSpaceContents.Enabled = false;
                    this.PreviewTaskDone = false;
                    this.previewTask = this.PT_DISPLAY;
                    this.webBrowserHelper.DocumentText = AttachUrlToPageContent(PreProcessBlogPage(WebPageHtmlReader(firstTaskTag)), firstTaskTag);
                }
                else if (GetCheckedLevel2ItemCount() > 0)
                {
                    this.toolStripButtonSave.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Does the same task lookup and post extraction on webBrowserContentItem's document as
        /// OnGotOneBlogIndex. It leaves the timer running, stores the next-page link without
        /// navigating, and on a month's last page only advances the progress bar, leaving the month
        /// in browserTaskList.
        /// </summary>
        public void OnGotOneBlogIndexPage(string pageContent, string orginalUrl)
        {
            int taskIndex = 0;
            bool taskFound = false;
            TreeNode taskNode = null;

            //Find the index task that this page belongs to.
            foreach (TreeNode tmpNode in this.browserTaskList)
            {
                taskNode = tmpNode;
                if (String.Compare(((NodeIndexTag)tmpNode.Tag).tag, orginalUrl) == 0)
                {
                    taskFound = true;
                }
                else
                {
                    foreach (string link in ((NodeIndexTag)tmpNode.Tag).additionalLinks)
                    {
                        if (String.Compare(link, orginalUrl) == 0)
                        {
                            taskFound = true;
                            break;
                        }
                    }
                }
                if (taskFound)
                {
                    break;
                }
                taskIndex++;
            }

            if (taskIndex + 1 > this.browserTaskList.Count)
            {
                return;
            }

            HtmlDocument htmlDoc = this.webBrowserContentItem.Document;

            //Add every blog title of this page into the tree.
            foreach (HtmlElement divElem in htmlDoc.GetElementsByTagName("DIV"))
            {
                if (!string.IsNullOrEmpty(divElem.Id) && divElem.Id.StartsWith("entrycns"))
                {
                    HtmlElementCollection children = divElem.Children;
                    HtmlElement childElem = divElem.FirstChild;

                    for (int i = 0; i < children.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(childElem.Id) && childElem.Id.StartsWith("subjcns") && childElem.FirstChild != null)
                        {
                            TreeNode postNode = new TreeNode(childElem.FirstChild.InnerText);
                            string postLink = childElem.FirstChild.GetAttribute("href");
                            postNode.Tag = GetNextTreeNodeTag(postLink);

                            TreeNode monthNode = (TreeNode)this.browserTaskList[taskIndex];
                            postNode.Checked = monthNode.Checked;
                            monthNode.Nodes.Add(postNode);
                            if (postNode.Checked)
                            {
                                this.toolStripProgressBar1.Maximum += 1;
                                PreviewSingleBlogPost(postNode);
                            }
                        }
                        childElem = childElem.NextSibling;
                    }
                }
            }

            //Remember the "next" link if the index has more pages.
            foreach (HtmlElement anchorElem in htmlDoc.GetElementsByTagName("A"))
            {
                if (!string.IsNullOrEmpty(anchorElem.Id) && anchorElem.Id.StartsWith("actionToolbarNext"))
                {
                    string style = "";
                    string stylePattern = "style=\".*?\"";
                    Match styleMatch = Regex.Match(anchorElem.OuterHtml, stylePattern);
                    if (styleMatch.Success)
                    {
                        style = styleMatch.Value;
                    }
                    style = style.ToLower();
                    if (style.Contains("inline") && style.Contains("display"))
                    {
                        string nextLink = anchorElem.GetAttribute("href");
                        ((NodeIndexTag)taskNode.Tag).additionalLinks.Add(nextLink);
                        return;
                    }
                }
            }

            this.toolStripProgressBar1.Increment(1);
        }

        /// <summary>
        /// Returns the page unchanged.
        /// </summary>
        public string PreProcessBlogMonthPage(string pageContent)
        {
            return pageContent;
        }

        /// <summary>
        /// Finds the first run of six digits forming a year of 19xx or 20xx followed by month 01 to
        /// 12. For example, "200812" and "x2008123" both give 1 December 2008, while "2008-12"
        /// gives null. Group 1 is the year and group 3 is the month.
        /// </summary>
        public ValueType VerifyYearMonthFormat(string text)
        {
            string yearMonthPattern = "((19|20)\\d\\d)(0[1-9]|1[012])";
            Match yearMonthMatch = Regex.Match(text, yearMonthPattern);

            if (yearMonthMatch.Success)
            {
                return new DateTime(Convert.ToInt32(yearMonthMatch.Groups[1].Value), Convert.ToInt32(yearMonthMatch.Groups[3].Value), 1);
            }
            return null;
        }

        /// <summary>
        /// Fetches a page synchronously on the calling thread. On a WebException it shows a
        /// message, selects the user name box and returns an empty string, which callers treat as
        /// an empty page.
        /// </summary>
        public string WebPageHtmlReader(string Url)
        {
            string pageContent = "";
            HttpWebRequest request = WebRequest.Create(Url) as HttpWebRequest;

            request.MaximumAutomaticRedirections = 4;
            // This limit is counted in kilobytes.
            request.MaximumResponseHeadersLength = 4;
            request.Credentials = CredentialCache.DefaultCredentials;
            try
            {
                this.logger.WriteLog("WebPageHtmlReader: Start downloading page \"" + Url + "\"");
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    Stream responseStream = response.GetResponseStream();
                    // The body is read as UTF-8 whatever charset the response declares.
                    StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
                    pageContent = reader.ReadToEnd();
                    // ContentLength is the header value and can be -1 when the server sends none,
                    // so it may differ from pageContent.Length.
                    this.logger.WriteLog("WebPageHtmlReader: End downloading page \"" + Url + "\", Content length: " + response.ContentLength);
                    response.Close();
                    reader.Close();
                }
            }
            catch (WebException ex)
            {
                this.logger.WriteLog("WebPageHtmlReader: Exception while downloading page \"" + Url + "\", " + ex.Message);
                MessageBox.Show("Error occurred while retrieving link:\n" + Url + "\n" + ex.Message, "Network Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.toolStripTextBoxUserName.Focus();
                this.toolStripTextBoxUserName.SelectAll();
                pageContent = "";
            }
            return pageContent;
        }

        /// <summary>
        /// Parses month page HTML with a regular expression instead of the DOM. Each match adds a
        /// post under the month at treeMonthItemIndex, with the month's check state, and checked
        /// posts are previewed at once.
        /// </summary>
        public void ProcesspageBlogMonthPage(string pageContent, int treeMonthItemIndex)
        {
            TreeNode monthNode = (TreeNode)this.browserTaskList[treeMonthItemIndex];
            // Group 3 captures the href and group 4 the title of the anchor inside the h4 that
            // follows an entrycns div.
            string blogPattern = "<div id=\"entrycns.*?>*?(<div.*?>(.*?)</div>)?.*?<h4.*?>.*?<a href=\"(.*?)\">(.*?)</a>.*?</h4>";

            this.logger.WriteLog("ProcesspageBlogMonthPage: Start to fill blogs titles into: \"" + monthNode.Text + "\"");
            Match blogMatch = Regex.Match(pageContent, blogPattern);
            while (blogMatch.Success)
            {
                string title = this.strFmtAdapter.DecodeDecimalHtmlCharRef(blogMatch.Groups[4].Value);
                TreeNode postNode = new TreeNode(title);
                string postLink = this.strFmtAdapter.DecodeDecimalHtmlCharRef(blogMatch.Groups[3].Value);

                postNode.Tag = GetNextTreeNodeTag(postLink);
                postNode.Checked = monthNode.Checked;
                monthNode.Nodes.Add(postNode);
                this.logger.WriteLog("ProcesspageBlogMonthPage: Start to insert blog \"" + postNode.Text + "\" into index: \"" + monthNode.Text + "\"");
                if (postNode.Checked)
                {
                    this.toolStripProgressBar1.Maximum += 1;
                    PreviewSingleBlogPost(postNode);
                }
                blogMatch = blogMatch.NextMatch();
            }
            this.logger.WriteLog("ProcesspageBlogMonthPage: Blogs titles filled into: \"" + monthNode.Text + "\"");
        }

        /// <summary>
        /// Looks through every anchor opening tag for the first one that has id actionToolbarNext
        /// and style exactly "display:inline". Its decoded href is added to the month's
        /// additionalLinks and returned; null means the month has no further page.
        /// </summary>
        public string GetNextPageOfSameMonth(string currentPage, int treeMonthItemIndex)
        {
            string nextPattern = "<a href=\"(.*?)\".*?id=\"actionToolbarNext\"\\s*style=\"display:inline\">";
            string anchorPattern = "<a href=.*?>";
            string nextPage = null;

            Match anchorMatch = Regex.Match(currentPage, anchorPattern);
            while (anchorMatch.Success)
            {
                Match nextMatch = Regex.Match(anchorMatch.Value, nextPattern);
                if (nextMatch.Success)
                {
                    nextPage = this.strFmtAdapter.DecodeDecimalHtmlCharRef(nextMatch.Groups[1].Value);
                    ((NodeIndexTag)((TreeNode)this.browserTaskList[treeMonthItemIndex]).Tag).additionalLinks.Add(nextPage);
                    break;
                }
                anchorMatch = anchorMatch.NextMatch();
            }
            return nextPage;
        }

        /// <summary>
        /// Strips a downloaded post page before it goes into webBrowserHelper. It removes line
        /// breaks, script blocks, inline on... event attributes and iframes.
        /// </summary>
        public string PreProcessBlogPage(string pageContent)
        {
            this.logger.WriteLog("PreProcessBlogPage: Start pre-process, content length: " + pageContent.Length);

            //Drop line breaks, scripts, event handlers and frames.
            string lineBreakPattern = "\r|\n";
            // Line breaks go first because the later patterns use a dot that does not match a
            // newline; without this step, scripts and iframes spanning lines would survive.
            pageContent = Regex.Replace(pageContent, lineBreakPattern, "");
            string scriptPattern = "<script.*?>.*?</script>";
            pageContent = Regex.Replace(pageContent, scriptPattern, "");
            string eventPattern = "on\\w+=\".*?\"";
            pageContent = Regex.Replace(pageContent, eventPattern, "");
            string iframePattern = "<iframe.*?>.*?</iframe>";
            pageContent = Regex.Replace(pageContent, iframePattern, "");

            this.logger.WriteLog("PreProcessBlogPage: End pre-process, content length: " + pageContent.Length);
            return pageContent;
        }

        /// <summary>
        /// Appends a marker carrying the post's tag, for example "abc" and tag T give
        /// "abc&lt;--!LSS_CURRENT_PAGE:T--&gt;". webBrowserHelper_DocumentCompleted reads the
        /// marker back to find which queued post the loaded page belongs to.
        /// </summary>
        public string AttachUrlToPageContent(string pageContent, string tagString)
        {
            return pageContent + "<--!LSS_CURRENT_PAGE:" + tagString + "-->";
        }

        /// <summary>
        /// Returns the text of the first marker up to the first "--&gt;", or an empty string if
        /// there is no marker; a page with no matching tag is then ignored by the helper's
        /// completion handler.
        /// </summary>
        public string ExtractUrlFromPageContent(string pageContent)
        {
            string url = "";
            string urlPattern = "<--!LSS_CURRENT_PAGE:(.*?)-->";
            Match urlMatch = Regex.Match(pageContent, urlPattern);

            if (urlMatch.Success)
            {
                url = urlMatch.Groups[1].Value;
            }
            return url;
        }
        #endregion
        #endregion
    }
}
