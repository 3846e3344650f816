using System;
using System.ServiceModel;
using obvoTix.School.Exam.Configuration;
using obvoTix.Shared.Classes;

namespace obvoTix.School.Exam.Communication
{
    /// <summary>
    /// This class calls the client webservice of a client to manipulate the client installation of the pad.
    /// </summary>
    internal class ClientService
    {
        /// <summary>
        /// Start the exam configuration on the client PC
        /// </summary>
        /// <param name="examInfo"></param>
        internal void PrepareComputerForExam(ExamInfo examInfo)
        {
            var client = WebServicesConfiguration.ClientWebServiceClient;
            try
            {
                client.ClientExam(examInfo);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                client.Close();
            }
        }

    }
}
