/*
 * Callback operations the central service can invoke on a client; both are one-way, so no reply is
 * awaited.
 */
using System.ServiceModel;

namespace BraviNo.Lib.Services
{
    /// <summary>
    /// Performance client operations
    /// </summary>
    public interface IClientOps
    {
        [OperationContract (IsOneWay=true)]
        void Start();

        [OperationContract (IsOneWay=true)]
        void Stop();
    }
}
