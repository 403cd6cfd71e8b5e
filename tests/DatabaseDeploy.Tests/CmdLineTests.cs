/*
 * Checks CmdLine parsing: values bind to the preceding parameter, names take a - or / prefix in
 * any case, and bad input throws.
 */
using System;
using Xunit;

namespace DatabaseDeploy.Tests;

public class CmdLineTests
{
    [Fact]
    public void ParseBindsEachValueToTheParameterBeforeIt()
    {
        var cmdLine = new CmdLine();
        // /alllangs takes no value, so 1029 binds to /langid and /alllangs keeps a null Value.
        cmdLine.Parse(new[] { @"-CONN", @"Data Source=x", @"/alllangs", @"/langid", @"1029" });

        Assert.Equal(@"Data Source=x", cmdLine.GetStringValue((int)CmdParam.Conn));
        Assert.True(cmdLine.IsPresent((int)CmdParam.AllLangs));
        Assert.Null(cmdLine[(int)CmdParam.AllLangs].Value);
        Assert.Equal(@"1029", cmdLine[(int)CmdParam.LangId].Value);
        Assert.False(cmdLine.IsPresent((int)CmdParam.Log));
    }

    [Fact]
    public void ParseRefusesRepeatedParametersAndUnboundValues()
    {
        // /LOG repeats /log despite the different case; b follows a value that already has its
        // parameter; log is already registered.
        Assert.Throws<Mimerex.CmdLineException>(() => new CmdLine().Parse(new[] { @"/log", @"a", @"/LOG", @"b" }));
        Assert.Throws<Mimerex.CmdLineException>(() => new CmdLine().Parse(new[] { @"/conn", @"a", @"b" }));
        Assert.Throws<InvalidOperationException>(() => new CmdLine().AddParam(@"log", 99));
    }
}
