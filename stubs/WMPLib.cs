// Stand-in for WMPLib, Windows Media Player's COM interop, which no package registry serves
// (Windows Media Player is a host program): only the members that PlayList and PlayMedia call.
// Nothing implements these interfaces; the program reads play lists from .wpl files instead.
namespace WMPLib
{
    public interface IWMPMedia
    {
        string name { get; }
        string sourceURL { get; }
        string getItemInfo(string bstrItemName);
    }

    public interface IWMPPlaylist
    {
        string name { get; }
        int count { get; }
        IWMPMedia this[int lIndex] { get; }
        string getItemInfo(string bstrName);
    }
}
