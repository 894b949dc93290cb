// Declares the three Windows Shell automation interfaces (Shell32.dll, "Microsoft Shell Controls And
// Automation") that ConfigurationManager calls, as a COM reference would import them. They are
// late-bound through IDispatch by member name, so the Windows Shell object does the work; where no
// Shell object is registered, creating it fails and ConfigurationManager's own handling follows.
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport]
    [Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Shell
    {
        Folder NameSpace(object vDir);
    }

    [ComImport]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        FolderItems Items();

        void CopyHere(object vItem, object vOptions);
    }

    [ComImport]
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItems
    {
    }
}
