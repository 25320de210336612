/*
 * Numeric codes for how an update runs and which download stage gets reported.
 */
namespace download
{
    public enum DownType
    {
        UerChoose = 0,
        ForceAsyn = 1,
        ForceSyn = 2,
    }

    public enum REPORTSTATUS
    {
        BeginDownload = 0,
        DownloadSucc = 1,
        UpdateSucc = 2,
    }
}
