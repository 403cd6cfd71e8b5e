/*
 * Defines an exception type with only a parameterless constructor and no message.
 */
using System;

namespace DatabaseDeployLib
{
    public class UpgradeNotNeededException : Exception
    {
        public UpgradeNotNeededException()
        {

        }
    }
}
