namespace Mimerex.API.AM.Model.Print;

/// <summary>
/// Types of print report templates (PrintReportTemplate.PrintReportTemplateTypeId)
/// </summary>
public enum PrintReportTemplateType
{
    Report = 1,
    Tag = 2
}

/// <summary>
/// Barcodes printed on a tag (PrintReportTemplate.AssetCodeTypeId)
/// </summary>
public enum AmodpPrintReportTemplateBarcodeType
{
    CB1D = 1,
    CB2D = 2
}
