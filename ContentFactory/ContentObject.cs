/*
 * Base for named, iconed items that sit in a project's directory tree, with change notification
 * inherited from ViewObject. Changing Name fires NameChanged with the old and new names and then
 * PropertyChanged; Icon fires only PropertyChanged. Project and Parent can be set only inside this
 * assembly and raise no notifications.
 */
using System.Xml.Serialization;
using System.Windows.Media;

namespace ContentFactory {
	public abstract class ContentObject : ViewObject {
		private string _name;
		private ImageSource _icon;

		private Project _project;
		private ContentDirectory _parent;

		/// <summary>
		/// With an internal constructor, only types in this assembly can derive from it.
		/// </summary>
		internal ContentObject() {
		}

		/// <summary>
		/// 当名称更改时发生。
		/// </summary>
		public event NamingEventHandler NameChanged;

		private void OnNameChanged(string oldName) {
			if (NameChanged != null) NameChanged(this, oldName, _name);
		}

		/// <summary>
		/// 名称
		/// </summary>
		public string Name {
			get { return _name; }
			set {
				// Assigning the current value again raises neither event.
				if (_name != value) {
					string oldName = _name;
					_name = value;
					OnNameChanged(oldName);
					Raise("Name");
				}
			}
		}

		/// <summary>
		/// 图标。
		/// </summary>
		[XmlIgnore()]
		public ImageSource Icon {
			get { return _icon; }
			set {
				if (_icon != value) {
					_icon = value;
					Raise("Icon");
				}
			}
		}

		/// <summary>
		/// 关联的项目。
		/// </summary>
		[XmlIgnore()]
		public Project Project {
			get { return _project; }
			internal set { _project = value; }
		}

		/// <summary>
		/// 包含的目录。
		/// </summary>
		[XmlIgnore()]
		public ContentDirectory Parent {
			get { return _parent; }
			internal set { _parent = value; }
		}
	}
}
