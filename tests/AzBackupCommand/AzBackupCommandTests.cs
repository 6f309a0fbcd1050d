/*
 * Runs the backup command's entry point with an argument list and checks the exit code and the
 * printed text: the help switch gives 8 and the usage, while wrong or incomplete options give 1
 * and a matching message.
 */
using System;
using System.Diagnostics;
using System.IO;
using Tests.Support;
using Xunit;

namespace Tests.AzBackupCommand
{
  public class AzBackupCommandTests
  {
    private static int Run(out string output, params string[] args)
    {
      return Azbackup.Run(out output, null, args);
    }

    [Fact]
    public void HelpPrintsUsageAndExits8()
    {
      string output;
      Assert.Equal(8, Run(out output, "-S", "srv", "-?"));
      Assert.Contains("-bD           Backup destination type:", output);
      Assert.DoesNotContain("ERROR.", output);
    }

    /// <summary>
    /// The first five cases fail while the options are read and print an ERROR line. The last three
    /// pass parsing but lack a destination type, a directory or a service url for the chosen type,
    /// so they print an Exception line instead.
    /// </summary>
    [Theory]
    [InlineData("ERROR. The parameter -S must be specified only once.", "-S", "a", "-S", "b")]
    [InlineData("ERROR. The SQL Azure server name is expected after -S parameter.", "-S", "-U", "u")]
    [InlineData("ERROR. The SQL Azure server name must not be empty.", "-S", "")]
    [InlineData("ERROR. You must specify -data or -schema, but not both.", "-schema", "-data")]
    [InlineData("ERROR. Unknown parameter \"-x\".", "-bD", "BF", "-x")]
    [InlineData("Exception: The backup destination type is not defined.", "-S", "s", "-U", "u", "-d", "db")]
    [InlineData("Exception: The directory is not defined.", "-bD", "BF", "-S", "s", "-U", "u", "-d", "db")]
    [InlineData("Exception: The Devart service url is not defined.", "-bD", "DS", "-S", "s", "-U", "u", "-d", "db")]
    public void OptionErrorsAreReportedWithExitCode1(string message, params string[] args)
    {
      string output;
      Assert.Equal(1, Run(out output, args));
      Assert.Contains(message, output);
    }
  }
}
