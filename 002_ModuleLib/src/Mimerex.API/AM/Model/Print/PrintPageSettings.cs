using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimerex.API.AM.Model.Print;

public enum PrintPageOrientation
{
    Portrait,
    Landscape
}

/// <summary>
/// Page settings of a print report template, sizes in millimetres
/// </summary>
public class PrintPageSettings
{
    public int WidthMm { get; set; }
    public int HeightMm { get; set; }
    public int MarginTop { get; set; }
    public int MarginLeft { get; set; }
    public int MarginRight { get; set; }
    public int MarginBottom { get; set; }
    public bool ShowPageNumbers { get; set; }
    public PrintPageOrientation PageOrientation { get; set; }

    /// <summary>
    /// Reads page size and margins from the CSS @page rule of a HTML template,
    /// e.g. @page { size: 210mm 297mm; margin: 10mm 15mm; }
    /// </summary>
    /// <returns>False when the template holds no page settings</returns>
    public bool LoadFromHTML(string html)
    {
        string page = Regex.Match(html, @"@page\s*\{([^}]*)\}").Groups[1].Value;
        var size = Regex.Match(page, @"(?<![\w-])size\s*:\s*([\d.]+)mm\s+([\d.]+)mm");
        var margin = Regex.Match(page, @"(?<![\w-])margin\s*:((?:\s*[\d.]+(?:mm)?){1,4})\s*(;|$)");
        if (size.Success)
        {
            WidthMm = ToMm(size.Groups[1].Value);
            HeightMm = ToMm(size.Groups[2].Value);
        }
        if (margin.Success)
        {
            // CSS order: top right bottom left; a missing right is top, bottom is top, left is right
            int[] values = Regex.Matches(margin.Groups[1].Value, @"[\d.]+").Select(m => ToMm(m.Value)).ToArray();
            MarginTop = values[0];
            MarginRight = values.Length > 1 ? values[1] : values[0];
            MarginBottom = values.Length > 2 ? values[2] : values[0];
            MarginLeft = values.Length > 3 ? values[3] : MarginRight;
        }
        return size.Success || margin.Success;
    }

    /// <summary>
    /// Reads page settings from the Key=Value lines of a .rep report definition:
    /// WidthMm, HeightMm, MarginTopMm, MarginRightMm, MarginBottomMm, MarginLeftMm,
    /// ShowPageNumbers (true/false) and PageOrientation (Portrait/Landscape)
    /// </summary>
    /// <returns>False when the report holds no page settings</returns>
    public bool LoadFromREP(string rep)
    {
        bool loaded = false;
        foreach (Match line in Regex.Matches(rep, @"^\s*(\w+)\s*=\s*(.*?)\s*$", RegexOptions.Multiline))
        {
            string value = line.Groups[2].Value;
            switch (line.Groups[1].Value)
            {
                case "WidthMm":
                    WidthMm = ToMm(value);
                    break;
                case "HeightMm":
                    HeightMm = ToMm(value);
                    break;
                case "MarginTopMm":
                    MarginTop = ToMm(value);
                    break;
                case "MarginRightMm":
                    MarginRight = ToMm(value);
                    break;
                case "MarginBottomMm":
                    MarginBottom = ToMm(value);
                    break;
                case "MarginLeftMm":
                    MarginLeft = ToMm(value);
                    break;
                case "ShowPageNumbers":
                    ShowPageNumbers = bool.Parse(value);
                    break;
                case "PageOrientation":
                    PageOrientation = Enum.Parse<PrintPageOrientation>(value, true);
                    break;
                default:
                    continue;
            }
            loaded = true;
        }
        return loaded;
    }

    private static int ToMm(string value)
    {
        return (int)Math.Round(double.Parse(value, CultureInfo.InvariantCulture));
    }
}
