/*
 * Holds the plugin's persisted settings, which ConfigManager serializes to XML.
 */
using System.Xml.Serialization;

namespace Yukarinette.Plugin.Other
{
	public class ConfigData
	{
		public string SeyanaroidPath { get; set; } = "";

		public ConfigData()
		{
		}
	}
}
