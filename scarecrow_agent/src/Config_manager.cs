/*
 * Loads an XML configuration and extracts process names and registry key entries from it.
 * load_config must run first. It picks the file from an explicit path or, failing that, from the
 * executable's folder, the working directory, then a fixed install path. The getters then read the
 * in-memory document held in xml_config. Malformed entries are skipped with a warning rather than
 * failing the whole read, and all messages go through the shared agent logger.
 */
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Xml;

namespace scarecrow_agent
{
    public partial class Config_manager
    {
        /// <summary>
        /// Last fallback when no explicit path is given and no copy sits beside the executable or
        /// in the working directory.
        /// </summary>
        private const string DEFAULT_CONFIG_FILE = "C:\\Program Files\\TelvoVik\\Agent\\scarecrow_conf.xml";

        /// <summary>
        /// Empty until load_config succeeds; the getters on an empty document return empty lists
        /// because GetElementsByTagName finds nothing.
        /// </summary>
        private XmlDocument xml_config;

        public Config_manager()
        {
            this.xml_config = new XmlDocument();

        }
        ~Config_manager()
        {

        }
       

        /// <summary>
        /// Returns true only when the chosen file exists and parses as XML. An explicit path skips
        /// the search entirely, and only XmlException is caught, so I/O errors while reading reach
        /// the caller.
        /// </summary>
        public bool load_config(string? config_file = null)
        {
            // First try to find config relative to executable location
            // Then fall back to current working directory, then the default path
            string configFileName = "scarecrow_conf.xml";
            var actualFile = config_file;
            
            if (actualFile == null)
            {
                var exeDir = AppDomain.CurrentDomain.BaseDirectory;
                var exeRelativePath = Path.Combine(exeDir, configFileName);
                
                if (File.Exists(exeRelativePath))
                {
                    actualFile = exeRelativePath;
                }
                else if (File.Exists(configFileName))
                {
                    // A bare file name resolves against the current working directory, not the
                    // executable folder.
                    actualFile = configFileName;
                }
                else
                {
                    actualFile = DEFAULT_CONFIG_FILE;
                }
            }

            Scarecrow_agent.my_scarecrow.LogOutput(this, "Loading Config file from " + actualFile, Scarecrow.LogLevelType.Information);


            if (File.Exists(actualFile))
            {
                //Load the config file into memory
                try
                {
                    this.xml_config.Load(actualFile);
                }
                catch (XmlException ex)
                {
                    Scarecrow_agent.my_scarecrow.LogOutput(this, "Error loading config file: " + ex.Message, Scarecrow.LogLevelType.Error);
                    return false;
                }

                return true;
            }
            else
            {
                Scarecrow_agent.my_scarecrow.LogOutput(this, "Error loading config file, not found.", Scarecrow.LogLevelType.Error);
                return false;
            }

        }

      


        /// <summary>
        /// Each process element needs exactly one direct name child; others are skipped with a
        /// warning. Example: three process elements, one with two name children, yield two names.
        /// </summary>
        public List<string> get_process_names()
        {
            XmlNodeList process_nodes = this.xml_config.GetElementsByTagName("process");
            List<string> p_list = new List<string>();

            foreach (XmlNode process_node in process_nodes)
            {
                // A relative path here selects only direct children, so a name element nested
                // deeper is not found.
                var process_name_nodes = process_node.SelectNodes("name");
                if (process_name_nodes == null || process_name_nodes.Count != 1)
                {
                    Scarecrow_agent.my_scarecrow.LogOutput(this, "No processes were found in the config file", Scarecrow.LogLevelType.Warning);
                    continue;
                }
                p_list.Add(process_name_nodes[0].InnerText);
            }

            return p_list;

        }
        /// <summary>
        /// Returns (root, name) pairs in document order, skipping entries missing either child.
        /// SelectSingleNode takes the first match, so extra name or root children are ignored
        /// rather than rejected as in get_process_names.
        /// </summary>
        public List<KeyValuePair<string, string>> get_registry_keys()
        {
            XmlNodeList r_nodes = this.xml_config.GetElementsByTagName("registry_key");
            List<KeyValuePair<string, string>> r_list = new List<KeyValuePair<string, string>>();

            foreach (XmlNode r_node in r_nodes)
            {
                XmlNode r_name_node = r_node.SelectSingleNode("name");
                XmlNode r_root_node = r_node.SelectSingleNode("root");

                if (r_name_node == null || r_root_node == null)
                {
                    Scarecrow_agent.my_scarecrow.LogOutput(this, "No registry keys were found in the config file", Scarecrow.LogLevelType.Warning);
                    continue;
                }
                // Key holds the root text and Value the name; duplicates are kept because results
                // go into a plain list.
                var root = r_root_node.InnerText;
                var name = r_name_node.InnerText;
                r_list.Add(new KeyValuePair<string, string>(root, name));
            }

            return r_list;

        }

    }
}
