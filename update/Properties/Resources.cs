// Placeholder: the original "Wait" picture is missing art; this is a blank image of the PictureBox's size.
using System.Drawing;

namespace update.Properties
{
    internal class Resources
    {
        internal static Bitmap Wait
        {
            get { return new Bitmap(44, 41); }
        }
    }
}
