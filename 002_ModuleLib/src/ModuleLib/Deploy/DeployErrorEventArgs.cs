/*
 * Holds one exception so it can be handed to error listeners as event data.
 */
using System;

namespace DatabaseDeployLib;

public class DeployErrorEventArgs
{
    public Exception Exception { get; }
    public DeployErrorEventArgs(Exception ex)
    {
        Exception = ex;
    }
}
