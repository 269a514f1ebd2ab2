// Stand-in for the Windows Script Host's COM interop (IWshRuntimeLibrary), which only Windows has
// and no package registry serves. It declares just the members InstallProgress.InstallShortcut calls;
// the shortcut itself is made by the COM object that Windows creates from the WshShell CLSID.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }
}
