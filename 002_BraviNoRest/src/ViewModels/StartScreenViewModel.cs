/*
 * Lists up to ten valid projects for the start screen, those with the highest IDs first, and
 * collapses the project list when there are none.
 */
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using BraviNo.Core.DataAccess;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.ViewModels
{
    public class StartScreenViewModel : ReactiveValidatedObject
    {
        public Visibility ShowProjectsVisibility { get; set; }

        public ReactiveCollection<ProjectDTO> ExistingProjects { get; private set; }

        public StartScreenViewModel()
        {
            ExistingProjects = new ReactiveCollection<ProjectDTO>();
            // OrderByDescending then Take(10) keeps at most ten; with three valid projects, all
            // three are listed.
            var top10Projects = ProjectCop.getAllValid()
                .OrderByDescending(d => d.ID)
                .Take(10);

            foreach(var proj in top10Projects)
            {
                ExistingProjects.Add(proj);
            }

            ShowProjectsVisibility = top10Projects.Count() == 0 ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
