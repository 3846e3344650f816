/*
 * WCF contract with two operations, one taking exam details and one taking computer details, each
 * answering with a status report.
 */
using obvoTix.Shared.Classes;
using System.ServiceModel;

namespace obvoTix.DirectoryService.Interfaces
{
    [ServiceContract]
    public interface IClientWebService
    {
        [OperationContract]
        StatusReport ClientExam(ExamInfo examInfo);
        [OperationContract]
        StatusReport ClientWeb(ComputerInfo computerInfo);
    }
}
