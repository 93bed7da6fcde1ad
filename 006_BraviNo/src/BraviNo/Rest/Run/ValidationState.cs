namespace BraviNo.Rest.Run
{
    /// <summary>
    /// Whether a test strategy accepted a response.
    /// </summary>
    public class ValidationState
    {
        public ValidationState(bool isPass)
        {
            IsPass = isPass;
        }

        public bool IsPass { get; set; }
    }
}
