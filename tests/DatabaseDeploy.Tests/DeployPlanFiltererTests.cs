/*
 * Deploys the shipped dacpac against a copy that adds an extended property and a trigger, so the
 * plan has to drop both, and runs the deploy with the DeployPlanFilterer contributor. The
 * contributor writes the plan, drops included, to the log file named in its arguments, while the
 * generated script leaves those drops out but still holds the rest of the plan.
 */
using System;
using System.IO;
using DatabaseDeployLib;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;
using Xunit;

namespace DatabaseDeploy.Tests;

public class DeployPlanFiltererTests
{
    [Fact]
    public void PlanFiltererLogsThePlanAndKeepsDropsOfExtendedPropertiesAndTriggersOut()
    {
        string dacpac = Path.Combine(AppContext.BaseDirectory, @"MimerexDatabase.dacpac");
        // Temporary log file for the contributor, removed in the finally block whatever the test
        // outcome.
        string logFile = Path.GetTempFileName();
        try
        {
            // the target database: the shipped schema with what the deploy would drop
            using (var model = TSqlModel.LoadFromDacpac(dacpac, new ModelLoadOptions()))
            using (var stream = new MemoryStream())
            {
                model.AddObjects(@"EXEC sp_addextendedproperty @name = N'MS_Description', @value = N'Database', @level0type = N'SCHEMA', @level0name = N'dbo', @level1type = N'TABLE', @level1name = N'tDb'");
                model.AddObjects(@"CREATE TRIGGER [dbo].[trDb] ON [dbo].[tDb] AFTER UPDATE AS SET NOCOUNT ON");
                DacPackageExtensions.BuildPackage(stream, model, new PackageMetadata());
                // Rewinds the freshly built package so DacPackage.Load reads it from the start.
                stream.Position = 0;

                using (var package = DacPackage.Load(dacpac))
                using (var target = DacPackage.Load(stream))
                {
                    var options = new DacDeployOptions
                    {
                        AdditionalDeploymentContributors = DeployPlanFilterer.PlanFiltererContributorId,
                        AdditionalDeploymentContributorArguments = @"logFile=" + logFile
                    };
                    // Objects that exist only in the target, here the extended property and the
                    // trigger, become drop steps in the plan.
                    string script = DacServices.GenerateDeployScript(package, target, @"MimerexDatabase", options);

                    string log = File.ReadAllText(logFile);
                    Assert.Contains(@"-------[Microsoft.SqlServer.Dac.Deployment.DropElementStep]-------", log);
                    Assert.Contains(@"EXECUTE sp_dropextendedproperty", log);
                    Assert.Contains(@"DROP TRIGGER [dbo].[trDb]", log);
                    Assert.DoesNotContain(@"sp_dropextendedproperty", script);
                    Assert.DoesNotContain(@"DROP TRIGGER", script);
                    Assert.Contains(@"INSERT [dbo].[tDb]", script);
                }
            }
        }
        finally
        {
            File.Delete(logFile);
        }
    }
}
