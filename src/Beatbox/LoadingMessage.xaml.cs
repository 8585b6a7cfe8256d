/*
 * A user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Beatbox
{
	public partial class LoadingMessageClass : UserControl
	{
		public LoadingMessageClass()
		{
			InitializeComponent();
		}
	}
}
