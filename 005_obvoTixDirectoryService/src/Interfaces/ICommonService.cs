using obvoTix.DirectoryService.Common;
using System.Collections.Generic;
using System.ServiceModel;

namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for the common service
    /// </summary>
    [ServiceContract]
    public interface ICommonService
    {
        /// <summary>
        /// Gets the school URL that is configured in the administration settings
        /// </summary>
        /// <returns>
        /// Returns the configured school url.
        /// </returns>
        [OperationContract]
        string GetSchoolUrl();
        /// <summary>
        /// Gets the domain where the directory service runs on.
        /// </summary>
        /// <returns>
        /// returns the current domain
        /// </returns>
        [OperationContract]
        string GetDomain();
        /// <summary>
        /// Get configuration from Settings list, if no configuration exists it will throw an exception
        /// </summary>
        [OperationContract]
        string GetSettingItem(string Setting);
        /// <summary>
        /// Gets the settings configuration
        /// </summary>
        /// <returns>
        /// Returns a list of the settings configuration.
        /// </returns>
        [OperationContract]
        List<SettingsItem> GetConfiguration();
        /// <summary>
        /// Get all students
        /// </summary>
        /// <returns>List of all students</returns>
        [OperationContract]
        List<Student> GetStudents();

        /// <summary>
        /// Get all teachers
        /// </summary>
        /// <returns>List of all teachers</returns>
        [OperationContract]
        List<Teacher> GetTeacher();
        /// <summary>
        /// Get all computers
        /// </summary>
        /// <returns>List of all computers</returns>
        [OperationContract]
        List<Common.Computer> GetComputer();
        /// <summary>
        /// Get all rooms
        /// </summary>
        /// <returns>List of all rooms</returns>
        [OperationContract]
        List<Common.Room> GetRooms();             
        /// <summary>
        /// Get all exams
        /// </summary>
        /// <returns>List of all exams</returns>
        [OperationContract]
        List<Exam> GetExams();
        /// <summary>
        /// Remove cache item
        /// </summary>
        /// <param name="key">Key of the cache item to remove</param>
        [OperationContract]
        void RemoveCache(string key);
        /// <summary>
        /// Update computer information in the computers list (all computers)
        /// </summary>
        /// <param name="ComputerName">Name of the computer</param>
        /// <param name="IPAddress">IPAdress of the computer</param>
        /// <param name="MACAddress">MacAddress of the computer</param>
        /// <param name="Username">Username which is connected</param>
        [OperationContract]
        void UpdateComputer(string ComputerName, string IPAddress, string MACAddress, string Username);
    }
}
