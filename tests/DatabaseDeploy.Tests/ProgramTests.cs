/*
 * Runs the built DatabaseDeploy.dll through dotnet in its own process and checks its standard
 * output and exit code for each command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DatabaseDeploy.Tests;

public class ProgramTests
{
    /// <summary>
    /// An unknown parameter, a parameter without its value and the master database all exit with 1.
    /// No arguments prints a prompt and exits with 0.
    /// </summary>
    [Theory]
    [InlineData(new[] { "/unknown" }, 1, @"Error: unknown parameter 'unknown'")]
    [InlineData(new[] { "/conn" }, 1, @"Error: Parameter 'conn' needs value")]
    [InlineData(new string[0], 0, @"Specify database server name.")]
    [InlineData(new[] { "/conn", "Data Source=localhost;Initial Catalog=master" }, 1, @"Deploy error: System.Exception: The system database 'master' can not be used.")]
    public void DatabaseDeployAnswersItsCommandLine(string[] args, int exitCode, string output)
    {
        var si = new ProcessStartInfo(@"dotnet") { RedirectStandardOutput = true };
        si.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, @"DatabaseDeploy.dll"));
        foreach (string arg in args)
        {
            si.ArgumentList.Add(arg);
        }

        using (var p = Process.Start(si))
        {
            // Output is read to the end before waiting, so a full pipe cannot block the child's
            // exit.
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            Assert.Contains(output, text);
            Assert.Equal(exitCode, p.ExitCode);
        }
    }
}
