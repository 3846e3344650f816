/*
 * Declares enumerations that classify school records, job actions, model kinds, task progress and
 * user roles.
 */
namespace obvoTix.Administration.CleanUp.Models {
    /// <summary>
    /// Members take implicit values from zero in declaration order, so reordering them changes
    /// their numeric values.
    /// </summary>
    public enum ClassType {
        School,
        Class,
        Student,
        Teacher
    }

    public enum JobTypes {
        Add,
        Update,
        Delete
    }

    public enum ModelTypes {
        Student,
        Teacher,
        Computer
    }

    public enum MLTaskStatus {
        InProgress,
        Completed,
        Error
    }

    public enum UserType {
        Student,
        Teacher,
        Exam,
        System
    }

}
