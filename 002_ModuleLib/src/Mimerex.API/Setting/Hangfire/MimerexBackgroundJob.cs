using System;
using Hangfire;
using Hangfire.SqlServer;

namespace Mimerex.API.Setting.Hangfire;

public static class MimerexBackgroundJob
{
    /// <summary>
    /// Factory of background job clients that store their jobs in the database of the connection string
    /// </summary>
    public static Func<IBackgroundJobClient> MimerexBackgroundJobClientFactory(string connectionString)
    {
        return () => new BackgroundJobClient(new SqlServerStorage(connectionString));
    }
}
