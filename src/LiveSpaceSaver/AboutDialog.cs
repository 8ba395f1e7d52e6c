/*
 * Shows an About window whose text comes from the running assembly's file version data and whose
 * link opens a web address read from the form's resources. The constructor builds the controls
 * from resources, then keeps its own resource manager, which the Load handler later needs for the
 * link target. On Load the description label is filled and one link spanning the whole link label
 * text is added, and clicking that link starts the address. Dispose releases the component
 * container and that resource manager before the base form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;
using System.Reflection;

namespace LiveSpaceSaver
{    
    public class AboutDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.LinkLabel linkLabelDescription;
        /// <summary>
        /// Created in the constructor after InitializeComponent and read by the Load handler for
        /// the link's web address; CleanUp disposes it when it is IDisposable.
        /// </summary>
        private System.ComponentModel.ComponentResourceManager resourceManager;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// CleanUp skips this while it is null.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public AboutDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            bool initialized = false;
            // The flag stays false if InitializeComponent or the resource manager constructor
            // throws, so the finally block disposes the half-built form before the exception
            // leaves the constructor.
            try
            {
                InitializeComponent();
                resourceManager = new ComponentResourceManager(typeof(AboutDialog));
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    // Calls the base directly, so CleanUp does not run on a form whose fields may
                    // not be set.
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        private void CleanUp()
        {
            if (components != null)
            {
                components.Dispose();
            }
            if (resourceManager != null)
            {
                if (resourceManager is IDisposable)
                {
                    ((IDisposable)resourceManager).Dispose();
                }
            }
        }

        /// <summary>
        /// With disposing true, CleanUp runs first and the finally block still disposes the base
        /// form if CleanUp throws; with false only the base is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    CleanUp();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = null;
            resources = new ComponentResourceManager(typeof(AboutDialog));
            this.buttonOK = new System.Windows.Forms.Button();
            this.linkLabelDescription = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            //
            //buttonOK
            //
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            //
            //linkLabelDescription
            //
            resources.ApplyResources(this.linkLabelDescription, "linkLabelDescription");
            this.linkLabelDescription.Name = "linkLabelDescription";
            this.linkLabelDescription.TabStop = true;
            this.linkLabelDescription.UseMnemonic = false;
            this.linkLabelDescription.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDescption_LinkClicked);
            //
            //pictureBox1
            //
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            //
            //labelDescription
            //
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            //
            //label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.TabStop = false;
            //
            //AboutDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.linkLabelDescription);
            this.Controls.Add(this.buttonOK);
            this.Name = "AboutDialog";
            this.Load += new System.EventHandler(this.AboutDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
		
        
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void AboutDialog_Load(object sender, System.EventArgs e)
        {
            object[] tempArray1;
            FileVersionInfo objFileVersionInfo;
            Module[] objModules;
            Assembly objThisExeAssembly = null;
            objModules = null;
            objFileVersionInfo = null;
            objThisExeAssembly = Assembly.GetExecutingAssembly();
            objModules = objThisExeAssembly.GetModules();
            // The version resource is read from the file path of the executing assembly's first
            // module.
            objFileVersionInfo = FileVersionInfo.GetVersionInfo(objModules[0].FullyQualifiedName);
            tempArray1 = new object[5];
            tempArray1[0] = objFileVersionInfo.ProductName;
            tempArray1[1] = objFileVersionInfo.ProductVersion;
            tempArray1[2] = objFileVersionInfo.FileDescription;
            tempArray1[3] = objFileVersionInfo.LegalCopyright;
            tempArray1[4] = objFileVersionInfo.CompanyName;
            // For example ProductName "X", ProductVersion "1.0", FileDescription "D",
            // LegalCopyright "C" and CompanyName "Co" give "X(1.0)", "D" and "C,Co" on three
            // lines; a null field shows as empty text.
            labelDescription.Text = string.Format("{0}({1})\n{2}\n{3},{4}", tempArray1);
            // The link starts at 0 and covers the full text length, so the whole label is
            // clickable; its LinkData is the resource string, and if that is null a click opens
            // nothing.
            linkLabelDescription.Links.Add(0, linkLabelDescription.Text.Length, resourceManager.GetString("linkLabelDescription.WebsiteLink"));
        }
        
        private void linkLabelDescption_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string url = null;
            // Finds the clicked link in the collection so it is drawn in the visited colour.
            linkLabelDescription.Links[linkLabelDescription.Links.IndexOf(e.Link)].Visited = true;
            url = e.Link.LinkData as string;
            if (null != url)
            {
                // Only a string LinkData reaches Process.Start, which is given the address as its
                // file name.
                Process.Start(url);
            }
        }
    }
}
