/*
 * Holds one integer setting for update handling.
 */
namespace update
{
    /// <summary>
    /// 是否静默升级  0  ：弹框提示升级   1：静默升级（底层升级逻辑保留，静默提醒关闭）
    /// </summary>
    public class UpdateState
    {
       /// <summary>
       /// Unchecked: any int is stored, not only 0 or 1.
       /// </summary>
       public int isilentUpdateflag { get; set; }
    }
}
