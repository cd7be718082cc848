using System;

namespace CyviRa.Settings
{
    /// <summary>
    /// Names the settings asset of an EasySettingsProvider; path, title and tags are for the editor's
    /// settings window.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EasySettingsAttribute : Attribute
    {
        public string FileName { get; }

        public EasySettingsAttribute(string path, string fileName, string title, string[] tags)
        {
            FileName = fileName;
        }
    }
}
