using System.CodeDom.Compiler;
using System.ServiceModel;
using obvoTix.Shared.Classes;

namespace obvoTix.DirectoryService.ClientService
{
    /// <summary>
    /// Interface für ClientService
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://obvoTix.School.Client", ConfigurationName = "ClientService.IClientService")]
    public interface IClientService
    {
        /// <summary>
        /// Service-Wert um eine Aktion auf aktuellen Rechner aus auszuführen
        /// </summary>
        /// <param name="computerInfo">ComputerInfo of the computer the Action should run on</param>
        /// <returns>The status report.</returns>
        [OperationContract(Action = "http://obvoTix.School.Client/IClientService/RunAction", ReplyAction = "http://obvoTix.School.Client/IClientService/RunActionResponse")]
        StatusReport RunAction(ComputerInfo computerInfo);
    }
}
