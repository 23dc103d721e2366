// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// file-system and process helpers that swallow failures instead of throwing.
using System;
using System.Diagnostics;
using System.IO;

namespace Jaldenex
{
    public static class Try
    {
        /// <summary>Creates the directory if it is missing; a failure is ignored.</summary>
        public static void CreateDirectoryIfNotExists(this string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                // Ignored: the caller carries on either way.
            }
        }

        /// <summary>Deletes the file if it exists; a failure is ignored.</summary>
        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
                // Ignored: the caller carries on either way.
            }
        }

        /// <summary>Moves a file, replacing the destination; a failure is ignored.</summary>
        public static void MoveFile(string sourcePath, string destinationPath)
        {
            try
            {
                File.Move(sourcePath, destinationPath, true);
            }
            catch (Exception)
            {
                // Ignored: the caller carries on either way.
            }
        }

        /// <summary>Starts a program, document or URL through the shell; a failure is ignored.</summary>
        public static void StartProcess(string fileName, string arguments = null)
        {
            try
            {
                var startInfo = new ProcessStartInfo(fileName) { UseShellExecute = true };
                if (arguments != null)
                    startInfo.Arguments = arguments;
                Process.Start(startInfo);
            }
            catch (Exception)
            {
                // Ignored: the caller carries on either way.
            }
        }
    }
}
