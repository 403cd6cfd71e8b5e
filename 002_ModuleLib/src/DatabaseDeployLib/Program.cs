using System.Security.Cryptography;
using System.Xml.Serialization;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using System.Reflection.Metadata;
using Dapper;
using Microsoft.Data.SqlClient;
using Mimerex.API.AM.Model.Print;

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
