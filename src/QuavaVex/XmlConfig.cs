/*
 * Reads and writes a config object as a flat XML file whose elements are named after the config's
 * keys. Both directions go through ConfigHelper, which builds the key descriptors from the current
 * instance. Load fills those descriptors from matching elements and then lets LoadConfigValue copy
 * them into the object. Save has SaveConfigValue fill them from the object and then writes the XML
 * as text lines. List-valued keys are stored as one element holding a Value child per item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Xml;

namespace QuavaVex
{
    public class XmlConfig<TConfig> : BaseConfig<TConfig> where TConfig : XmlConfig<TConfig>, new()
    {
        /// <summary>
        /// Load XML config from file
        /// </summary>
        /// <param name="filename">filename</param>
        /// <returns>Boolean</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Load(string filename)
        {
            // A blank name falls back to ConfigFile in the current directory.
            if (filename.IsNullOrWhiteSpace())
                filename = DirEx.CurrentDir() + ConfigFile;

            if (filename.IsNullOrWhiteSpace())
                throw new ApplicationException("ConfigFile is empty");

            // A missing file is not an error: the caller gets false and the object keeps its
            // values.
            if (!File.Exists(filename))
                return false;

            try
            {
                var idents = ConfigHelper.InitIdents<TConfig>(current);

                var xmlDocument = new XmlDocument();
                // With no resolver, the document does not load external DTDs or entities.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(filename);
                var root = xmlDocument.DocumentElement;
                foreach (var ident in idents.Values)
                {
                    if (root == null)
                        continue;

                    // This searches all descendants, not only direct children of the root.
                    var nodeList = root.GetElementsByTagName(ident.Key);
                    // Zero or several matches leave that key at the value taken from the current
                    // instance.
                    if (nodeList.Count == 1)
                    {
                        if (ident.IsList)
                        {
                            ident.Values.Clear();
                            // Child tag names are not checked, so any child element counts as one
                            // list item.
                            foreach (XmlNode node in nodeList[0].ChildNodes)
                            {
                                ident.Values.Add(node.InnerText);
                            }
                        }
                        else
                        {
                            ident.Value = nodeList[0].InnerText;
                        }
                    }
                }

                ConfigHelper.LoadConfigValue<TConfig>(current, idents);
                return true;
            }
            catch (Exception ex)
            {
                // Any parse or conversion failure is printed and turned into false, and no values
                // are applied.
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Save config to file
        /// </summary>
        /// <param name="filename">filename</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Save(string filename)
        {
            if (filename.IsNullOrWhiteSpace())
                filename = DirEx.CurrentDir() + ConfigFile;

            if (filename.IsNullOrWhiteSpace())
                throw new ApplicationException("ConfigFile is empty");

            var idents = ConfigHelper.InitIdents<TConfig>(current);
            ConfigHelper.SaveConfigValue<TConfig>(Current, idents);

            var txt = new List<string>() { "<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "<!-- " + Description + " -->" };
            txt.Add("<" + GetType().Name + ">");

            // Output follows each key's Index, and a repeated Index makes Add throw.
            var sortedIdents = new SortedList<int, Ident>();
            foreach (var ident in idents.Values)
            {
                sortedIdents.Add(ident.Index, ident);
            }

            foreach (var ident in sortedIdents.Values)
            {
                if (!ident.Description.IsNullOrEmpty())
                    txt.Add("<!-- " + ident.Description + " -->");

                if (!ident.IsList)
                {
                    // Escape turns characters such as < and & into entities, so values cannot
                    // break the markup.
                    txt.Add("<" + ident.Key + ">" + SecurityElement.Escape(ident.Value) + "</" + ident.Key + ">");
                }
                else
                {
                    txt.Add("<" + ident.Key + ">");
                    foreach (var value in ident.Values)
                    {
                        txt.Add("    <Value>" + SecurityElement.Escape(value) + "</Value>");
                    }

                    txt.Add("</" + ident.Key + ">");
                }
            }

            txt.Add("</" + GetType().Name + ">");

            DirEx.CreateDir(Path.GetDirectoryName(filename));
            // Encoding.UTF8 writes a byte-order mark before the declaration.
            File.WriteAllLines(filename, txt.ToArray(), System.Text.Encoding.UTF8);
        }
    }
}
