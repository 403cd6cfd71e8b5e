/*
 * Reads the version stored in the first row of table tDb and compares it with the version this
 * program requires, returning false and an error message on mismatch or an empty message on match.
 */
using System;
using Microsoft.Data.SqlClient;

namespace Mimerex
{
    public class MimerexDbVersion
    {
        public const string CurrentMimerexDbVersion = "110sp1";
        public const string CurrentMimerexVersion = "MIMEREX 11.0 SP1";

        public static bool CheckDbVersion(SqlConnection con, out string errMsg)
        {
            string DbVersion = "";
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM tDb", con))
            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
                rdr.Read();

                // A null or non-integer value becomes 0, so it then fails the comparison below.
                int iDbVersion = rdr["iDbVersion"] as int? ?? 0;
                // Only code 100 defers to the text Version column; any other code is compared as
                // digits, e.g. 105 gives "105", which differs from "110sp1".
                if (iDbVersion == 100)
                    DbVersion = rdr["Version"].ToString();
                else
                    DbVersion = $"{iDbVersion}";
            }

            if (DbVersion != CurrentMimerexDbVersion)
            {
                errMsg = $"Error: Database is version {DbVersion}, program requires version {CurrentMimerexDbVersion}";
                return false;
            }

            errMsg = "";
            return true;
        }
    }

}
