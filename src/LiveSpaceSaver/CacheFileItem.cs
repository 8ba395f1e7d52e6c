namespace LiveSpaceSaver
{
    /// <summary>
    /// Summary description for NodeIndexTag.
    /// </summary>
    public class NodeIndexTag
    {
        public int id;
        public string tag;
        public System.Collections.ArrayList additionalLinks;
        public NodeIndexTag()
        {
            id = 0;
            tag = "";
            // Starts empty, never null, so callers can add links straight away.
            additionalLinks = new System.Collections.ArrayList();
        }
    }
    /// <summary>
    /// Summary description for CacheItem.
    /// </summary>
    public class CacheItem
    {
        public NodeIndexTag idtag;
        public string content;
    }

    /// <summary>
    /// Summary description for PicDownloadItem.
    /// </summary>
    public class PicDownloadItem
    {
        public string remoteLink;
        public string localFile;
        public PicDownloadItem(string link, string file)
        {
            remoteLink = link;
            localFile = file;
        }
    }
}
