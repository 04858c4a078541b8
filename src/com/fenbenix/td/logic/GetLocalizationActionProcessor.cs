/*
 * Loads a locale text asset from Resources, under the locale folder and named by the request
 * parameter. It reads the asset as a key/value dictionary and returns the pairs as
 * LocalizationItemSL entries in a LocalizationSL. No error is ever reported: a wrong request type,
 * a failed load or a missing asset all return a LocalizationSL whose data was never set.
 */
using System.Linq;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class GetLocalizationActionProcessor : IActionProcessor
    {
        public const string LOCALE_RESOURCE_PATH = "TextResources/Locale/";
        
        public object Process(ServerAction action)
        {
            ParamAction dispatchAction = action as ParamAction;
            LocalizationSL localizationSL = new LocalizationSL();
            if(dispatchAction != null)
            {
                TextAsset mapFIle = null;
                try
                {
                    // Any exception from the load is swallowed and leaves mapFIle null, just as a
                    // missing or non-text asset does through the cast.
                    mapFIle = Resources.Load(LOCALE_RESOURCE_PATH + dispatchAction.Param) as TextAsset;
                }
                catch
                {
                }

                if(mapFIle != null)
                {
                    ByteReader file = new ByteReader(mapFIle);
                    var local = file.ReadDictionary();
                    // Each dictionary pair becomes one item, in the dictionary's enumeration
                    // order.
                    localizationSL.data = local
                        .Select(kv =>
                            {
                                var item = new LocalizationItemSL();
                                item.key = kv.Key;
                                item.translation = kv.Value;
                                return item;
                            })
                        .ToArray();
                }
            }

            return localizationSL;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new System.NotSupportedException();
        }
    }
}
