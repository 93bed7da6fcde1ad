/*
 * Presents a test project as the root node of the project explorer, wrapping a Project entity
 * whose Folders list drives the folder nodes below it. Folder nodes sit in Children in the same
 * order as Project.Folders, so AddTestFolder only adds the entity and lets LoadChildren fill the
 * gap.
 */
using System.Collections.Generic;
using System.Linq;
using BraviNo.CS.BraviNoHost.Common;
using BraviNo.Rest.Entities;
using BraviNo.Rest.Entities.TestCase;
using BraviNo.FS.BraviNoHost.Common;

namespace BraviNo.Rest.ViewModels.ProjectExplorerViewModels
{
	public class ProjectViewModel : TreeViewItemViewModel
	{
		public Project Project { get; set; }
		
		public string ProjectFileName 
		{ 
			get
			{
				return Project.FileName;
			}
			set
			{
				Project.FileName = value;
			}
		}
		
		public string ProjectPath
		{
			get
			{
				return Project.ProjectPath;
			}
			set
			{
				Project.ProjectPath = value;
			}
		}
		protected override string PathName
		{
			get
			{
				return ProjectPath;
			}
		}
		public ProjectViewModel(string projFileName)
			: base(null, true, "../Resources/vs_webform.png", "../Resources/vs_webform.png")
		{
			Project = new Project()
			{
				FileName = "",
				ProjectPath = ""
			};
			ProjectFileName = projFileName;
		}

		internal void SaveProject()
		{
			Project.Save();
		}

		internal static Project OpenProjectFile(string fullPath)
		{
			// Reads the whole file as text and deserializes it as JSON into a new Project, which
			// is not attached to any view model.
			return BraviNo.FS.BraviNoHost.Common.Utils.jsonDeserialize<Project>(BraviNo.FS.BraviNoHost.Common.Utils.fileToString(fullPath));
		}

		public override void LoadChildren()
		{
			var childCount = Children.Count;
			var projCount = this.Project.Folders.Count;
			// Only folders at or past the current child count get a node, so with 2 children and 3
			// folders just Folders[2] is added.
			if (projCount > childCount)
			{
				for (int i = childCount; i < projCount; i++)
				{
					var folderModel = new TestFolderViewModel(Project.Folders[i], this, true);
					this.Children.Add(folderModel);
				}
			}
		}

		internal void AddTestFolder(string folderName, ProjectViewModel parentModel)
		{
			var newFolder = new TestFolder()
			{
				Name = folderName
			};
			this.Project.Folders.Add(newFolder);
			this.LoadChildren();
		}

		public IEnumerable<TestFileViewModel> GetProjectFiles()
		{
			// Each folder's result is already sorted by TreePath, so the output runs folder by
			// folder in Children order.
			return this.Children.Cast<TestFolderViewModel>().SelectMany(tf => tf.GetTestFiles());
		}
	}
}
