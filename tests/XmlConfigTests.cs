/*
 * Round-trips TestConfig through XmlConfig files. Saving then loading must restore text with XML
 * special characters, an int, a bool, an enum, a double and a list, and must write the
 * descriptions as XML comments. Bad files must load as false and leave every setting as it was.
 * TestConfig.Current is one shared instance, so each test sets every value itself before loading,
 * and parallel test runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace QuavaVex.Tests
{
    public enum Theme
    {
        Light,
        Dark
    }

    [Description("Test settings")]
    public class TestConfig : XmlConfig<TestConfig>
    {
        [Description("Window title")]
        public string Title { get; set; }

        public int Count { get; set; }

        public bool Enabled { get; set; }

        public Theme Theme { get; set; }

        public double Scale { get; set; }

        [Description("Recent files")]
        public List<string> Recent { get; set; }

        public void Set(string title, int count, bool enabled, Theme theme, double scale, params string[] recent)
        {
            Title = title;
            Count = count;
            Enabled = enabled;
            Theme = theme;
            Scale = scale;
            Recent = new List<string>(recent);
        }

        public void AssertEqual(string title, int count, bool enabled, Theme theme, double scale, params string[] recent)
        {
            Assert.Equal(title, Title);
            Assert.Equal(count, Count);
            Assert.Equal(enabled, Enabled);
            Assert.Equal(theme, Theme);
            Assert.Equal(scale, Scale);
            Assert.Equal(recent, Recent);
        }
    }

    public class XmlConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder, which Dispose
        /// removes.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "settings.xml");
            var config = TestConfig.Current;
            // The title and a file name contain <, >, & and quotes, which the file must escape and
            // read back unchanged.
            config.Set("a <b> & \"c\"", 42, true, Theme.Dark, 2.5, "one.txt", "two & three.txt");
            config.Save(path);

            // Changing every value before Load proves that the asserted values came from the file.
            config.Set("changed", 1, false, Theme.Light, 1, "other.txt");
            Assert.True(config.Load(path));

            config.AssertEqual("a <b> & \"c\"", 42, true, Theme.Dark, 2.5, "one.txt", "two & three.txt");
            var text = File.ReadAllText(path);
            // The class and property descriptions appear as comments. Count has no description.
            Assert.Contains("<!-- Test settings -->", text);
            Assert.Contains("<!-- Window title -->", text);
            Assert.Contains("<!-- Recent files -->", text);
        }

        /// <summary>
        /// Loads a file with the given content (none: no file) over settings that are set first.
        /// </summary>
        private bool LoadOverKeptSettings(string content)
        {
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "settings.xml");
            // A null content means no file is written, which covers the missing-file case.
            if (content != null)
                File.WriteAllText(path, content);
            TestConfig.Current.Set("kept", 7, true, Theme.Dark, 0.5, "kept.txt");
            return TestConfig.Current.Load(path);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<TestConfig><Title>read</Title>")]
        [InlineData("<TestConfig><Title>read</Title><Count>many</Count></TestConfig>")]
        public void ABadFileLoadsAsFalseAndChangesNothing(string content)
        {
            Assert.False(LoadOverKeptSettings(content));
            TestConfig.Current.AssertEqual("kept", 7, true, Theme.Dark, 0.5, "kept.txt");
        }

        [Fact]
        public void OnlyATagThatAppearsOnceIsRead()
        {
            // The doubled Title is skipped and keeps "kept", and Count becomes 9. Settings with no
            // tag keep their values.
            Assert.True(LoadOverKeptSettings("<TestConfig><Title>one</Title><Title>two</Title><Count>9</Count></TestConfig>"));
            TestConfig.Current.AssertEqual("kept", 9, true, Theme.Dark, 0.5, "kept.txt");
        }

        [Fact]
        public void NoPathMeansTheProgramFolderAndANewFolderIsCreated()
        {
            var config = TestConfig.Current;
            // This is BaseDirectory with exactly one trailing separator, followed by the class
            // name and ".xml".
            var defaultFile = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "TestConfig.xml";
            try
            {
                config.Set("default", 3, false, Theme.Light, 1.25);
                config.Save(null);
                Assert.True(File.Exists(defaultFile));
                config.Set("changed", 4, true, Theme.Dark, 2);
                // A whitespace-only path counts as no path, so the default file is loaded.
                Assert.True(config.Load(" "));
                config.AssertEqual("default", 3, false, Theme.Light, 1.25);
            }
            finally
            {
                // Deleting in finally keeps a later run from finding this file.
                File.Delete(defaultFile);
            }

            // The folders a and b do not exist yet, and Save must create them.
            var nested = Path.Combine(dir, "a", "b", "settings.xml");
            config.Save(nested);
            Assert.True(config.Load(nested));

            // A bare file name is saved relative to the working directory, where File.Exists also
            // looks.
            var bare = Guid.NewGuid().ToString("N") + ".xml";
            config.Save(bare);
            Assert.True(File.Exists(bare));
            File.Delete(bare);
        }
    }
}
