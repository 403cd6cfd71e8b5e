/*
 * Kinds of message a deploy reports: Message, Important, Warning and Error.
 */
namespace DatabaseDeployLib
{
    public enum DeployMessageType
    {
        Message,
        Important,
        Warning,
        Error
    }
}
