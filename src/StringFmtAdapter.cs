using System;
using System.Text.RegularExpressions;
using System.Globalization;
    
class StringFmtAdapter
{
    public StringFmtAdapter()
    {
    }
    
    public static string UnicodeHexToString(Match match)
    {
        string matchValue = null;   
        string strReturn;
        string temp;
        
        string value4;        
        string value3;        
        string value2;
        string value1;
        
        value4 = null;
        value3 = null;
        value2 = null;
        value1 = null;
        temp = null;
        
        matchValue = match.Groups[1].Value;
        
        // The pattern takes hex digits only, so only the length is checked; other text such as
        // "\users" is not matched and stays as it is.
        if(matchValue.Length != 4)
        {
            // Returning empty would delete the match from the text.
            strReturn = "";
        }
        else
        {
            //Fetch one character from each position
            value4 = matchValue.Substring(3, 1);
            value3 = matchValue.Substring(2, 1);
            value2 = matchValue.Substring(1, 1);
            value1 = matchValue.Substring(0, 1);
            
            int val4 = Int32.Parse(value4, NumberStyles.AllowHexSpecifier);
            int val3 = Int32.Parse(value3, NumberStyles.AllowHexSpecifier);
            int val2 = Int32.Parse(value2, NumberStyles.AllowHexSpecifier);
            int val1 = Int32.Parse(value1, NumberStyles.AllowHexSpecifier);
            
            // The first digit weighs 4096 and the last 1; "0041" gives 1 + 4*16 = 65, the
            // character "A".
            int val = val4 + val3 * 16 + val2 * 16 * 16 + val1 * 16 * 16 * 16;  
            
            char ch;            

            // Four hex digits never exceed 0xFFFF, so the value always fits one UTF-16 char.
            ch = Convert.ToChar(val);  
            
            temp = new string(ch, 1);            
            strReturn = temp;            
        }

        return strReturn;
    }
    
    /// <summary>
    /// Gets the whole "%XX" match, so positions 1 and 2 are the digits; "%41" gives 1 + 4*16 = 65,
    /// "A", and each escape maps to one character from 0 to 255.
    /// </summary>
    public static string HtmlEncodedToString(Match match)
    {
        string matchValue = null;   
        string strReturn;
        string temp;
        char c;
        
        string value2;        
        string value1;
                   
        value2 = null;
        value1 = null;
        temp = null;
        
        matchValue = match.Value;      
                   
        if(matchValue.Length == 3)
        {           
            //Fetch one character from each position
            value2 = matchValue.Substring(1, 1);
            value1 = matchValue.Substring(2, 1);
            
            int val2 = Int32.Parse(value2, NumberStyles.AllowHexSpecifier);
            int val1 = Int32.Parse(value1, NumberStyles.AllowHexSpecifier);
            
            int val = val1 + val2 * 16;  
            
            c = Convert.ToChar(val);  
        }            
        else
        {
            c = '?';
        }
        
        temp = new string(c, 1);            
        strReturn = temp;      

        return strReturn;
    }
    
    public static string HexEncodedToString(Match match)
    {
        string matchValue = null;   
        string strReturn;
        string temp;
        char c;
        
        string value2;        
        string value1;
                   
        value2 = null;
        value1 = null;
        temp = null;
        
        matchValue = match.Value;      
                   
        // A single-digit escape such as "\x7" gives code 7.
        if(matchValue.Length == 3)
        {           
			// Substring(2, 1) skips the backslash and the x.
			c = Convert.ToChar(Int32.Parse(matchValue.Substring(2, 1), NumberStyles.AllowHexSpecifier));
        }            
        else if(matchValue.Length == 4)
        {           
            //Fetch one character from each position
            value2 = matchValue.Substring(2, 1);
            value1 = matchValue.Substring(3, 1);
            
            int val2 = Int32.Parse(value2, NumberStyles.AllowHexSpecifier);
            int val1 = Int32.Parse(value1, NumberStyles.AllowHexSpecifier);
            
            // "\x4A" gives 10 + 4*16 = 74, the character "J".
            int val = val1 + val2 * 16;  
            
            c = Convert.ToChar(val);
        }
        else
        {
            c = '?';
        }
        
        temp = new string(c, 1);            
        strReturn = temp;
        
        return strReturn;
    }
    
    public static string DecimalHtmlCharRefToString(Match match)
    {
        string strReturn;
        string temp;
        
        string matchValue = null;
        temp = null;
        
        // Group 1 holds the digits between "&#" and ";".
        matchValue = match.Groups[1].Value;
        
        // The lazy \d*? can match "&#;": that, and a value above 65535, is left as it is.
        int val;
        // A digit run too long for Int32 also fails TryParse and is kept unchanged, for example
        // "&#99999999999;".
        if(!Int32.TryParse(matchValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out val) || val > 0xFFFF)
        {
            return match.Value;
        }

        char ch;            

        // The value is at least 0 because only digits match, and at most 0xFFFF after the check,
        // so Convert.ToChar does not throw.
        ch = Convert.ToChar(val);              
        temp = new string(ch, 1);      
        strReturn = temp;      

        return strReturn;
    }
    
    public string DecodeEncodedNonAsciiCharacters(string value)
    {        
        MatchEvaluator _tempVar_Evaluator;
        string pattern = null;
        Regex reg;        
        reg = null;
        _tempVar_Evaluator = null;
        
        pattern = @"\\u([a-fA-F0-9]{4})";
        reg = new Regex(pattern);           
        _tempVar_Evaluator = new MatchEvaluator(StringFmtAdapter.UnicodeHexToString);
        
        string ret = reg.Replace(value, _tempVar_Evaluator);
        
        return ret;
    }
    
    public string DecodeHtmlEncodedCharacters(string value)
    {        
        MatchEvaluator _tempVar_Evaluator;
        string pattern = null;
        Regex reg;        
        reg = null;
        _tempVar_Evaluator = null;
        
        // "%4" or "%G1" does not match and stays in the text.
        pattern = @"%[A-Fa-f0-9]{2}";
        reg = new Regex(pattern);                    
        _tempVar_Evaluator = new MatchEvaluator(StringFmtAdapter.HtmlEncodedToString);
        
        string ret = reg.Replace(value, _tempVar_Evaluator);
        
        return ret;
    }
    
    public string DecodeHexEncodedCharacters(string value)
    {        
        MatchEvaluator _tempVar_Evaluator;
        string pattern = null;
        Regex reg;        
        reg = null;
        _tempVar_Evaluator = null;
        
        // The quantifier takes at most two digits, so "\x41B" becomes "AB".
        pattern = @"\\[xX][A-Fa-f0-9]{1,2}";
        reg = new Regex(pattern);                    
        _tempVar_Evaluator = new MatchEvaluator(StringFmtAdapter.HexEncodedToString);
        
        string ret = reg.Replace(value, _tempVar_Evaluator);
        
        return ret;
    }
    
    public string DecodeDecimalHtmlCharRef(string value)
    {        
        MatchEvaluator _tempVar_Evaluator;
        string pattern = null;
        Regex reg;        
        reg = null;
        _tempVar_Evaluator = null;
        
        // The lazy quantifier still runs up to the semicolon, so "&#65;" becomes "A", while
        // "&#x41;" does not match because x is not a digit.
        pattern = "&#(\\d*?);";
        reg = new Regex(pattern);           
        _tempVar_Evaluator = new MatchEvaluator(StringFmtAdapter.DecimalHtmlCharRefToString);
        
        string ret = reg.Replace(value, _tempVar_Evaluator);
        
        return ret;
    }
}
