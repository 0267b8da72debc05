/*
 * Lets hosted content receive the window that hosts it.
 */
namespace lorvoFen.gui
{
    public interface IChild
    {
        IParentWindow ParentWindow { set; }
    }
}
