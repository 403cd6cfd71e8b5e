using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Dac;
using System;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace DatabaseDeployLib
{
    public class UpgradeNotNeededException : Exception
    {
        public UpgradeNotNeededException()
        {

        }
    }
}
