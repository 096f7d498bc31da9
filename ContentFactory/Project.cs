using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using MonoGameContentProcessors;

namespace ContentFactory
{
	/// <summary>
	/// A content project: the tree of root directories and one configuration per platform, saved
	/// as an .mcp file.
	/// </summary>
	public sealed class Project
	{
		/// <summary>
		/// Made on first use, once PipelineManager.Initialize has found the importer and processor
		/// types that items save their settings with.
		/// </summary>
		private static XmlSerializer serializer;

		private readonly ObservableCollection<ContentDirectory> _rootDirectories = new ObservableCollection<ContentDirectory>();
		private readonly List<Configuration> _configurations = new List<Configuration>();

		public Project()
		{
			_rootDirectories.CollectionChanged += RootDirectories_CollectionChanged;
		}

		public event Action<ContentBuilder> ContentAdded;
		public event Action<ContentBuilder> ContentRemoved;
		public event Action<ContentDirectory> DirectoryAdded;
		public event Action<ContentDirectory> DirectoryRemoved;

		public ObservableCollection<ContentDirectory> RootDirectories
		{
			get { return _rootDirectories; }
		}

		public List<Configuration> Configurations
		{
			get { return _configurations; }
		}

		public bool DefaultCompressContent { get; set; }

		/// <summary>
		/// The file the project was opened from or last saved as; not stored in the file.
		/// </summary>
		[XmlIgnore]
		public string SavePath { get; set; }

		/// <summary>
		/// True once the project has changed since it was created, loaded or saved.
		/// </summary>
		[XmlIgnore]
		public bool Dirty { get; set; }

		/// <summary>
		/// A new project with a configuration for every platform but None, none of them built.
		/// </summary>
		public static Project Create()
		{
			var project = new Project();
			foreach (MonoGamePlatform platform in Enum.GetValues(typeof(MonoGamePlatform)))
			{
				if (platform != MonoGamePlatform.None)
					project._configurations.Add(new Configuration { GamePlatform = platform });
			}
			return project;
		}

		public static Project Load(string path)
		{
			Project project;
			using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				project = (Project)GetSerializer().Deserialize(stream);
			}
			foreach (ContentDirectory root in project._rootDirectories)
			{
				project.Attach(root, null);
			}
			return project;
		}

		public void Save(string path)
		{
			using (Stream stream = new FileStream(path, FileMode.Create))
			{
				GetSerializer().Serialize(stream, this);
			}
			Dirty = false;
		}

		/// <summary>
		/// The configuration of a platform, or null where the project has none for it.
		/// </summary>
		public Configuration GetConfig(MonoGamePlatform platform)
		{
			foreach (Configuration config in _configurations)
			{
				if (config.GamePlatform == platform) return config;
			}
			return null;
		}

		internal void OnContentAdded(ContentBuilder content)
		{
			if (ContentAdded != null) ContentAdded(content);
		}

		internal void OnContentRemoved(ContentBuilder content)
		{
			if (ContentRemoved != null) ContentRemoved(content);
		}

		internal void OnDirectoryAdded(ContentDirectory directory)
		{
			if (DirectoryAdded != null) DirectoryAdded(directory);
		}

		internal void OnDirectoryRemoved(ContentDirectory directory)
		{
			if (DirectoryRemoved != null) DirectoryRemoved(directory);
		}

		private static XmlSerializer GetSerializer()
		{
			if (serializer == null)
				serializer = new XmlSerializer(typeof(Project), PipelineManager.PipelineTypes);
			return serializer;
		}

		/// <summary>
		/// Gives a loaded item its parent and project and, for a content item, the attributes of
		/// its saved importer and processor; a directory's children follow.
		/// </summary>
		private void Attach(ContentObject obj, ContentDirectory parent)
		{
			obj.Parent = parent;
			obj.Project = this;

			var content = obj as ContentBuilder;
			if (content != null)
			{
				content.SetAttributes(PipelineManager.GetImporterAttribute(content.Importer),
					PipelineManager.GetProcessorAttribute(content.Processor));
				return;
			}
			var directory = obj as ContentDirectory;
			foreach (ContentObject child in directory.Children)
			{
				Attach(child, directory);
			}
		}

		/// <summary>
		/// Root directories are added and removed on the collection itself, so their events are
		/// raised from here.
		/// </summary>
		private void RootDirectories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (ContentDirectory directory in e.OldItems) OnDirectoryRemoved(directory);
			}
			if (e.NewItems != null)
			{
				foreach (ContentDirectory directory in e.NewItems) OnDirectoryAdded(directory);
			}
		}
	}
}
