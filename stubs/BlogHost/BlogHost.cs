// STAND-IN: the blog host that the program reads spaces from, which is gone. It serves, on
// 127.0.0.1, each space in spaces/<space>.xml as the program's parsing expects it: the space page
// with the archive list of months, each month's pages of post titles, each post's page with its
// comments, and one blank placeholder picture for every picture link. Anything else answers 404.
// Usage: mono BlogHost.exe PORT   (then type http://127.0.0.1:PORT/demo/ into the space box;
// it serves until it is stopped)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

public class BlogHost
{
    public const int PostsPerPage = 3;
    private readonly HttpListener listener = new HttpListener();
    private readonly string dataDir;
    private readonly string site;

    public BlogHost(int port, string dataDir)
    {
        this.dataDir = dataDir;
        site = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(site + "/");
    }

    public static void Main(string[] args)
    {
        BlogHost host = new BlogHost(int.Parse(args[0]), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spaces"));
        host.Start();
        Console.WriteLine("Serving " + host.site + "/demo/");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        listener.BeginGetContext(OnRequest, null);
    }

    private void OnRequest(IAsyncResult result)
    {
        HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(result);
            listener.BeginGetContext(OnRequest, null);
        }
        catch (Exception)
        {
            return; // the listener has closed
        }
        byte[] body = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString["page"], context.Response);
        if (body == null)
        {
            context.Response.StatusCode = 404;
            body = Encoding.UTF8.GetBytes("<html><body>Not found</body></html>");
        }
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private class Post
    {
        public string Id, Title, Body;
        public DateTime Date;
        public XElement Data;
    }

    private byte[] Answer(string path, string page, HttpListenerResponse response)
    {
        if (path.StartsWith("/pics/"))
        {
            response.ContentType = "image/gif";
            // Every path under /pics/ answers with the same bytes of blank.gif, whatever picture
            // it names, unlike the real host.
            return File.ReadAllBytes(Path.Combine(dataDir, "blank.gif"));
        }
        Match match = Regex.Match(path, @"^/(\w+)/(?:blog/(?:(\d{4})/(\d{1,2})/|cns!(\w+)\.entry))?$");
        string file = Path.Combine(dataDir, match.Groups[1].Value + ".xml");
        if (!match.Success || !File.Exists(file))
        {
            return null;
        }
        string space = match.Groups[1].Value;
        List<Post> posts = XDocument.Load(file).Root.Elements("post").Select(p => new Post
        {
            Id = (string)p.Attribute("id"),
            Title = HttpUtility.HtmlEncode((string)p.Attribute("title")),
            Body = ((string)p.Element("body")).Replace("{site}", site),
            Date = DateTime.ParseExact((string)p.Attribute("date"), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            Data = p
        }).OrderByDescending(p => p.Date).ToList();
        string blog = site + "/" + space + "/blog/";
        StringBuilder html = new StringBuilder("<html>\n<head><title>" + space + "</title></head>\n<body>\n");
        if (match.Groups[4].Success)
        {
            Post post = posts.FirstOrDefault(p => p.Id == match.Groups[4].Value);
            if (post == null)
            {
                return null;
            }
            html.AppendFormat("<div id=\"entrycns!{0}\">\n<h4 id=\"subjcns!{0}\">{1}</h4>\n", post.Id, post.Title);
            html.AppendFormat(CultureInfo.InvariantCulture, "<span><nobr id=\"blogDTcns!{0}\">{1:M/d/yyyy}</nobr> {1:h:mm tt}</span>\n", post.Id, post.Date);
            html.AppendFormat("<div>{0}</div>\n</div>\n", post.Body);
            int n = 0;
            foreach (XElement comment in post.Data.Elements("comment"))
            {
                html.AppendFormat("<div><b>{0}</b><div id=\"cc2_txt_{1}\">{2}</div></div>\n",
                    HttpUtility.HtmlEncode((string)comment.Attribute("author")), n++, HttpUtility.HtmlEncode(comment.Value));
            }
        }
        else if (match.Groups[2].Success)
        {
            List<Post> month = posts.Where(p => p.Date.Year == int.Parse(match.Groups[2].Value) && p.Date.Month == int.Parse(match.Groups[3].Value)).ToList();
            int number = page == null ? 1 : int.Parse(page);
            if (month.Count == 0 || number < 1 || (number - 1) * PostsPerPage >= month.Count)
            {
                return null;
            }
            foreach (Post post in month.Skip((number - 1) * PostsPerPage).Take(PostsPerPage))
            {
                html.AppendFormat(CultureInfo.InvariantCulture, "<div id=\"entrycns!{0}\">\n<h4 id=\"subjcns!{0}\"><a href=\"{1}cns!{0}.entry\">{2}</a></h4>\n<div>{3:d MMMM yyyy}</div>\n</div>\n",
                    post.Id, blog, post.Title, post.Date);
            }
            bool more = number * PostsPerPage < month.Count;
            html.AppendFormat("<a id=\"actionToolbarNext\" href=\"{0}{1}/{2}/?page={3}\" style=\"display:{4}\">Next</a>\n",
                blog, match.Groups[2].Value, match.Groups[3].Value, number + 1, more ? "inline" : "none");
        }
        else
        {
            // The archive list stands on one line, newest month first.
            html.Append("<h1>" + space + "</h1>\n<ul>");
            foreach (DateTime month in posts.Select(p => new DateTime(p.Date.Year, p.Date.Month, 1)).Distinct())
            {
                html.AppendFormat("<li><a id=\"LN_{0}{1}\" href=\"{2}{0}/{1}/\">{3}</a></li>", month.Year, month.Month, blog, month.ToString("MMMM yyyy", CultureInfo.InvariantCulture));
            }
            html.Append("</ul>\n");
        }
        html.Append("</body>\n</html>\n");
        response.ContentType = "text/html; charset=utf-8";
        return Encoding.UTF8.GetBytes(html.ToString());
    }
}
