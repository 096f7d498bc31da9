using System;
using System.Windows;

namespace ContentFactory {
	/// <summary>
	/// CreateCustomDataDialog.xaml 的交互逻辑
	/// </summary>
	public partial class CreateCustomDataDialog : Window {
		/// <summary>
		/// The serializable type chosen from the user's own assemblies.
		/// </summary>
		public Type DataType { get; private set; }

		public CreateCustomDataDialog() {
			InitializeComponent();
			listBox.ItemsSource = PipelineManager.SerializableTypes;
		}

		/// <summary>
		/// Closes the dialog as confirmed only when a type is chosen.
		/// </summary>
		private void Button_Ok_Click(object sender, RoutedEventArgs e) {
			DataType = listBox.SelectedItem as Type;
			if (DataType != null) {
				DialogResult = true;
			}
		}
	}
}
