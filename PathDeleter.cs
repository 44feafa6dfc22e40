using System;
using System.Linq;

internal static class PathDeleter
{
    /// <summary>
    /// Tries to clean up any temporary files we may have created
    /// </summary>
    /// <returns>If any files were not able to be deleted</returns>
    public static bool DeletePaths(string[] tempFilesAtStart)
    {
        // Stays false unless some delete throws, so an empty list or one with no existing folders
        // returns false.
        bool result = false;

        // Paths that are not existing directories are skipped here and in the file pass below.
        var changedFolders = tempFilesAtStart
              .Where(System.IO.Directory.Exists);

        foreach (var dir in changedFolders)
            try
            {
                Logger.Info("Deleting folder: ", dir);
                System.IO.Directory.Delete(dir, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to delete folder: " + dir, ex);
                result = true;
            }

        // This runs after the folder pass, so it only sees folders that survived deletion, and
        // tries their top-level files one by one; a folder that cannot be listed is reported too.
        string[] GetFiles(string folder)
        {
            try
            {
                return System.IO.Directory.GetFiles(folder);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to delete folder: " + folder, ex);
                result = true;
                return new string[0];
            }
        }

        var changedFiles = from file in tempFilesAtStart
                           where System.IO.Directory.Exists(file)
                           from tempFile in GetFiles(file)
                           select tempFile;

        foreach (var file in changedFiles)
            try
            {
                Logger.Info("Deleting folder: ", file);
                System.IO.File.Delete(file);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to delete folder: " + file, ex);
                result = true;
            }

        return result;
    }
}
