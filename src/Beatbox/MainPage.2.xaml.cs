/*
 * Start page that picks which buttons to show from the shared static project flags and App's trial
 * flag, then sends the user to the project editor or the saved-projects list. Starting a new
 * project asks for confirmation when Project.isSaved is false, then marks the current project
 * inactive before navigating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;

namespace BeatBox
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Visibility is recomputed on every arrival, so the resume button reflects changes
            // made on other pages since this one was last shown.
            if (Project.isActive)
            {
                btnResumeProject.Visibility = Visibility.Visible;
            }
            else
            {
                btnResumeProject.Visibility = Visibility.Collapsed;
            }                        
           
            // In trial mode the button that opens the saved-projects list is hidden and the trial
            // notice is shown instead.
            if (App.isTrial)
            {
                tbTrialInfo.Visibility = Visibility.Visible;
                button1.Visibility = Visibility.Collapsed;
            }
            else 
            {
                tbTrialInfo.Visibility = Visibility.Collapsed;
                button1.Visibility = Visibility.Visible;
            }
        }

        private void btnNewProject_Click(object sender, RoutedEventArgs e)
        {
            if (!Project.isSaved)
            {
                if (MessageBox.Show("Current project has not been saved since last change. Creating new project will discard unsaved changes. Do you want to proceed?", string.Empty, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {                    
                    return;
                }
            }

            // Only the active flag and the name are reset here; the shared project's channels and
            // sound data stay as they were.
            Project.isActive = false;
            (App.Current as App).ProjectInstance.Name = string.Empty;
            NavigationService.Navigate(new Uri("/ProjectPage.xaml", UriKind.Relative));
        }

        private void btnResumeProject_Click(object sender, RoutedEventArgs e)
        {
            
            NavigationService.Navigate(new Uri("/ProjectPage.xaml", UriKind.Relative));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/MyProjectsPage.xaml", UriKind.Relative));
        }      
    }
}
