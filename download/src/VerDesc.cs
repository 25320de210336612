/*
 * Specializes the shared description dialog: the Manual start position makes it open at the
 * Location the caller assigns, and setUpDesc passes the text to the protected showDesc.
 */
using System.Windows.Forms;

namespace download
{
    /// <summary>
    /// 更新说明，显示在调用者指定的位置
    /// </summary>
    class VerDesc : VerDescForm
    {
        public VerDesc()
        {
            this.StartPosition = FormStartPosition.Manual;
        }

        public void setUpDesc(string desc)
        {
            showDesc(desc);
        }
    }
}
