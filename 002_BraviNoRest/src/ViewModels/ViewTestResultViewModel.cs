/*
 * Fills the test result view from a functional test view model: it copies the short summary and
 * lists each validation rule, with a blank status shown as "Pass". A null model, or one without a
 * validation result, leaves the list empty and TestValidationResult null.
 */
using ReactiveUI;
using System.Windows;
using BraviNo.Rest.Entities.TestCase;

namespace BraviNo.Rest.ViewModels
{
    public class ViewTestResultViewModel : ReactiveValidatedObject
    {
        /// <summary>
        /// Fixed at Collapsed, with no setter and no change notification.
        /// </summary>
        public Visibility CanClose
        {
            get { return Visibility.Collapsed; }
        }

        public ReactiveCollection<TestValidation> ValidationResults { get; private set; }

        public TestValidationResult TestValidationResult { get; private set; }

        public string ShortResult { get; set; }

        public ViewTestResultViewModel(FunctionalTestViewModel fModel)
            : base()
        {
            // The view built without a test (ViewTestResultUserControl(string)) has no result.
            ShortResult = fModel?.TestResultShortSummary;
            ValidationResults = new ReactiveCollection<TestValidation>();
            if (fModel?.ValidationResult != null)
            {
                TestValidationResult = fModel.ValidationResult;
                foreach (TestValidation vr in TestValidationResult.ValidationRules)
                {
                    // vr is the rule object held by TestValidationResult, so the "Pass" default is
                    // also written into that result.
                    vr.Status = string.IsNullOrWhiteSpace(vr.Status) ? "Pass" : vr.Status;
                    ValidationResults.Add(vr);
                }
            }
        }

        public string OverallStatus { get; set; }
    }
}
