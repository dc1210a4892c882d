/*
 * Checks that ShellExecute.Command returns a command's standard output, throws with its standard
 * error as the message, and kills a command still running at the timeout.
 */
using System;
using System.Linq;
using DraleTix.ShellExecute;
using Xunit;

public class ShellExecuteTests
{
    [Fact]
    public void CommandReturnsStandardOutputAndThrowsStandardError()
    {
        Assert.Equal("hello\n", ShellExecute.Command("/bin/echo", "hello", TimeSpan.FromSeconds(10)));
        // Standard output was written too, but only the error text ends up in the message.
        Exception error = Assert.Throws<Exception>(() => ShellExecute.Command("/bin/sh", "-c \"echo out; echo broken >&2\"", TimeSpan.FromSeconds(10)));
        Assert.Equal("broken\n", error.Message);
        // Thirty thousand lines of error output must come back whole in the message.
        error = Assert.Throws<Exception>(() => ShellExecute.Command("/bin/sh", "-c \"seq 30000 >&2; echo out\"", TimeSpan.FromSeconds(10)));
        Assert.Equal(string.Join("\n", Enumerable.Range(1, 30000)) + "\n", error.Message);
    }

    [Fact]
    public void CommandStillRunningAtTheTimeoutIsKilled()
    {
        DateTime start = DateTime.Now;
        Exception error = Assert.Throws<Exception>(() => ShellExecute.Command("/bin/sleep", "20", TimeSpan.FromMilliseconds(500)));
        Assert.Equal("Process timed out", error.Message);
        // Ten seconds is well under the twenty-second sleep.
        Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(10));
    }
}
