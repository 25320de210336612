/*
 * Window shown after an update, listing notes for the software and the base layer plus a failure
 * notice; in silent mode it closes once shown.
 */
using System;
using System.Windows.Forms;

namespace update
{
    /// <summary>
    /// 升级完成后的版本说明，静默升级时立即关闭
    /// </summary>
    class VerDesc : VerDescForm
    {
        private bool dcUpScuess = true;
        private bool isSilent = false;

        public VerDesc(bool dcUpScuess, string str_qdcs)
        {
            this.dcUpScuess = dcUpScuess;
            isSilent = UpdateUtil.isSilentArgument(str_qdcs);
            this.StartPosition = FormStartPosition.CenterScreen;
            // Closing on Shown lets the form open and then close at once, so silent runs never
            // wait for the user.
            this.Shown += delegate
            {
                if (isSilent)
                {
                    this.Close();
                }
            };
        }

        public void setUpDesc(string kpVer, string kpDesc, string dcVer, string dcDesc)
        {
            string desc = "";
            // Each section appears only for a non-empty version, with a placeholder for empty
            // notes; a false dcUpScuess appends a retry notice regardless.
            if (kpVer != "")
            {
                desc += "软件（" + kpVer + "）更新说明：" + Environment.NewLine;
                desc += kpDesc == "" ? "暂无说明。" : kpDesc;
                desc += Environment.NewLine + Environment.NewLine;
            }
            if (dcVer != "")
            {
                desc += "底层（" + dcVer + "）更新说明：" + Environment.NewLine;
                desc += dcDesc == "" ? "暂无说明。" : dcDesc;
                desc += Environment.NewLine + Environment.NewLine;
            }
            if (!dcUpScuess)
            {
                desc += "底层更新失败，请重试...";
            }
            showDesc(desc);
        }
    }
}
