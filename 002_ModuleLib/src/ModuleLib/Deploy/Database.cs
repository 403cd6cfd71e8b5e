/*
 * Creates a new Mimerex database or upgrades an existing one from a dacpac, reporting progress
 * through OnMessage and the outcome through the other events and the return value. It first reads
 * the database state and checks the version and language, then creates the database or prepares
 * the existing one, and deploys the dacpac. After the deploy it sets database properties and the
 * locale, loads print report templates, sets template type ids, and finally stamps the new
 * version.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Dac;
using System;

namespace DatabaseDeployLib;

public delegate void DeployEventHandler(Database db, EventArgs e);
public delegate void DeployErrorEventHandler(Database db, DeployErrorEventArgs e);

/// <summary>
/// Creates or upgrades the Mimerex database from its dacpac, then stamps its version and loads the print report templates
/// </summary>
public class Database
{
    /// <summary>
    /// Connection string of the target database; DbInfo derives the server, the database name and a
    /// master connection string from it.
    /// </summary>
    private readonly string connectionString;

    public event EventHandler<DeployMessageEventArgs> OnMessage;
    public event DeployEventHandler OnDeployCanceled;
    public event DeployEventHandler OnDeployCompleted;
    public event DeployErrorEventHandler OnDeployError;

    public Database(string connectionString)
    {
        this.connectionString = connectionString;
    }

    /// <summary>
    /// Deploys the dacpac to the database of the connection string
    /// </summary>
    /// <returns>0 when done, 1 when cancelled or failed</returns>
    /// <exception cref="UpgradeNotNeededException">The database is up to date</exception>
    public int Deploy(string dacpacFile, int langId, string logFile, bool appendAllLanguages, string collation, bool blockOnPossibleDataLoss)
    {
        // Any failure other than UpgradeNotNeededException is reported through OnDeployError and
        // turned into return value 1.
        try
        {
            var dbInfo = new DbInfo(connectionString);
            Message(DeployMessageType.Important, $"Server: {dbInfo.DbServer}, database: {dbInfo.DbName}");
            // A database that does not exist yet cannot be opened, so stored details are read only
            // for an existing one.
            if (!dbInfo.IsNewDatabase)
            {
                using (var con = Open(connectionString))
                {
                    dbInfo.LoadDbInfo(con);
                }
            }

            if (!dbInfo.IsSupportedVersion)
            {
                Message(DeployMessageType.Error, $"Database version '{dbInfo.Version}' is not supported. Supported versions: {dbInfo.SupportedVersions}");
                OnDeployCanceled?.Invoke(this, EventArgs.Empty);
                return 1;
            }
            // An up-to-date database ends the call with an exception that the catch filter lets
            // through, so neither OnDeployError nor OnDeployCompleted is raised.
            if (!dbInfo.IsUpgradeNeeded)
            {
                Message(DeployMessageType.Important, $"Database is up to date (version {dbInfo.Version}).");
                throw new UpgradeNotNeededException();
            }

            // Only a new or empty database takes langId; any other keeps its stored locale, and
            // then langId is neither checked nor used. Example: langId 5 on a database storing
            // locale 7 gives localeId 7.
            bool takesLangId = dbInfo.IsNewDatabase || dbInfo.IsEmptyDatabase;
            int localeId = takesLangId ? langId : dbInfo.LocaleId;
            if (takesLangId && !Languages.IsSupportedLanguage(langId))
            {
                Message(DeployMessageType.Error, $"Language {langId} is not supported. Supported languages: {Languages.SupportedLanguages()}");
                OnDeployCanceled?.Invoke(this, EventArgs.Empty);
                return 1;
            }
            Message(DeployMessageType.Important, $"Language: {Languages.GetLanguageByLcid(localeId)}");

            if (dbInfo.IsNewDatabase)
            {
                using (var con = Open(dbInfo.MasterConString))
                {
                    // The name is bracket-quoted with each ] doubled, so a]b becomes [a]]b]; the
                    // statement runs on master because the target does not exist yet.
                    string sql = "CREATE DATABASE [" + dbInfo.DbName.Replace("]", "]]") + "]";
                    if (!string.IsNullOrEmpty(collation)) sql += " COLLATE " + collation;
                    con.Execute(sql);
                }
            }
            else
            {
                using (var con = Open(connectionString))
                {
                    // On an existing database these two statements run before the dacpac is
                    // compared and deployed.
                    con.Execute(Query.DroptHdTicketApprovalFTIDX);
                    con.Execute(Query.AltertHdTicketFullTextSearchToNvarchar);
                }
            }

            using (var package = DacPackage.Load(dacpacFile))
            {
                // DacServices connects to master and targets the database by name; passing true to
                // Deploy lets it upgrade an existing database as well as create one.
                var services = new DacServices(dbInfo.MasterConString);
                services.Message += (sender, e) => Message(GetMessageType(e.Message.MessageType), e.Message.ToString());
                services.ProgressChanged += (sender, e) => Message(DeployMessageType.Message, $"{e.Message} ({e.Status})");
                var options = new DacDeployOptions
                {
                    AdditionalDeploymentContributors = DeployPlanFilterer.PlanFiltererContributorId,
                    BlockOnPossibleDataLoss = blockOnPossibleDataLoss
                };
                // The log file reaches the plan filterer contributor as a contributor argument,
                // and only when one is given.
                if (!string.IsNullOrEmpty(logFile)) options.AdditionalDeploymentContributorArguments = "logFile=" + logFile;
                services.Deploy(package, dbInfo.DbName, true, options);
            }

            // These steps need the deployed schema, so they run only after services.Deploy
            // returns.
            using (var con = Open(connectionString))
            {
                dbInfo.SetDbProperties(con);
                if (dbInfo.IsNewDatabase) dbInfo.SetDbRecoveryModelToSimple(con);
                if (takesLangId) con.Execute("update tDb set iDbLocaleId=@localeId", new { localeId });

                PrintReportTemplates.UpdateSystemTemplatesFromFiles(localeId, con);
                PrintReportTemplates.ImportFromFiles(localeId, con);
                if (appendAllLanguages)
                {
                    foreach (var lang in Languages.GetSupportedLanguages())
                    {
                        // The main locale was imported just above, so it is skipped here.
                        if (lang.Lcid != localeId) PrintReportTemplates.ImportFromFiles(lang.Lcid, con);
                    }
                }
                // Type ids are set after every import, so they also cover the templates of the
                // other languages.
                PrintReportTemplates.UpdatePrintReportTemplateTypeIds(con);

                // The new version is stamped last, only after every earlier step has succeeded.
                dbInfo.SetActualDbVersion(con);
            }

            OnDeployCompleted?.Invoke(this, EventArgs.Empty);
            return 0;
        }
        catch (Exception ex) when (ex is not UpgradeNotNeededException)
        {
            OnDeployError?.Invoke(this, new DeployErrorEventArgs(ex));
            return 1;
        }
    }

    /// <summary>
    /// The caller owns the opened connection and disposes it with using.
    /// </summary>
    private static SqlConnection Open(string conString)
    {
        var con = new SqlConnection(conString);
        con.Open();
        return con;
    }

    /// <summary>
    /// DAC message types other than Warning and Error are reported as plain messages.
    /// </summary>
    private static DeployMessageType GetMessageType(DacMessageType type)
    {
        switch (type)
        {
            case DacMessageType.Warning:
                return DeployMessageType.Warning;
            case DacMessageType.Error:
                return DeployMessageType.Error;
            default:
                return DeployMessageType.Message;
        }
    }

    /// <summary>
    /// With no OnMessage subscriber the message is dropped.
    /// </summary>
    private void Message(DeployMessageType type, string text)
    {
        OnMessage?.Invoke(this, new DeployMessageEventArgs(new DeployMessage(type, text)));
    }
}
