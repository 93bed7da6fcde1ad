using BraviNo.Rest.ViewModels;

namespace BraviNo.Rest.Messaging
{
    /// <summary>
    /// Asks for the result view of a functional test, by its AppliesTo.
    /// </summary>
    public class ViewTestResultMessage : BusMessage
    {
        public ViewTestResultMessage(string sender) : base(sender) { }
        public string TestCase { get; set; }
        public FunctionalTestViewModel FunctionalTestViewModel { get; set; }
    }
}
