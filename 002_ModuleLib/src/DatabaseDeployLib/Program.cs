using AK.Commands;
using AK;
using System.Security.Cryptography;
using System.Xml.Serialization;
using AK.Data;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using System.Reflection.Metadata;
using AK.Data.embdbbody;
using Mimerex.API.Common.Utils;
using Dapper;
using Microsoft.Data.SqlClient;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.MD;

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
