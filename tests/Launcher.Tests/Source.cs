using System;
using System.IO;

namespace RalvoNia.Launcher.Tests
{
    /// <summary>
    /// Paths into the checkout, found by walking up from the test assembly to the folder that
    /// holds src/App.xaml.
    /// </summary>
    internal static class Source
    {
        public static readonly string Src = FindSrc();

        private static string FindSrc()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string src = Path.Combine(dir.FullName, "src");
                if (File.Exists(Path.Combine(src, "App.xaml")))
                {
                    return src;
                }
            }
            throw new DirectoryNotFoundException("src/App.xaml not found above " + AppContext.BaseDirectory);
        }
    }
}
