using System.Windows;

namespace ContentFactory {
	/// <summary>
	/// AboutDialog.xaml 的交互逻辑
	/// </summary>
	public partial class AboutDialog : Window {
		public AboutDialog() {
			InitializeComponent();
		}
	}
}
