/*
 * Decides whether a package may be installed by comparing the version given on the command line
 * with the image version in the RUNTIMEOEMREV environment variable, and exits with 0 to allow or
 * -1 to refuse. Main passes three version parts to PerformVersionCheck, which compares the major
 * part first, then the OS part, then the patch level, and calls ShowCannotInstall to show a
 * refusal message box. If RUNTIMEOEMREV is unset, the check passes.
 */
using System;
using System.Windows.Forms;

namespace CheckVersionLaunchCondition
{
    static class Program
    {
        /// <summary>
        /// Check the image version to determine if this package can be installed.
        /// </summary>
        /// <returns>0 == Success. This package can be installed.
        /// -1 == This package is not needed
        /// </returns>
        [STAThread]
        static int Main(string[] args)
        {
            // At least three arguments are required; with fewer, indexing throws here, outside the
            // try.
            string marketingVersion = args[0];
            string osVersion = args[1];
            string patchLevel = args[2];

            return (PerformVersionCheck(marketingVersion, osVersion, patchLevel)) ? 0 : -1;
        }

        private static bool PerformVersionCheck(string marketingVersion, string osVersion, string patchLevel)
        {
            string runTimeOEMRev = Environment.GetEnvironmentVariable("RUNTIMEOEMREV");
            try
            {
                if(runTimeOEMRev != null)
                {
                    // Validate the environment
                    var versions = runTimeOEMRev.Split('.');
                    string storeMarketingVersion = versions[0];
                    string storeOsVersion = versions[1];
                    string storePatchLevel = versions[2];

                    int mv, ov;

                    // This consistency check runs only when both variables parse as integers; each
                    // must then equal its stored part, else install is refused.
                    if(Int32.TryParse(Environment.GetEnvironmentVariable("MARKETTING_VERSION"), out mv) && Int32.TryParse(Environment.GetEnvironmentVariable("OS_VERSION"), out ov))
                    {
                        if (mv != Int32.Parse(storeMarketingVersion) || ov != Int32.Parse(storeOsVersion))
                        {
                            MessageBox.Show("Build version variables are inconsistant");
                            return false;
                        }
                    }

                    if(Int32.Parse(storeMarketingVersion) > Int32.Parse(marketingVersion))
                    {
                        // Image is newer
                        return ShowCannotInstall(marketingVersion, osVersion, patchLevel, runTimeOEMRev);
                    }

                    // Example: stored 5.2.3 and package 5.1.9 give majors 5 and 5, so this OS
                    // check runs; 2 > 1 refuses.
                    if(storeMarketingVersion == marketingVersion && Int32.Parse(storeOsVersion) > Int32.Parse(osVersion))
                    {
                        return ShowCannotInstall(marketingVersion, osVersion, patchLevel, runTimeOEMRev);
                    }

                    // Patch level matters only when both upper parts match as text; for stored
                    // 5.2.3, package 5.2.1 is refused and 5.2.4 passes.
                    if((storeMarketingVersion == marketingVersion && storeOsVersion == osVersion) && Int32.Parse(storePatchLevel) > Int32.Parse(patchLevel))
                    {
                        return ShowCannotInstall(marketingVersion, osVersion, patchLevel, runTimeOEMRev);
                    }

                }
                return true;
            }
            catch
            {
                // A RUNTIMEOEMREV with fewer than three parts or a non-numeric part lands here and
                // is refused.
                return ShowCannotInstall(marketingVersion, osVersion, patchLevel, runTimeOEMRev);
            }
        }

        private static bool ShowCannotInstall(string marketingVersion, string osVersion, string patchLevel, string runTimeOEMRev)
        {
            string message = String.Format("Cannot install image v{0}.{1}.{2} on image v{3}", marketingVersion, osVersion, patchLevel, runTimeOEMRev);
            MessageBox.Show(message);
            return false;
        }

    }
}
