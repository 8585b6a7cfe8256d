/*
 * Saves the application's current Project to per-user isolated storage with
 * DataContractSerializer, one file per project name, and can read it back, check for it, delete it
 * or list saved names. The reserved file unsaved.txt holds a working copy through the Unsaved
 * wrappers and is left out of the saved-name list. Every method that opens the store, except
 * GetSavedProjectNames, catches only IsolatedStorageException, shows its message in a MessageBox
 * and falls back to false, null or doing nothing.
 */
using System.Collections.Generic;
using System.Windows;

using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Collections;

namespace BeatBox
{
    public class IsolatedStorageHelper
    {
        /// <summary>
        /// Reserved name for the working copy, kept in the same store root as named projects.
        /// </summary>
        public const string UnsavedProjectFile = "unsaved.txt";

        /// <summary>
        /// Returns true when the working copy exists; a storage failure is shown to the user and
        /// also returns false.
        /// </summary>
        public static bool UnsavedProjectExists()
        {
            try
            {
                using (IsolatedStorageFile isoStoreFile =
                    IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStoreFile.FileExists(UnsavedProjectFile))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (IsolatedStorageException e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        /// <summary>
        /// A false result means either that no file has this name or that the store could not be
        /// opened, because the exception is shown and then swallowed.
        /// </summary>
        public static bool ProjectExists(string projectName)
        {
            // Check if file exists
            try
            {
                using (IsolatedStorageFile isoStoreFile =
                    IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStoreFile.FileExists(projectName))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (IsolatedStorageException e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The name only picks the file. The content written is always the App's ProjectInstance,
        /// so that must be set before this is called.
        /// </summary>
        public static void SaveProject(string projectName)
        {
            try
            {
                using (IsolatedStorageFile isoStoreFile =
                    IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Check if file exists
                    if (isoStoreFile.FileExists(projectName))
                    {
                        isoStoreFile.DeleteFile(projectName);
                    }

                    using (IsolatedStorageFileStream stream = isoStoreFile.CreateFile(projectName))
                    {
                        using (StreamWriter sw = new StreamWriter(stream))
                        {
                            // The serializer writes straight to the file stream. Exceptions other
                            // than IsolatedStorageException, such as serialization errors, are not
                            // caught here and reach the caller.
                            DataContractSerializer serializer = 
                                new DataContractSerializer(typeof(Project));

                            // store the saved projet
                            serializer.WriteObject(stream, 
                                ((App)App.Current).ProjectInstance);
                        }
                    }
                }
            }
            catch (IsolatedStorageException e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public static void SaveUnsavedProject()
        {
            SaveProject(UnsavedProjectFile);
        }

        public static void RemoveProject(string projectName)
        {
            try
            {
                using (IsolatedStorageFile isoStoreFile =
                    IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStoreFile.FileExists(projectName))
                    {
                        isoStoreFile.DeleteFile(projectName);
                    }
                }
            }
            catch (IsolatedStorageException e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public static void RemoveUnsavedProject()
        {
            RemoveProject(UnsavedProjectFile);
        }

        /// <summary>
        /// A missing file returns null: the IsolatedStorageException thrown below is caught in this
        /// method, and its message "File doesn't exist." is shown. Null is also returned if the
        /// stored object is not a Project.
        /// </summary>
        public static Project LoadProject(string projectName)
        {
            // load the project from the isolated storage
            try
            {
                using (IsolatedStorageFile isoStoreFile =
                    IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStoreFile.FileExists(projectName))
                    {
                        // This stream has no using block of its own; it is closed when the
                        // StreamReader around it is disposed.
                        IsolatedStorageFileStream stream = isoStoreFile.OpenFile(projectName,
                             FileMode.Open, FileAccess.Read);

                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            DataContractSerializer serializer =
                                new DataContractSerializer(typeof(Project));

                            Project project = serializer.ReadObject(stream) as Project;
                            return project;
                        }

                    }
                    else
                    {
                        throw new IsolatedStorageException("File doesn't exist.");
                    }
                }
            }
            catch (IsolatedStorageException e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Storage errors here are not caught. GetFileNames with no pattern lists the store root,
        /// so for files a, unsaved.txt and b the result holds only a and b.
        /// </summary>
        public static IEnumerable GetSavedProjectNames()
        {
            string[] saves;
            using (IsolatedStorageFile isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication())
                saves = isoStoreFile.GetFileNames();

            List<string> list = new List<string>();

            // Remove the unsaved project from the list of saved projects
            for (int i = 0; i < saves.Length; i++)
            {
                if (saves[i] != IsolatedStorageHelper.UnsavedProjectFile)
                {
                    list.Add(saves[i]);
                }
            }

            return list;
        }

    }
}
