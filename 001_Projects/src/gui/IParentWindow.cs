/*
 * Window operations that hosted content may call: state, position, size and closing.
 */
namespace lorvoFen.gui
{
    public interface IParentWindow
    {
        void Maximize();
        void Minimize();
        void ResumeSize();
        void Move(int x, int y);
        void Resize(int width, int height);
        void Close();
        void Close(bool dialogResult);
    }
}
