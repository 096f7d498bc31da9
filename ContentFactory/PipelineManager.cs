/*
 * Finds content pipeline importers, processors and serializable types by loading every .dll and
 * .exe in the application's base directory and reflecting over their types. Initialize fills the
 * lookup tables, and every other method reads from them. Callers get attribute objects from these
 * methods and pass them back to CreateImporter or CreateProcessor. Those methods find the owning
 * type by reference equality and instantiate it. Default choices map a file extension to an
 * importer, and an importer's DefaultProcessor name to a registered processor type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace ContentFactory
{
    public static class PipelineManager
    {
        /// <summary>
        /// Both lists stay null until Initialize runs. PipelineTypes holds only top-level public
        /// importer and processor types, because nested public types report IsPublic as false.
        /// </summary>
        internal static Type[] PipelineTypes;
        internal static List<Type> SerializableTypes;
        /// <summary>
        /// Maps each importer type to the first ContentImporterAttribute found on it, and each
        /// processor type to its attribute when that attribute has a DisplayName.
        /// </summary>
        private static readonly Dictionary<Type, ContentImporterAttribute> importers;
        private static readonly Dictionary<Type, ContentProcessorAttribute> processors;
        /// <summary>
        /// Upper-cased extension to importer. The first assembly scanned that claims an extension
        /// keeps it, so the result depends on the order in which GetFiles returns files.
        /// </summary>
        private static readonly Dictionary<string, ContentImporterAttribute> defaultImporters;
        private static readonly Dictionary<ContentImporterAttribute, ContentProcessorAttribute> defaultProcessors;

        static PipelineManager()
        {
            importers = new Dictionary<Type, ContentImporterAttribute>();
            processors = new Dictionary<Type, ContentProcessorAttribute>();
            defaultImporters = new Dictionary<string, ContentImporterAttribute>();
            defaultProcessors = new Dictionary<ContentImporterAttribute, ContentProcessorAttribute>();
        }
        
        /// <summary>
        /// True means the file is skipped entirely. False means it is loaded and scanned, but its
        /// serializable types are not collected.
        /// </summary>
        private static readonly Dictionary<string, bool> builtInFileNames = new Dictionary<string, bool>
        {
            { "ContentFactory.exe", true},
            { "ContentFactory.dll", true},
            { "MonoGame.Framework.dll", true},
            { "AssimpNetter.dll", true},
            { "BCnEncoder.dll", true},
            { "KtxSharp.dll", true},
            { "Microsoft.Toolkit.HighPerformance.dll", true},
            { "MonoGame.Tool.Basisu.dll", true},
            { "MonoGame.Tool.Crunch.dll", true},
            { "MonoGame.Tool.Dxc.dll", true},
            { "MonoGame.Tool.FFmpeg.dll", true},
            { "MonoGame.Tool.FFprobe.dll", true},
            { "NVorbis.dll", true},
            { "System.CommandLine.dll", true},
            { "YamlDotNet.dll", true},
            { "DW.SharpTools.dll", true},
            { "DW.WPFToolkit.dll", true},
            { "libmojoshader.dll", true},
            { "NAudio.dll", true},
            { "NAudio.WindowsMediaFormat.dll", true},
            { "PVRTexLibC.dll", true},
            { "SharpDX.D3DCompiler.dll", true},
            { "SharpDX.dll", true},
            { "Xceed.Wpf.Toolkit.dll", true},
            { "yeti.mmedia.dll", true},
            { "yeti.mp3.dll", true},
            { "MonoGameContentBuild.dll", true},
            { "Microsoft.WindowsAPICodePack.dll", true},
            { "Microsoft.WindowsAPICodePack.Shell.dll", true},
            { "Microsoft.Xna.Framework.Content.Pipeline.AudioImporters.dll", false},
            { "Microsoft.Xna.Framework.Content.Pipeline.dll", false},
            { "Microsoft.Xna.Framework.Content.Pipeline.EffectImporter.dll", false},
            { "Microsoft.Xna.Framework.Content.Pipeline.FBXImporter.dll", false},
            { "Microsoft.Xna.Framework.Content.Pipeline.TextureImporter.dll", false},
            { "Microsoft.Xna.Framework.Content.Pipeline.VideoImporters.dll", false},
            { "Microsoft.Xna.Framework.Content.Pipeline.XImporter.dll", false},
            { "MonoGame.Framework.Content.Pipeline.dll", false},
            { "MonoGameContentProcessors.dll", false},
        };
        
        /// <summary>
        /// Call once before any other method. A second call would repeat importers.Add and
        /// processors.Add with types already present, and Dictionary.Add throws on a duplicate key.
        /// </summary>
        public static void Initialize()
        {
            var importerType = typeof(IContentImporter);
            var processorType = typeof(IContentProcessor);
            
            SerializableTypes = new List<Type>();
            var pipeTypes = new List<Type>();
            
            var dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            foreach (var f in dirInfo.GetFiles())
            {
                var isExternal = true;
                if (builtInFileNames.ContainsKey(f.Name))
                {
                    if (builtInFileNames[f.Name]) continue;

                    isExternal = false;
                }
                
                var extension = f.Extension.ToUpper();
                if (extension == ".DLL" || extension == ".EXE")
                {
                    Assembly assembly = null;
                    try
                    {
                        // Files that fail to load are silently skipped.
                        assembly = Assembly.LoadFrom(f.FullName);
                    }
                    catch (Exception) { }
                    if (assembly == null)
                    {
                        continue;
                    }
                    Type[] ts = null;
                    try
                    {
                        ts = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // When some types fail to load, e.Types still holds the types that loaded,
                        // with null entries in place of the failed ones.
                        ts = e.Types;
                    }

                    foreach (var t in ts)
                    {
                        // IsAssignableFrom returns false for null, so null entries reach the last
                        // branch and are dropped there by the t != null check.
                        if (importerType.IsAssignableFrom(t))
                        {
                            foreach (var attr in t.GetCustomAttributes(true))
                            {
                                var a = attr as ContentImporterAttribute;
                                if (a != null)
                                {
                                    importers.Add(t, a);
                                    if (t.IsPublic) pipeTypes.Add(t);

                                    foreach (var ext in a.FileExtensions)
                                    {
                                        var key = ext.ToUpper();
                                        if (!defaultImporters.ContainsKey(key))
                                        {
                                            defaultImporters.Add(key, a);
                                        }
                                    }

                                    // Only the first importer attribute on a type is used.
                                    break;
                                }
                            }
                        }
                        else if (processorType.IsAssignableFrom(t))
                        {
                            foreach (var attr in t.GetCustomAttributes(true))
                            {
                                var a = attr as ContentProcessorAttribute;
                                if (a != null)
                                {
                                    if (t.IsPublic) pipeTypes.Add(t);

                                    // A processor without a DisplayName can still appear in
                                    // PipelineTypes, but it cannot be looked up or created through
                                    // this class.
                                    if (a.DisplayName != null)
                                    {
                                        processors.Add(t, a);
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Only assemblies not listed in builtInFileNames count as external and
                            // contribute [Serializable] types.
                            if (isExternal && t != null)
                            {
                                foreach (var attr in t.GetCustomAttributes(true))
                                {
                                    if (attr is SerializableAttribute)
                                    {
                                        SerializableTypes.Add(t);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            PipelineTypes = pipeTypes.ToArray();
        }

        public static IEnumerable<ContentImporterAttribute> GetImporterAttributes()
        {
            return importers.Values;
        }
        public static IEnumerable<ContentProcessorAttribute> GetProcessorAttributes()
        {
            return processors.Values;
        }
        /// <summary>
        /// Both sides are upper-cased, so the match ignores case; for example "Model.fbx" looks up
        /// ".FBX".
        /// </summary>
        public static ContentImporterAttribute GetDefaultImporterAttribute(string fileName)
        {
            var ext = Path.GetExtension(fileName).ToUpper();
            if (defaultImporters.ContainsKey(ext))
            {
                return defaultImporters[ext];
            }
            return null;
        }
        public static ContentProcessorAttribute GetDefaultProcessorAttribute(ContentImporterAttribute importerAttribute)
        {
            var name = importerAttribute.DefaultProcessor;
            // An importer naming "SpriteTextureProcessor" is served by a registered type named
            // "TextureProcessor".
            if (name == "SpriteTextureProcessor") name = "TextureProcessor";
            foreach (var type in processors.Keys)
            {
                // The match is on the type's simple name, not its namespace-qualified name; the
                // first match in enumeration order wins.
                if (type.Name == name)
                {
                    return processors[type];
                }
            }
            return null;
        }
        /// <summary>
        /// GetCustomAttributes returns new instances, so only attribute objects obtained from this
        /// class will match. The type needs a parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        public static IContentImporter CreateImporter(ContentImporterAttribute importerAttribute)
        {
            foreach (var keyValue in importers)
            {
                if (keyValue.Value == importerAttribute)
                {
                    return Activator.CreateInstance(keyValue.Key) as IContentImporter;
                }
            }
            return null;
        }
        public static IContentProcessor CreateProcessor(ContentProcessorAttribute processorAttribute)
        {
            foreach (var keyValue in processors)
            {
                if (keyValue.Value == processorAttribute)
                {
                    return Activator.CreateInstance(keyValue.Key) as IContentProcessor;
                }
            }
            return null;
        }
        public static ContentImporterAttribute GetImporterAttribute(IContentImporter importer)
        {
            var type = importer.GetType();
            // The lookup is by exact runtime type, so a subclass that is not registered itself
            // returns null.
            if (importers.ContainsKey(type))
            {
                return importers[type];
            }
            return null;
        }
        public static ContentProcessorAttribute GetProcessorAttribute(IContentProcessor processor)
        {
            // A null processor gives null instead of an exception.
            if (processor != null)
            {
                var type = processor.GetType();
                if (processors.ContainsKey(type))
                {
                    return processors[type];
                }
            }
            return null;
        }
    }
}
