using ReactiveUI;

namespace BraviNo.Rest.PerfServer
{
    /// <summary>
    /// Asks the dashboard to show an agent's response codes as a pie.
    /// </summary>
    public class ShowHttpCodesMessage
    {
        public PerfClientViewModel Client { get; set; }
        public ReactiveCollection<ResponseCodesViewModel> ResponseCodes { get; set; }
    }
}
