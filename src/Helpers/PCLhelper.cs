/*
 * Extension methods on a folder name that use PCLStorage to check for or create that folder inside
 * a given folder. When no folder is passed, they use the app's local storage.
 */
using PCLStorage;
using System;
using System.Threading.Tasks;

namespace TOWNSHIP_APP.Helpers
{
    public static class PCLhelper
    {

        public static async Task<bool> IsFolderExistAsync(this string folderName, IFolder rootFolder = null)
        {
            rootFolder = rootFolder ?? FileSystem.Current.LocalStorage;

            ExistenceCheckResult folderexist = await rootFolder.CheckExistsAsync(folderName);
         

            // Only FolderExists counts, so a file with the same name, or nothing at all, returns
            // false.
            if (folderexist == ExistenceCheckResult.FolderExists)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        public static async Task<IFolder> CreateFolder(this string folderName, IFolder rootFolder = null)
        {
            rootFolder = rootFolder ?? FileSystem.Current.LocalStorage;
            // ReplaceExisting replaces any folder of that name that already exists instead of
            // returning it, so earlier contents should not be expected to survive.
            IFolder folder = await rootFolder.CreateFolderAsync(folderName, CreationCollisionOption.ReplaceExisting);
            return folder;



        }
    }
}
