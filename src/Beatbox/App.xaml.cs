using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using System.Collections.Generic;

namespace BeatBox
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        public static bool isTrial { get; private set; }

        // Check to see whether the application is in trial mode.
        private void CheckIfTrial()
        {
           // Called on both launch and activation because a suspended app may have been bought in
           // the meantime, so the trial state can change.
           LicenseInformation licenseInfo = new LicenseInformation();
           isTrial = licenseInfo.IsTrial();            
        }

        /// <summary>
        /// Starts as an empty project; it is replaced whenever an unsaved or stored project is
        /// loaded, so pages should read it through App each time rather than keep a reference.
        /// </summary>
        public Project ProjectInstance = new Project();

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Start the dispatch timer
            ApplicationLifetimeObjects.Add(new XNAAsyncDispatcher(TimeSpan.FromMilliseconds(50)));

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Launching is the only entry on a fresh start, so the unsaved project is restored
            // here from storage alone; phone state is always empty at this point.
            CheckIfTrial();
            if (IsolatedStorageHelper.UnsavedProjectExists())
            {
                ProjectInstance = IsolatedStorageHelper.LoadProject("unsaved.txt"); //Load unsaved project
                Project.isActive = true;
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            CheckIfTrial();
            // When the instance was preserved, memory still holds ProjectInstance and the static
            // flags, so reloading would only repeat work.
            if (!e.IsApplicationInstancePreserved)
            {
                // Phone state is tried first because it holds the object set at deactivation;
                // isolated storage is the fallback when the app was tombstoned without that state
                // surviving.
                if(PhoneApplicationService.Current.State.ContainsKey("unsavedProject"))
                {
                    // If the entry is not a Project, the as-cast yields null while isActive is
                    // still set to true.
                    ProjectInstance =  PhoneApplicationService.Current.State["unsavedProject"] as Project;   //Load unsaved project if one exists
                    Project.isActive = true;
                }
                else if (IsolatedStorageHelper.UnsavedProjectExists())
                {
                    ProjectInstance = IsolatedStorageHelper.LoadProject("unsaved.txt"); //Load unsaved project if one exists
                    Project.isActive = true;
                }                
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Unsaved work is written to both phone state and storage, because a deactivated app
            // may later be tombstoned or ended, and only storage survives ending.
            if (!Project.isSaved)
            {
                PhoneApplicationService.Current.State["unsavedProject"] = ProjectInstance;  //Save project to phone state
                IsolatedStorageHelper.SaveUnsavedProject(); //Save project to storage
            }
            else
            {
                // Once the project is saved, both copies are cleared so the next launch or
                // activation does not restore stale unsaved work over it.
                if (PhoneApplicationService.Current.State.ContainsKey("unsavedProject"))
                    PhoneApplicationService.Current.State.Remove("unsavedProject"); //Remove saved project from phone state
                IsolatedStorageHelper.RemoveUnsavedProject();   //Remove saved project from storage
            }
            
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Closing ends the process, so phone state is useless here and only isolated storage
            // is updated.
            if (!Project.isSaved)
            {
                IsolatedStorageHelper.SaveUnsavedProject(); //Save project to storage
            }
            else
            {
                IsolatedStorageHelper.RemoveUnsavedProject();   //Remove saved project from storage
            }
        }

        /// <summary>
        /// Check for navigation errors.
        /// </summary>
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        // Initialize the app's font and RootFrame
        private void InitializePhoneApplication()
        {
            // Guards against a second frame being created and the Navigated handler being added
            // twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation, which keeps the splash screen up
            // until a page can render.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;
        #endregion
    }
}
