/*
 * Importer context with empty intermediate and output directories that ignores dependencies and
 * exposes a logger the build system can replace through RegisterLogger.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace MonoGameContentBuild
{
	public class CustomContentImporterContext : ContentImporterContext
	{
        #region field

        private ContentBuildLogger _logger;

        #endregion

        public override string IntermediateDirectory
        {
            get { return ""; }
        }

        public override ContentBuildLogger Logger
        {
            get { return _logger; }
        }

        public override string OutputDirectory
        {
            get { return ""; }
        }

        #region constructor

        public CustomContentImporterContext(ContentBuildLogger logger)
        {
            _logger = logger;
        }

        #endregion

        #region method

        /// <summary>
        /// Overwrites the constructor's logger; being internal, it is reached from outside this
        /// assembly only through ContentBuildSystem.RegisterLogger.
        /// </summary>
        internal void RegisterLogger(ContentBuildLogger logger)
        {
            _logger = logger;
        }

        public override void AddDependency(string filename)
        {
        }

        #endregion
    }
}
