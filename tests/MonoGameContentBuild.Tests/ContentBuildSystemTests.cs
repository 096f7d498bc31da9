/*
 * Runs xUnit tests of ContentBuildSystem. xUnit makes a new instance for each test, so each test
 * gets its own temporary folder, which Dispose deletes recursively. The tests write input files
 * there, call Build, Import or Process, and then check the .xnb header bytes, the completion
 * callback, and what a registered logger and the processor's context receive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using MonoGameContentBuild;
using MonoGameContentProcessors;
using Xunit;

#pragma warning disable CS0618, CS0672 // the pipeline marks its logger's methods obsolete

namespace MonoGameContentBuild.Tests
{
    public class ContentBuildSystemTests : IDisposable
    {
        // A 2x2 opaque RGBA image: red and green pixels in each row.
        const string PngBase64 =
            "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEElEQVR4nGP4z8DwHwohFABFzAf5Zsv/OQAAAABJRU5ErkJggg==";

        /// <summary>
        /// An intermediate XML document whose single Asset is a string. XmlImporter turns it into
        /// "hello content", which the XML test searches the output for and which ProbeProcessor
        /// receives as its input.
        /// </summary>
        const string StringAsset =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<XnaContent>\n  <Asset Type=\"System.String\">hello content</Asset>\n</XnaContent>\n";

        readonly string folder = Path.Combine(Path.GetTempPath(), "cbs-" + Guid.NewGuid().ToString("N"));

        public ContentBuildSystemTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes the bytes under the test folder and returns the full path, which the tests pass
        /// to Build as the input file.
        /// </summary>
        string Write(string name, byte[] data)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void BuildCompilesPngIntoXnbInNewFolder()
        {
            var input = Write("hero.png", Convert.FromBase64String(PngBase64));
            // The "out/Content" folders do not exist yet, so this test also expects Build to
            // create the missing directories of the output path.
            var output = Path.Combine(folder, "out", "Content", "hero.xnb");
            string completed = null;

            ContentBuildSystem.Build(input, output, new TextureImporter(), new TextureProcessor(),
                MonoGamePlatform.Windows, false, name => completed = name);

            var xnb = File.ReadAllBytes(output);
            // An XNB file starts with "XNB" followed by a platform letter. This test expects "w"
            // for MonoGamePlatform.Windows.
            Assert.Equal("XNBw", Encoding.ASCII.GetString(xnb, 0, 4));
            // The callback receives the input path, not the output path.
            Assert.Equal(input, completed);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BuildCompilesXmlContent(bool compress)
        {
            var input = Write("text.xml", Encoding.UTF8.GetBytes(StringAsset));
            var output = Path.Combine(folder, "text.xnb");

            ContentBuildSystem.Build(input, output, new XmlImporter(), new PassThroughProcessor(),
                MonoGamePlatform.Linux, compress);

            var xnb = File.ReadAllBytes(output);
            Assert.Equal("XNB", Encoding.ASCII.GetString(xnb, 0, 3));
            // Byte 5 is the XNB flags byte, coming after three magic bytes, the platform byte and
            // the version byte. The 0x80 and 0x40 bits mark compressed data, so either bit must be
            // set exactly when compress is true.
            Assert.Equal(compress, (xnb[5] & 0xC0) != 0);
            Assert.Contains("hello content", Encoding.UTF8.GetString(xnb));
        }

        [Fact]
        public void MissingImporterOrProcessorPassesContentOn()
        {
            var content = new object();

            // With a null importer, Import yields null. With a null processor, Process hands back
            // the very same object it was given.
            Assert.Null(ContentBuildSystem.Import(Path.Combine(folder, "any.png"), null));
            Assert.Same(content, ContentBuildSystem.Process("any.xnb", content, null, MonoGamePlatform.Windows));
        }

        [Fact]
        public void BuildOfMissingFileThrowsWithoutCallback()
        {
            var called = false;

            Assert.ThrowsAny<Exception>(() => ContentBuildSystem.Build(Path.Combine(folder, "gone.png"),
                Path.Combine(folder, "gone.xnb"), new TextureImporter(), new TextureProcessor(),
                MonoGamePlatform.Windows, false, name => called = true));
            // The build fails on the missing input file, and the callback never runs, so
            // completion is reported only after a successful build.
            Assert.False(called);
        }

        [Fact]
        public void RegisteredLoggerHearsImporterAndProcessorAndNullKeepsIt()
        {
            var logger = new RecordingLogger();
            var processor = new ProbeProcessor();
            var input = Write("text.xml", Encoding.UTF8.GetBytes(StringAsset));
            var output = Path.Combine(folder, "probe", "text.xnb");

            ContentBuildSystem.RegisterLogger(logger);
            // Registering null after a real logger must leave the first logger in place; the
            // Messages check below fails otherwise.
            ContentBuildSystem.RegisterLogger(null);
            ContentBuildSystem.Build(input, output, new LoggingImporter(), processor, MonoGamePlatform.Windows, false);

            // The importer logs first and the processor second. "hello content" shows that the
            // processor received the string the importer read.
            Assert.Equal(new[] { "imported " + input, "processed hello content" }, logger.Messages);
            Assert.Equal(output, processor.OutputFilename);
            // OutputDirectory is the folder of the output file.
            Assert.Equal(Path.Combine(folder, "probe"), processor.OutputDirectory);
        }

        /// <summary>
        /// Formats each message with its arguments and keeps all messages, of every kind, in call
        /// order in one list.
        /// </summary>
        class RecordingLogger : ContentBuildLogger
        {
            public readonly List<string> Messages = new List<string>();

            public override void LogImportantMessage(string message, params object[] messageArgs)
            {
                Messages.Add(string.Format(message, messageArgs));
            }

            public override void LogMessage(string message, params object[] messageArgs)
            {
                Messages.Add(string.Format(message, messageArgs));
            }

            public override void LogWarning(string helpLink, ContentIdentity contentIdentity, string message, params object[] messageArgs)
            {
                Messages.Add(string.Format(message, messageArgs));
            }
        }

        /// <summary>
        /// Logs through the context's logger and then lets XmlImporter do the import, so it returns
        /// the asset's string.
        /// </summary>
        class LoggingImporter : ContentImporter<object>
        {
            public override object Import(string filename, ContentImporterContext context)
            {
                context.Logger.LogMessage("imported {0}", filename);
                return new XmlImporter().Import(filename, context);
            }
        }

        /// <summary>
        /// Passes its input through unchanged and saves the context's output paths for the
        /// assertions.
        /// </summary>
        class ProbeProcessor : ContentProcessor<string, string>
        {
            public string OutputFilename;
            public string OutputDirectory;

            public override string Process(string input, ContentProcessorContext context)
            {
                context.Logger.LogImportantMessage("processed {0}", input);
                OutputFilename = context.OutputFilename;
                OutputDirectory = context.OutputDirectory;
                return input;
            }
        }
    }
}
