/*
 * Extension methods that classify an IYukarinetteInterface by its runtime type and return the
 * matching plugin's configuration. Voiceroid2Plugin and GynoidTalkPlugin both expose
 * Voiceroid2Data, so GetVoiceroid2Data serves either one. GetCeVIOData serves only CeVIOPlugin.
 * Both getters return null for any other plugin.
 */
using Yukarinette.Plugin.CCS;
using Yukarinette.Plugin.Voiceroid2;

namespace Yukarinette.Utility
{
    public static class IYukarinetteInterfaceExtension
    {
        /// <summary>
        /// プラグインがVOICEROID2かを判定する
        /// </summary>
        public static bool IsVoiceroid2(this IYukarinetteInterface plugin)
        {
            // An is-test on null yields false, so these checks return false for a null plugin
            // instead of throwing.
            return plugin is Voiceroid2Plugin;
        }

        /// <summary>
        /// プラグインがガイノイドTalkかを判定する
        /// </summary>
        public static bool IsGynoidTalk(this IYukarinetteInterface plugin)
        {
            return plugin is Yukarinette.Plugin.GynoidTalk.GynoidTalkPlugin;
        }

        /// <summary>
        /// プラグインがCeVIOかを判定する
        /// </summary>
        public static bool IsCeVIO(this IYukarinetteInterface plugin)
        {
            return plugin is CeVIOPlugin;
        }

        /// <summary>
        /// Voiceroid2系のコンフィグを取得する
        /// </summary>
        public static VoiceroidPlugin.Core.Voiceroid2Data GetVoiceroid2Data(this IYukarinetteInterface plugin)
        {
            // VOICEROID2 is tested first. The two types are separate classes, so at most one of
            // the two branches can match.
            if (plugin.IsVoiceroid2())
                return ((Voiceroid2Plugin)plugin).GetConfigData;

            if (plugin.IsGynoidTalk())
                return ((Yukarinette.Plugin.GynoidTalk.GynoidTalkPlugin)plugin).GetConfigData;

            // Also reached when plugin is null, because both is-tests above are false for null.
            return null;
        }

        /// <summary>
        /// CeVIOのコンフィグを取得する
        /// </summary>
        public static VoiceroidPlugin.Core.CeVIOData GetCeVIOData(this IYukarinetteInterface plugin)
        {
            if (!plugin.IsCeVIO())
                return null;

            // The cast follows a successful type test, so it cannot fail. GetConfigData still
            // depends on that plugin having been loaded.
            return ((CeVIOPlugin)plugin).GetConfigData;
        }
    }
}
