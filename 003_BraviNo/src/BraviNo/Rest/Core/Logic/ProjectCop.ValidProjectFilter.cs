using System.IO;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.Core.Logic
{
    public static partial class ProjectCop
    {
        internal sealed partial class ValidProjectFilter
        {
            /// <summary>
            /// A project is valid while its file exists. Paths are stored with backslashes, so they are
            /// checked in this system's own form.
            /// </summary>
            public override bool Invoke(ProjectDTO d)
            {
                return File.Exists(d.ProjectFile.Replace('\\', Path.DirectorySeparatorChar));
            }
        }
    }
}
