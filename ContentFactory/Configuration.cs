using MonoGameContentProcessors;

namespace ContentFactory
{
	/// <summary>
	/// Build settings of one game platform: whether content is built for it, the game directory
	/// the built files go to, and the game project that lists them.
	/// </summary>
	public sealed class Configuration : ViewObject
	{
		private MonoGamePlatform _gamePlatform;
		public MonoGamePlatform GamePlatform
		{
			get { return _gamePlatform; }
			set
			{
				if (_gamePlatform != value)
				{
					_gamePlatform = value;
					Raise("GamePlatform");
				}
			}
		}

		private bool _build;
		public bool Build
		{
			get { return _build; }
			set
			{
				if (_build != value)
				{
					_build = value;
					Raise("Build");
				}
			}
		}

		private string _projectDirectory;
		public string ProjectDirectory
		{
			get { return _projectDirectory; }
			set
			{
				if (_projectDirectory != value)
				{
					_projectDirectory = value;
					Raise("ProjectDirectory");
				}
			}
		}

		private string _projectFile;
		public string ProjectFile
		{
			get { return _projectFile; }
			set
			{
				if (_projectFile != value)
				{
					_projectFile = value;
					Raise("ProjectFile");
				}
			}
		}
	}
}
