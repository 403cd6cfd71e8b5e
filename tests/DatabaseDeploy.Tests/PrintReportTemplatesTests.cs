/*
 * Tests template import: page settings from CSS @page rules and .rep lines, the declared template
 * type, the encoding from a byte order mark, and the shipped template folders.
 */
using System;
using System.IO;
using DatabaseDeployLib;
using Mimerex.API.AM.Model.Print;
using Xunit;
using TemplateType = Mimerex.API.AM.PrintReportTemplate;

namespace DatabaseDeploy.Tests;

public class PrintReportTemplatesTests
{
    [Fact]
    public void LoadFromHtmlReadsThePageRule()
    {
        var settings = new PrintPageSettings();
        // 25.4mm rounds to 25. Three margin values set top 1, right 2 and bottom 3, and left
        // copies right, so it is 2. The font-size outside @page is ignored.
        Assert.True(settings.LoadFromHTML(@"<style>td { font-size: 3mm; } @page { size: 50mm 25.4mm; margin: 1mm 2mm 3mm; }</style>"));
        Assert.Equal((50, 25, 1, 2, 3, 2), (settings.WidthMm, settings.HeightMm, settings.MarginTop, settings.MarginRight, settings.MarginBottom, settings.MarginLeft));

        // One value sets all four sides. The rule ends with } and no semicolon, which the margin
        // pattern accepts.
        Assert.True(settings.LoadFromHTML(@"@page { margin: 4mm }"));
        Assert.Equal((4, 4, 4, 4), (settings.MarginTop, settings.MarginRight, settings.MarginBottom, settings.MarginLeft));

        // Without an @page rule the page text is empty, so the body's margin and size do not count
        // and the result is false.
        Assert.False(new PrintPageSettings().LoadFromHTML(@"<style>body { margin: 1mm; size: 9mm 9mm; }</style>"));
    }

    [Fact]
    public void LoadFromRepReadsTheReportDefinition()
    {
        var settings = new PrintPageSettings();
        // The PrintReportTemplateType line falls to the default case. Lower-case landscape parses
        // because the enum parse ignores case.
        Assert.True(settings.LoadFromREP("PrintReportTemplateType=Report\r\nWidthMm=297\r\nHeightMm=210\r\nMarginLeftMm=7\r\nShowPageNumbers=true\r\nPageOrientation=landscape\r\n"));
        Assert.Equal((297, 210, 7, true, PrintPageOrientation.Landscape), (settings.WidthMm, settings.HeightMm, settings.MarginLeft, settings.ShowPageNumbers, settings.PageOrientation));

        Assert.False(new PrintPageSettings().LoadFromREP(@"PrintReportTemplateType=Report"));
    }

    /// <summary>
    /// A known type name gives its id, even on a later .rep line. An unknown name such as Poster,
    /// or neither flag set, gives null.
    /// </summary>
    [Theory]
    [InlineData(@"<head><meta name=""PrintReportTemplateType"" content=""Tag""></head>", true, false, (int)PrintReportTemplateType.Tag)]
    [InlineData("Version=1\nPrintReportTemplateType=Report", false, true, (int)PrintReportTemplateType.Report)]
    [InlineData(@"<head><meta name=""PrintReportTemplateType"" content=""Poster""></head>", true, false, null)]
    [InlineData(@"PrintReportTemplateType=Report", false, false, null)]
    public void GetPrintReportTemplateTypeIdReadsTheDeclaredType(string content, bool isHtml, bool isRep, int? typeId)
    {
        Assert.Equal(typeId, TemplateType.GetPrintReportTemplateTypeId(content, isHtml, isRep));
    }

    /// <summary>
    /// Each row starts with a byte order mark and expects its encoding's web name. The utf-32 mark
    /// begins like the utf-16 one, and data with no mark expects us-ascii.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }, "utf-8")]
    [InlineData(new byte[] { 0xFF, 0xFE, 0x41, 0x00 }, "utf-16")]
    [InlineData(new byte[] { 0xFE, 0xFF, 0x00, 0x41 }, "utf-16BE")]
    [InlineData(new byte[] { 0xFF, 0xFE, 0x00, 0x00, 0x41, 0x00, 0x00, 0x00 }, "utf-32")]
    [InlineData(new byte[] { 0x00, 0x00, 0xFE, 0xFF }, "utf-32BE")]
    [InlineData(new byte[] { 0x41 }, "us-ascii")]
    public void GetEncodingFromBOMTellsTheEncoding(byte[] data, string webName)
    {
        Assert.Equal(webName, PrintReportTemplates.GetEncodingFromBOM(data).WebName);
    }

    [Fact]
    public void ShippedTemplatesHoldWhatTheImportReads()
    {
        foreach (string subFolder in new[] { @"Enu", @"Csy", @"Deu", @"Plk", @"Sky" })
        {
            string folder = Path.Combine(AppContext.BaseDirectory, @"PrintReportTemplates", subFolder);
            Assert.True(File.Exists(Path.Combine(folder, @"style.css")) && File.Exists(Path.Combine(folder, @"logo.png")), folder);
            Assert.NotEmpty(Directory.GetFiles(folder, @"*.rep"));
            Assert.NotEmpty(Directory.GetFiles(folder, @"*.html"));
            // Each .rep must carry page settings, declare the Report type, and have .htm and .xsl
            // files of the same name beside it.
            foreach (string rep in Directory.GetFiles(folder, @"*.rep"))
            {
                string content = File.ReadAllText(rep);
                Assert.True(new PrintPageSettings().LoadFromREP(content), rep);
                Assert.Equal((int)PrintReportTemplateType.Report, TemplateType.GetPrintReportTemplateTypeId(content, false, true));
                Assert.True(File.Exists(Path.ChangeExtension(rep, @".htm")) && File.Exists(Path.ChangeExtension(rep, @".xsl")), rep);
            }
            // Each .html must hold an @page rule and declare the Tag type in its meta tag.
            foreach (string html in Directory.GetFiles(folder, @"*.html"))
            {
                string content = File.ReadAllText(html);
                Assert.True(new PrintPageSettings().LoadFromHTML(content), html);
                Assert.Equal((int)PrintReportTemplateType.Tag, TemplateType.GetPrintReportTemplateTypeIdFromHtml(content));
            }
        }
    }
}
