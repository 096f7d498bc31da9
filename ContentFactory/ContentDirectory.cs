/*
 * Keeps one directory node of the content tree. Each Add or Remove sets or clears the child's
 * Parent and Project links, changes Children, and then reports the change through the owning
 * Project's events, but only when this directory already has a Project.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ContentFactory
{
	/// <summary>
	/// A directory of the project's tree; its children are content items and directories.
	/// </summary>
	public sealed class ContentDirectory : ContentObject
	{
		private readonly ObservableCollection<ContentObject> _children = new ObservableCollection<ContentObject>();

		public ContentDirectory()
		{
			Icon = IconManager.GetDirectoryIcon();
		}

		[XmlArrayItem(typeof(ContentBuilder))]
		[XmlArrayItem(typeof(ContentDirectory))]
		public ObservableCollection<ContentObject> Children
		{
			get { return _children; }
		}

		/// <summary>
		/// The child copies this directory's Project at add time. Nothing here walks down a
		/// subtree, so items already inside an added directory keep whatever Project they had
		/// before.
		/// </summary>
		public void AddContent(ContentBuilder content)
		{
			content.Parent = this;
			content.Project = Project;
			_children.Add(content);
			if (Project != null) Project.OnContentAdded(content);
		}

		/// <summary>
		/// The result of Remove is ignored, so an item that is not a child still loses its Parent
		/// and Project, and the removed event still fires.
		/// </summary>
		public void RemoveContent(ContentBuilder content)
		{
			_children.Remove(content);
			content.Parent = null;
			content.Project = null;
			if (Project != null) Project.OnContentRemoved(content);
		}

		public void AddDirectory(ContentDirectory directory)
		{
			directory.Parent = this;
			directory.Project = Project;
			_children.Add(directory);
			if (Project != null) Project.OnDirectoryAdded(directory);
		}

		public void RemoveDirectory(ContentDirectory directory)
		{
			_children.Remove(directory);
			directory.Parent = null;
			directory.Project = null;
			if (Project != null) Project.OnDirectoryRemoved(directory);
		}
	}
}
