/*
 * Processor context that tells processors where output goes and which platform and profile to
 * target, with the output path set for each build through SetOutput. Most other queries return
 * null, and dependency and output-file notices are ignored. Requests to build, load or convert
 * nested assets do no work: loads and conversions yield default values, and BuildAsset hands back
 * the reference it was given.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace MonoGameContentBuild
{
    public class CustomContentProcessorContext : ContentProcessorContext
    {
        #region fields

        private ContentBuildLogger _logger;

        private string _outputDirectory;

        private string _outputFilename;

        #endregion

        public override string BuildConfiguration
        {
            get { return null; }
        }

        public override string IntermediateDirectory
        {
            get { return null; }
        }

        public override ContentBuildLogger Logger
        {
            get { return _logger; }
        }

        public override string OutputDirectory
        {
            get { return _outputDirectory; }
        }

        public override string OutputFilename
        {
            get { return _outputFilename; }
        }

        public override OpaqueDataDictionary Parameters
        {
            get { return null; }
        }

        public override ContentIdentity SourceIdentity
        {
            get { return null; }
        }

        public override string ProjectDirectory
        {
            get { return null; }
        }

        /// <summary>
        /// Fixed to Windows, and the profile below to HiDef, the same pair Compile passes to the
        /// content compiler.
        /// </summary>
        public override TargetPlatform TargetPlatform
        {
            get { return TargetPlatform.Windows; }
        }

        public override GraphicsProfile TargetProfile
        {
            get { return GraphicsProfile.HiDef; }
        }

        public CustomContentProcessorContext(ContentBuildLogger logger)
        {
            _logger = logger;
            // Defaults used until SetOutput is called; Path.GetTempFileName also creates an empty
            // file on disk to reserve that name.
            _outputDirectory = Path.GetTempPath();
            _outputFilename = Path.GetTempFileName();
        }

        internal void RegisterLogger(ContentBuildLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Called by Process under the context lock; for "Content/hero.xnb" the directory becomes
        /// "Content", and a bare name gives an empty directory.
        /// </summary>
        internal void SetOutput(string fileName)
        {
            _outputFilename = fileName;
            _outputDirectory = Path.GetDirectoryName(fileName);
        }

        #region method

        public override void AddDependency(string filename)
        {
        }

        public override void AddOutputFile(string filename)
        {
        }

        public override TOutput BuildAndLoadAsset<TInput, TOutput>(ExternalReference<TInput> sourceAsset, string processorName, 
            OpaqueDataDictionary processorParameters, string importerName)
        {
            // The default is null for reference types, so the processor receives no loaded asset.
            return default(TOutput);
        }

        public override TOutput BuildAndLoadAsset<TInput, TOutput>(ExternalReference<TInput> sourceAsset, IContentImporter importer, 
            IContentProcessor processor)
        {
            return default(TOutput);
        }

        public override ExternalReference<TOutput> BuildAsset<TInput, TOutput>(ExternalReference<TInput> sourceAsset, string processorName, 
            OpaqueDataDictionary processorParameters, string importerName, string assetName)
        {
            // The same reference object is returned; the cast succeeds only when TOutput is
            // TInput, since generic classes are invariant, and otherwise throws
            // InvalidCastException.
            object retAsset = sourceAsset;
            return (ExternalReference<TOutput>)retAsset;
        }

        public override ExternalReference<TOutput> BuildAsset<TInput, TOutput>(ExternalReference<TInput> sourceAsset, IContentImporter importer, 
            IContentProcessor processor, string assetName)
        {
            object retAsset = sourceAsset;
            return (ExternalReference<TOutput>)retAsset;
        }

        public override TOutput Convert<TInput, TOutput>(TInput input, string processorName, 
            OpaqueDataDictionary processorParameters)
        {
            // No conversion happens; the caller gets the default of TOutput.
            return default(TOutput);
        }

        public override TOutput Convert<TInput, TOutput>(TInput input, IContentProcessor processor)
        {
            return default(TOutput);
        }

        #endregion
    }
}
