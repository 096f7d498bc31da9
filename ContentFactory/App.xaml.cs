/*
 * At startup the saved language name is read from Languages/Language.config and passed to
 * ApplyLanguage. ApplyLanguage loads each .xaml file in Languages/<language> whose root is a
 * ResourceDictionary and merges them into one dictionary. It then adds that dictionary to the
 * application resources and saves the name back to the config file. The first successful call
 * appends the dictionary and records its position; later calls replace the entry at that position,
 * so only one language dictionary is active at a time.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace ContentFactory {
	/// <summary>
	/// App.xaml 的交互逻辑
	/// </summary>
	public partial class App : Application {
		/// <summary>
		/// Position of the language dictionary in Resources.MergedDictionaries, null until the
		/// first successful apply; later replacements rely on the entry staying at this index.
		/// </summary>
		private int? _languageResourceIndex;

		public void ApplyLanguage(string language) {
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", language);

			// A missing language folder changes nothing and leaves the config file untouched.
			if (Directory.Exists(folder)) {
				bool result = false;
				ResourceDictionary dictionary = new ResourceDictionary();

				DirectoryInfo directory = new DirectoryInfo(folder);
				foreach (FileInfo file in directory.GetFiles()) {
					// Upper-casing makes the match case-insensitive, so both ".xaml" and ".XAML"
					// are loaded.
					if (file.Extension.ToUpper() == ".XAML") {
						using (Stream stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read)) {
							object source = XamlReader.Load(stream);
							if (source is ResourceDictionary) {
								dictionary.MergedDictionaries.Add(source as ResourceDictionary);
								result = true;
							}
						}
					}
				}

				// If no file produced a ResourceDictionary, the current language stays and its
				// name is not saved.
				if (!result) {
					return;
				}

				if (_languageResourceIndex != null) {
					this.Resources.MergedDictionaries[_languageResourceIndex.Value] = dictionary;
				} else {
					this.Resources.MergedDictionaries.Add(dictionary);
					_languageResourceIndex = this.Resources.MergedDictionaries.Count - 1;
				}

				string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", "Language.config");

				// FileMode.Create truncates the file, so it holds only the last applied language
				// name. In a read-only install folder the language holds for this run only.
				try {
					using (Stream stream = new FileStream(config, FileMode.Create)) {
						using (StreamWriter writer = new StreamWriter(stream)) {
							writer.Write(language);
						}
					}
				} catch (UnauthorizedAccessException) {
				}
			}
		}

		protected override void OnStartup(StartupEventArgs e) {
			base.OnStartup(e);

			string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", "Language.config");
			// Without Language.config the shipped default language is used.
			string language = "zh-CN";
			if (File.Exists(config)) {
				using (Stream stream = new FileStream(config, FileMode.Open, FileAccess.Read)) {
					StreamReader reader = new StreamReader(stream);
					language = reader.ReadToEnd();
					// Trimming drops surrounding whitespace or a trailing newline from the config
					// text.
					language = language.Trim();
				}
			}

			ApplyLanguage(language);
		}
	}
}
