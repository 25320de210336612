/*
 * Holds one integer flag for silent updates, set through its property.
 */
namespace download
{
    public class SilentUpdateOptions
    {
        public int isilentUpdateflag { set; get; }
        public SilentUpdateOptions() { }
    }
}
