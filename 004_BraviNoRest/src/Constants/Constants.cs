/*
 * Holds the relative paths used for report output, report templates and the report logo.
 * PathConstants builds them once in its static constructor, and AppConstants exposes each one
 * through a read-only property. The runtime runs that constructor before the first field is read,
 * so the properties never see an unset value. The logo path is built from the template directory,
 * so the order of assignments in the constructor matters.
 */
using System.IO;

using Microsoft.FSharp.Core;
using BraviNo.Core;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Helpers;

namespace BraviNo.Rest.Constants
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class AppConstants
    {
        /// <summary>
        /// The AppliesTo of settings that hold for every tab.
        /// </summary>
        public static string AppliesToGlobal => "Global";

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string reportsSubPath
        {
            get
            {
                return PathConstants.ReportsDirectory;
            }
        }
        
        [CompilationMapping(SourceConstructFlags.Value)]
        public static string templateSubPath
        {
            get
            {
                return PathConstants.TemplateDirectory;
            }
        }
        
        [CompilationMapping(SourceConstructFlags.Value)]
        public static string reportLogo
        {
            get
            {
                return PathConstants.ReportLogoPath;
            }
        }
    }
}

namespace BraviNo.Rest.Helpers
{
    internal static class PathConstants
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string ReportsDirectory;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string TemplateDirectory;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string ReportLogoPath;
        
        /// <summary>
        /// Runs once per process, before any AppliesTo path property can read these fields.
        /// </summary>
        static PathConstants()
        {
            // Path.Combine uses the platform separator, so this is "Reporting\Reports" on Windows
            // and "Reporting/Reports" elsewhere.
            ReportsDirectory = System.IO.Path.Combine("Reporting", "Reports");
            TemplateDirectory = System.IO.Path.Combine("Reporting", "Template");
            // Must follow the TemplateDirectory assignment, since it reads that field; on Windows
            // it gives "Reporting\Template\companylogo.png".
            ReportLogoPath = System.IO.Path.Combine(TemplateDirectory, "companylogo.png");
        }
    }
}
