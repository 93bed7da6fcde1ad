/*
 * Base view model for a project explorer tree node, with lazy child loading, expand state, an icon
 * that follows the expand state, inline rename and a slash-joined path from the root. Subclasses
 * supply children through LoadChildren and react to renames through OnRename. A shared placeholder
 * child marks nodes whose children are not loaded yet. Expanding such a node removes the
 * placeholder and loads the real children once. Turning editing on records the old name, and
 * turning it off with a changed name triggers the rename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels.ProjectExplorerViewModels {
    public class TreeViewItemViewModel : ReactiveValidatedObject {
        /// <summary>
        /// Shared placeholder that gives a lazy node one child, so the tree shows an expander
        /// before real children are loaded.
        /// </summary>
        private static readonly TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        protected string  src;
        private   bool    _IsEditable;
        protected readonly ReactiveCollection<TreeViewItemViewModel> _Children;
        private readonly   TreeViewItemViewModel                     _Parent;
        private            bool                                      _IsExpanded;
        private            bool                                      _IsSelected;
        protected          string                                    _Name;
        private            Visibility                                _EditBoxVisibility;
        private            Visibility                                _TextBlockVisibility;
        protected          string                                    _ExpandedImage;
        protected          string                                    _NotExpandedImage;

        public bool IsEditable {
            get { return _IsEditable; }
            set { this.RaiseAndSetIfChanged(ref _IsEditable, value); }
        }

        public virtual string Name {
            get { return _Name; }
            set { this.RaiseAndSetIfChanged(ref _Name, value); }
        }

        protected virtual string PathName {
            get { return Name; }
        }

        /// <summary>
        /// Rebuilt on every read by walking the parents.
        /// </summary>
        public string TreePath {
            get { return GetFullPath(this, new List<string>()); }
        }

        public string PreviousName { get; private set; }

        public Visibility EditBoxVisibility {
            get { return _EditBoxVisibility; }
            set { this.RaiseAndSetIfChanged(ref _EditBoxVisibility, value); }
        }

        public Visibility TextBlockVisibility {
            get { return _TextBlockVisibility; }
            set { this.RaiseAndSetIfChanged(ref _TextBlockVisibility, value); }
        }

        private readonly ObservableAsPropertyHelper<string> _Image;
        public string Image {
            get { return _Image.Value; }
        }

        protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren, string expandedImage, string notExpandedImage) {
            src                 = this.GetType().Name;
            IsEditable          = false;
            _ExpandedImage      = expandedImage;
            _NotExpandedImage   = notExpandedImage;
            // The icon follows IsExpanded, but only after changes settle for 200 ms. It starts as
            // the expanded image.
            _Image              = this.WhenAny(
                    x => x.IsExpanded
                  , x => x.Value ? _ExpandedImage : _NotExpandedImage
                )
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ToProperty(this, x => x.Image, _ExpandedImage);
            
            _Parent             = parent;
            _Children           = new ReactiveCollection<TreeViewItemViewModel>();
            // Only lazy nodes get the placeholder, and LoadChildren replaces it on first
            // expansion.
            if (lazyLoadChildren) {
                _Children.Add(DummyChild);
            }

            // Entering edit mode records the current name for a later comparison or rollback, and
            // switches the edit box and text block.
            this.WhenAny(x => x.IsEditable, i => i.Value).Subscribe((isEditable) => {
                if (isEditable) {
                    this.PreviousName = this.Name;
                }
                this.EditBoxVisibility   = isEditable ? Visibility.Visible  : Visibility.Collapsed;
                this.TextBlockVisibility = !isEditable? Visibility.Visible : Visibility.Collapsed;
            });

            // Fires on changes to either IsEditable or Name. Whenever the node is not in edit
            // mode, a differing non-blank name triggers a rename, including a name set from code.
            this.WhenAny(x => x.IsEditable, x => x.Name, (isEdit, name) => new { WasEdited=!isEdit.Value, CurName=name.Value, PrevName=this.PreviousName }).Subscribe((msg) => {
                if (msg.WasEdited) {
                    if (!string.IsNullOrWhiteSpace(this.Name) && !string.IsNullOrWhiteSpace(this.PreviousName) && this.Name != this.PreviousName) {
                        try {
                            // For example, PreviousName "a.json" and new Name "b" give "b.json",
                            // and the next run of this handler renames to that.
                            string ext = Path.GetExtension(this.PreviousName);
                            if (!this.Name.EndsWith(ext)) {
                                // Setting Name runs this handler again, and that run renames.
                                this.Name = this.Name + ext;
                                return;
                            }
                            this.OnRename();
                        }
                        catch (Exception ex) {
                            // A failed rename shows the error, restores the old name and leaves
                            // edit mode.
                            RestBus.send(new MessageBoxMessage(src) {
                                Level = Level.Error, Message = ex.Message, Title = "Rename failed"
                            });
                            this.Name             = this.PreviousName;
                            this.IsEditable       = false;
                        }
                    }
                }
            });
        }

        protected virtual void OnRename() {

        }

        /// <summary>
        /// Used only for the placeholder, so it sets up no subscriptions or images.
        /// </summary>
        private TreeViewItemViewModel() {
            _IsExpanded = false;
            IsEditable  = false;
        }

        /// <summary>
        /// Collects names from this node up to the root, then reverses them. For example, "c" under
        /// "b" under "a" gives "a/b/c". Only the outermost call's return value is used.
        /// </summary>
        private string GetFullPath(TreeViewItemViewModel thisNode, List<string> pathChunks) {
            pathChunks.Add(thisNode.PathName);
            if (thisNode.Parent != null) {
                this.GetFullPath(thisNode.Parent, pathChunks);
            }
            return string.Join("/", pathChunks.ToArray().Reverse().ToArray());
        }

        public ReactiveCollection<TreeViewItemViewModel>   Children       { get { return _Children; } }
        public bool                     HasDummyChild {
            get { return Children.Count == 1 && Children[0] == DummyChild; }
        }

        public bool IsCollapsed {
            get { return !this.IsExpanded; }
        }

        /// <summary>
        /// Expanding a node also expands each ancestor in turn, and loads lazy children on first
        /// expansion.
        /// </summary>
        public bool IsExpanded {
            get { return _IsExpanded; }
            set {
                this.RaiseAndSetIfChanged(ref _IsExpanded, value);
                this.raisePropertyChanged("IsCollapsed");
                if (_IsExpanded && _Parent != null) _Parent.IsExpanded = true;

                // Lazy load the child items, if necessary.
                TryRemoveDummyChild();
            }
        }

        /// <summary>
        /// Public so that children can be loaded without expanding the node. After the first load
        /// the placeholder is gone, so later calls do nothing.
        /// </summary>
        public void TryRemoveDummyChild() {
            if (HasDummyChild) {
                Children.Remove(DummyChild);
                LoadChildren();
            }
        }

        public bool IsSelected {
            get { return _IsSelected; }
            set { this.RaiseAndSetIfChanged(ref _IsSelected, value); }
        }

        public virtual void LoadChildren() {
        }

        public TreeViewItemViewModel Parent {
            get { return _Parent; }
        }
    }
}
