/*
 * Registers six switch names with the base Mimerex.CmdLine class, each paired with the integer
 * value of the matching CmdParam member.
 */
namespace DatabaseDeploy
{
    /// <summary>
    /// Members take implicit values from zero in declaration order, so reordering them changes
    /// which id each switch name is registered under.
    /// </summary>
    enum CmdParam
    {
        Conn,
        LangId,
        Log,
        Collation,
        AllLangs,
        GenerateModels
    }

    class CmdLine : Mimerex.CmdLine
    {
        public CmdLine()
        {
            AddParam(@"conn", (int)CmdParam.Conn);
            AddParam(@"langid", (int)CmdParam.LangId);
            AddParam(@"log", (int)CmdParam.Log);
            AddParam(@"collation", (int)CmdParam.Collation);
            AddParam(@"alllangs", (int)CmdParam.AllLangs);
            AddParam(@"generatemodels", (int)CmdParam.GenerateModels);
        }
    }
}
