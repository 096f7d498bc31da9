/*
 * Represents one content item: its source file, an importer and processor chosen by attribute, a
 * compression flag and a build state per platform. Setting FileName subscribes the item to a
 * directory watcher shared across all items, and a change event for that exact path resets every
 * platform state to UnCreated. Assigning an importer or processor attribute creates the matching
 * instance through PipelineManager, while SetAttributes stores the attributes without doing so.
 * Build hands the current file, importer, processor and compression flag to ContentBuildSystem.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using MonoGameContentProcessors;
using MonoGameContentBuild;

namespace ContentFactory
{
	public sealed class ContentBuilder : ContentObject
	{
		/// <summary>
		/// One watcher per directory, shared by every ContentBuilder in that directory; entries are
		/// only added here, never removed.
		/// </summary>
		static readonly Dictionary<string, FileSystemWatcher> watchers = new Dictionary<string, FileSystemWatcher>();

		/// <summary>
		/// For example "C:\a\b.png" and "C:\a\c.wav" both map to the key "C:\a" and receive the
		/// same watcher, so each subscriber must filter events by its own path.
		/// </summary>
		private static FileSystemWatcher GetWatcher(string fileName)
		{
			var dir = Path.GetDirectoryName(fileName);
			if (!watchers.ContainsKey(dir))
			{
				var watcher = new FileSystemWatcher(dir);
				watcher.EnableRaisingEvents = true;
				watchers.Add(dir, watcher);
			}
			return watchers[dir];
		}

		private FileSystemWatcher _watcher;

		private string _fileName;
		public string FileName
		{
			get { return _fileName; }
			set
			{
				if (_fileName != value)
				{
					_fileName = value;
					Raise("FileName");
					Icon = IconManager.GetFileIcon(_fileName);

					// Detach from the previous watcher first, or edits in the old directory would
					// keep clearing this item's state; when the new file is in the same directory,
					// this -= followed by += leaves exactly one subscription.
					if (_watcher != null) { _watcher.Changed -= FileSystemChanged; }
					_watcher = GetWatcher(_fileName);

					_watcher.Changed += FileSystemChanged;
				}
			}
		}

		private ContentImporterAttribute _importerAttribute;
		[System.Xml.Serialization.XmlIgnore]
		public ContentImporterAttribute ImporterAttribute
		{
			get { return _importerAttribute; }
			set
			{
				if (_importerAttribute != value)
				{
					_importerAttribute = value;
					Raise("ImporterAttribute");

					// Replacing the attribute also replaces the importer through the Importer
					// setter, which raises its own "Importer" notification.
					Importer = PipelineManager.CreateImporter(_importerAttribute);
				}
			}
		}

		private ContentProcessorAttribute _processorAttribute;
		[System.Xml.Serialization.XmlIgnore]
		public ContentProcessorAttribute ProcessorAttribute
		{
			get { return _processorAttribute; }
			set
			{
				if (_processorAttribute != value)
				{
					_processorAttribute = value;
					Raise("ProcessorAttribute");

					Processor = PipelineManager.CreateProcessor(_processorAttribute);
				}
			}
		}

		/// <summary>
		/// Unlike Importer, this property carries no XmlIgnore, so the XML serializer reaches the
		/// importer through it; the setter uses "as", so a non-importer value stores null, and it
		/// raises no notification.
		/// </summary>
		public object ImporterObject
		{
			get { return _importer; }
			set { _importer = value as IContentImporter; }
		}

		private IContentImporter _importer;
		[System.Xml.Serialization.XmlIgnore]
		public IContentImporter Importer
		{
			get { return _importer; }
			set
			{
				if (_importer != value)
				{
					_importer = value;
					Raise("Importer");
				}
			}
		}

		/// <summary>
		/// Same pattern as ImporterObject, for the processor.
		/// </summary>
		public object ProcessorObject
		{
			get { return _processor; }
			set { _processor = value as IContentProcessor; }
		}

		private IContentProcessor _processor;
		[System.Xml.Serialization.XmlIgnore]
		public IContentProcessor Processor
		{
			get { return _processor; }
			set
			{
				if (_processor != value)
				{
					_processor = value;
					Raise("Processor");
				}
			}
		}

		bool _compressContent;
		public bool CompressContent
		{
			get { return _compressContent; }
			set
			{
				if (_compressContent != value)
				{
					_compressContent = value;
					Raise("CompressContent");
				}
			}
		}

		ContentState _windowsContentState;
		public ContentState WindowsContentState
		{
			get { return _windowsContentState; }
			set
			{
				if (_windowsContentState != value)
				{
					_windowsContentState = value;
					Raise("WindowsContentState");
				}
			}
		}

		ContentState _windows8ContentState;
		public ContentState Windows8ContentState
		{
			get { return _windows8ContentState; }
			set
			{
				if (_windows8ContentState != value)
				{
					_windows8ContentState = value;
					Raise("Windows8ContentState");
				}
			}
		}

		ContentState _iOSContentState;
		public ContentState iOSContentState
		{
			get { return _iOSContentState; }
			set
			{
				if (_iOSContentState != value)
				{
					_iOSContentState = value;
					Raise("iOSContentState");
				}
			}
		}

		ContentState _androidContentState;
		public ContentState AndroidContentState
		{
			get { return _androidContentState; }
			set
			{
				if (_androidContentState != value)
				{
					_androidContentState = value;
					Raise("AndroidContentState");
				}
			}
		}

		ContentState _linuxContentState;
		public ContentState LinuxContentState
		{
			get { return _linuxContentState; }
			set
			{
				if (_linuxContentState != value)
				{
					_linuxContentState = value;
					Raise("LinuxContentState");
				}
			}
		}

		ContentState _osxContentState;
		public ContentState OSXContentState
		{
			get { return _osxContentState; }
			set
			{
				if (_osxContentState != value)
				{
					_osxContentState = value;
					Raise("OSXContentState");
				}
			}
		}

		ContentState _psmContentState;
		public ContentState PSMContentState
		{
			get { return _psmContentState; }
			set
			{
				if (_psmContentState != value)
				{
					_psmContentState = value;
					Raise("PSMContentState");
				}
			}
		}

		/// <summary>
		/// Uses whatever importer and processor are current; completion is reported only through
		/// the callback passed on to ContentBuildSystem.
		/// </summary>
		public void Build(string output, MonoGamePlatform targetPlatform, ContentBuildCallback completed)
		{
			ContentBuildSystem.Build(_fileName, output, _importer, _processor, targetPlatform, _compressContent, completed);
		}

		public void SetState(MonoGamePlatform targetPlatform, ContentState state)
		{
			switch (targetPlatform)
			{
				case MonoGamePlatform.Windows: WindowsContentState = state; break;
				case MonoGamePlatform.Windows8: Windows8ContentState = state; break;
				case MonoGamePlatform.iOS: iOSContentState = state; break;
				case MonoGamePlatform.Android: AndroidContentState = state; break;
				case MonoGamePlatform.Linux: LinuxContentState = state; break;
				case MonoGamePlatform.OSX: OSXContentState = state; break;
				case MonoGamePlatform.PSM: PSMContentState = state; break;
			}
		}

		/// <summary>
		/// Each setter raises a notification only for a state that actually changes.
		/// </summary>
		public void ClearState()
		{
			WindowsContentState = ContentState.UnCreated;
			Windows8ContentState = ContentState.UnCreated;
			iOSContentState = ContentState.UnCreated;
			AndroidContentState = ContentState.UnCreated;
			LinuxContentState = ContentState.UnCreated;
			OSXContentState = ContentState.UnCreated;
			PSMContentState = ContentState.UnCreated;
		}

		/// <summary>
		/// Mirrors SetState for the same seven platforms.
		/// </summary>
		public ContentState GetState(MonoGamePlatform targetPlatform)
		{
			switch (targetPlatform)
			{
				case MonoGamePlatform.Windows: return WindowsContentState;
				case MonoGamePlatform.Windows8: return Windows8ContentState;
				case MonoGamePlatform.iOS: return iOSContentState;
				case MonoGamePlatform.Android: return AndroidContentState;
				case MonoGamePlatform.Linux: return LinuxContentState;
				case MonoGamePlatform.OSX: return OSXContentState;
				case MonoGamePlatform.PSM: return PSMContentState;
			}
			// Any platform outside the switch reports Created, while SetState ignores it.
			return ContentState.Created;
		}

		/// <summary>
		/// Sets only the backing fields: no notifications are raised and Importer and Processor are
		/// not recreated, so previously restored instances are kept.
		/// </summary>
		internal void SetAttributes(ContentImporterAttribute importerAttribute, ContentProcessorAttribute processorAttribute)
		{
			_importerAttribute = importerAttribute;
			_processorAttribute = processorAttribute;
		}

		/// <summary>
		/// FileSystemWatcher raises events on a thread-pool thread unless a SynchronizingObject is
		/// set, so the resulting state notifications may arrive off the UI thread.
		/// </summary>
		void FileSystemChanged(object sender, FileSystemEventArgs e)
		{
			// The shared watcher reports every file in the directory; this ordinal comparison only
			// matches when the event path is in exactly the form stored in FileName.
			if (e.FullPath == _fileName)
			{
				ClearState();
			}
		}
	}
}
