/*
 * Wraps one TestFile entity as a leaf node in the project explorer and keeps the file on disk in
 * step with it. The node's TreePath is the file's full path. Save writes the entity there as
 * pretty-printed JSON, and OnRename moves the disk file after a name change. DeleteFile removes
 * the disk file, then takes the entity and the node out of the parent folder's lists.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BraviNo.CS.BraviNoHost.Common;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Core;
using BraviNo.Rest.Entities.TestCase;

namespace BraviNo.Rest.ViewModels.ProjectExplorerViewModels
{
	public class TestFileViewModel : TreeViewItemViewModel
	{
		private TestFile _TestFile;
		public TestFile TestFile
		{
			get { return _TestFile; }
			set { this.RaiseAndSetIfChanged(x => x.TestFile, ref _TestFile, value); }
		}
		public override string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				// The entity's FileName is updated before the change is raised, so listeners
				// already see the renamed entity. While TestFile is still null, as in the
				// constructor, only the node name changes.
				if (value != _Name && TestFile != null)
				{
					TestFile.FileName = value;
				}
				this.RaiseAndSetIfChanged(x => x.Name, ref _Name, value);
			}
		}
		public TestFileViewModel(TestFile file, TestFolderViewModel parent, bool lazyLoadChildren)
			: base(parent, lazyLoadChildren, "../Resources/vs_html_file.png", "../Resources/vs_html_file.png")
		{
			// Name is set before TestFile so the setter does not write the file name back onto the
			// entity it came from.
			this.Name = file.FileName;
			this.TestFile = file;
		}

		public void SetImage(string expanded, string notExpanded)
		{
			this._ExpandedImage = expanded;
			this._NotExpandedImage = notExpanded;
		}
		internal void Save()
		{
			var fullPath = this.TreePath;
			// Serializes the entity to JSON, pretty-prints it, and overwrites any existing file at
			// TreePath in UTF-8.
			var json = new JsonPrettyPrinter(new JsonPPStrategyContext()).PrettyPrint(BraviNo.FS.BraviNoHost.Common.Utils.jsonSerialize<TestFile>(TestFile));
			File.WriteAllText(fullPath, json, Encoding.UTF8);
		}
		protected override void OnRename()
		{
			var folder = Path.GetDirectoryName(this.TreePath);
			// The move is skipped when no file under the old name exists beside the node's path,
			// and then no tree-modified message is sent.
			if (File.Exists(Path.Combine(folder, PreviousName)))
			{
				string oldName = Path.Combine(folder, PreviousName);
				string newName = Path.Combine(folder, Name);
				File.Move(oldName, newName);
				RestBus.send(new Messaging.ProjectTreeModifiedMessage(this.src));
			}
		}

		internal void DeleteFile()
		{
			var success = false;
			try
			{
				// Is it a file
				var fullPath = this.TreePath;
				if (File.Exists(fullPath))
				{
					File.Delete(fullPath);
				}
				// A file already gone from disk still counts as deleted, so the node is removed
				// from the tree either way.
				success = true;
			}
			catch (Exception exc)
			{
				success = false;
				Messaging.MessageBoxMessage msg = new Messaging.MessageBoxMessage(src);
				msg.Level = Messaging.Level.Error;
				msg.Message = exc.Message;
				msg.Title = "Unable to delete file";
				RestBus.send(msg);
			}
			finally
			{
				// The entity and the node leave the parent's lists only after the disk step
				// succeeded. On failure an error box message is sent and the tree is left as it
				// was.
				if (success)
				{
					TestFolderViewModel parentFolder = (TestFolderViewModel)(object)this.Parent;
					parentFolder.TestFolder.TestItems.Remove(this.TestFile);
					parentFolder.Children.Remove(this);
				}
			}
		}
	}
}
