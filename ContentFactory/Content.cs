/*
 * Collects content-pipeline log output into one shared static string collection, and defines a
 * creation-state enum and a rename callback signature. The pipeline calls the logger's overrides,
 * while internal code can append raw text through Log. Each write locks the collection, so
 * concurrent writers are serialized.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace ContentFactory
{
    /// <summary>
    /// 与内容创建过程有关的状态
    /// </summary>
    public enum ContentState
    {
        /// <summary>
        /// 内容未创建
        /// </summary>
        UnCreated,
        /// <summary>
        /// 内容创建中
        /// </summary>
        Creating,
        /// <summary>
        /// 内容已创建
        /// </summary>
        Created,
    }

    public delegate void NamingEventHandler(ContentObject obj, string oldName, string newName);

    /// <summary>
    /// 自定义的内容生成日志类
    /// </summary>
    public class CustomContentBuildLogger : ContentBuildLogger
    {
        /// <summary>
        /// Shared by every logger instance, so messages from all builds land in one list.
        /// </summary>
        internal static readonly ObservableCollection<string> Messages;

        static CustomContentBuildLogger()
        {
            Messages = new ObservableCollection<string>();
        }

        /// <summary>
        /// Adds the text as given, with no formatting or prefix.
        /// </summary>
        internal static void Log(string message)
        {
            lock (Messages)
            {
                Messages.Add(message);
            }
        }

        public override void LogImportantMessage(string message, params object[] messageArgs)
        {
            lock (Messages)
            {
                // The arguments are formatted into the message first, then the result is tagged,
                // e.g. "Built {0}" with "x" becomes "【重要】Built x".
                Messages.Add(string.Format("【重要】{0}", string.Format(message, messageArgs)));
            }
        }

        public override void LogMessage(string message, params object[] messageArgs)
        {
            lock (Messages)
            {
                Messages.Add(string.Format(message, messageArgs));
            }
        }

        /// <summary>
        /// helpLink and contentIdentity are dropped; only the formatted, tagged text is stored.
        /// </summary>
        public override void LogWarning(string helpLink, ContentIdentity contentIdentity, string message, params object[] messageArgs)
        {
            lock (Messages)
            {
                Messages.Add(string.Format("【警告】{0}", string.Format(message, messageArgs)));
            }
        }
    }
}
