/*
 * Runs a content asset through import, process and compile steps and writes the compiled result to
 * a file. Build chains the three public steps in order. Import gives the file to an importer along
 * with a shared importer context. Process first points the shared processor context at the output
 * path and sets the platform environment variable, then gives the imported object to a processor.
 * Compile serializes the result through the pipeline's ContentCompiler, which it reaches by
 * reflection. Both contexts and their logger are created once and guarded by locks, so only one
 * import and one process run at a time.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using MonoGameContentProcessors;

namespace MonoGameContentBuild
{
    public delegate void ContentBuildCallback(string fileName);

    public static class ContentBuildSystem
    {
        #region field

        /// <summary>
        /// Read once at type initialization; every compile passes it as both directory arguments.
        /// </summary>
        private static readonly string tempFolder;

        private static readonly CustomContentImporterContext importerContext;

        private static readonly CustomContentProcessorContext processorContext;

        /// <summary>
        /// First constructor that reflection lists, public or not; it is invoked with no arguments
        /// on each compile, so every call gets a fresh compiler.
        /// </summary>
        private static readonly ConstructorInfo compilerConstructor;

        private static readonly MethodInfo compileMethod;

        #endregion

        #region constructor

        static ContentBuildSystem()
        {
            tempFolder = Path.GetTempPath();

            var logger = new CustomContentBuildLogger();

            importerContext = new CustomContentImporterContext(logger);

            processorContext = new CustomContentProcessorContext(logger);

            var type = typeof(ContentCompiler);

            var constructors = type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            compilerConstructor = constructors[0];
            compilerConstructor.Invoke(null);
            compileMethod = type.GetMethod("Compile", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        }

        #endregion

        private static void SetEnvironment(MonoGamePlatform targetPlatform)
        {
            string variable = null;

            // Platforms outside these cases leave variable null, so the environment variable keeps
            // whatever an earlier call set.
            switch (targetPlatform)
            {
                case MonoGamePlatform.Windows: variable = "WINDOWS"; break;
                case MonoGamePlatform.Windows8: variable = "WINDOWS8"; break;
                case MonoGamePlatform.iOS: variable = "IOS"; break;
                case MonoGamePlatform.Android: variable = "ANDROID"; break;
                case MonoGamePlatform.Linux: variable = "LINUX"; break;
                case MonoGamePlatform.OSX: variable = "OSX"; break;
                case MonoGamePlatform.PSM: variable = "PSM"; break;
            }

            // The value is set at user scope rather than only for this process.
            if (variable != null)
                Environment.SetEnvironmentVariable("MONOGAME_PLATFORM", variable, EnvironmentVariableTarget.User);
        }

        public static void RegisterLogger(ContentBuildLogger logger)
        {
            // A null logger is ignored and the current one is kept; each context is swapped under
            // its own lock so a running import or process keeps a consistent logger.
            if (logger != null)
            {
                lock (importerContext)
                {
                    importerContext.RegisterLogger(logger);
                }

                lock (processorContext)
                {
                    processorContext.RegisterLogger(logger);
                }
            }
        }

        public static void Build(string input, string output, IContentImporter importer, IContentProcessor processor, 
            MonoGamePlatform targetPlatform, bool compressContent, ContentBuildCallback completed = null)
        {
            // With a null importer, content is null here and is still passed on; an exception from
            // any step propagates before completed runs.
            var content = Import(input, importer);
            content = Process(output, content, processor, targetPlatform);
            Compile(output, content, compressContent);

            if (completed != null)
                completed(input);
        }

        public static object Import(string fileName, IContentImporter importer)
        {
            if (importer != null)
            {
                lock (importerContext)
                {
                    return importer.Import(fileName, importerContext);
                }
            }

            return null;
        }

        public static object Process(string fileName, object content, IContentProcessor processor, MonoGamePlatform targetPlatform)
        {
            if (processor != null)
            {
                lock (processorContext)
                {
                    // Both steps happen inside the lock so a concurrent Process cannot repoint the
                    // output before this processor reads it.
                    processorContext.SetOutput(fileName);
                    SetEnvironment(targetPlatform);
                    return processor.Process(content, processorContext);
                }
            }

            return content;
        }

        public static void Compile(string fileName, object content, bool compressContent)
        {
            // A bare file name gives an empty directory, so nothing is created and the file is
            // written relative to the current directory.
            var outputDirectory = Path.GetDirectoryName(fileName);

            if (!string.IsNullOrEmpty(outputDirectory) && !Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            // FileMode.Create replaces any existing file at this path.
            using (Stream stream = new FileStream(fileName, FileMode.Create))
            {
                // Positional arguments for Compile; platform and profile are fixed at Windows and
                // HiDef whatever target Process received, matching the processor context.
                var parameters = new object[]
                {
                    stream, content, TargetPlatform.Windows, GraphicsProfile.HiDef,
                    compressContent, tempFolder, tempFolder
                };

                compileMethod.Invoke(compilerConstructor.Invoke(null), parameters);
            }
        }
    }
}
