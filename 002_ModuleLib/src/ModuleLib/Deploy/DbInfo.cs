/*
 * Describes a target SQL Server database for deployment: its server and name from the connection
 * string, whether it exists, its stored version and locale, and where that version sits in an
 * ordered list of known versions. The constructor checks the name, probes whether the database
 * exists and builds a master connection string. LoadDbInfo then reads the row from tDb on an open
 * connection, and a failed query marks the database empty. Version "0" stands for a new or empty
 * database, which counts as supported, needing an upgrade, and not at or past any version. Other
 * methods write the version back and change database settings.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DatabaseDeployLib;

public class DbInfo
{
    public string Version { get; set; }
    public int LocaleId { get; set; }
    public bool IsNewDatabase { get; set; }
    public bool IsEmptyDatabase { get; set; }
    public string DbName { get; set; }
    public string DbServer { get; set; }

    /// <summary>
    /// Null or "0" counts as supported; any other value must appear in VersionSequence.
    /// </summary>
    public bool IsSupportedVersion
    {
        get
        {
            if (Version == null || Version == "0") return true;
            if (VersionSequence.Contains(Version)) return true;
            return false;
        }
    }

    /// <summary>
    /// A null Version gives false here, unlike IsSupportedVersion. A listed version other than the
    /// last needs an upgrade, and the last one needs it only when IsLastUpgradeOpen is set, which
    /// it is not: "263" gives true, "264" gives false.
    /// </summary>
    public bool IsUpgradeNeeded
    {
        get
        {
            if (Version == "0") return true;
            if (VersionSequence.Contains(Version))
            {
                if (Version != VersionSequence[VersionSequence.Count - 1]) return true;
                if (Version == VersionSequence[VersionSequence.Count - 1] && IsLastUpgradeOpen) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Produces "103e,103f,...,264"; TrimEnd drops the comma that the loop adds after the last
    /// entry.
    /// </summary>
    public string SupportedVersions
    {
        get
        {
            string strRet = "";

            foreach (string ver in VersionSequence)
            {
                strRet += ver + ",";
            }

            if (strRet.Length > 0) strRet = strRet.TrimEnd(',');

            return strRet;
        }
    }

    public string MasterConString { get; set; }

    /// <summary>
    /// Order is significant: a list position defines older and newer in
    /// IsActualVersionGreaterOrEqual, and the last entry must be the current version.
    /// </summary>
    private List<string> VersionSequence = new List<string>
    {
        "103e", "103f",
        "104a", "104beta", "104rtm", "104", "104spdev", "104sp1", "104sp2",
        "105dev",
        "110dev", "110", "110sp1",
        "111dev", "111", "111sp1",
        "112dev", "112", "112sp1",
        "113dev",
        "251dev", "251",
        "252dev", "252",
        "253dev", "253",
        "261", "262", "263","264"
    };

    public const bool IsLastUpgradeOpen = false;

    public DbInfo(string connectionString)
    {
        // Throws unless the last list entry equals the library's current DB version, so the list
        // and that constant must be changed together.
        if (VersionSequence.Last() != MimerexVersionInfo.ActualDbVersion) throw new Exception($"Current mimerex DB version '{MimerexVersionInfo.ActualDbVersion}' does not match with last sequence DB version '{VersionSequence.Last()}'.");

        var sb = new SqlConnectionStringBuilder(connectionString);
        DbServer = sb.DataSource;

        DbName = sb.InitialCatalog;
        if (string.IsNullOrEmpty(DbName)) throw new Exception("The name of database was not specified in the 'Initial Catalog' parameter of connection string.");
        // The anchored, case-insensitive pattern rejects only those exact four names;
        // "MasterData", for example, passes.
        if (Regex.IsMatch(DbName, @"^(master|model|msdb|tempdb)$", RegexOptions.IgnoreCase)) throw new Exception("The system database '" + DbName + "' can not be used.");

        // The 5-second timeout applies only to the existence probe; MasterConString is built from
        // the original string and keeps its timeout.
        sb.ConnectTimeout = 5;

        IsNewDatabase = IsNewDb(sb.ConnectionString);

        // An existing database keeps Version unset until LoadDbInfo reads it.
        if (IsNewDatabase) Version = "0";
        MasterConString = MasterConnectionString(connectionString);
    }

    public string MasterConnectionString(string connectionString)
    {
        //Master connection string
        var sbmaster = new SqlConnectionStringBuilder(connectionString);
        // Keeps the server, credentials and other settings and changes only the catalog.
        sbmaster.InitialCatalog = "master";
        return sbmaster.ConnectionString;
    }

    public void LoadDbInfo(SqlConnection con)
    {
        // Any SqlException, for example when tDb is missing, is taken to mean an empty database at
        // version "0".
        IsEmptyDatabase = false;
        try
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = con;
                cmd.CommandText = "select iDbLocaleId,Version from tDb";

                using (var rdr = cmd.ExecuteReader())
                {
                    // Only the first row is read; with no row, LocaleId and Version keep their
                    // earlier values.
                    if (rdr.Read())
                    {
                        // A null or non-int locale becomes 0.
                        LocaleId = (rdr["iDbLocaleId"] as int?) ?? 0;
                        Version = rdr["Version"].ToString();
                    }
                }
            }
        }
        catch (SqlException)
        {
            IsEmptyDatabase = true;
            Version = "0";
        }
    }

    private bool IsNewDb(string connectionString)
    {
        try
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return false;
            }
        }
        catch (SqlException ex)
        {
            // SQL Server error 4060 means the requested database cannot be opened, and here that
            // is taken to mean it does not exist; any other error is rethrown.
            if (ex.Number == 4060) return true;
            throw;
        }
    }

    internal void SetActualDbVersion(SqlConnection con)
    {
        SetDbVersion(con, MimerexVersionInfo.ActualDbVersion, MimerexVersionInfo.ActualMimerexVersion);
    }

    internal void SetDbVersion(SqlConnection con, string version, string desc)
    {
        // The in-memory Version is set before the UPDATE runs, so it changes even if the command
        // fails.
        Version = version;
        using (var cmd = new SqlCommand())
        {
            cmd.Connection = con;
            // With no WHERE clause, every row in tDb receives the new version.
            cmd.CommandText = "update tDb set Version=@ver,MimerexVersion=@mimerexVer";
            cmd.Parameters.AddWithValue("@ver", version);
            cmd.Parameters.AddWithValue("@mimerexVer", desc);

            cmd.ExecuteNonQuery();
        }
    }

    internal void SetDbProperties(SqlConnection con)
    {
        using (var cmd = new SqlCommand())
        {
            cmd.Connection = con;

            // A failure here propagates, unlike the auto-close change below, whose SqlException is
            // swallowed.
            cmd.CommandText = "ALTER DATABASE CURRENT SET AUTO_UPDATE_STATISTICS_ASYNC ON";
            cmd.ExecuteNonQuery();

            try
            {
                cmd.CommandText = @"
                    IF ((SELECT DATABASEPROPERTY(DB_NAME(),'IsAutoClose')) = 1)
                    BEGIN
                        ALTER DATABASE CURRENT SET AUTO_CLOSE OFF
                    END";
                cmd.ExecuteNonQuery();
            }
            catch (SqlException) { }
        }
    }

    internal void SetDbRecoveryModelToSimple(SqlConnection con)
    {
        try
        {
            using (var cmd = new SqlCommand(null, con))
            {
                // Skips Azure, then changes the recovery model only when the database is neither
                // mirrored nor in an availability group. The name is passed as a parameter and
                // wrapped with QUOTENAME inside dynamic SQL, because ALTER DATABASE cannot take a
                // variable as its name. Any SqlException is ignored.
                cmd.CommandText = @"
                    IF (CAST(SERVERPROPERTY('edition') AS VARCHAR(100)) != 'SQL Azure') 
                    BEGIN
                        -- Check if database is in mirroring
                        DECLARE @IsMirrored BIT = 0;
                        IF EXISTS (SELECT 1 FROM sys.database_mirroring WHERE database_id = DB_ID() AND mirroring_guid IS NOT NULL)
                            SET @IsMirrored = 1;
                        
                        -- Check if database is in an availability group (SQL 2012+)
                        DECLARE @InAvailabilityGroup BIT = 0;
                        IF OBJECT_ID('sys.dm_hadr_availability_replica_states') IS NOT NULL
                        BEGIN
                            IF EXISTS (SELECT 1 FROM sys.dm_hadr_database_replica_states WHERE database_id = DB_ID())
                                SET @InAvailabilityGroup = 1;
                        END;

                        -- Set recovery model to simple only if not in mirroring or AG
                        IF @IsMirrored = 0 AND @InAvailabilityGroup = 0
                        BEGIN
                            DECLARE @cmd NVARCHAR(MAX)='ALTER DATABASE ' + QUOTENAME(@dbName) + ' SET RECOVERY SIMPLE WITH NO_WAIT';
                            EXEC(@cmd);
                        END;
                    END";
                cmd.Parameters.AddWithValue("@dbName", DbName);
                cmd.ExecuteNonQuery();
            }
        }
        catch (SqlException) { }
    }

    /// <summary>
    /// Compares list positions: with Version "252" (index 23) and checkedVersion "110" (index 11),
    /// 23 &gt;= 11 gives true. "0" always gives false, and a Version that is not in the list
    /// throws.
    /// </summary>
    public bool IsActualVersionGreaterOrEqual(string checkedVersion)
    {
        if (Version == "0") return false;

        int idxActualVersion = VersionSequence.FindIndex(v => v == Version);
        if (idxActualVersion < 0) throw new Exception("Unsuported version '" + Version + "'");

        int idxCheckedVersion = VersionSequence.FindIndex(v => v == checkedVersion);
        if (idxActualVersion < 0) throw new Exception($"Unsuported version '{idxCheckedVersion}'");

        return idxActualVersion >= idxCheckedVersion;
    }
}
