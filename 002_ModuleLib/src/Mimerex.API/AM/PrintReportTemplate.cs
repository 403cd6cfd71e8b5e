using System;
using System.Text.RegularExpressions;
using Mimerex.API.AM.Model.Print;

namespace Mimerex.API.AM;

/// <summary>
/// Reads the type that a template declares: a HTML template in
/// &lt;meta name="PrintReportTemplateType" content="Tag"&gt;, a .rep report in the line PrintReportTemplateType=Tag
/// </summary>
public static class PrintReportTemplate
{
    /// <returns>PrintReportTemplateTypeId, null when the template does not say</returns>
    public static int? GetPrintReportTemplateTypeIdFromHtml(string html)
    {
        return ToTypeId(Regex.Match(html, @"<meta\s+name\s*=\s*""PrintReportTemplateType""\s+content\s*=\s*""(\w+)""", RegexOptions.IgnoreCase));
    }

    /// <returns>PrintReportTemplateTypeId, null when the template does not say</returns>
    public static int? GetPrintReportTemplateTypeId(string content, bool isHtml, bool isRep)
    {
        if (isHtml)
            return GetPrintReportTemplateTypeIdFromHtml(content);
        if (isRep)
            return ToTypeId(Regex.Match(content, @"^\s*PrintReportTemplateType\s*=\s*(\w+)", RegexOptions.Multiline));
        return null;
    }

    private static int? ToTypeId(Match declaration)
    {
        if (declaration.Success && Enum.TryParse(declaration.Groups[1].Value, true, out PrintReportTemplateType type))
            return (int)type;
        return null;
    }
}
