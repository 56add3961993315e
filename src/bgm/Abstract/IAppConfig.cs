using System;

namespace bgm.Abstract
{
    /// <summary>
    /// The display settings kept in config.json and the contact details and links of the plug-in.
    /// </summary>
    public interface IAppConfig
    {
        bool IsConfigured { get; set; }
        int TranslationMode { get; set; }
        int ProgressMode { get; set; }
        string QQ { get; }
        string QQLink { get; }
        string HelpUrl { get; }
        string SupportUrl { get; }
        string SkinUrl { get; }

        /// <summary>
        /// True once the remote config has been read; Ready is raised then.
        /// </summary>
        bool IsReady { get; }
        event EventHandler Ready;
    }
}
