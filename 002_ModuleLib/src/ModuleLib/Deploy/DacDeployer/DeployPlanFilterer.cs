/*
 * Works as a DacFx deployment plan modifier that walks the generated plan one step at a time, logs
 * each step's type and T-SQL to an optional file, and removes chosen statements from some steps
 * before the script is produced. Alter steps on tables lose their table-element drop statements,
 * and alter steps on three named dbo views lose their raw snippet statements. Drop steps for
 * extended properties, DML triggers and full-text indexes lose their execute or drop statements.
 * The log file is deleted once at the start and then appended to for each step.
 */
using Microsoft.SqlServer.Dac.Deployment;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DatabaseDeployLib;

[ExportDeploymentPlanModifier(PlanFiltererContributorId, "1.0.0.0")]
public class DeployPlanFilterer : DeploymentPlanModifier
{
    public const string PlanFiltererContributorId = "Mimerex.Dac.DeployPlanFilterer";
    /// <summary>
    /// An empty value turns logging off; it is only replaced when the optional logFile contributor
    /// argument is supplied.
    /// </summary>
    private string LogFile="";

    protected override void OnExecute(DeploymentPlanContributorContext context)
    {
        if (context.Arguments.ContainsKey("logFile"))
        {
            LogFile = context.Arguments["logFile"];
        }

        // Runs after LogFile is set, so a log left by an earlier run is deleted before this run
        // appends to it.
        LogReset();

        DeploymentStep step = context.PlanHandle.Head;
        while (step != null)
        {
            DeploymentStep stepCurrent = step;
            // Next is read before the current step's script is edited, and the loop ends when it
            // is null.
            step = stepCurrent.Next;
            // The T-SQL is logged before filtering, so the log shows each step's statements as
            // DacFx generated them.
            Log("-------[" + stepCurrent.GetType().ToString() + "]-------\r\n");
            foreach (string sql in stepCurrent.GenerateTSQL())
            {
                Log(sql + "\r\n");
            }

            var stepDrop = stepCurrent as DropElementStep;
            var stepAlter = stepCurrent as AlterElementStep;
            // At most one branch applies per step, and each one removes statements of a single
            // exact type.
            if (stepAlter != null && stepAlter.TargetElement.ObjectType.Name == "Table")
            {
                DropAllStatements(stepAlter, typeof(AlterTableDropTableElementStatement));
            }
            else if (stepAlter != null && stepAlter.TargetElement.ObjectType.Name == "View" && stepAlter.TargetElement.Name.Parts.Count == 2 && stepAlter.TargetElement.Name.Parts[0] == "dbo" && (stepAlter.TargetElement.Name.Parts[1] == "vApprovalAuthority_Custom" || stepAlter.TargetElement.Name.Parts[1] == "vHdTicketPersonRead_Custom" || stepAlter.TargetElement.Name.Parts[1] == "vNodeHealth_Custom"))
            {
                DropAllStatements(stepAlter, typeof(TSqlStatementSnippet));
            }
            else if (stepDrop != null && stepDrop.TargetElement.ObjectType.Name == "ExtendedProperty")
            {
                DropAllStatements(stepDrop, typeof(ExecuteStatement));
            }
            else if (stepDrop != null && stepDrop.TargetElement.ObjectType.Name == "DmlTrigger")
            {
                DropAllStatements(stepDrop, typeof(DropTriggerStatement));
            }
            else if (stepDrop != null && stepDrop.TargetElement.ObjectType.Name == "FullTextIndex")
            {
                DropAllStatements(stepDrop, typeof(DropFullTextIndexStatement));
            }
        }
    }

    /// <summary>
    /// Removes, from the first batch of the step's script, every statement whose runtime type
    /// equals the given type exactly, so subclasses do not match. Matches are gathered first
    /// because removing items from Statements while enumerating it would break the enumeration.
    /// </summary>
    private void DropAllStatements(DeploymentScriptDomStep step, Type type)
    {
        var batch = ((TSqlScript)step.Script).Batches.FirstOrDefault();
        var statementsToRemove = new List<TSqlStatement>();
        foreach (var stmt in batch.Statements)
        {
            if (stmt.GetType() == type)
            {
                statementsToRemove.Add(stmt);
            }
        }

        foreach (var stmt in statementsToRemove)
        {
            batch.Statements.Remove(stmt);
        }
    }

    private void Log(string msg)
    {
        try
        {
            // Write errors are swallowed, so a bad log path cannot stop the deployment.
            if (LogFile.Length > 0) File.AppendAllText(LogFile, msg);
        }
        catch (Exception) {; }
    }

    private void LogReset()
    {
        try
        {
            // A failed delete is ignored in the same way as a failed append.
            if (LogFile.Length > 0) File.Delete(LogFile);
        }
        catch (Exception) {; }
    }
}
