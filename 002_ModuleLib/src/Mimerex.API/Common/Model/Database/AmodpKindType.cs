namespace Mimerex.API.Common.Model.Database;

/// <summary>
/// Codes of the kinds in table tblKind (intKindCode)
/// </summary>
public enum AmodpKindType
{
    cSerialNoAmodp = 1
}
