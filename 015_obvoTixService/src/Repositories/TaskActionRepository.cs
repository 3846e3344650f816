/*
 * Maps each task action to a descriptor of the class and method that carries it out. The
 * constructor fills a dictionary keyed by DtoMethods objects, and GetByAction searches it by
 * value, so callers look up descriptors by action, never by key. The class and method names are
 * plain strings, so renaming a listed class or method does not update them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using obvoTix.Service.Helper;
using obvoTix.Service.Interfaces;
using obvoTix.Service.Models;

namespace obvoTix.Service.Repositories
{
    public class TaskActionRepository : ITaskActionRepository
    {
        /// <summary>
        /// DtoMethods does not override equality, so keys compare by reference and can only be
        /// reached by scanning. Two descriptors with equal fields would both be stored.
        /// </summary>
        Dictionary<DtoMethods, TaskActions> TaskActionDictionary = new Dictionary<DtoMethods, TaskActions>();

        /// <summary>
        /// Each descriptor gets a new Guid, so IDs differ between repository instances and cannot
        /// serve as identifiers beyond one instance. Params is empty in every entry.
        /// </summary>
        public TaskActionRepository()
        {
            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Controllers.SharePoint.SharePointController", Method = "AddStudent", Params = ""},
                TaskActions.AddObvoTixStudent);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Controllers.SharePoint.SharePointController", Method = "AddTeacher", Params = ""},
                TaskActions.AddObvoTixTeacher);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Controllers.SharePoint.SharePointController", Method = "AddMySite", Params = ""},
                TaskActions.AddMySite);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Repositories.FileshareRepository", Method = "AddFileshare", Params = ""},
                TaskActions.AddFileshare);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Controllers.StudentsController", Method = "MoveStudentToNewClass", Params = ""},
                TaskActions.MoveStudent);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Controllers.TeachersController", Method = "MoveTeacherToNewSchool", Params = ""},
                TaskActions.MoveTeacher);

            // Deleting the obvoTix user and deleting the directory user are separate actions,
            // mapped to two different StudentRepository methods.
            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Repositories.StudentRepository", Method = "RemoveSharePointUser", Params = ""},
                TaskActions.DeleteObvoTixUser);

            // Two entries name a method Remove; ClassName tells them apart, StudentRepository here
            // and FileshareRepository below.
            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Repositories.StudentRepository", Method = "Remove", Params = ""},
                TaskActions.DeleteDirectoryUser);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Controllers.SharePoint.SharePointController", Method = "DeleteMySite", Params = ""},
                TaskActions.DeleteMySite);

            TaskActionDictionary.Add(new DtoMethods()
                { ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Repositories.FileshareRepository", Method = "Remove", Params = "" },
                TaskActions.DeleteFileshare);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Controllers.SharePoint.SharePointController", Method = "AddExamSite", Params = ""},
                TaskActions.AddExamSite);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Helper.ExamHelper", Method = "AddExamAccounts", Params = ""},
                TaskActions.AddExamUser);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Helper.ExamHelper", Method = "AddExamFileshare", Params = ""},
                TaskActions.AddExamFileshare);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Helper.ExamHelper", Method = "RemoveExamAccounts", Params = ""},
                TaskActions.DeleteExamUser);

            TaskActionDictionary.Add(new DtoMethods()
                {ID = Guid.NewGuid(), ClassName = "obvoTix.Service.Helper.ExamHelper", Method = "RemoveExamFileshares", Params = ""},
                TaskActions.DeleteExamFileshare);
        }

        /// <summary>
        /// Scans every entry and returns the keys whose action matches. Each of the 15 actions
        /// registered here appears once, so for these the list has one element. An action that is
        /// not registered gives an empty list, not null.
        /// </summary>
        public List<DtoMethods> GetByAction(TaskActions action)
        {
            return TaskActionDictionary.Where(m => m.Value == action).Select(m => m.Key).ToList();
        }
    }
}
