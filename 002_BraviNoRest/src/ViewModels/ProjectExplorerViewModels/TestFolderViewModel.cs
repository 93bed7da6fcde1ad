/*
 * Models one folder of test files as a node in the project explorer, mirroring a TestFolder entity
 * and a directory at TreePath. LoadChildren builds child nodes from the entity, subfolders first
 * and then files, each sorted by name. AddSubFolder and AddFile create the directory or file on
 * disk under a free name. They then add the new node to Children and its entity to FolderItems or
 * TestItems, keeping node and entity lists matched. GetTestFiles gathers file nodes from this
 * folder and every folder below it.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraviNo.Rest.Entities.TestCase;
using BraviNo.Rest.Core;

namespace BraviNo.Rest.ViewModels.ProjectExplorerViewModels
{
	public class TestFolderViewModel : TreeViewItemViewModel
	{
		private TestFolder _TestFolder;
		public IEnumerable<TestFolderViewModel> SubFolderViewModels
		{
			get
			{
				return Children.Where(s => s is TestFolderViewModel).Cast<TestFolderViewModel>();
			}
		}
		public TestFolder TestFolder
		{
			get { return _TestFolder; }
			set { this.RaiseAndSetIfChanged(x => x.TestFolder, ref _TestFolder, value); }
		}
		public override string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				// As in the file node, the entity name follows the node name only once TestFolder
				// is set, so the constructor does not rewrite it.
				if (value != _Name && TestFolder != null)
				{
					TestFolder.Name = value;
				}
				this.RaiseAndSetIfChanged(x => x.Name, ref _Name, value);
			}
		}
		public TestFolderViewModel(TestFolder folder, TreeViewItemViewModel parent, bool lazyLoadChildren)
			: base(parent, lazyLoadChildren, "../Resources/vs_folder_open.png", "../Resources/vs_folder_closed.png")
		{
			this.Name = folder.Name;
			this.TestFolder = folder;
		}

		public override void LoadChildren()
		{
			if (TestFolder != null && TestFolder.FolderItems != null)
			{

				// The placeholder child is cleared only when present; without it the new nodes are
				// appended to whatever Children already holds.
				if (HasDummyChild)
				{
					this._Children.Clear();
				}
				foreach (var folder in TestFolder.FolderItems.OrderBy(f => f.Name))
				{
					this._Children.Add(new TestFolderViewModel(folder, this, true));
				}
				foreach (var file in TestFolder.TestItems.OrderBy(f => f.FileName))
				{
					this._Children.Add(new TestFileViewModel(file, this, true));
				}
			}
		}
		
		internal void AddSubFolder()
		{
			// The directory is created only if missing, but the node and entity are added in
			// either case, after the placeholder child is removed.
			var name = GetFolderName(this.TreePath);
			var dir = Path.Combine(TreePath, name);
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			var fModel = new TestFolderViewModel(new TestFolder
			{
				Name = name
			}, this, true);
			TryRemoveDummyChild();
			this._Children.Add(fModel);
			this.TestFolder.FolderItems.Add(fModel.TestFolder);
		}

		internal void AddFile(TestFileViewModel model)
		{
			// Adds the node and its entity without touching the placeholder child; the string
			// overload clears that first.
			_Children.Add(model);
			this.TestFolder.TestItems.Add(model.TestFile);
		}

		internal void AddFile(string fileName)
		{
			var target = GetTargetFile(fileName);
			if (!File.Exists(target))
			{
				// A new empty file is written only when the chosen path is free.
				File.WriteAllText(target, "");
			}
			TestFile newFile;
			// The check is case-sensitive: only a literal .func extension makes a functional test,
			// and every other name, including one with no extension, becomes a performance test.
			if (Path.GetExtension(target) == ".func")
			{
				newFile = new TestFile()
				{
					FileName = Path.GetFileName(target),
					Type = TestFileType.FunctionalTest
				};
			}
			else
			{
				newFile = new TestFile()
				{
					FileName = Path.GetFileName(target),
					Type = TestFileType.PerfTest
				};
			}
			var newModel = new TestFileViewModel(newFile, this, true);
			TryRemoveDummyChild();
			AddFile(newModel);
		}

		protected override void OnRename()
		{
			var dir = this.TreePath;
			// TreePath already carries the new name, so the old directory is rebuilt from its
			// parent path and PreviousName; a tree-modified message follows the move.
			Directory.Move(Path.Combine(Path.GetDirectoryName(dir), PreviousName), dir);
			RestBus.send(new Messaging.ProjectTreeModifiedMessage(this.src));
		}

		private string GetTargetFile(string fileName)
		{
			var ext = Path.GetExtension(fileName);
			var noExt = Path.GetFileNameWithoutExtension(fileName);
			// The wildcard matches any file starting with the bare name and ending in the
			// extension, the original name included. For login.func with login.func and
			// login(1).func present, dups holds 2, login(2).func is free and is returned; with no
			// match the name is used unchanged.
			var dups = Directory.GetFiles(TreePath, $"{noExt}*{ext}");
			// The number goes up past any name still taken, as a lower-numbered file may be gone.
			var num = dups.Length;
			while (num > 0 && File.Exists(Path.Combine(TreePath, $"{noExt}({num}){ext}")))
			{
				num++;
			}
			if (dups.Length == 0)
			{
				return Path.Combine(TreePath, fileName);
			}
			else
			{
				return Path.Combine(TreePath, $"{noExt}({num}){ext}");
			}
		}

		private string GetFolderName(string dir)
		{
			var def = "New Folder";
			// Counts subfolders whose names begin with New Folder. With New Folder and New Folder
			// (2) present the count is 2 and New Folder (3) is tried; with none the plain name is
			// returned.
			var subFolders = Directory.GetDirectories(dir).Select(d => Path.GetFileName(d)).Count(d => d.StartsWith(def));
			// The number goes up past any name still taken, as a lower-numbered folder may be gone.
			while (subFolders > 0 && Directory.Exists(Path.Combine(dir, $"{def} ({subFolders + 1})")))
			{
				subFolders++;
			}
			if (subFolders > 0)
			{
				return $"{def} ({subFolders + 1})";
			}
			return def;
		}

		public void SetImage(string expanded, string notExpanded)
		{
			this._ExpandedImage = expanded;
			this._NotExpandedImage = notExpanded;
		}

		public IEnumerable<TestFileViewModel> GetTestFiles()
		{
			var testItems = this.Children.Where(c => c is TestFileViewModel)
				.Cast<TestFileViewModel>();
			var subFolderTesting = this.SubFolderViewModels.SelectMany(folderModel => folderModel.GetTestFiles());
			// The LINQ query is deferred, so Children is read when the result is enumerated rather
			// than when this method is called.
			return testItems.Concat(subFolderTesting).OrderBy(d => d.TreePath);
		}
	}
}
