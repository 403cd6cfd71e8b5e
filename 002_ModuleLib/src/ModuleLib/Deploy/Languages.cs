/*
 * Keeps a fixed static table of languages keyed by Windows LCID and answers lookups against it:
 * whether an LCID is supported, which entry matches an LCID, and the supported set either as a
 * list or as a comma-joined display string. Every query scans the same list in order, so the first
 * matching entry wins.
 */
using System.Collections.Generic;

namespace DatabaseDeployLib;

public class Language
{
    public string Name { get; }
    public bool IsSupported { get; }
    public int Lcid { get; }

    public Language(int lcid, string name, bool isSupported)
    {
        Lcid = lcid;
        IsSupported = isSupported;
        Name = name;
    }

    public override string ToString()
    {
        return $"{Name} ({Lcid})";
    }
}

public class Languages
{
    private static readonly List<Language> _list = new()
    {
        new Language(1033, "English", true),
        new Language(1029, "Czech", true),
        new Language(1031, "German", true),
        new Language(1045, "Polish", true),
        new Language(1051, "Slovak", true)
    };

    public static bool IsSupportedLanguage(int langId)
    {
        foreach (var lng in _list)
        {
            if (lng.Lcid == langId && lng.IsSupported)
            {
                return true;
            }
        }

        return false;
    }

    public static Language GetLanguageByLcid(int lcid)
    {
        foreach (var lang in _list)
        {
            if (lang.Lcid == lcid)
            {
                return lang;
            }
        }
        // An unmatched LCID yields a placeholder with LCID 0 and IsSupported false instead of
        // null.
        return new Language(0, "Unknown", false);
    }
    public static List<Language> GetSupportedLanguages()
    {
        return _list.FindAll(lang => lang.IsSupported);
    }

    public static string SupportedLanguages()
    {
        string strRet = "";
        foreach (Language lang in _list)
        {
            if (lang.IsSupported) strRet += $"{lang},";
        }

        if (strRet.Length > 0)
        {
            // Drops the trailing comma, so "English (1033),Czech (1029)," becomes "English
            // (1033),Czech (1029)". If no language is supported, the result stays empty.
            strRet = strRet.TrimEnd(',');
        }


        return strRet;
    }
}
