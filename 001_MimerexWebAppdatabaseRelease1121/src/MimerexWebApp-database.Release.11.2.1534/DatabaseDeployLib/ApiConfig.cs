/*
 * Supplies the Mimerex API with providers for a database deployment run: a fixed person id and a
 * database name, the deployment's own connection and transaction, and a background job client
 * factory. ConfigureMimerexAPI stores the connection string in a static field that the nested
 * provider classes read, so it has to run before any of those providers are used. InitLibrary and
 * DisposeLibrary forward to LibraryLifecycle.
 */
using System;
using System.Data;
using System.Data.Common;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Microsoft.Data.SqlClient;

namespace DatabaseDeployLib
{
    public static class ApiConfig
    {
        /// <summary>
        /// Shared by all nested providers; it stays null until ConfigureMimerexAPI runs, and each
        /// call replaces it.
        /// </summary>
        static string connectionString = null;

        public static void ConfigureMimerexAPI(int personId, IDbConnection conn, IDbTransaction trans, string connString)
        {
            // This is assigned first because the ApplicationContextProvider constructor on the
            // next statement reads this field to derive the database name.
            connectionString = connString;

            ProviderSetting.ApplicationContextProvider = new ApplicationContextProvider(personId);
            ProviderSetting.ConnectionProvider = new DatabaseDeployConnectionProvider(conn, trans);
            ProviderSetting.BackgroundJobClientProvider = new BackgroundJobClientProvider();
        }

        public static void InitLibrary()
        {
            LibraryLifecycle.Init();
        }

        public static void DisposeLibrary()
        {
            LibraryLifecycle.DisposeLibrary();
        }

        class ApplicationContextProvider : IApplicationContextProvider
        {
            private int personId;
            private readonly string databaseName;

            public ApplicationContextProvider(int personId)
            {
                this.personId = personId;

                // The Initial Catalog is read from the stored connection string; if parsing
                // throws, the database name becomes an empty string instead of the exception
                // ending configuration.
                try
                {
                    var csb = new SqlConnectionStringBuilder(ApiConfig.connectionString);
                    databaseName = csb.InitialCatalog;
                }
                catch
                {
                    databaseName = string.Empty;
                }
            }

            public string GetApplicationName()
            {
                return @"DatabaseDeploy";
            }

            public int GetCurrentPersonId()
            {
                return personId;
            }

            public string GetDatabaseName()
            {
                return databaseName;
            }

            /// <summary>
            /// The organization, computer name, IP address and connection string are all reported
            /// as empty strings by this provider.
            /// </summary>
            public string GetOrganization()
            {
                return @"";
            }

            public string GetUserComputerName()
            {
                return @"";
            }

            public string GetUserIPAddress()
            {
                return @"";
            }

            public string GetConnectionString()
            {
                return @"";
            }
        }

        class DatabaseDeployConnectionProvider : IDbConnectionProvider
        {
            private IDbConnection Connection;
            private IDbTransaction Transaction;

            public DatabaseDeployConnectionProvider(IDbConnection connection, IDbTransaction transaction)
            {
                Connection = connection;
                Transaction = transaction;
            }

            public IDbConnection GetDbConnection()
            {
                // When a connection was supplied, that same instance is returned on every call;
                // otherwise each call returns a new, unopened SqlConnection built from the stored
                // connection string.
                if (Connection != null)
                    return Connection;
                else
                    return new SqlConnection(ApiConfig.connectionString);
            }

            public IDbTransaction GetDbTransaction()
            {
                if (Transaction != null)
                    return Transaction;

                return null;
            }

            public void RegisterAfterCommitAction(Action commitAction)
            {
                
            }

            public void ReleaseConnection(IDbConnection connection)
            {
                // This closes whichever connection is passed in, including the instance given to
                // ConfigureMimerexAPI, which GetDbConnection goes on returning afterwards.
                connection.Close();
            }

            public void TransactionCreated(IDbTransaction transaction)
            {
               
            }

            public void TransactionEnded()
            {
                
            }
        }

        class BackgroundJobClientProvider : IBackgroundJobClientProvider
        {
            public Func<Hangfire.IBackgroundJobClient> GetProvider()
            {
                // The returned delegate reads connectionString each time it is invoked, so it uses
                // the value ConfigureMimerexAPI last stored, and it calls both the factory and the
                // function the factory returns on every invocation.
                return () => Mimerex.API.Setting.Hangfire.MimerexBackgroundJob.MimerexBackgroundJobClientFactory(ApiConfig.connectionString)();
            }
        }
    }
}
