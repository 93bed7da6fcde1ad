/*
 * Lets a user build validation rules for an XML response by picking leaf nodes in a tree view and
 * applying a match type to them. SelectedItems tracks the highlighted nodes, and
 * ChangeSelectedState and Deselect toggle entries and their colours. The Regex, Constant and
 * MatchWithExpected commands hand the selection to ProcessSelected. ProcessSelected turns each
 * node into an XPath-like string through GetXpath, then either updates the rule already keyed by
 * that path or adds a new one. Skip and ClearAll remove rules, and none of the commands clears the
 * selection.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using BraviNo.Rest.Entities.TestCase;

namespace BraviNo.Rest.ViewModels
{
    public class FunctionalTestValidationViewModel : ReactiveValidatedObject
    {
        /// <summary>
        /// Keyed by the XML node; the tree item is kept so its highlight can be reset on deselect.
        /// </summary>
        public Dictionary<XmlNode, TreeViewItem> SelectedItems { get; private set; }
        public ReactiveCollection<TestValidation> TestValidations { get; private set; }
        public ReactiveCommand SkipCommand { get; set; }
        public ReactiveCommand RegexCommand { get; set; }
        public ReactiveCommand ConstantCommand { get; set; }
        public ReactiveCommand MatchWithExpectedCommand { get; set; }
        public ReactiveCommand ClearAllCommand { get; set; }

        private bool _CanCreateValidations;
        public bool CanCreateValidations {
            get { return _CanCreateValidations; }
            set { this.RaiseAndSetIfChanged(x => x.CanCreateValidations, ref _CanCreateValidations, value); }
        }

        private double _CanCreateValidationsOpacity;
        public double CanCreateValidationsOpacity {
            get { return _CanCreateValidationsOpacity; }
            set { this.RaiseAndSetIfChanged(x => x.CanCreateValidationsOpacity, ref _CanCreateValidationsOpacity, value); }
        }

        private bool _CanMatchWithExpected;
        public bool CanMatchWithExpected {
            get { return _CanMatchWithExpected; }
            set { this.RaiseAndSetIfChanged(x => x.CanMatchWithExpected, ref _CanMatchWithExpected, value); }
        }

        private double _CanMatchWithExpectedOpacity;
        public double CanMatchWithExpectedOpacity {
            get { return _CanMatchWithExpectedOpacity; }
            set { this.RaiseAndSetIfChanged(x => x.CanMatchWithExpectedOpacity, ref _CanMatchWithExpectedOpacity, value); }
        }

        public FunctionalTestValidationViewModel()
            : base()
        {
            SelectedItems = new Dictionary<XmlNode, TreeViewItem>();
            TestValidations = new ReactiveCollection<TestValidation>();
            // CanMatchWithExpected and its opacity are not set here, so they start as false and 0.
            CanCreateValidations = true;
            CanCreateValidationsOpacity = 1.0;

            RegexCommand = new ReactiveCommand();
            RegexCommand.Subscribe(_ => {
                // For an existing rule, a non-blank MatchWith is kept. Switching a Constant rule
                // to Regex therefore carries its text over as the pattern; only a blank value
                // falls back to \S+.
                ProcessSelected(MatchType.Regex,
                    (v) => {
                        v.MatchType = MatchType.Regex;
                        v.MatchWith = string.IsNullOrWhiteSpace(v.MatchWith) ? "\\S+" : v.MatchWith;
                    },
                    () => { return new TestValidation() { MatchType = MatchType.Regex, MatchWith = "\\S+" }; }
                );
            });

            MatchWithExpectedCommand = new ReactiveCommand();
            MatchWithExpectedCommand.Subscribe(_ =>
            {
                ProcessSelected(MatchType.MatchWithExpected,
                    (v) => {
                        v.MatchType = MatchType.MatchWithExpected;
                        // Unlike Regex and Constant, this always overwrites MatchWith with the
                        // placeholder text, whatever the rule held before.
                        v.MatchWith = "{Will be matched with the expected response value}";
                    },
                    () => { return new TestValidation() { MatchType = MatchType.MatchWithExpected, MatchWith = "{Will be matched with the expected response value}" }; }
                );
            });

            ConstantCommand = new ReactiveCommand();
            ConstantCommand.Subscribe(_ =>
            {
                ProcessSelected(MatchType.Constant,
                    (v) => {
                        v.MatchType = MatchType.Constant;
                        v.MatchWith = string.IsNullOrWhiteSpace(v.MatchWith) ? "{Replace this}" :v.MatchWith;
                    },
                    () => { return new TestValidation() { MatchType = MatchType.Constant, MatchWith = "{Replace this}" }; }
                );
            });

            // Skip leaves the selected nodes unchecked: their rules are removed.
            SkipCommand = new ReactiveCommand();
            SkipCommand.Subscribe(_ =>
            {
                // Removes every rule with the node's path, not just the first. The inner ToList
                // lets TestValidations change while the matches are walked, and the keys are
                // snapshotted with ToArray for the same reason.
                foreach (var key in SelectedItems.Keys.ToArray())
                {
                    var keyPath = GetXpath(key, new Stack<string>());
                    foreach (var v in TestValidations.Where(v => v.NodePath == keyPath).ToList())
                    {
                        TestValidations.Remove(v);
                    }
                }
            });

            ClearAllCommand = new ReactiveCommand();
            ClearAllCommand.Subscribe(_ =>
            {
                TestValidations.Clear();
            });
        }

        /// <summary>
        /// Touches at most one rule per path. FirstOrDefault finds the existing one, so running
        /// commands again on the same node edits that rule instead of adding duplicates.
        /// </summary>
        private void ProcessSelected(MatchType match, Action<TestValidation> processExisting, Func<TestValidation> createNew)
        {
            foreach (var key in SelectedItems.Keys.ToArray())
            {
                var keyPath = GetXpath(key, new Stack<string>());

                var existing = TestValidations.FirstOrDefault(v => v.NodePath == keyPath);
                if (existing != null)
                {
                    processExisting(existing);
                    continue;
                }

                var newItem = createNew();
                newItem.NodePath = keyPath;
                TestValidations.Add(newItem);
            }
        }

        /// <summary>
        /// Builds the path bottom-up: each call pushes one segment for k onto the stack and
        /// recurses to the parent. When the parent is null, the stack is joined with "/" top first,
        /// which gives root-first order. The document node pushes an empty segment, so paths start
        /// with "/". Example: for &lt;a&gt;&lt;b/&gt;&lt;b&gt;x&lt;/b&gt;&lt;/a&gt;, the text
        /// inside the second b pushes text(), then b[2], then a, then "", which joins as
        /// /a/b[2]/text().
        /// </summary>
        private string GetXpath(XmlNode k, Stack<string> s)
        {
            if (k == null) return string.Join("/", s.ToArray());

            var position = GetNodePosition(k, 0);
            // Position 0 gets no index, so the first of several same-named siblings is written as
            // plain b rather than b[1]. Later ones get position + 1 because XPath indexes from 1.
            if (position == 0)
            {
                if (k.LocalName == "#text")
                {
                    s.Push("text()");
                }
                else if (k.LocalName == "#document")
                {
                    s.Push("");
                }
                else s.Push(k.LocalName);
            }
            else
                s.Push(string.Format("{0}[{1}]", k.LocalName == "#text" ? "text()" : k.LocalName, position + 1));

            return GetXpath(k.ParentNode, s);
        }

        /// <summary>
        /// Steps back through previous siblings, adding one each time a sibling's LocalName equals
        /// that of the node it was reached from. It returns the count on reaching the first child;
        /// for three consecutive b elements, the third returns 2.
        /// </summary>
        private int GetNodePosition(XmlNode k, int count)
        {
            if (k.PreviousSibling != null)
            {
                if (k.PreviousSibling.LocalName == k.LocalName)
                    return GetNodePosition(k.PreviousSibling, ++count);
                else return GetNodePosition(k.PreviousSibling, count);
            }
            else return count;
        }

        internal void Deselect(XmlNode key)
        {
            // Restores the default colours before removing the entry; keys that are not selected
            // are ignored.
            if (SelectedItems.ContainsKey(key))
            {
                SelectedItems[key].Background = Brushes.White;
                SelectedItems[key].Foreground = Brushes.Black;
                SelectedItems.Remove(key);
            }
        }

        /// <summary>
        /// Acts only on nodes already selected, so calling it with a node can only deselect that
        /// node.
        /// </summary>
        internal void ChangeSelectedState(XmlNode key)
        {
            if (SelectedItems.ContainsKey(key))
                ChangeSelectedState(SelectedItems[key]);
        }

        internal void ChangeSelectedState(TreeViewItem treeViewItem)
        {
            // Items with children are ignored, so only leaf nodes can be selected.
            if (treeViewItem.HasItems)
                return;

            // The header is expected to be the XmlNode bound to this item, and that same node is
            // the dictionary key.
            var key = treeViewItem.Header as XmlNode;
            if (!SelectedItems.ContainsKey(key))
            {
                treeViewItem.Background = Brushes.DodgerBlue;
                treeViewItem.Foreground = Brushes.White;
                SelectedItems.Add(key, treeViewItem);
            }
            else
                Deselect(key);
        }
    }
}
