// Replacement of LUE's path helpers and process wrapper. Both '\\' and '/' separate folders.
using System.Diagnostics;
using System.IO;
using System.Text;
using LUE.Threading;

namespace LUE.IO
{
    public static class PathExtensions
    {
        private static string Normalize(string path) =>
            path?.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

        public static bool FileExists(this string path) => !string.IsNullOrEmpty(path) && File.Exists(Normalize(path));

        public static bool Exists(this string path) => path.FileExists() || (!string.IsNullOrEmpty(path) && Directory.Exists(Normalize(path)));

        public static string ReadFile(this string path) => File.ReadAllText(Normalize(path), Encoding.UTF8);

        /// <summary>
        /// Writes the text as UTF-8, creating the folder first.
        /// </summary>
        public static void WriteFile(this string path, string text)
        {
            path.GetFolder().CreateFolder();
            File.WriteAllText(Normalize(path), text, Encoding.UTF8);
        }

        public static void CreateFolder(this string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Directory.CreateDirectory(Normalize(path));
            }
        }

        /// <summary>
        /// The extension with its dot, or empty.
        /// </summary>
        public static string GetExtension(this string path) => Path.GetExtension(Normalize(path)) ?? string.Empty;

        public static string GetFolder(this string path) => Path.GetDirectoryName(Normalize(path));

        public static string GetFileName(this string path) => Path.GetFileName(Normalize(path));

        public static string GetFileNameWithoutExtension(this string path) => Path.GetFileNameWithoutExtension(Normalize(path));

        public static string Combine(this string path, string other) => Path.Combine(Normalize(path) ?? string.Empty, Normalize(other));

        /// <summary>
        /// Copies the file, creating the target's folder; an existing target is overwritten.
        /// </summary>
        public static void CopyFile(this string path, string target)
        {
            target.GetFolder().CreateFolder();
            File.Copy(Normalize(path), Normalize(target), true);
        }

        /// <summary>
        /// The program started with the arguments and no window.
        /// </summary>
        public static SimpleProcess CreateCommand(this string path, params string[] args) =>
            new SimpleProcess(Start(path, args, false));

        /// <summary>
        /// The program started through the shell, in a console of its own.
        /// </summary>
        public static SimpleProcess CreateShellCommand(this string path, params string[] args) =>
            new SimpleProcess(Start(path, args, true));

        private static ProcessStartInfo Start(string path, string[] args, bool shell)
        {
            var info = new ProcessStartInfo(Normalize(path)) { UseShellExecute = shell, CreateNoWindow = !shell };
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            return info;
        }
    }
}

namespace LUE.Threading
{
    public class SimpleProcess
    {
        private readonly Process process;

        public SimpleProcess(ProcessStartInfo startInfo)
        {
            process = new Process { StartInfo = startInfo };
        }

        public void Start() => process.Start();

        /// <summary>
        /// Ends the process and its children.
        /// </summary>
        public void Kill()
        {
            try
            {
                process.Kill(entireProcessTree: true);
            }
            catch (System.InvalidOperationException)
            {
                // Already exited.
            }
        }

        public bool HasExited() => process.HasExited;

        public void WaitForExit() => process.WaitForExit();
    }
}
