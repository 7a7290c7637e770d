using System.Windows;
using System.Windows.Controls;

namespace PelvaVio.GUI.Support
{
	/// <summary>
	/// Attached property that binds a PasswordBox's text, which PasswordBox.Password itself cannot
	/// be bound to. It binds TwoWay by default.
	/// </summary>
	public static class PasswordBoxText
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string),
			typeof(PasswordBoxText), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TextChanged));

		public static string GetText(PasswordBox Box)
		{
			return (string)Box.GetValue(TextProperty);
		}

		public static void SetText(PasswordBox Box, string Value)
		{
			Box.SetValue(TextProperty, Value);
		}

		private static void TextChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs e)
		{
			PasswordBox box = Sender as PasswordBox;
			if (box == null)
			{
				return;
			}

			// The box is written only when the text differs, so typing does not move the caret.
			box.PasswordChanged -= Box_PasswordChanged;
			if (box.Password != ((string)e.NewValue ?? ""))
			{
				box.Password = (string)e.NewValue ?? "";
			}
			box.PasswordChanged += Box_PasswordChanged;
		}

		private static void Box_PasswordChanged(object sender, RoutedEventArgs e)
		{
			PasswordBox box = (PasswordBox)sender;
			SetText(box, box.Password);
		}
	}
}
