/*
 * Holds one row of the PrintReportTemplate table: the template's type, barcode settings, page
 * size, margins, page numbering and orientation.
 */
namespace Mimerex.API.Common.Model.Database;

/// <summary>
/// Row of table PrintReportTemplate
/// </summary>
public class PrintReportTemplate
{
    public int id { get; set; }
    public int? PrintReportTemplateTypeId { get; set; }
    public short? AssetCodeTypeId { get; set; }
    public int? BarcodeSourcePropKindId { get; set; }
    /// <summary>
    /// Size and margins are nullable, so a row may carry no page settings at all.
    /// </summary>
    public int? WidthMm { get; set; }
    public int? HeightMm { get; set; }
    public int? MarginLeftMm { get; set; }
    public int? MarginRightMm { get; set; }
    public int? MarginTopMm { get; set; }
    public int? MarginBottomMm { get; set; }
    public bool ShowPageNumbers { get; set; }
    public bool PageOrientation { get; set; }
}
