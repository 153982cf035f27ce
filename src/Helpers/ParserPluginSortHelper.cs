/*
 * Computes a numeric priority for a parser plugin from its app category and app name, and looks up
 * a plugin's category string by its key. A priority is a category base plus a small per-name
 * offset. Category lookups use either the engine service's live plugin list or, in the reader
 * case, ParserPlugins.json under CasePath. The reader-case list is cached in static fields shared
 * by every caller.
 */
using AnalyzeUI.Engine.Models;
using AnalyzeUI.Engine.Models.Data;
using AnalyzeUI.Engine.Services;

using LUE.IO;
using LUE.Services;

using System;
using System.Collections.Generic;
using System.Linq;

namespace AnalyzeUI.Engine.Helpers;

public static class ParserPluginSortHelper
{
    /// <summary>
    /// Resolved on the first Value access. Both lookups treat a null service as having no plugins
    /// and return an empty string.
    /// </summary>
    private static readonly Lazy<EngineService> engineService = Service.GetServiceLazy<EngineService>();

    private static string casePath = string.Empty;

    /// <summary>
    /// Setting another case path drops the list loaded for the earlier case.
    /// </summary>
    public static string CasePath
    {
        get => casePath;
        set
        {
            if (casePath != value) parserPlugins = [];
            casePath = value;
        }
    }
    /// <summary>
    /// Used only by the two-argument GetCategoryByPluginKey. The one-argument overload reads the
    /// service on every call.
    /// </summary>
    private static List<SearchParserPlugin> parserPlugins = [];

    /// <summary>
    /// Bare names gain the AppCategory_ prefix before parsing, so "IM" and "AppCategory_IM" both
    /// map to AppCategory_IM. Null, blank or unknown strings become Category_Others. Example:
    /// ("IM", "QQ3") gives 10001000 + 4 = 10001004.
    /// </summary>
    public static int GetPriorityByString(string categoryStr, string appName)
    {
        if (categoryStr != null && !string.IsNullOrWhiteSpace(categoryStr) && !categoryStr.StartsWith("AppCategory_"))
        {
            categoryStr = "AppCategory_" + categoryStr;
        }
        return CategoryPriority(Enum.TryParse(categoryStr, out DataNodeType type)
            ? type
            : DataNodeType.Category_Others) + PluginPriority(appName);
    }

    public static int GetPriority(DataNodeType category, string appName)
    {
        return CategoryPriority(category) + PluginPriority(appName);
    }

    /// <summary>
    /// The bases are 1000 apart, and PluginPriority adds at most 999, so a sum never reaches
    /// another category's range. Every other category shares 99999000.
    /// </summary>
    private static int CategoryPriority(DataNodeType category)
    {
        int priority = 0;
        switch (category)
        {
            case DataNodeType.AppCategory_Base:
                priority = 10000000;
                break;

            case DataNodeType.AppCategory_IM:
                priority = 10001000;
                break;

            case DataNodeType.AppCategory_IntlIM:
                priority = 10002000;
                break;

            default:
                priority = 99999000;
                break;
        }
        return priority;
    }

    /// <summary>
    /// Returns 1 for exactly "微信" and 2 for it followed by a number with no leading zero, such as
    /// "微信12". Returns 3 for "QQ" in any case and 4 for "QQ" plus such a number ("qq7" matches
    /// after ToUpper). "QQ0", "QQ05" and everything else get 999. A null appName throws.
    /// </summary>
    private static int PluginPriority(string appName)
    {
        if (appName.Equals("微信"))
        {
            return 1;
        }

        if (System.Text.RegularExpressions.Regex.IsMatch(appName.ToUpper(), "^微信[1-9][0-9]*$"))
        {
            return 2;
        }

        if (appName.ToUpper().Equals("QQ"))
        {
            return 3;
        }

        if (System.Text.RegularExpressions.Regex.IsMatch(appName.ToUpper(), "^QQ[1-9][0-9]*$"))
        {
            return 4;
        }

        return 999;
    }

    public static string GetCategoryByPluginKey(string parserPluginKey)
    {
        if (engineService.Value == null)
        {
            return string.Empty;
        }
        var plugin = engineService.Value.ParserPlugins.FirstOrDefault(x => x.Key == parserPluginKey);
        // An unknown key leaves plugin null, so the result is the bare "AppCategory_" prefix
        // rather than the empty string returned for a missing service.
        return "AppCategory_" + plugin?.Category;
    }

    public static string GetCategoryByPluginKey(string parserPluginKey, bool isReader)
    {
        // The list is filled on first use and then reused until CasePath changes, whatever isReader
        // later becomes; an empty load is tried again next time.
        if (!parserPlugins.Any())
        {
            if (isReader)
            {
                var path = PathExtensions.Combine(CasePath, "ParserPlugins.json");
                // If the file is missing, nothing is cached and the lookup below finds no plugin.
                // A file that fails to load gives an empty list through JsonConfigHelper, which is
                // also retried on the next call.
                if (path.Exists())
                {
                    parserPlugins = JsonConfigHelper.Load<List<SearchParserPlugin>>(path);
                }
            }
            else
            {
                if (engineService.Value == null
                || engineService.Value.ParserPlugins == null
                || !engineService.Value.ParserPlugins.Any())
                {
                    return string.Empty;
                }
                parserPlugins = engineService.Value.ParserPlugins
                    .Select(a => new SearchParserPlugin(a.Name, a.Version, a.Platform, a.Key, a.Category)).ToList();
            }
        }
        var plugin = parserPlugins.FirstOrDefault(x => x.Key == parserPluginKey);
        return "AppCategory_" + plugin?.Category;
    }
}
