/*
 * Supplies a document path and title for the active application from user-written regex rules kept
 * in two text files, one under a common directory and one under a local directory. GetDocument
 * takes the lazily loaded Rules, keeps those whose first field equals the process name ignoring
 * case, and returns the first rule that yields a non-empty path. Reading the common path for the
 * first time starts file watchers on both files. A change to either file only clears the cached
 * rules, so the next GetDocument call reloads them. GetDocument, Dispose and the change handler
 * share one lock, so the rules are never cleared in the middle of a lookup.
 */
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Plugins;
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Enabled, CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        /// <summary>
        /// One parsed rule line. Pattern and TitlePattern are both applied to the document path,
        /// and a null replacement means the first non-empty capture group is used instead of a
        /// replacement.
        /// </summary>
        internal class TitleRule
        {
            public string RuleName { get; set; }
            public string Pattern { get; set; }
            public string PathReplacement { get; set; }
            public string TitlePattern { get; set; }
            public string TitleReplacement { get; set; }
        }

        private string CommonRulesFilePath
        {
            get
            {
                // The field is assigned before SetWatcher runs because SetWatcher reads this
                // property again; with the order swapped, that read would find null and recurse.
                // So watchers start only on the first rule load.
                if (this.commonRulesFilePath == null)
                {
                    this.commonRulesFilePath = this.GetCommonRulesFilePath();
                    this.SetWatcher();
                }
                return this.commonRulesFilePath;
            }
        }
        private const string rulesFileName = "CustomTitle_Common.txt";
        private readonly string commonRulesDir;
        private string commonRulesFilePath;
        public string GetCommonRulesFilePath()
        {
            return Path.Combine(this.commonRulesDir, rulesFileName);
        }
        
        private string LocalRulesFilePath { get { return this.localRulesFilePath = this.localRulesFilePath ?? this.GetLocalRulesFilePath(); } }
        private readonly string localRulesDir;
        private string localRulesFilePath;
        public string GetLocalRulesFilePath()
        {
            return Path.Combine(this.localRulesDir, rulesFileName);
        }

        /// <summary>
        /// Common rules come before local ones. TitleRule does not override Equals, so Union
        /// compares by reference and keeps identical lines from both files. An empty array is
        /// cached too, so a missing file is not read again until a watcher clears the field.
        /// </summary>
        private TitleRule[] Rules { get { return this.rules = this.rules ?? GetRules(this.CommonRulesFilePath).Union(GetRules(this.LocalRulesFilePath)).ToArray(); } }
        private TitleRule[] rules;
        private CustomTitleFileWatcher watcher;
        private CustomTitleFileWatcher localWatcher;

        private readonly object locker = new object();
        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir)
        {
            this.commonRulesDir = commonRulesDir;
            this.localRulesDir = localRulesDir;
        }
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (this.locker)
            {
                if (this.Rules != null)
                {
                    // Rules run in file order and the first one giving a non-empty path wins; a
                    // rule whose pattern does not match moves on to the next.
                    foreach (var rule in this.Rules.Where(x => String.Equals(application.ProcessName, x.RuleName, StringComparison.OrdinalIgnoreCase)))
                    {
                        string replacedTitle = "";
                        string matchedDocumentPath = "";
                        if (rule.PathReplacement != null)
                        {
                            // Path mode yields the whole document path with each match rewritten.
                            // For example, pattern ^(.*)\\(.*)$ with replacement $2 turns
                            // C:\x\y.doc into y.doc. No match skips the rule.
                            if (!TryGetReplacedString(application.DocumentPath, rule.Pattern, rule.PathReplacement, out matchedDocumentPath))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Capture mode uses the first trimmed capture group that is not empty
                            // as the path; for example, (\w+)\.txt on notes.txt gives notes. A
                            // pattern with no groups has Groups.Count 1 and never yields a path.
                            var match = Regex.Match(application.DocumentPath, rule.Pattern);
                            if (match.Success && match.Groups.Count >= 2)
                            {
                                for (int i = 1; i < match.Groups.Count; i++)
                                {
                                    matchedDocumentPath = match.Groups[i].Value.Trim();
                                    if (!String.IsNullOrEmpty(matchedDocumentPath))
                                        break;
                                }
                            }
                        }
                        // The title is also taken from the document path, not from a window title;
                        // with no title pattern it simply equals the path.
                        if (rule.TitlePattern != null)
                        {
                            if (rule.TitleReplacement != null)
                            {
                                // A title replacement with no match skips the whole rule even when
                                // the path matched, while capture mode below only leaves the title
                                // empty.
                                if (!TryGetReplacedString(application.DocumentPath, rule.TitlePattern, rule.TitleReplacement, out replacedTitle))
                                    continue;
                            }
                            else
                            {
                                var match = Regex.Match(application.DocumentPath, rule.TitlePattern);
                                if (match.Success && match.Groups.Count >= 2)
                                {
                                    for (int i = 1; i < match.Groups.Count; i++)
                                    {
                                        replacedTitle = match.Groups[i].Value.Trim();
                                        if (!String.IsNullOrEmpty(replacedTitle))
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            replacedTitle = matchedDocumentPath;
                        }
                        // A rule that produced a title but no path is dropped here.
                        if (!String.IsNullOrEmpty(matchedDocumentPath))
                        {
                            return new DocumentInfo
                            {
                                Path = matchedDocumentPath,
                                Title = replacedTitle,
                                DocumentType = DocumentTypes.File
                            };
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Matches are counted through the evaluator because Regex.Replace returns the input
        /// unchanged when nothing matches, which looks the same as a replacement that changed
        /// nothing. match.Result expands $1-style group references in the replacement.
        /// </summary>
        private bool TryGetReplacedString(string source, string pattern, string replacement, out string replacedString)
        {
            int count = 0;
            replacedString = Regex.Replace(source, pattern, match =>
            {
                count++;
                return match.Result(replacement);
            });
            return count > 0;
        }

        /// <summary>
        /// Only the watchers are released; the cached rules stay usable.
        /// </summary>
        public void Dispose()
        {
            lock (this.locker)
            {
                this.DeWatcher();
            }
        }

        /// <summary>
        /// Any earlier watchers are released before new ones are made for the common and the local
        /// file, so only one subscription per file exists at a time. Failures are only logged,
        /// which leaves rules loaded but never reloaded.
        /// </summary>
        private void SetWatcher()
        {
            try
            {
                this.DeWatcher();
                this.watcher = new CustomTitleFileWatcher(this.CommonRulesFilePath);
                this.watcher.Changed += new EventHandler(watcher_Changed);
                this.watcher.Start();
                this.localWatcher = new CustomTitleFileWatcher(this.LocalRulesFilePath);
                this.localWatcher.Changed += new EventHandler(watcher_Changed);
                this.localWatcher.Start();
            }
            catch (Exception e)
            {
                ErrorLogger.LogException(e);
            }
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates for the same target and method
        /// compare equal. The fields are nulled so that a later SetWatcher or Dispose skips them.
        /// </summary>
        private void DeWatcher()
        {
            if (this.watcher != null)
            {
                this.watcher.Changed -= new EventHandler(this.watcher_Changed);
                this.watcher.Stop();
                this.watcher = null;
            }
            if (this.localWatcher != null)
            {
                this.localWatcher.Changed -= new EventHandler(this.watcher_Changed);
                this.localWatcher.Stop();
                this.localWatcher = null;
            }
        }
        /// <summary>
        /// Runs on the watcher's notification and only drops the cache; reading the files waits for
        /// the next GetDocument, which holds the same lock.
        /// </summary>
        private void watcher_Changed(object sender, EventArgs e)
        {
            lock (this.locker)
            {
                this.rules = null;
            }
        }
        /// <summary>
        /// Reads one rules file into TitleRule objects. A missing file gives no text and so an
        /// empty array, and any exception is logged and also gives an empty array.
        /// </summary>
        private static CustomTitleRetreiver.TitleRule[] GetRules(string rulesPath)
        {
            try
            {
                string rulesText = "";
                ProcessExtensions.Run(delegate
                {
                    if (File.Exists(rulesPath))
                    {
                        rulesText = FileEncryption.UnprotectFile(rulesPath, EncoderHelper.Password);
                    }
                });
                // Lines are split only on Environment.NewLine, and blank ones are dropped.
                string[] lines = rulesText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Lines starting with # are comments, and a line needs a comma after its first
                // character. Every comma splits, so patterns cannot contain commas, and fields
                // past the fifth are ignored. For example, notepad, (.*), , (\w+)\.txt gives a
                // null PathReplacement and TitlePattern (\w+)\.txt.
                return (from line in lines
                        where !line.StartsWith("#") && line.IndexOfAny(new[] { ',' }) > 0
                        select line.Split(',') into item
                        select new CustomTitleRetreiver.TitleRule
                        {
                            // Name and pattern are trimmed, so spaces at the ends of a regex in
                            // the file are lost.
                            RuleName = item[0].Trim(),
                            Pattern = item[1].Trim(),
                            PathReplacement = GetItemOrNull(item, 2),
                            TitlePattern = GetItemOrNull(item, 3),
                            TitleReplacement = GetItemOrNull(item, 4)
                        }).ToArray();
            }
            catch (Exception e)
            {
                ErrorLogger.LogException(e);
            }
            return new CustomTitleRetreiver.TitleRule[0];
        }

        /// <summary>
        /// Missing or whitespace-only fields become null, which GetDocument reads as "use capture
        /// groups" or "no title pattern".
        /// </summary>
        internal static string GetItemOrNull(string[] strArray, int pos)
        {
            if (strArray.Length <= pos)
            {
                return null;
            }
            string strValue = strArray[pos]?.Trim();
            if ((strValue != null) && strValue.Length > 0) 
                return strValue;
            
            return null;
        }


    }
}
