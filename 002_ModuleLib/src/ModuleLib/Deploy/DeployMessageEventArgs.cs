/*
 * Event data that carries one DeployMessage to subscribers of message events.
 */
using System;

namespace DatabaseDeployLib;

public class DeployMessageEventArgs : EventArgs
{
    public DeployMessage Message { get; }

    public DeployMessageEventArgs(DeployMessage msg)
    {
        Message = msg;
    }
}
