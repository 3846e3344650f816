namespace obvoTix.Shared.Enums
{
    public enum ExamActionType
    {
        /// <summary>
        /// Only member, value 0, which is also the default of this type.
        /// </summary>
        ActivateClients,
        IsAlive,
        // 008's name for the action the server handles.
        EXAM_PREPARE = IsAlive
    }
}
