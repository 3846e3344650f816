using System.CodeDom.Compiler;
using System.ServiceModel;
using obvoTix.Shared.Classes;
 
namespace obvoTix.DirectoryService.ClientUserService
{
    /// <summary>
    /// Interface for ClientUserService
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ClientUserService.IClientUserService")]
    public interface IClientUserService
    {
        /// <summary>
        /// Service information for the client to take a screenshot of the students desktop
        /// </summary>
        /// <param name="computerInfo">ComputerInfo of the computer the Screenshot should be take from.</param>
        /// <returns>The status report.</returns>
        [OperationContract(Action = "http://tempuri.org/IClientUserService/GetDesktopScreenshot", ReplyAction = "http://tempuri.org/IClientUserService/GetDesktopScreenshotResponse")]
        StatusReport GetDesktopScreenshot(ComputerInfo computerInfo);
        /// <summary>
        /// Service information for the client to run an action
        /// </summary>
        /// <param name="computerInfo">ComputerInfo of the computer the Action should be run on.</param>
        [OperationContract(Action = "http://tempuri.org/IClientUserService/RunUserAction", ReplyAction = "http://tempuri.org/IClientUserService/RunUserActionResponse")]
        void RunUserAction(ComputerInfo computerInfo);
    }
}
