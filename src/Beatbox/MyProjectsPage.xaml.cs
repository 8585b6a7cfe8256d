/*
 * Lists the project names kept in isolated storage and lets the user open or delete one. Opening
 * replaces App's shared ProjectInstance and marks it active and saved, after the same
 * unsaved-changes confirmation used on the start page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace BeatBox
{
    public partial class MyProjectsPage : PhoneApplicationPage
    {
        public MyProjectsPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The list is rebound on each arrival, so projects saved elsewhere appear.
            lbProjects.ItemsSource = IsolatedStorageHelper.GetSavedProjectNames();
        }

        private void btnLoadProject_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons do nothing when no entry is selected, since the selected item's text is
            // used as the storage name.
            if (lbProjects.SelectedItem == null)
                return;
            if (!Project.isSaved)
            {
                if (MessageBox.Show("Current project has not been saved since last change. Creating new project will discard unsaved changes. Do you want to proceed?", string.Empty, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
            }
            (App.Current as App).ProjectInstance = IsolatedStorageHelper.LoadProject(lbProjects.SelectedItem.ToString());
            Project.isActive = true;
            // A freshly loaded project matches its stored copy, so it counts as saved until it is
            // edited.
            Project.isSaved = true;
            NavigationService.Navigate(new Uri("/ProjectPage.xaml", UriKind.Relative));
        }

        private void btnDeleteProject_Click(object sender, RoutedEventArgs e)
        {
            if (lbProjects.SelectedItem == null)
                return;
            if (MessageBox.Show("Are you sure you want to delete project \"" + lbProjects.SelectedItem.ToString() + "\"?", string.Empty, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                IsolatedStorageHelper.RemoveProject(lbProjects.SelectedItem.ToString());
                lbProjects.ItemsSource = IsolatedStorageHelper.GetSavedProjectNames();
            }
        }
    }
}
