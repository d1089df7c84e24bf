// Stand-in for the phone's private app data folder: where the app's files and settings live.
// Shared by the other stand-ins (Plugin.Settings here, the platform's IFileHelper elsewhere).
using System;
using System.IO;

namespace KnowYourCustomer.Stubs
{
    /// <summary>
    /// Resolves the app's data folder: the KYC_DATA_DIR environment variable, or
    /// LocalApplicationData/KnowYourCustomer when it is unset or empty. Read at each call.
    /// </summary>
    public static class AppData
    {
        /// <summary>
        /// The environment variable that names the data folder.
        /// </summary>
        public const string FolderVariable = "KYC_DATA_DIR";

        /// <summary>
        /// The full path of the data folder. It is not created here.
        /// </summary>
        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(FolderVariable);

                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KnowYourCustomer");
                }

                return Path.GetFullPath(folder);
            }
        }
    }
}
