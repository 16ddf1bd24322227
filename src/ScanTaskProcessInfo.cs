/*
 * Carries the command name of the latest SC message as scan progress.
 */
namespace ZaldaLor
{
    /// <summary>
    /// 扫描任务进度信息
    /// </summary>
    public class ScanTaskProcessInfo
    {
        public string CommandName { get; set; }
    }
}
