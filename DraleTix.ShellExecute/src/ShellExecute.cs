using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DraleTix.ShellExecute
{
    public class ShellExecute
    {
        public static string Command(string filename, string arguments, TimeSpan timeout)
        {
            var process = new Process();

            process.StartInfo.FileName = filename;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.CreateNoWindow = true;
            // Redirecting the streams requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;

            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;

            process.StartInfo.WorkingDirectory = null;

            ProcessControl processControl = new ProcessControl();
            processControl.process = process;

            // The timer is armed before Start, so the limit includes startup. It fires once after
            // the timeout and never repeats; timer_Tick kills the process and sets killed.
            Timer timer = new Timer(timer_Tick, processControl, (int) timeout.TotalMilliseconds, Timeout.Infinite);

            process.Start();

            StringBuilder standardOutput = new StringBuilder();
            StringBuilder standardError = new StringBuilder();

            // The error stream is read alongside, so a process that fills it is not left waiting.
            Task<string> errorText = process.StandardError.ReadToEndAsync();
            do
            {
                standardOutput.Append(process.StandardOutput.ReadToEnd());
            } while (!process.WaitForExit(100));
            standardError.Append(errorText.Result);

            timer.Dispose();
            process.Dispose();

            // A kill makes WaitForExit return, so the timeout is reported before any error text.
            if (processControl.killed)
            {
                throw new Exception("Process timed out");
            }

            string errorString = standardError.ToString();

            // Any text on the error stream counts as failure, even if output was also produced.
            if (!String.IsNullOrEmpty(errorString))
            {
                throw new Exception(errorString);
            }

            return standardOutput.ToString();
        }

        private static void timer_Tick(object sender)
        {
            ProcessControl processControl = (ProcessControl) sender;
            try
            {
                // Kill can still throw if the process exits after this check; the catch keeps that
                // inside the timer callback. killed is set first: once killed, the process's output
                // ends and Command may read the flag before Kill returns.
                if (!processControl.process.HasExited)
                {
                    processControl.killed = true;
                    processControl.process.Kill();
                }
            }
            catch
            {
            }
        }
    }

    class ProcessControl
    {
        public Process process;
        public bool killed;
    }

    class ShellExecuteException : Exception
    {
        public ShellExecuteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
