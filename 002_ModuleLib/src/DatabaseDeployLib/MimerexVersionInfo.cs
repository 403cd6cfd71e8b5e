namespace DatabaseDeployLib
{
    /// <summary>
    /// Version of the database that this deploy creates
    /// </summary>
    public static class MimerexVersionInfo
    {
        public const string ActualDbVersion = "264";
        public const string ActualMimerexVersion = "MIMEREX 26.4";
    }
}
