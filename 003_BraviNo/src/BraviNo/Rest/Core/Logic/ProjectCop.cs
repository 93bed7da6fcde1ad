/*
 * Lists projects that pass `ValidProjectFilter` and inserts a project only when no valid project
 * has the same file path. The projects come from the shared DAO in `ProjectDaoHolder`.
 */
using System;
using BraviNo.Rest.DataAccess;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Dependencies;

namespace BraviNo.Rest.Core.Logic
{
    public static partial class ProjectCop
    {
        internal static ProjectDAO ProjectDao => ProjectDaoHolder.ProjectDao;

        public static IEnumerable<ProjectDTO> getAllValid()
        {
            return SeqModule.Filter<ProjectDTO>(new ProjectCop.ValidProjectFilter(), ProjectDao.FetchAll());
        }
        /// <summary>
        /// Forward slashes are turned into backslashes before the comparison and storage, so
        /// "a/b.proj" and "a\b.proj" count as the same path. The comparison is case-sensitive.
        /// Stored projects that fail the validity filter are not checked. Returns 1 whether or not
        /// a row was inserted.
        /// </summary>
        public static int insert(ProjectDTO dto)
        {
            dto.ProjectFile = dto.ProjectFile.Replace("/", "\\");
            int matches = SeqModule.Length<ProjectDTO>(SeqModule.Filter<ProjectDTO>(new ProjectCop.SameProjectFileFilter(dto), ProjectCop.getAllValid()));
            if (matches == 0)
            {
                ProjectCop.ProjectDao.Insert(dto);
            }
            return 1;
        }
        [Serializable]
        internal sealed partial class ValidProjectFilter : FSharpFunc<ProjectDTO, bool>
        {
            internal ValidProjectFilter()
            {
            }
        }

        [Serializable]
        internal sealed class SameProjectFileFilter : FSharpFunc<ProjectDTO, bool>
        {
            public ProjectDTO dto;

            public SameProjectFileFilter(ProjectDTO dto)
            {
                this.dto = dto;
            }

            public override bool Invoke(ProjectDTO d)
            {
                return string.Equals(d.ProjectFile, dto.ProjectFile);
            }
        }
    }
}
