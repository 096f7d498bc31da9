using System.Windows;
using System.Xml;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Intermediate;

namespace ContentFactory {
	/// <summary>
	/// CustomDataEditDialog.xaml 的交互逻辑
	/// </summary>
	public partial class CustomDataEditDialog : Window {
		public CustomDataEditDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// The object being edited.
		/// </summary>
		public object CustomData {
			get { return propertyGrid.SelectedObject; }
			set { propertyGrid.SelectedObject = value; }
		}

		/// <summary>
		/// The .xml file the data is written to and read from.
		/// </summary>
		public string SavePath { get; set; }

		/// <summary>
		/// Writes CustomData in the content pipeline's XML format, which XmlImporter builds.
		/// </summary>
		public void Save() {
			using (XmlWriter writer = XmlWriter.Create(SavePath, new XmlWriterSettings { Indent = true })) {
				IntermediateSerializer.Serialize(writer, CustomData, SavePath);
			}
		}

		public void Load() {
			using (XmlReader reader = XmlReader.Create(SavePath)) {
				CustomData = IntermediateSerializer.Deserialize<object>(reader, SavePath);
			}
		}

		private void Button_Save_Click(object sender, RoutedEventArgs e) {
			Save();
		}
	}
}
