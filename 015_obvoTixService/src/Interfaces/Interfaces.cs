namespace obvoTix.Service.Interfaces
{
    public interface IStudent { }

    public interface IStudentRepository { }

    public interface ITeacherRepository { }

    public interface ISettingsRepository { }

    public interface IFileshareRepository { }

    public interface ITaskActionRepository { }
}
