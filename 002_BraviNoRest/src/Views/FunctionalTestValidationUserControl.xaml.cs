/*
 * Shows a response XML document as a tree and lets the user pick leaf nodes for validation rules
 * kept in FunctionalTestValidationViewModel. After construction, LoadResponseXml binds the tree
 * and decides which actions are enabled. The picked nodes live in the view model's SelectedItems
 * instead of the TreeView's own selection, which the control keeps clearing. Holding Ctrl adds to
 * the current pick; a plain click replaces it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using BraviNo.Rest.CustomUI;
using BraviNo.Rest.ViewModels;
using System.Windows.Input;
using BraviNo.Rest.Messaging;
using System.IO;
using BraviNo.Rest.Core;

namespace BraviNo.Rest.Views
{
    public partial class FunctionalTestValidationUserControl : UserControl
    {
        /// <summary>
        /// The item clicked most recently; the selection-changed handler clears its IsSelected, so
        /// the TreeView's own highlight never stays.
        /// </summary>
        private TreeViewItem lastSelected;

        public FunctionalTestValidationViewModel ViewModel { get; set; }

        private bool IsCtrlPressed
        {
            get
            {
                // Either Ctrl key enables multi-select.
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

        public FunctionalTestValidationUserControl()
        {
            ViewModel = new FunctionalTestValidationViewModel();

            DataContext = ViewModel;
            InitializeComponent();

            tv.SelectedItemChanged += MyTreeView_SelectedItemChanged;
            tv.Focusable = true;
        }

        public FunctionalTestValidationUserControl(List<Entities.TestCase.TestValidation> list)
        {
            ViewModel = new FunctionalTestValidationViewModel();

            // Copies the four properties of each rule into a new TestValidation, so changes in the
            // dialog leave the caller's objects untouched.
            foreach(var l in list.Select(l => new Entities.TestCase.TestValidation() { MatchType = l.MatchType, MatchWith = l.MatchWith, NodePath = l.NodePath, Status = l.Status }))
            {
                ViewModel.TestValidations.Add(l);
            }

            DataContext = ViewModel;
            InitializeComponent();

            tv.SelectedItemChanged += MyTreeView_SelectedItemChanged;
            tv.Focusable = true;
        }

        private void MyTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (lastSelected != null)
            {
                lastSelected.IsSelected = false;
            }
        }

        public void LoadResponseXml(XmlDocument doc, XmlDocument expectedDoc)
        {
            XmlDataProvider dataProvider = (XmlDataProvider)this.FindResource("xmlDP");
            // The document is bound through the xmlDP resource with XPath "*", which selects the
            // root element. doc must not be null, since its DocumentElement is read further down.
            dataProvider.Document = doc;
            dataProvider.XPath = "*";

            tv.Style = (Style)FindResource("TV_AllExpanded");

            ViewModel.CanCreateValidations = true;
            ViewModel.CanCreateValidationsOpacity = 1;

            if (expectedDoc != null)
            {
                ViewModel.CanMatchWithExpected = true;
                ViewModel.CanMatchWithExpectedOpacity = 1;
            }
            else
            {
                ViewModel.CanMatchWithExpected = false;
                ViewModel.CanMatchWithExpectedOpacity = 0.5;
            }

            // This placeholder text means there is no real response yet, so creating validations
            // is turned off and its button dimmed.
            if (doc.DocumentElement.InnerText == "Execute the test case to be able to create new validation")
            {
                ViewModel.CanCreateValidations = false;
                ViewModel.CanCreateValidationsOpacity = 0.5;
            }
        }

        private void TreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;

            lastSelected = item;
            item.IsSelected = false;
            item.Focus();

            // Nodes with children only take focus; only leaf nodes change the selection.
            if (item.HasItems == true)
            {
                return;
            }

            if (IsCtrlPressed == false)
            {
                // Remove item from selected items
                foreach (var d in ViewModel.SelectedItems.Keys.ToArray())
                {
                    ViewModel.Deselect(d);
                }
            }

            ViewModel.ChangeSelectedState(item);
        }
    }
}
