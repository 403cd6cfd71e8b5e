/*
 * Console front end that deploys the database from the MimerexDatabase.dacpac package in the
 * working directory. Main parses the switches into the shared static CmdLine and resolves the
 * connection string, language id, log file, collation and all-languages flag from the switches or
 * the config file. It then sets up the API library, subscribes the console handlers to the
 * Database events and runs Deploy. Only after a successful deploy, and only with the
 * GenerateModels switch, does it run TextTransform to regenerate model classes. The exit code is 0
 * for success, for a deploy that needs no upgrade and for unfilled connection placeholders, and 1
 * for every other failure.
 */
using DatabaseDeployLib;
using System;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using System.IO;

namespace DatabaseDeploy
{
    class Program
    {
        /// <summary>
        /// Shared parse state: Main fills it once, and GenerateNewModels later reads its switches
        /// by CmdParam id.
        /// </summary>
        static CmdLine CmdLine = new CmdLine();
        
        static void WriteColorLine(ConsoleColor col, string txt)
        {
            // The previous color is saved and restored so that colored output never changes the
            // color of later plain Console writes.
            var savedCol = Console.ForegroundColor;
            Console.ForegroundColor = col;
            Console.WriteLine(txt);
            Console.ForegroundColor = savedCol;
        }

        static void ShowHelp()
        {
            Console.WriteLine($@"
Syntax: DatabaseDeploy.exe [/conn <connection string>] [/langid <id>]

Supported languages: {Languages.SupportedLanguages()}");
        }

        private static void WaitForKey()
        {
        }

        /// <summary>
        /// Generates C# derived types of entities.
        /// </summary>
        /// <remarks>This method uses TextTransform.exe which must work on target machine.</remarks>
        private static void GenerateNewModels(string connectionString)
        {
            // Model generation is opt-in, so a plain deploy run returns here without touching
            // Visual Studio.
            if (!CmdLine[(int)CmdParam.GenerateModels].IsPresent)
                return;

            WriteColorLine(ConsoleColor.White, "Generating new models...");

            try
            {
                string vsInstall = GetVsInstallDir();
                string filename = Path.Combine(vsInstall, @"Common7\IDE\TextTransform.exe");
                var si = new ProcessStartInfo
                {
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    FileName = filename,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = "-out \"..\\Common\\MIMEREX.API\\Common\\Model\\Database\\ModelGenerator.cs\" \"..\\Common\\MIMEREX.API\\Common\\Model\\Database\\ModelGenerator.tt\" -a \"!!parameterConnString!" + connectionString + "\""
                };

                // If vswhere printed nothing, Path.Combine("", ...) yields the relative
                // "Common7\IDE\TextTransform.exe", which usually does not exist here, so the fixed
                // Program Files (x86) path is tried next.
                if (!File.Exists(si.FileName))
                {
                    si.FileName = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Microsoft Visual Studio\2019\Enterprise\Common7\IDE\TextTransform.exe";
                }
                if (!File.Exists(si.FileName))
                {
                    WriteColorLine(ConsoleColor.Red, "Database models were not generated.");
                    WriteColorLine(ConsoleColor.Red, @"Reason: missing VS_studio_version\Enterprise\Common7\IDE\TextTransform.exe");
                    return;
                }

                // Both runs use paths relative to the working directory and wait for exit, so the
                // second template starts only after the first output file is written.
                using (var p = Process.Start(si))
                {
                    p.WaitForExit();
                }

                // and regenerate web app models, too
                si.Arguments = "-out \"..\\MimerexWebApp\\Models\\Database\\ModelGenerator.cs\" \"..\\MimerexWebApp\\Models\\Database\\ModelGenerator.tt\" -a \"!!parameterConnString!" + connectionString + "\"";
                using (var p = Process.Start(si))
                {
                    p.WaitForExit();
                }
            }
            catch (Exception err)
            {
                WriteColorLine(ConsoleColor.Red, "Error during generating models");
                WriteColorLine(ConsoleColor.Red, err.ToString());
            }
        }

        /// <summary>
        /// Gets the latest Visual Studio installation directory.
        /// </summary>
        /// <returns>The latest Visual Studio installation directory.</returns>
        private static string GetVsInstallDir()
        {
            var si = new ProcessStartInfo();
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            // If this executable is missing, Process.Start throws. The exception reaches
            // GenerateNewModels' catch before the fallback path is tried.
            si.FileName = @"C:\Program Files (x86)\Microsoft Visual Studio\Installer\vswhere.exe";
            si.WindowStyle = ProcessWindowStyle.Hidden;
            si.Arguments = "-latest -property ResolvedInstallationPath";
            using (var p = Process.Start(si))
            {
                // Standard output is read to the end before WaitForExit. Waiting first could block
                // if vswhere filled the redirected output pipe.
                string installDir = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();

                return installDir;
            }
        }

        static int Main(string[] args)
        {
            try
            {
                // Any parse exception, such as an unknown or repeated switch, is shown with the
                // help text and gives exit code 1.
                CmdLine.Parse(args);
            }
            catch (Exception err)
            {
                WriteColorLine(ConsoleColor.Red, err.Message);
                ShowHelp();
                WaitForKey();
                return 1;
            }

            // Check that parameters requiring a value have one
            foreach (CmdParam cmdParam in new CmdParam[] { CmdParam.Conn, CmdParam.LangId, CmdParam.Log })
            {
                if (CmdLine[(int)cmdParam].IsPresent && CmdLine[(int)cmdParam].Value == null)
                {
                    WriteColorLine(ConsoleColor.Red, @"Error: Parameter '" + CmdLine[(int)cmdParam].Name + @"' needs value");
                    ShowHelp();
                    WaitForKey();
                    return 1;
                }
            }

            string connectionString = ConfigurationManager.AppSettings[@"connectionString"];

            // A /conn switch overrides the configured string. Otherwise, a config string that
            // still holds the server or database placeholder stops the run with exit code 0 before
            // any connection is made.
            if (CmdLine[(int)CmdParam.Conn].IsPresent)
                connectionString = CmdLine[(int)CmdParam.Conn].Value;
            else if (connectionString.Contains(@"database-server-name") ||
                connectionString.Contains(@"db-name"))
            {
                bool showQuestions = false;
                if (connectionString.Contains(@"database-server-name"))
                {
                    showQuestions = true;
                    WriteColorLine(ConsoleColor.Red, @"Specify database server name.");
                }
                if (connectionString.Contains(@"db-name"))
                {
                    showQuestions = true;
                    WriteColorLine(ConsoleColor.Red, @"Specify database name.");
                }
                if (showQuestions)
                {
                    WaitForKey();
                    return 0;
                }
            }

            string languageId = ConfigurationManager.AppSettings[@"langid"];

            if (CmdLine[(int)CmdParam.LangId].IsPresent)
                languageId = CmdLine[(int)CmdParam.LangId].Value;

            string logFileName = null;

            if (CmdLine[(int)CmdParam.Log].IsPresent)
                logFileName = CmdLine[(int)CmdParam.Log].Value;

            string collation = null;
            if (CmdLine[(int)CmdParam.Collation].IsPresent)
                collation = CmdLine[(int)CmdParam.Collation].Value;

            bool appendAllLang = CmdLine[(int)CmdParam.AllLangs].IsPresent;

            try
            {
                int langId = 0;
                // If TryParse fails, langId stays 0; for example, a missing langid setting and no
                // /langid switch both deploy with language 0.
                int.TryParse(languageId, out langId);

                // ApiConfig.DisposeLibrary runs in the finally block on every path out of this
                // try, including the early returns.
                ApiConfig.InitLibrary();
                ApiConfig.ConfigureMimerexAPI(0, null, null ,connectionString);
                var dep = new Database(connectionString);
                dep.OnMessage += Deploy_Message;
                dep.OnDeployCanceled += Deploy_Cancelled;
                dep.OnDeployError += Deploy_Error;
                dep.OnDeployCompleted += Deploy_Completed;
                // A result of 1 is treated as failure and exits with 1. Any other value goes on to
                // the success banner.
                int res = dep.Deploy(Directory.GetCurrentDirectory() + "\\MimerexDatabase.dacpac", langId, logFileName, appendAllLang, collation, true);

                if (res == 1)
                {
                    WaitForKey();
                    return 1;
                }

                WriteColorLine(ConsoleColor.DarkGreen, @"-----------------------------------------------------------");
                WriteColorLine(ConsoleColor.DarkGreen, @"  Deploy successfull.");
                WriteColorLine(ConsoleColor.DarkGreen, @"-----------------------------------------------------------");

                GenerateNewModels(connectionString);

                WaitForKey();
            }
            catch (UpgradeNotNeededException)
            {
                WaitForKey();
                return 0;
            }
            catch (Exception err)
            {
                WriteColorLine(ConsoleColor.Red, err.ToString());
                WriteColorLine(ConsoleColor.Red, @"-----------------------------------------------------------");
                WriteColorLine(ConsoleColor.Red, @"  Deploy failed.");
                WriteColorLine(ConsoleColor.Red, @"-----------------------------------------------------------");
                WaitForKey();
                return 1;
            }
            finally
            {
                ApiConfig.DisposeLibrary();
            }
            return 0;
        }

        private static void Deploy_Completed(Database db, EventArgs e)
        {
            WriteColorLine(ConsoleColor.Cyan, "Deploy completed...");
        }

        private static void Deploy_Error(Database db, DeployErrorEventArgs e)
        {            
            WriteColorLine(ConsoleColor.Cyan, string.Format("Deploy error: {0}", e.Exception));            
        }

        private static void Deploy_Cancelled(Database db, EventArgs e)
        {
            WriteColorLine(ConsoleColor.Cyan, "Deploy was cancelled.");
        }

        /// <summary>
        /// Unlike the other handlers, this one takes a plain object sender. It maps Important to
        /// white, Warning to yellow and Error to red, and shows any other message type in gray.
        /// </summary>
        private static void Deploy_Message(object sender, DeployMessageEventArgs e)
        {
            ConsoleColor col = ConsoleColor.Gray;

            // Print SQL message to console using appropriate color
            switch (e.Message.MessageType)
            {
                case DeployMessageType.Important:
                    col = ConsoleColor.White;
                    break;
                case DeployMessageType.Warning:
                    col = ConsoleColor.Yellow;
                    break;
                case DeployMessageType.Error:
                    col = ConsoleColor.Red;
                    break;
                default:
                    col = ConsoleColor.Gray;
                    break;
            }
            WriteColorLine(col, e.Message.Text);
        }

        /// <summary>
        /// ExecuteScalar returns null when no system person row exists, so the method then falls
        /// back to id 1.
        /// </summary>
        static int GetSystemPersonId(SqlConnection con)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 iPersonId FROM tPerson WHERE bPersonSystem=1", con))
            {
                int? personId = (int?)cmd.ExecuteScalar();
                return personId ?? 1;
            }
        }
    }
}
