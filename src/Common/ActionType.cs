namespace BelsaRen.Common
{
    public enum ActionType
    {
        Launch,
        RetryDownload,
        PackLogs
    }
}
