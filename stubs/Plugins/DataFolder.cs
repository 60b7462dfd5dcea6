// The phone's app data folder, shared by the plug-in stand-ins.
using System;
using System.IO;

namespace Plugins
{
    /// <summary>
    /// The phone stand-in's data folder: LOCAL_DATA, else a "local-device" folder in the temp folder.
    /// Read at each use, so a new start with another LOCAL_DATA sees its own files.
    /// </summary>
    static class DataFolder
    {
        public static string Get()
        {
            string Folder = Environment.GetEnvironmentVariable("LOCAL_DATA");
            if (string.IsNullOrEmpty(Folder))
                Folder = Path.Combine(Path.GetTempPath(), "local-device");
            Directory.CreateDirectory(Folder);
            return Folder;
        }
    }
}
