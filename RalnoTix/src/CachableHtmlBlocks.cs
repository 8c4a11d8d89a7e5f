/*
 * Serves named HTML blocks from a remote service and wraps them into full pages. The blocks are
 * kept in memory and in a JSON file in the user's documents folder. GetValue drives everything: it
 * refreshes through ServiceProxy, persists the result via SaveToCache, falls back to LoadFromCache
 * when nothing is in memory, then builds the page. The static fields are shared by all callers,
 * and file access and DropCache take the same lock. Fetch, read and write errors are swallowed, so
 * a missing dictionary shows up only as an empty string.
 */
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using System.Linq;

using Newtonsoft.Json;

using static RalnoTix.DataModel.HtmlBlocks;

namespace RalnoTix
{
    public static class CachableHtmlBlocks
    {
        private static System.Environment.SpecialFolder destinationFolder = System.Environment.SpecialFolder.MyDocuments;
        private static string _JsonHTMLCache = null;
        static readonly object _lock = new object();

        /// <summary>
        /// Blocks by key; null means nothing has been fetched or read yet.
        /// </summary>
        private static Dictionary<string, block> cached_blocks = null;
        private static DateTime lasCheck = DateTime.MinValue;
        
        /// <summary>
        /// Stored in the shared configuration and written only after a successful file write.
        /// </summary>
        private static DateTime LastCachedBlocksUpdated {
            get { return ConfigurationManager.Config.CacheUpdated; }
            set { ConfigurationManager.Config.CacheUpdated = value;  }
        }

        private static string JsonHTMLCache
        {
            get { 
                // The path is built on first use and reused afterwards.
                if(_JsonHTMLCache == null)
                    _JsonHTMLCache = Path.Combine(System.Environment.GetFolderPath(destinationFolder), "htmlcache.json");
                return _JsonHTMLCache;
            }
        }

        // reset caching for testing purposes
        public static void DropCache()
        {
            lock (_lock) {
                // remove file
                System.IO.File.Delete(JsonHTMLCache);
                // Clearing both fields makes the next GetValue fetch again; with the file gone, a
                // failed fetch then yields an empty string.
                cached_blocks = null;
                lasCheck = DateTime.MinValue;
            };
        }

        private static Boolean LocalCacheExists()
        {
            return System.IO.File.Exists(JsonHTMLCache);
        }

        private static void LoadFromCache()
        {
            // A missing file, unreadable file or bad JSON leaves cached_blocks unchanged.
            lock (_lock) try {
                if (System.IO.File.Exists(JsonHTMLCache)) {
                    string json = System.IO.File.ReadAllText(JsonHTMLCache, System.Text.Encoding.UTF8);
                    cached_blocks = JsonConvert.DeserializeObject<Dictionary<string, block>>(json);
                }
            } catch ( Exception ) {
            }
        }

        private static void SaveToCache(Dictionary<string, block>cache)
        {
            lock (_lock) try {
                string json = JsonConvert.SerializeObject(cache);
                System.IO.File.WriteAllText(JsonHTMLCache, json, System.Text.Encoding.UTF8);
                // Reached only if the write succeeded, so the timestamp marks the last persisted
                // copy.
                LastCachedBlocksUpdated = DateTime.Now;
            } catch ( Exception ) { }
        }


        public async static Task<string> GetRawValue(string key) 
        {
            // Returns the decoded body with no page around it, or an empty string for an unknown
            // key.
            return await GetValue(key, 0, true);
        }

        public async static Task<string> GetValue(string key, int fontsize=0, Boolean Raw=false)
        {
            #region chack if properly initialised and has latest data
                // lasCheck starts at DateTime.MinValue, so the first call in each process always
                // fetches; after that, once 24 hours pass. A throwing fetch leaves lasCheck
                // unchanged, so the next call fetches again, and this one uses the blocks kept
                // in the file.
                if(lasCheck < DateTime.Now.AddDays(-1)) // check for update every 24h
                {
                    ServiceProxy x = new ServiceProxy();
                    try
                    {
                        // The assignment happens before saving, so memory keeps the new blocks
                        // even if the file write fails.
                        SaveToCache(cached_blocks = await x.GetHtmlBlocks());
                        lasCheck = DateTime.Now;
                    }
                    catch (Exception) { }
                }
                
                // The file is read only when no dictionary is in memory (a fetch replaces it);
                // DropCache nulls it to force a reread.
                if(cached_blocks == null)
                    LoadFromCache();

                if( cached_blocks == null) 
                    return string.Empty;

            #endregion

            // Get value from localCache object for the requested key_id
            string body  = string.Empty;
            string style = string.Empty;

            // An unknown key leaves body and style empty, but a non-raw call still returns the
            // full empty page.
            if(cached_blocks.TryGetValue(key, out block hblock) ) {
                // Bodies are stored HTML-encoded; style is inserted as stored, without decoding.
                body = System.Net.WebUtility.HtmlDecode(hblock.body);
                if(Raw) {                    // used for Android Page Title rendering
                    return body;
                }
                style = hblock.style;
            }

            string fonts = @"@font-face {
                                        font-family: 'EniExpReg';
                                        src: url('file:///android_asset/Fonts/EniExpReg.ttf');
                                        }";

            // For example, fontsize 14 gives "font-size:14px;", while 0 adds no size rule.
            string fstyle = (fontsize != 0 ? $"font-size:{fontsize.ToString()}px;" : "");


            // Doubled braces are literal CSS braces inside the interpolated string. The block's
            // style comes after the defaults, so its rules can override them.
            string html = $@"<!DOCTYPE html>
                        <html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml"">
                        <head>
                            <meta charset=""utf-8"" />
                            <title></title>
                            <style>
                                {fonts}
                                body, html {{
                                    padding:0;
                                    margin:0;
                                    font-family:'EniExpReg', 'Times New Roman';
		                            {fstyle}
		                            background-color:transparent;
                                }}
                                p  {{
                                    padding:0;
                                    margin:0;
                                    text-indent:0;
                                }}
                                {style}
                            </style>
                        </head>
                        <body>
                        {body}
                        </body>
                        </html>";

            return html;
        }

    }
}
