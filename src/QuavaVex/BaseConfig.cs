using System;
using System.ComponentModel;

namespace QuavaVex
{
    /// <summary>
    /// Base of a program's settings class: one TConfig instance holds the settings.
    /// </summary>
    public abstract class BaseConfig<TConfig> where TConfig : BaseConfig<TConfig>, new()
    {
        /// <summary>
        /// The settings instance, created on first use of the settings class.
        /// </summary>
        protected static TConfig current = new TConfig();

        public static TConfig Current => current;

        /// <summary>
        /// The file used when no path is given: the settings class's name with ".xml".
        /// </summary>
        protected string ConfigFile => typeof(TConfig).Name + ".xml";

        /// <summary>
        /// The settings class's [Description], if it has one.
        /// </summary>
        protected string Description => ((DescriptionAttribute)Attribute.GetCustomAttribute(typeof(TConfig), typeof(DescriptionAttribute)))?.Description;

        public abstract bool Load(string filename);

        public abstract void Save(string filename);
    }
}
