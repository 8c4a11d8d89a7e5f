namespace RalnoTix
{
    /// <summary>
    /// Customer list answer; callers read its DataCollection rows.
    /// </summary>
    public class TaskResponse<T> : DataModel.CustomersList.Response
    {
    }
}
