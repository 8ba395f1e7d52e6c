/*
 * Appends timestamped, numbered lines to a log file in the user's Personal folder. StartLog must
 * run before WriteLog or EndLog, because it opens the writer they use, resets the line counter and
 * writes a separator line; EndLog closes that writer.
 */
using System;
using System.IO;

partial class LogWriter
{
    public static int TIME_FMT_COMPACT = 0;
    public static int TIME_FMT_FULL = 1;
    
    public System.IO.StreamWriter logWriter;
    public int lineCounter;
    public string separator;
    
    public LogWriter()
    {        
        separator = "=====================================================================";
    }
    
    public void StartLog(string logName)
    {
        string logPath = null;
        lineCounter = 0;
        if(String.IsNullOrEmpty(logName))
        {                                
            // With no name given, the file is named by the 14-digit compact time stamp plus
            // ".log".
            logPath = GetTimeStringNow(TIME_FMT_COMPACT) + ".log";
        }
        else
        {
            logPath = logName;
        }
        logPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + logPath;
        // AppendText keeps any earlier contents, so a reused name adds a new separated run.
        logWriter = File.AppendText(logPath);
        WriteLog(separator);
    }
    
    public void EndLog()
    {
        logWriter.Close();
    }
    
    public void WriteLog(string log)
    {              
        // Each line is the full time, a dot, the counter padded to eight digits, a space and the
        // text; counter 5 gives ".00000005 ", and the separator from StartLog is number 0.
        logWriter.WriteLine(GetTimeStringNow(TIME_FMT_FULL) + ".{0:D8} {1}", lineCounter++, log);
        // Flushing each line puts it in the file even if EndLog is never called.
        logWriter.Flush();
    }        
    
    public static string GetTimeStringNow(int format)
    {
        // The compact form has no separators so it can stand in a file name; the full form
        // carries the date and time for log lines.
        if(format == TIME_FMT_COMPACT)
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
