/*
 * Pairs a deployment message's type with its text as one read-only value.
 */
namespace DatabaseDeployLib;

public class DeployMessage
{
    public DeployMessageType MessageType { get; }
    public string Text { get; }

    public DeployMessage(DeployMessageType type,string text)
    {
        Text = text;
        MessageType = type;
    }
}
