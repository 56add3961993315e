/*
 * Holds the app's settings: three integer modes persisted as JSON in config.json beside the
 * executable, plus values fetched remotely at startup. The constructor ensures the folder exists,
 * starts the remote fetch on a background task, then loads the local file synchronously. The modes
 * are therefore ready when construction returns, while QQ, QQLink and IsReady may still be unset.
 * Every assignment to IsConfigured, TranslationMode or ProgressMode rewrites the whole file
 * through SaveLocalConfig.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net.Http;
using System.Text;
using Calabash.Common;
using bgm.Abstract;

namespace bgm.Service
{
    [Inject(LifetimeType.Singleton)]
    public class AppConfig : IAppConfig
    {
        private readonly ILogger logger;
        /// <summary>
        /// Stored as an int so it serializes next to the modes; IsConfigured treats only 1 as true,
        /// so any other number read from the file counts as false.
        /// </summary>
        private int isConfigured = 0;
        /// <summary>
        /// Defaults used when config.json is missing or unreadable: translation mode 0 and progress
        /// mode 1.
        /// </summary>
        private int currentTranslationMode = 0;
        private int currentProgressMode = 1;
        /// <summary>
        /// Resolved against the application base directory, not the working directory.
        /// </summary>
        private string ConfigFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        public AppConfig(ILoggerProvider loggerProvider)
        {
            logger = loggerProvider.GetLogger("BGM.AppConfig");
            CreateFolder();
            InitAppConfig();
            LoadLocalConfig();
        }

        private void CreateFolder()
        {
            try
            {
                FileInfo file = new FileInfo(ConfigFilePath);
                DirectoryInfo folder = new DirectoryInfo(file.DirectoryName);
                // Creates the folder only when it is missing; errors are logged and construction
                // goes on.
                if (folder == null || !folder.Exists)
                {
                    folder.Create();
                    System.IO.File.SetAttributes(file.DirectoryName, FileAttributes.Normal);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"创建文件夹失败 - {ex.Message}");
            }
        }

        public void InitAppConfig()
        {
            // Runs on a pool thread, so the blocking .Result calls below do not hold up the
            // constructor.
            Task.Run(() =>
            {
                try
                {
                    string url = "https://plugin.service.example:6180/api/Config";
                    using (HttpClient client = new HttpClient())
                    {
                        var httpResponse = client.GetAsync(url).Result;
                        if (httpResponse.IsSuccessStatusCode)
                        {
                            var result = JObject.Parse(httpResponse.Content.ReadAsStringAsync().Result);
                            // Expects a JSON object with a boolean success. On true it reads
                            // data.qq and data.qqLink; on false it logs the errors text and falls
                            // back to fixed values.
                            bool success = result["success"].Value<bool>();
                            if (success)
                            {
                                var data = result["data"].Value<JToken>();
                                QQ = data["qq"].Value<string>();
                                QQLink = data["qqLink"].Value<string>();
                            }
                            else
                            {
                                string errors = result["errors"].Value<string>();
                                logger.Error($"InitAppConfig Error：{errors}");
                                QQ = "123456789";
                                QQLink = "";
                            }
                        }
                        else
                        {
                            QQ = "123456789";
                            QQLink = "";
                        }

                        // Set after any HTTP response, success or not. An exception, such as a
                        // network failure or a missing key, skips both lines, so IsReady stays
                        // false and Ready is not raised.
                        IsReady = true;
                        Ready?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"InitAppConfig Exception：{ex.Message}");
                }
            });
        }

        private void LoadLocalConfig()
        {
            try
            {
                // A missing file gives an empty string and keeps the defaults. A missing key
                // throws inside the try, but keys read before it keep their new values. For
                // example, if progress is absent, translation is applied and progress and
                // configured keep their defaults.
                string content = LoadFile();
                if (!string.IsNullOrEmpty(content))
                {
                    JObject json = JObject.Parse(content);
                    currentTranslationMode = json["translation"].Value<int>();
                    currentProgressMode = json["progress"].Value<int>();
                    isConfigured = json["configured"].Value<int>();
                }
            }
            catch (Exception ex)
            {
                logger.Error($"LoadLocalConfig Exception：{ex.Message}");
            }
        }

        private void SaveLocalConfig()
        {
            try
            {
                // Always writes all three keys, for example
                // {"translation":1,"progress":1,"configured":1}, matching the keys LoadLocalConfig
                // reads.
                Dictionary<string, int> configMap = new Dictionary<string, int>
                {
                    { "translation", currentTranslationMode },
                    { "progress", currentProgressMode },
                    { "configured", isConfigured }
                };
                string content = JsonConvert.SerializeObject(configMap);
                SaveFile(content);
            }
            catch (Exception ex)
            {
                logger.Error($"SaveLocalConfig Exception：{ex.Message}");
            }
        }

        public void SaveFile(string content)
        {
            string path = ConfigFilePath;
            try
            {
                byte[] contentBytes = Encoding.UTF8.GetBytes(content);
                // Truncate overwrites an existing file, and CreateNew makes a missing one.
                // Failures are only logged, so a setter's new value stays in memory even if the
                // write fails.
                FileMode fileMode = File.Exists(path) ? FileMode.Truncate : FileMode.CreateNew;
                using (FileStream fs = new FileStream(path, fileMode, FileAccess.Write))
                {
                    fs.Write(contentBytes, 0, contentBytes.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Save content to {path} exception: {ex.Message}");
            }
        }

        public string LoadFile()
        {
            string path = ConfigFilePath;
            try
            {
                // Returns an empty string for a missing or unreadable file, which LoadLocalConfig
                // treats as no saved config.
                if (!File.Exists(path))
                {
                    return "";
                }
                using (MemoryStream mstream = new MemoryStream())
                using (FileStream fstream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fstream.CopyTo(mstream);
                    mstream.Flush();
                    string content = Encoding.UTF8.GetString(mstream.ToArray());
                    mstream.Close();
                    mstream.Dispose();
                    return content;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Load {path} exception: {ex.Message}");
                return "";
            }
        }

        public bool IsConfigured
        {
            get { return isConfigured == 1; }
            set
            {
                if (value)
                    isConfigured = 1;
                else
                    isConfigured = 0;
                // Every assignment rewrites config.json, even when the value is unchanged; the two
                // mode setters below do the same.
                SaveLocalConfig();
            }
        }

        public int TranslationMode
        {
            get { return currentTranslationMode; }
            set
            {
                currentTranslationMode = value;
                SaveLocalConfig();
            }
        }

        public int ProgressMode
        {
            get { return currentProgressMode; }
            set
            {
                currentProgressMode = value;
                SaveLocalConfig();
            }
        }

        /// <summary>
        /// Null until InitAppConfig's task assigns them, and still null if that task throws first.
        /// </summary>
        public string QQ { get; private set; }
        public string QQLink { get; private set; }
        public string HelpUrl { get { return "https://docs.example/help"; } }
        public string SupportUrl { get { return "http://www.site.example/skill/1357.html"; } }
        public string SkinUrl { get { return "http://www.site.example/apps/bgmskin"; } }
        public bool IsReady { get; private set; }

        public event EventHandler Ready;
    }
}
