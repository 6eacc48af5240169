/*
 * Runs the ObsaVel entry point with three version arguments after setting three environment
 * variables, then checks its return code. A background thread closes any form that opens meanwhile
 * and records that one appeared, so a nonzero code must come with a shown form. For example,
 * RUNTIMEOEMREV "1.2.4" against arguments 1, 2, 3 expects -1 and a form.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CheckVersionLaunchCondition.Tests
{
    public class ProgramTests
    {
        [Theory]
        [InlineData("1.2.3", null, null, "1", "2", "4", 0)]
        [InlineData(null, null, null, "1", "2", "3", 0)]
        [InlineData("2.0.0", null, null, "1", "2", "3", -1)]
        [InlineData("1.3.0", null, null, "1", "2", "3", -1)]
        [InlineData("1.2.4", null, null, "1", "2", "3", -1)]
        [InlineData("1.2.9", null, null, "2", "2", "3", 0)]
        [InlineData("1.5.0", null, null, "2", "2", "3", 0)]
        [InlineData("1.2.3", "1", "2", "1", "2", "3", 0)]
        [InlineData("1.2.3", "1", "3", "1", "2", "3", -1)]
        [InlineData("1.2", null, null, "1", "2", "3", -1)]
        public void MainTellsWhetherThePackageCanBeInstalled(string runTimeOEMRev, string marketingVariable, string osVariable,
            string marketingVersion, string osVersion, string patchLevel, int expected)
        {
            // Environment variables are process-wide, so every case sets all three; null deletes
            // the variable.
            Environment.SetEnvironmentVariable("RUNTIMEOEMREV", runTimeOEMRev);
            Environment.SetEnvironmentVariable("MARKETTING_VERSION", marketingVariable);
            Environment.SetEnvironmentVariable("OS_VERSION", osVariable);

            bool done = false;
            bool boxShown = false;
            var closer = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    // ToArray takes a snapshot, since closing forms changes OpenForms during the
                    // loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (form.IsHandleCreated)
                        {
                            // Close runs on the form's own thread through Invoke.
                            form.Invoke((MethodInvoker)form.Close);
                            boxShown = true;
                        }
                    }
                    Thread.Sleep(100);
                }
            });
            closer.Start();

            var main = Assembly.Load("ObsaVel").EntryPoint;
            // The argument array is wrapped because Invoke spreads object[] into parameters.
            int code = (int)main.Invoke(null, new object[] { new[] { marketingVersion, osVersion, patchLevel } });
            Volatile.Write(ref done, true);
            // Join ensures the closer has stopped before boxShown is read.
            closer.Join();

            Assert.Equal(expected, code);
            Assert.Equal(expected != 0, boxShown);
        }
    }
}
