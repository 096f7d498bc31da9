/*
 * Content build logger whose important-message, message and warning overrides all discard their
 * input; the build system uses it until another logger is registered.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace MonoGameContentBuild
{
	public class CustomContentBuildLogger : ContentBuildLogger
	{
        public override void LogImportantMessage(string message, params object[] messageArgs)
        {
        }

        public override void LogMessage(string message, params object[] messageArgs)
        {
        }

        public override void LogWarning(string helpLink, ContentIdentity contentIdentity, string message, params object[] messageArgs)
        {
        }
    }
}
