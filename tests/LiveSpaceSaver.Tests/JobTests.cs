/*
 * Drives Form1 through its named toolbar buttons, text box, tree view and browsers, and checks the
 * resulting blog tree, button states, preview HTML, log text and saved files. Each test does its
 * work in a lambda given to Ui.Run, and the static helpers read the tree and preview from the form
 * that lambda receives. The usual order is to fetch content, tick tree check boxes, and then wait
 * for the preview before reading the browser's DocumentText. Two tests use AfterMonthPages to act
 * while month pages are still loading, and several compare log contents before and after an
 * action.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LiveSpaceSaver;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// Returns the Text of each direct child in tree order: month titles when given the root, post
    /// titles when given a month.
    /// </summary>
    static string[] Titles(TreeNode node)
    {
        return node.Nodes.Cast<TreeNode>().Select(child => child.Text).ToArray();
    }

    /// <summary>
    /// Counts posts as the children of each month under the root. For example, months holding 5 and
    /// 7 posts give 12.
    /// </summary>
    static int PostCount(Form1 form)
    {
        return Ui.Root(form).Nodes.Cast<TreeNode>().Sum(month => month.Nodes.Count);
    }

    /// <summary>
    /// This is the raw HTML string, so callers search for titles with &amp; written as &amp;amp;.
    /// </summary>
    static string PreviewText(Form1 form)
    {
        return Ui.Get<WebBrowser>(form, "webBrowserBlogPreview").DocumentText;
    }

    /// <summary>
    /// Both conditions must hold: the tree view is enabled again and the form's
    /// PreviewContentChanged flag is false, so a preview still pending after the tree re-enables
    /// keeps the wait going.
    /// </summary>
    static void WaitForPreview(Form1 form)
    {
        Ui.Pump(() => Ui.Get<TreeView>(form, "treeViewSpaceContents").Enabled && !Ui.Get<bool>(form, "PreviewContentChanged"), "preview");
    }

    [Fact]
    public void StartShowsRootNodeWithSaveAndGetContentDisabledAndLogsNumberedLines()
    {
        // Records how much log text exists before the form starts, so the pattern below is matched
        // only against text written by this run. With no log file yet, the whole log is checked.
        int logged = File.Exists(Ui.LogPath) ? Ui.Log().Length : 0;
        Ui.Run(form =>
        {
            Assert.Equal("Blog space", Ui.Root(form).Text);
            Assert.Empty(Ui.Root(form).Nodes);
            Assert.False(Ui.Get<ToolStripButton>(form, "toolStripButtonSave").Enabled);
            Assert.False(Ui.Get<ToolStripButton>(form, "toolStripButtonGetContent").Enabled);
            // The new text must begin with a timestamp whose fraction is eight zeros, followed by
            // one or more equals signs and a line break.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.00000000 =+\r?\n", Ui.Log().Substring(logged));
        });
    }

    [Fact]
    public void SpaceBoxEnablesGetContentOnlyWhileItHoldsText()
    {
        Ui.Run(form =>
        {
            ToolStripButton getContent = Ui.Get<ToolStripButton>(form, "toolStripButtonGetContent");
            // Typing text and then clearing it shows the button state follows every change of the
            // text.
            Ui.Type(form, "toolStripTextBoxUserName", "demo");
            Assert.True(getContent.Enabled);
            Ui.Type(form, "toolStripTextBoxUserName", "");
            Assert.False(getContent.Enabled);
        });
    }

    [Fact]
    public void GetContentTakesTheMonthsWithinFromToAndEveryPostOfEachPage()
    {
        Ui.Run(form =>
        {
            // The bounds are inclusive: 200912 to 201001 yields exactly December 2009 and January
            // 2010, with the newest listed first.
            Ui.GetContent(form, Ui.Space, "200912", "201001");
            Assert.Equal(new[] { "January 2010", "December 2009" }, Titles(Ui.Root(form)));
            Assert.Equal(new[] { "Last post of the year", "Christmas Eve", "Concert night", "Bread & butter", "First snow" },
                Titles(Ui.Root(form).Nodes[1]));
            // The progress bar ends equal to the number of months taken.
            Assert.Equal(2, Ui.Get<ToolStripProgressBar>(form, "toolStripProgressBar1").Value);
            // Save stays disabled while nothing is checked.
            Assert.False(Ui.Get<ToolStripButton>(form, "toolStripButtonSave").Enabled);
        });
    }

    [Theory]
    [InlineData("", "")]
    [InlineData("2009-12", "201313")]
    public void GetContentTakesEveryMonthWhenTheBoundsAreEmptyOrMalformed(string from, string to)
    {
        Ui.Run(form =>
        {
            Ui.GetContent(form, Ui.Space, from, to);
            Assert.Equal(new[] { "April 2010", "March 2010", "January 2010", "December 2009", "November 2009" }, Titles(Ui.Root(form)));
            Assert.Equal(12, PostCount(form));
        });
    }

    [Theory]
    [InlineData("/nobody/")]
    [InlineData("/{nobody}/")]
    public void GetContentOfAnUnknownSpaceEndsInTheNetworkErrorWithAnEmptyTree(string space)
    {
        Ui.Run(form =>
        {
            Func<string> caption = Ui.AnswerMessageBox();
            Ui.GetContent(form, Ui.Site + space, "", "");
            Assert.Equal("Network Error", caption());
            // Even after the error, the root holds no month nodes.
            Assert.Empty(Ui.Root(form).Nodes);
        });
    }

    [Fact]
    public void GetContentWhilePostsDownloadLeavesTheTreeUsable()
    {
        Ui.Run(form =>
        {
            // A second fetch of the same month starts right after December is checked, while its
            // posts may still be loading for the preview. The tree must still end with exactly
            // that month's 5 posts, not a doubled set.
            Ui.GetContent(form, Ui.Space, "200912", "200912");
            Ui.ClickCheckBox(Ui.Root(form).Nodes[0]);
            Ui.GetContent(form, Ui.Space, "200912", "200912");
            WaitForPreview(form);
            Assert.Equal(5, PostCount(form));
        });
    }

    [Fact]
    public void PreviewShowsCheckedPostsAndTakesUncheckedOnesBackFromTheCache()
    {
        Ui.Run(form =>
        {
            Ui.GetContent(form, Ui.Space, "200911", "200912");
            TreeNode december = Ui.Root(form).Nodes[0];
            Ui.ClickCheckBox(december);
            WaitForPreview(form);
            string preview = PreviewText(form);
            string[] titles = Titles(december);
            // Sorting the titles by where each first appears in the preview must reproduce tree
            // order. A title missing from the preview gets -1, sorts first and fails the check.
            Assert.Equal(titles, titles.OrderBy(title => preview.IndexOf(title.Replace("&", "&amp;"))));
            // The post date, the body paragraphs and a comment author with its text must all reach
            // the preview HTML.
            Assert.Contains("<nobr id=\"blogDTcns!1005\">12/15/2009</nobr><div>", preview);
            Assert.Contains("<p>Clap along.</p><p>What a night.</p>", preview);
            Assert.Contains("<b>Anna</b><div id=\"cc2_txt_1\">Build a snowman!</div>", preview);
            // November was fetched but never checked, so its heading stays out.
            Assert.DoesNotContain("November 2009", preview);

            TreeNode concert = december.Nodes[2];
            Ui.ClickCheckBox(concert);
            WaitForPreview(form);
            Assert.DoesNotContain("Concert night", PreviewText(form));

            // Counts the log's download lines for this post before rechecking it. An equal count
            // afterwards shows the post came back from the cache with no new download.
            int downloads = Downloads();
            Ui.ClickCheckBox(concert);
            WaitForPreview(form);
            Assert.Contains("Concert night", PreviewText(form));
            Assert.Equal(downloads, Downloads());
        });
    }

    /// <summary>
    /// Does what a user does while Get content still reads the month pages: the action runs once
    /// the month browser has completed that many pages.
    /// </summary>
    static void AfterMonthPages(Form1 form, int pages, Action action)
    {
        WebBrowser monthBrowser = Ui.Get<WebBrowser>(form, "webBrowserContentItem");
        // Assigned null first so the delegate can refer to itself when it unhooks.
        WebBrowserDocumentCompletedEventHandler handler = null;
        handler = delegate
        {
            // Runs the action once, on the pages-th completion, and unhooks before calling it.
            // Passing 0 goes straight to -1 and never fires.
            if (--pages == 0)
            {
                monthBrowser.DocumentCompleted -= handler;
                action();
            }
        };
        monthBrowser.DocumentCompleted += handler;
    }

    [Fact]
    public void PreviewShowsTheMonthCheckedWhileGetContentRuns()
    {
        Ui.Run(form =>
        {
            // Registered before Get content starts, so the action fires after the first month
            // page. December is Nodes[1] because months are listed newest first.
            AfterMonthPages(form, 1, () => Ui.ClickCheckBox(Ui.Root(form).Nodes[1]));
            Ui.GetContent(form, Ui.Space, "200912", "201001");
            WaitForPreview(form);
            foreach (string title in Titles(Ui.Root(form).Nodes[1]))
            {
                Assert.Contains(title.Replace("&", "&amp;"), PreviewText(form));
            }
            // Save becomes enabled once checked posts have been previewed.
            Assert.True(Ui.Get<ToolStripButton>(form, "toolStripButtonSave").Enabled);
        });
    }

    [Fact]
    public void PreviewGoesOnPastAPostUncheckedWhileItWasQueued()
    {
        Ui.Run(form =>
        {
            AfterMonthPages(form, 1, () => Ui.ClickCheckBox(Ui.Root(form).Nodes[1]));
            // Unchecks December's second post after the second page, while it may still be queued.
            // The preview must skip it yet keep the posts before and after it.
            AfterMonthPages(form, 2, () => Ui.ClickCheckBox(Ui.Root(form).Nodes[1].Nodes[1]));
            Ui.GetContent(form, Ui.Space, "200912", "201001");
            WaitForPreview(form);
            string preview = PreviewText(form);
            Assert.DoesNotContain("Christmas Eve", preview);
            Assert.Contains("Last post of the year", preview);
            Assert.Contains("First snow", preview);
        });
    }

    static int Downloads()
    {
        // Counts every log line in the whole log that starts a download of the post page ending in
        // cns!1005.entry.
        return Regex.Matches(Ui.Log(), "Start downloading page \"" + Regex.Escape(Ui.Space + "blog/cns!1005.entry")).Count;
    }

    [Fact]
    public void SaveWritesTheHtmlFileAndThePicturesFolder()
    {
        // A fresh temporary folder for each run, so files left by earlier runs cannot satisfy the
        // checks.
        string folder = Path.Combine(Path.GetTempPath(), "lss-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Ui.Run(form =>
        {
            // An empty upper bound leaves the range open from January 2010 onward.
            Ui.GetContent(form, Ui.Space, "201001", "");
            // Checking the root checks every fetched month.
            Ui.ClickCheckBox(Ui.Root(form));
            WaitForPreview(form);
            ToolStripButton save = Ui.Get<ToolStripButton>(form, "toolStripButtonSave");
            Assert.True(save.Enabled);

            SaveFileDialog dialog = Ui.Get<SaveFileDialog>(form, "saveFileDialogSave");
            Ui.Answer(open =>
            {
                Button button = Ui.Get<Button>(dialog, "openSaveButton");
                // Any window other than the one holding the save dialog's button is ignored and
                // reported with false.
                if (button.FindForm() != open)
                {
                    return false;
                }
                Ui.Get<ComboBox>(dialog, "fileNameComboBox").Text = Path.Combine(folder, "space.html");
                button.PerformClick();
                return true;
            });
            Func<string> caption = Ui.AnswerMessageBox();
            save.PerformClick();
            Assert.Equal("Save finished", caption());
        });
        string html = File.ReadAllText(Path.Combine(folder, "space.html"));
        foreach (string title in new[] { "Easter market", "Garden plans", "Spring cleaning", "Ice skating", "Resolutions" })
        {
            Assert.Contains(title, html);
        }
        // Collects each image src in document order. Both must point into the sibling
        // space.html-pics folder under six-digit names starting at 000000.
        string[] sources = Regex.Matches(html, "<img src=\"(.*?)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(new[] { "space.html-pics\\000000", "space.html-pics\\000001" }, sources);
        Assert.Equal(new[] { "000000", "000001" }, Directory.GetFiles(Path.Combine(folder, "space.html-pics")).Select(Path.GetFileName).OrderBy(name => name));
        // The first saved picture must be byte-identical to blank.gif in the spaces folder of the
        // test output directory.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spaces", "blank.gif")), File.ReadAllBytes(Path.Combine(folder, "space.html-pics", "000000")));
    }

    [Fact]
    public void StopDuringARetrievalLeavesTheRetrievalToFinish()
    {
        Ui.Run(form =>
        {
            Ui.Type(form, "toolStripTextBoxUserName", Ui.Space);
            Ui.Get<ToolStripButton>(form, "toolStripButtonGetContent").PerformClick();
            // Stop is clicked right after Get content. Waiting for InRetrievingBlogIndex to clear
            // shows the index retrieval still finishes with all 12 posts.
            Ui.Get<ToolStripButton>(form, "toolStripButtonStop").PerformClick();
            Ui.Pump(() => !Ui.Get<bool>(form, "InRetrievingBlogIndex"), "index retrieval");
            Assert.Equal(12, PostCount(form));
        });
    }

    [Fact]
    public void AboutShowsTheVersionInformation()
    {
        Ui.Run(form =>
        {
            string description = null;
            Ui.Answer(open =>
            {
                // Any other window is left open and reported with false.
                if (!(open is AboutDialog))
                {
                    return false;
                }
                description = Ui.Get<Label>(open, "labelDescription").Text;
                open.Close();
                return true;
            });
            Ui.Get<ToolStripButton>(form, "toolStripButtonAbout").PerformClick();
            // The description's lines are joined with \n.
            Assert.Equal("LiveSpaceSaver(1.0.0)\nSaves a blog space for offline reading\nCopyright (c) 2026,LiveSpaceSaver developers", description);
        });
    }
}
