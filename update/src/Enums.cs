/*
 * Report stages with fixed integer values 0 to 2, in order of progress.
 */
namespace update
{
    public enum REPORTSTATUS
    {
        Detected = 0,
        DownloadSucc = 1,
        UpdateSucc = 2,
    }
}
