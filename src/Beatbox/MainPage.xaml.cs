using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace BeatBox
{
	/// <summary>
	/// Main menu page that leads to the other pages of the App.
	/// </summary>
	public partial class MainPage : PhoneApplicationPage
	{
		//all buttons lead somewhere, 3 buttons and 3 pages
		private void btnFreestyle_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(new Uri("/Freestyle.xaml", UriKind.RelativeOrAbsolute));
		}

		private void button2_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.RelativeOrAbsolute));
		}

		private void button3_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.Navigate(new Uri("/GridPage.xaml", UriKind.RelativeOrAbsolute));
		}

		//moves the logo around according to orientation mode
		private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			// All three portrait values count as portrait. Every other orientation is treated as
			// landscape, where the logo moves near the top and to the left.
			if ((e.Orientation == Microsoft.Phone.Controls.PageOrientation.Portrait) || (e.Orientation == Microsoft.Phone.Controls.PageOrientation.PortraitDown) || (e.Orientation == Microsoft.Phone.Controls.PageOrientation.PortraitUp))
			{
				SpeakerLogo.Margin = new Thickness(0, 273, 0, 0);
				SpeakerLogo.HorizontalAlignment = HorizontalAlignment.Center;
			}
			else
			{
				SpeakerLogo.Margin = new Thickness(0, 10, 0, 0);
				SpeakerLogo.HorizontalAlignment = HorizontalAlignment.Left;
			}
		}
	}
}
